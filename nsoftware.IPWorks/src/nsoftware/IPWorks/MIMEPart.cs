/*
 * Represents one MIME part as a read-write wrapper over an internal MimePart held in obj.
 * Constructors seed the part from a string, a byte array or a stream. Each property forwards to
 * one MimePart getter or setter and rethrows MailException as IPWorksException. Content can be
 * reached as bytes, as text, as a file name or as streams, and DecodedString and DecodedStringB
 * read and write the same content bytes. MIMEPartList stores the raw MimePart and rebuilds
 * wrappers through the internal constructor and Unwrap.
 */
namespace nsoftware.IPWorks {
  using System;
  using System.ComponentModel;

  using Asn1Codec;
#pragma warning disable 1591

  public class MIMEPart : System.ICloneable, System.IDisposable, IDescriptiveProperties {
    private MimePart obj;

    public MIMEPart() {
      obj = new MimePart();
    }

    public MIMEPart(string decodedFile) {
      obj = new MimePart(decodedFile);
    }

    public MIMEPart(byte[] decodedString) {
      // Clones the caller's array before handing it over, so later edits to that array do not
      // reach the part; null is passed through as null.
      obj = new MimePart(decodedString == null ? null : (byte[])decodedString.Clone());
    }

    public MIMEPart(System.IO.Stream partInputStream) {
      // Adapts the .NET stream with Support.StreamAdapter.FromStream; the overload below also
      // passes the encoding string through unchanged.
      obj = new MimePart(Support.StreamAdapter.FromStream(partInputStream));
    }

    public MIMEPart(System.IO.Stream partInputStream, string encoding) {
      obj = new MimePart(Support.StreamAdapter.FromStream(partInputStream), encoding);
    }




    /// <summary>
    /// Wraps an existing MimePart without copying it; MIMEPartList.Wrap uses this, and Unwrap
    /// returns the same instance.
    /// </summary>
    internal MIMEPart(MimePart obj) {
      this.obj = obj;
    }

    internal MimePart Unwrap() {
      return obj;
    }

    [DefaultValue("")]
    public string ContentDisposition {
      get {
        try {
          return obj.GetDisposition();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetDisposition(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue("")]
    public string ContentDispositionAttr {
      get {
        try {
          return obj.GetDispositionParams();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetDispositionParams(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue("")]
    public string ContentId {
      get {
        try {
          return obj.GetContentId();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetContentId(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue("")]
    public string ContentType {
      get {
        try {
          return obj.GetContentType();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetContentType(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue("")]
    public string ContentTypeAttr {
      get {
        try {
          return obj.GetContentTypeParams();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetContentTypeParams(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue("")]
    public string DecodedFile {
      get {
        try {
          return obj.GetSourceText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetSourceText(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    /// <summary>
    /// The getter returns what GetContentBytes gives back, with no copy made here. The setter
    /// clones the array first, and a null value is passed on as null.
    /// </summary>
    public byte[] DecodedStringB {
      get {
        try {
          return obj.GetContentBytes();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetContentBytes(value == null ? null : (byte[])value.Clone());
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    public string DecodedString {
      get {
        try {
          // Decodes the content bytes with Support.TextCodec.GetString, passing
          // obj.ToDisplayString() as the second argument. The setter goes the other way with
          // GetBytes, so this text view and DecodedStringB share the same stored bytes.
          return Support.TextCodec.GetString(obj.GetContentBytes(), obj.ToDisplayString());
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetContentBytes(Support.TextCodec.GetBytes(value, obj.ToDisplayString()));
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    /// <summary>
    /// Unlike the DecodedStringB setter, this passes the caller's array, offset and length straight
    /// to SetContent without cloning, and no range check is made here.
    /// </summary>
    public void SetDecodedString(byte[] decodedString, int offset, int length) {
      try {
        obj.SetContent(decodedString, offset, length);
      } catch(MailException e) {
        throw new IPWorksException(e);
      }
    }

    /// <summary>
    /// pe7Bit here is metadata for designers and serializers; the getter still returns whatever
    /// index MimePart reports.
    /// </summary>
    [DefaultValue(MIMEPartEncodings.pe7Bit)]
    public MIMEPartEncodings Encoding {
      get {
        try {
          // Casts the integer index to MIMEPartEncodings and back. An enum cast never checks
          // range, so an index with no matching member comes out as a bare number.
          return (MIMEPartEncodings)obj.GetTransferEncodingIndex();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetTransferEncodingIndex((int)value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue("")]
    public string Filename {
      get {
        try {
          return obj.GetFileName();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetFileName(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    /// <summary>
    /// Headers round-trips through text: the setter hands the whole string to SetHeadersFromText,
    /// and the getter reads it back with GetHeadersText.
    /// </summary>
    [DefaultValue("")]
    public string Headers {
      get {
        try {
          return obj.GetHeadersText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetHeadersFromText(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue("")]
    public string Name {
      get {
        try {
          return obj.GetName();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.SetName(value);
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    public System.IO.Stream PartInputStream {
      get {
        try {
          // Each read adapts obj.GetContentStream() through Support.StreamAdapter.ToStream, while
          // setting the property hands the stream to AttachStream instead.
          return Support.StreamAdapter.ToStream(obj.GetContentStream());
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.AttachStream(Support.StreamAdapter.FromStream(value));
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    /// <summary>
    /// Setting this does not store the stream; it calls WriteTo with it immediately. Reading
    /// returns an adapter over GetOutputStream.
    /// </summary>
    public System.IO.Stream PartOutputStream {
      get {
        try {
          return Support.StreamAdapter.ToStream(obj.GetOutputStream());
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
      set {
        try {
          obj.WriteTo(Support.StreamAdapter.FromStream(value));
        } catch(MailException e) {
          throw new IPWorksException(e);
        }
      }
    }

    [DefaultValue(0)]
    public int Size {
      get {
        try {
          return obj.GetContentLength();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }


    public void Dispose() {
      // Disposes the MimePart only when it implements IDisposable, then clears obj; every property
      // and Clone afterward dereference null.
      if(obj != null && obj is System.IDisposable)
        ((System.IDisposable)obj).Dispose();
      obj = null;
    }

    public object Clone() {
      // Wraps the result of obj.Clone() cast back to MimePart; any other type makes the cast throw
      // InvalidCastException.
      return new MIMEPart((MimePart) obj.Clone());
    }

#pragma warning restore 1591


    /// <summary>
    /// Gets the names of the properties which have non-default values.
    /// </summary>
    /// <returns>An array of names.</returns>
    [EditorBrowsable( EditorBrowsableState.Never ),] public string[] GetDescriptiveProps() { return ( ( obj is IDescriptiveProperties ) ?
    ((IDescriptiveProperties)obj).GetDescriptiveProps() : new string[0] ); }
    /// <summary>
    /// Indicates whether the object should be serialized.
    /// </summary>
    [EditorBrowsable( EditorBrowsableState.Never ),] public bool GetShouldSerialize() { return ( ( ( obj as IDescriptiveProperties ) != null ) &&
    ((IDescriptiveProperties)obj).GetShouldSerialize() ); }

  }

}
