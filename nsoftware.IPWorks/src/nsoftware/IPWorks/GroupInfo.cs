/*
 * Exposes one newsgroup's listing fields as read-only properties over an internal FileSnapshot
 * held in obj. Each getter forwards to one FileSnapshot method and rethrows MailException as
 * IPWorksException. The internal constructor and Unwrap let collection code move between this
 * wrapper and the raw snapshot.
 */
namespace nsoftware.IPWorks {
  using System;
  using System.ComponentModel;

  using Asn1Codec;
#pragma warning disable 1591

  public class GroupInfo : System.ICloneable, System.IDisposable, IDescriptiveProperties {
    private FileSnapshot obj;

    public GroupInfo() {
      obj = new FileSnapshot();
    }


    /// <summary>
    /// Shares the given snapshot rather than copying it, so Unwrap later returns the same instance.
    /// </summary>
    internal GroupInfo(FileSnapshot obj) {
      this.obj = obj;
    }

    internal FileSnapshot Unwrap() {
      return obj;
    }

    /// <summary>
    /// CanPost returns the result of obj.IsDirectory(), and FirstArticle and LastArticle below read
    /// GetSize and GetModifiedTime, so for these three the public name and the snapshot method
    /// differ.
    /// </summary>
    [DefaultValue(false)]
    public bool CanPost {
      get {
        try {
          return obj.IsDirectory();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue(0)]
    public long FirstArticle {
      get {
        try {
          return obj.GetSize();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue("")]
    public string Group {
      get {
        try {
          return obj.GetName();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }

    [DefaultValue(0)]
    public long LastArticle {
      get {
        try {
          return obj.GetModifiedTime();
        } catch(MailException o) {
          throw new IPWorksException(o);
        }
      }
    }


    /// <summary>
    /// Disposes the snapshot only if it implements IDisposable, then drops it; later getters or
    /// Clone throw NullReferenceException.
    /// </summary>
    public void Dispose() {
      if(obj != null && obj is System.IDisposable)
        ((System.IDisposable)obj).Dispose();
      obj = null;
    }

    public object Clone() {
      return new GroupInfo((FileSnapshot) obj.Clone());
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
