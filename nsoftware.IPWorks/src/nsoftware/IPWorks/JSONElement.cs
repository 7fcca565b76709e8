/*
 * Wraps a PathNode and exposes two read-only text values from it, Name and XText, turning any
 * MailException from the inner node into an IPWorksException. The public constructor creates a
 * fresh PathNode, while the internal constructor and Unwrap let other code wrap and recover an
 * existing one. Clone wraps a clone of the inner node.
 */
using System;
using System.Runtime.Remoting;
using System.Diagnostics.CodeAnalysis;
using System.ComponentModel;
using Asn1Codec;

namespace nsoftware.IPWorks {
  public class JSONElement:ICloneable,IDisposable,IDescriptiveProperties {
    private PathNode obj;

    public JSONElement() {
      obj = new PathNode();
    }

    internal  JSONElement(PathNode obj) {
      this.obj = obj;
    }

     internal PathNode Unwrap() {
      return obj;
    }

    /// <summary>
    /// The Name of this element.
    /// </summary>
    [DefaultValue("")]
    public string Name {
      get {
        try {
          return obj.GetName();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    /// <summary>
    /// The text of this element.
    /// </summary>
    [DefaultValue("")]
    public string XText {
      get {
        try {
          return obj.GetNameText();
        }catch(MailException ex) {
          throw new IPWorksException(ex);
        }
      }
    }
    public void Dispose() {
      // Unlike Connection.Dispose, the inner node is disposed only if it implements IDisposable;
      // obj is then cleared, so a second call does nothing.
      if (obj != null && obj is IDisposable)
        ((IDisposable)obj).Dispose();
      obj = null;
    }

    public object Clone() {
      return new JSONElement((PathNode)obj.Clone());
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public string[] GetDescriptiveProps() {
      if (obj is IDescriptiveProperties)
        return ((IDescriptiveProperties)obj).GetDescriptiveProps();
      else
        return new string[0];
    }

    [EditorBrowsable(EditorBrowsableState.Never)]
    public bool GetShouldSerialize() {
      if (obj is IDescriptiveProperties)
        return ((IDescriptiveProperties)obj).GetShouldSerialize();
      else
        return false;
    }

  }

}
