/*
 * Event data for one log entry: an integer level, the message text and a log type string. Each is
 * set internally and is read-only to handlers.
 */
using System;
using nsoftware.IPWorks;

namespace nsoftware.IPWorks {
  public class WebuploadLogEventArgs : EventArgs {
    internal string Charset;

    internal int _LogLevel;
    public int LogLevel {
      get {
        return _LogLevel;
      }
    }

    internal string _Message;
    public string Message {
      get {
        return _Message;
      }
    }

    internal string _LogType;
    public string LogType {
      get {
        return _LogType;
      }
    }

  }
}
