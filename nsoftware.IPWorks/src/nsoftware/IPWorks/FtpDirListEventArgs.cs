/*
 * Describes one directory listing entry: the raw entry text plus its name, directory flag, size
 * and time, all read-only and set through internal fields.
 */
namespace nsoftware.IPWorks {
using System;
using Support;
using Asn1Codec;

public class FtpDirListEventArgs : EventArgs {

  internal string Charset;

  public string DirEntry {
    get {
      return _DirEntry;
    }
  }

  public string FileName {
    get {
      return _FileName;
    }
  }

  public bool IsDir {
    get {
      return _IsDir;
    }
  }

  public long FileSize {
    get {
      return _FileSize;
    }
  }

  /// <summary>
  /// The time is kept as a string rather than a DateTime.
  /// </summary>
  public string FileTime {
    get {
      return _FileTime;
    }
  }

  internal string _DirEntry;

  internal string _FileName;

  internal bool _IsDir;

  internal long _FileSize;

  internal string _FileTime;

  public FtpDirListEventArgs() {
  }

}

}
