namespace nsoftware.IPWorks {
using System;
using System.ComponentModel;
using nsoftware.IPWorks;

using Asn1Codec;
using Support;

/// <summary>
/// Public wrapper around an internal HeaderEntry holding one name/value pair. Errors from the inner
/// object are rethrown as IPWorksException.
/// </summary>
public class OAuthParam : IDisposable, ICloneable, IDescriptiveProperties{
  private HeaderEntry obj;
  public OAuthParam() {
    this.obj = new HeaderEntry();
  }

  public OAuthParam(string name, string value) {
    this.obj = new HeaderEntry(name, value);
  }

  /// <summary>
  /// Adopts the given object without copying it, so edits through this wrapper change the shared
  /// entry.
  /// </summary>
  internal OAuthParam(HeaderEntry obj) {
    this.obj = obj;
  }

  /// <summary>
  /// Returns the live inner object, not a copy; the owning list stores this reference.
  /// </summary>
  internal HeaderEntry Unwrap() {
    return this.obj;
  }

  #region Properties

  /// <summary>
  /// The name of the Authorization parameter.
  ///</summary>
  ///<remarks>
  ///The name property holds the name of an authorization parameter.
  ///</remarks>
  [DefaultValue("")]
  public string Name {
    get {
      try {
        return this.obj.GetName();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
    
    set {
      try {
        this.obj.SetName(value);
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }

  /// <summary>
  /// The value of corresponding name-value pair.
  ///</summary>
  ///<remarks>
  ///The value property holds the value for the corresponding name in a name value pair.
  ///</remarks>
  [DefaultValue("")]
  public string Value {
    get {
      try {
        return this.obj.GetValue();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
    
    set {
      try {
        this.obj.SetValue(value);
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }
  #endregion Properties

  #region Clone() and Dispose() and Shadow methods

  /// <summary>Dispose OAuthParam instance.</summary>
  public void Dispose() {
    // After Dispose obj is null, so any property access or Clone throws NullReferenceException.
    if (this.obj != null && this.obj as IDisposable != null)
      (( IDisposable )this.obj).Dispose();
    this.obj = null;
  }

  /// <summary>Create new OAuthParam instance.</summary>
  public object Clone() {
    // Deep copy: the new wrapper gets its own cloned HeaderEntry.
    return new OAuthParam((HeaderEntry)this.obj.Clone());
  }

  /// <summary>Method added to allow design-time and IDE manipulation</summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    // Falls back to an empty array when the inner object has no descriptive properties.
    return (this.obj as IDescriptiveProperties != null) ? ((IDescriptiveProperties)this.obj).GetDescriptiveProps() : new string[]{};
  }
  /// <summary>Method added to allow design-time and IDE manipulation</summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public bool GetShouldSerialize() {
    return (this.obj as IDescriptiveProperties != null) && ((IDescriptiveProperties)this.obj).GetShouldSerialize();
  }


  #endregion

}

}
