namespace nsoftware.IPWorks {
using System;
using System.ComponentModel;
using nsoftware.IPWorks;

using Asn1Codec;
using Support;

/// <summary>
/// Public wrapper around an internal EntityProperty. Every accessor forwards to the inner object
/// and rethrows MailException as IPWorksException.
/// </summary>
public class ODataEntryProperty : IDisposable, ICloneable, IDescriptiveProperties {
  private EntityProperty obj;
  public ODataEntryProperty() {
    this.obj = new EntityProperty();
  }

  public ODataEntryProperty(string name, string value) {
    this.obj = new EntityProperty(name, value);
  }

  /// <summary>
  /// The type argument is handed to the inner object together with the name and value.
  /// </summary>
  public ODataEntryProperty(string name, string value, string type) {
    this.obj = new EntityProperty(name, value, type);
  }

  /// <summary>
  /// Adopts the EntityProperty without copying it, so edits affect the shared instance.
  /// </summary>
  internal ODataEntryProperty(EntityProperty obj) {
    this.obj = obj;
  }

  /// <summary>
  /// Returns the live inner object, not a copy.
  /// </summary>
  internal EntityProperty Unwrap() {
    return this.obj;
  }

  #region Properties

  /// <summary>
  /// Attributes of current entry property from the OData service.
  ///</summary>
  ///<remarks>
  ///Attributes holds attributes relative to the current property.
  ///</remarks>
  [DefaultValue("")]
  public string Attributes {
    get {
      try {
        return this.obj.Attributes();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
    
    set {
      try {
        this.obj.SetAttributes(value);
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }

  /// <summary>
  /// Whether current entry property is null.
  ///</summary>
  ///<remarks>
  ///IsNull is true if the current entry property does not contain information.
  ///</remarks>
  [DefaultValue(false)]
  public bool IsNull {
    get {
      try {
        return this.obj.IsNull();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
    
    set {
      try {
        // IsNull is stored separately from Value; this setter does not touch Value itself.
        this.obj.SetIsNull(value);
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }

  /// <summary>
  /// Entry property name from the OData service.
  ///</summary>
  ///<remarks>
  ///Name holds the name of the current entry property.
  ///</remarks>
  [DefaultValue("")]
  public string Name {
    get {
      try {
        return this.obj.Name();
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
  /// type: often EDM types but can be custom types as well.
  ///</summary>
  ///<remarks>
  ///type holds the type of the current entry property.
  ///</remarks>
  [DefaultValue("")]
  public string Type {
    get {
      try {
        return this.obj.TypeName();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
    
    set {
      try {
        this.obj.SetTypeName(value);
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }

  /// <summary>
  /// value of the current entry property.
  ///</summary>
  ///<remarks>
  ///Value holds the value of the current entry property.
  ///</remarks>
  [DefaultValue("")]
  public string Value {
    get {
      try {
        return this.obj.Value();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
    
    set {
      try {
        // The value is set through SetValueText, so it is stored as text whatever the Type is.
        this.obj.SetValueText(value);
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }

  /// <summary>
  /// XPath to current entry property.
  ///</summary>
  ///<remarks>
  ///XPath gives the XPath to the current entry property
  ///</remarks>
  [DefaultValue("")]
  public string XPath {
    get {
      try {
        // Read-only; the path comes from SourcePath on the inner object and cannot be set here.
        return this.obj.SourcePath();
      }
      catch(MailException e) { throw new IPWorksException(e); }
    }
  }
  #endregion Properties

  #region Clone() and Dispose() and Shadow methods

  /// <summary>Dispose ODataEntryProperty instance.</summary>
  public void Dispose() {
    // After Dispose obj is null, so any later property access or Clone throws
    // NullReferenceException.
    if (this.obj != null && this.obj as IDisposable != null)
      (( IDisposable )this.obj).Dispose();
    this.obj = null;
  }

  /// <summary>Create new ODataEntryProperty instance.</summary>
  public object Clone() {
    // Deep copy with its own cloned EntityProperty.
    return new ODataEntryProperty((EntityProperty)this.obj.Clone());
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
