namespace nsoftware.IPWorks {
using System;
using System.ComponentModel;
using nsoftware.IPWorks;

using Asn1Codec;
using Support;

/// <summary>
/// Read-only wrapper around an internal AtomLink; neither property has a setter. Errors from the
/// inner object are rethrown as IPWorksException.
/// </summary>
public class ODataEntryLink : IDisposable, ICloneable, IDescriptiveProperties {
  private AtomLink obj;
  public ODataEntryLink() {
    this.obj = new AtomLink();
  }

  /// <summary>
  /// Adopts the AtomLink without copying it.
  /// </summary>
  internal ODataEntryLink(AtomLink obj) {
    this.obj = obj;
  }

  internal AtomLink Unwrap() {
    return this.obj;
  }

  #region Properties

  /// <summary>
  /// Resource path of the related resource from the OData service.
  ///</summary>
  ///<remarks>
  ///ResourcePath holds the resource path for the related resource
  ///</remarks>
  [DefaultValue("")]
  public string ResourcePath {
    get {
      try {
        return this.obj.Href();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }

  /// <summary>
  /// Title of entry link from the OData service.
  ///</summary>
  ///<remarks>
  ///Title holds the title of the entry link
  ///</remarks>
  [DefaultValue("")]
  public string Title {
    get {
      try {
        return this.obj.Title();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }
  #endregion Properties

  #region Clone() and Dispose() and Shadow methods

  /// <summary>Dispose ODataEntryLink instance.</summary>
  public void Dispose() {
    // Any later property read or Clone throws NullReferenceException, because obj is cleared.
    if (this.obj != null && this.obj as IDisposable != null)
      (( IDisposable )this.obj).Dispose();
    this.obj = null;
  }

  /// <summary>Create new ODataEntryLink instance.</summary>
  public object Clone() {
    // Deep copy with its own cloned AtomLink.
    return new ODataEntryLink((AtomLink)this.obj.Clone());
  }

  /// <summary>Method added to allow design-time and IDE manipulation</summary>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public string[] GetDescriptiveProps() {
    // Returns an empty array when the inner object has no descriptive properties.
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
