using System;
using System.ComponentModel;
using Asn1Codec;

namespace nsoftware.IPWorks {
  /// <summary>
  /// The WebDAV counterpart of the other component exceptions. The internal constructor wraps
  /// MailException.
  /// </summary>
  public class IPWorksWebdavException : IPWorksException {
    public IPWorksWebdavException() {
    }

    public IPWorksWebdavException(string msg) : base(msg) {
    }

    public IPWorksWebdavException(string msg, Exception e) : base(msg, e) {
    }

    internal IPWorksWebdavException(MailException e) : base(e) {
    }
  }

  /// <summary>
  /// All of these args classes expose read-only properties backed by internal fields that the
  /// component fills in before raising the event.
  /// </summary>
  public class WebdavConnectedEventArgs : EventArgs {

    /**
      * The status code from the most recent response received from the http server.
      */
    internal int _StatusCode;
    public int StatusCode {
      get { return _StatusCode; }
    }

    /**
      * The status message from the most recent response received from the http server.
      */
    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    internal string Charset;

    public WebdavConnectedEventArgs() {
    }
  }

  public class WebdavConnectionStatusEventArgs : EventArgs {

    internal string _ConnectionEvent;
    /**
      * The operation that generated the event.
      */
    public string ConnectionEvent {
      get { return _ConnectionEvent; }
    }

    internal int _StatusCode;
    /**
      * The status code from the most recent response received from the http server.
      */
    public int StatusCode {
      get { return _StatusCode; }
    }

    internal string _Description;
    /**
      * The status message from the most recent response received from the http server.
      */
    public string Description {
      get { return _Description; }
    }

    internal string Charset;

    public WebdavConnectionStatusEventArgs() {
    }
  }

  public class WebdavDirListEventArgs : EventArgs {

    /**
      * Absolute URI of resource.
      */
    internal string _ResourceURI;
    public string ResourceURI {
      get { return _ResourceURI; }
    }

    /**
      * Name of resource to display.
      */
    internal string _DisplayName;
    public string DisplayName {
      get { return _DisplayName; }
    }

    /**
      * Language(s) of resource.
      */
    internal string _ContentLanguage;
    public string ContentLanguage {
      get { return _ContentLanguage; }
    }

    /**
      * Content-length of resource.
      */
    internal string _ContentLength;
    /// <summary>
    /// Kept as a string exactly as received. It is not parsed into a number.
    /// </summary>
    public string ContentLength {
      get { return _ContentLength; }
    }

    /**
      * Content-type of resource.
      */
    internal string _ContentType;
    public string ContentType {
      get { return _ContentType; }
    }

    /**
      * Date of last modification to resource.
      */
    internal string _LastModified;
    /// <summary>
    /// A string as received from the server, not a parsed date.
    /// </summary>
    public string LastModified {
      get { return _LastModified; }
    }

    internal string Charset;

    public WebdavDirListEventArgs() {
    }

  }

  public class WebdavDisconnectedEventArgs : EventArgs {

    /**
      * The status code from the most recent response received from the http server.
      */
    internal int _StatusCode;
    public int StatusCode {
      get { return _StatusCode; }
    }

    /**
      * The status message from the most recent response received from the http server.
      */
    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    internal string Charset;

    public WebdavDisconnectedEventArgs() {
    }
  }

  public class WebdavEndTransferEventArgs : EventArgs {
    /// <summary>
    /// The integer direction code is passed through unchanged.
    /// </summary>
    internal int _Direction;
    public int Direction {
      get { return _Direction; }
    }

    internal string Charset;

    public WebdavEndTransferEventArgs() {

    }
  }

  public class WebdavErrorEventArgs : EventArgs {
    internal int _ErrorCode;
    public int ErrorCode {
      get { return _ErrorCode; }
    }

    internal string _Description;
    public string Description {
      get { return _Description; }
    }

    internal string Charset;

    public WebdavErrorEventArgs() {
    }
  }

  public class WebdavHeaderEventArgs : EventArgs {
    internal string _Field;
    /**
      * The name of the HTTP header.
      */
    public string Field {
      get { return _Field; }
    }

    internal string _Value;
    /**
      * The value of the header.
      */
    public string Value {
      get { return _Value; }
    }

    internal string Charset;

    public WebdavHeaderEventArgs() {
    }
  }

  public class WebdavLogEventArgs : EventArgs {
    /**
      * The level of detail in this item in the log.
      */
    internal int _LogLevel;
    /// <summary>
    /// A numeric detail level. Higher values are taken to mean more verbose entries.
    /// </summary>
    public int LogLevel {
      get { return _LogLevel; }
    }

    internal string _Message;
    /**
      * Data sent as part of the log entry.
      */
    public string Message {
      get { return _Message; }
    }

    /**
      * The type of log entry.
      */
    internal string _LogType;
    public string LogType {
      get { return _LogType; }
    }

    internal string Charset;

    public WebdavLogEventArgs() {
    }
  }

  public class WebdavRedirectEventArgs : EventArgs {
    /**
      * The URL to which the component is redirecting.
      */
    internal string _Location;
    public string Location {
      get { return _Location; }
    }

    /**
      * Whether the component should redirect.
      */
    internal bool _Accept;
    /// <summary>
    /// The only writable event field: a handler sets Accept to decide whether the component follows
    /// the redirect to Location.
    /// </summary>
    public bool Accept {
      get { return _Accept; }
      set { _Accept = value; }
    }

    internal string Charset;

    public WebdavRedirectEventArgs() {
    }
  }

}
