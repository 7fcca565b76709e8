/*
 * Default clone, equality and display behavior for derived classes; equality and hashing defer to
 * the base class.
 */
namespace Asn1Codec {

using System;

//common base for all classes with Clone() and Equals() methods
internal abstract class CloneableBase : PlatformInfo, ICloneable
{
  protected CloneableBase()
  {}

  public virtual object Clone()
  {
    // Shallow copy: array and object fields stay shared with the clone.
    return this.MemberwiseClone();
  }

  public override bool Equals2(object other)
  {
    return (base.Equals(other));
  }

  public override int GetHashCode()
  {
    return (base.GetHashCode());
  }

  public virtual string ToDisplayString()
  {
    return null;
  }

  public virtual void CopyFrom(CloneableBase source)
  {}
}

}
