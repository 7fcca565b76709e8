/*
 * Exposes one news article's overview fields as read-only properties over an internal EntryRecord
 * held in obj. Each getter reads one positional field of the record and rethrows any MailException
 * as IPWorksException, so callers see a single exception type. ArticleInfoList stores raw records
 * and moves between them and this wrapper through the internal constructor and Unwrap.
 */
namespace nsoftware.IPWorks {
  using System;
  using System.ComponentModel;

  using Asn1Codec;
#pragma warning disable 1591

  public class ArticleInfo : System.ICloneable, System.IDisposable, IDescriptiveProperties {
    /// <summary>
    /// Dispose sets this to null. After that, every getter and Clone dereference null and throw
    /// NullReferenceException, which the MailException catches do not convert.
    /// </summary>
    private EntryRecord obj;

    public ArticleInfo() {
      obj = new EntryRecord();
    }


    /// <summary>
    /// Shares the given record rather than copying it, so Unwrap later returns that same instance.
    /// </summary>
    internal ArticleInfo(EntryRecord obj) {
      this.obj = obj;
    }

    internal EntryRecord Unwrap() {
      return obj;
    }

    /// <summary>
    /// DefaultValue only tells designers and serializers which value counts as default; it does not
    /// set the property.
    /// </summary>
    [DefaultValue(0)]
    public long ArticleLines {
      get {
        try {
          // Field positions do not follow declaration order: ArticleLines reads the third number,
          // ArticleNumber the first and ArticleSize the second.
          return obj.GetThirdNumber();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue(0)]
    public long ArticleNumber {
      get {
        try {
          return obj.GetFirstNumber();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue(0)]
    public long ArticleSize {
      get {
        try {
          return obj.GetSecondNumber();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue("")]
    public string Date {
      get {
        try {
          return obj.GetThirdText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue("")]
    public string From {
      get {
        try {
          return obj.GetSecondText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue("")]
    public string MessageId {
      get {
        try {
          return obj.GetFourthText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue("")]
    public string OtherHeaders {
      get {
        try {
          return obj.GetLastText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue("")]
    public string References {
      get {
        try {
          return obj.GetFifthText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue("")]
    public string Subject {
      get {
        try {
          return obj.GetFirstText();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }


    public void Dispose() {
      if(obj != null && obj is System.IDisposable)
        ((System.IDisposable)obj).Dispose();
      obj = null;
    }

    public object Clone() {
      // Wraps whatever obj.Clone() returns, cast to EntryRecord; any other type makes the cast
      // throw InvalidCastException.
      return new ArticleInfo((EntryRecord) obj.Clone());
    }

#pragma warning restore 1591


    /// <summary>
    /// Gets the names of the properties which have non-default values.
    /// </summary>
    /// <returns>An array of names.</returns>
    [EditorBrowsable(EditorBrowsableState.Never),] public string[] GetDescriptiveProps() { return ((obj is IDescriptiveProperties) ?
    ((IDescriptiveProperties)obj).GetDescriptiveProps(): new string[0]); }
    /// <summary>
    /// Indicates whether the object should be serialized.
    /// </summary>
    [EditorBrowsable(EditorBrowsableState.Never),] public bool GetShouldSerialize() { return ((obj as IDescriptiveProperties) !=
    null) && ((IDescriptiveProperties)obj).GetShouldSerialize(); }

  }

}
