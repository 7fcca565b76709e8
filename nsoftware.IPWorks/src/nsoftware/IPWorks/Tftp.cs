namespace nsoftware.IPWorks {
  using System;
  using System.IO;
  using System.ComponentModel;
  using System.Threading.Tasks;
  using System.Reflection;
  using System.Runtime.InteropServices;
  using System.Configuration;
  using System.Security;

  using Asn1Codec;
  using Support;

#region TftpEndTransferEventArgs

  public class TftpEndTransferEventArgs : EventArgs {
    internal string Charset;

    internal int _Direction;

    public int Direction {
      get { return _Direction; }
    }

    public TftpEndTransferEventArgs() { }

  }

#endregion

#region TftpErrorEventArgs

  public class TftpErrorEventArgs : EventArgs {
    internal string Charset;

    internal int _ErrorCode;

    internal string _Description;

    public int ErrorCode {
      get { return _ErrorCode; }
    }

    public string Description {
      get { return _Description; }
    }

    public TftpErrorEventArgs() { }

  }

#endregion

#region TftpStartTransferEventArgs

  public class TftpStartTransferEventArgs : EventArgs {
    internal string Charset;

    internal int _Direction;

    public int Direction {
      get { return _Direction; }
    }

    public TftpStartTransferEventArgs() { }

  }

#endregion

#region TftpTransferEventArgs

  public class TftpTransferEventArgs : EventArgs {
    internal string Charset;

    internal int _Direction;

    internal long _BytesTransferred;

    internal int _PercentDone;

    internal byte[] _TextB;

    public int Direction {
      get { return _Direction; }
    }

    public long BytesTransferred {
      get { return _BytesTransferred; }
    }

    public int PercentDone {
      get { return _PercentDone; }
    }

    public byte[] TextB {
      get { return _TextB; }
    }

    public string Text {
      get { return TextCodec.GetString(TextB, Charset); }
    }

    public TftpTransferEventArgs() { }

  }

#endregion

#region TftpAsyncCompletedEventArgs

  public class TftpAsyncCompletedEventArgs : EventArgs {
    internal int _ErrorCode;

    internal string _Description;

    public int ErrorCode {
      get { return _ErrorCode; }
    }

    public string Description {
      get { return _Description; }
    }

    public TftpAsyncCompletedEventArgs() { }

  }

#endregion

  // <summary>
  //   The Tftp component allows you to transfer files between a local,
  //   and a remote TFTP (Trivial File Transfer Protocol) server.
  // </summary>
  //
  // <remarks>
  //   This component allows you to get (download) files from, or put
  //   (upload) files to a TFTP server (see RFC783 and related for more info on the protocol).
  //
  //   To transfer files, set the LocalFile, and RemoteFile properties to specify which
  //   files to exchange.  Note that setting these two properties never causes transfer
  //   to begin.  The actual transfer is initiated by the <b>GetFile</b> or <b>PutFile</b> methods.
  //
  //   Downloading:
  //   In order to download a file you need to set TFTPServer, LocalFile, and
  //   RemoteFile.  After calling GetFile the connection will be established
  //   with the given TFTP server. Next, the request to transfer the file will be
  //   sent followed by the file itself.  The connection will automatically close
  //   upon completion of the transfer.
  //
  //   Uploading:
  //   Uploading a file is just like downloading, but using PutFile instead of
  //   GetFile. If using features such as Async, RetransmitTimeout, or Events,
  //   you also need to wait for the connection to close after the upload
  //   returns consult Idle.
  //
  //   Async: Activation of the delayed, non-blocking method mode by use of
  //   Async.
  //
  //   RetransmitTimeout: Configuration and use of RetransmitTimeout.
  //
  //   Transfer Progress: Configuration and use of events for monitoring
  //   transfer states and progress.
  //
  //   Transfer Streams: Transfer using aggregates of logical ordered
  //   sequences of bytes as sources and/or targets.
  // </remarks>
  public class Tftp : Component, ITransferNotifier {

    /// <summary>
    /// Passing an empty key means no licence check runs here; it is deferred to the first method
    /// call.
    /// </summary>
    public Tftp() : this("") {

    }

    /// <summary>
    /// The context is kept in uiContext; the key is empty, so the licence check is deferred as with
    /// the parameterless constructor.
    /// </summary>
    public Tftp(object context) : this("") {
      uiContext = context;
    }
    string asyncMethodName = "";

    /// <summary>
    /// A non-empty key is stored and checked at once, so later calls skip the check because
    /// rtk_pass is already true.
    /// </summary>
    public Tftp(string rtk) {
      try {
        syncObj = new object();
        // The client shares syncObj, which is also what SyncRoot returns until a caller replaces
        // it.
        obj = new TftpClient(this, syncObj);
        obj.SetLocalFilePath("");
        // These defaults match the DefaultValue attributes on MaxRetransmits (3),
        // RetransmitTimeout (5) and Timeout (60).
        obj.SetRetryCount(3);
        obj.SetRemoteFileName("");
        obj.SetTimeout(5);
        obj.SetRemoteHost("");
        obj.SetOperationTimeout(60);
      } catch (MailException) {
      }
      if (rtk != null && rtk.Length > 0) {
        this.rtk = rtk;
        DoLicenseCheck();
        rtk_pass = true;
      }
    }

    private void MyDispose() {
      obj.Dispose();
    }

    protected override void Dispose(bool disposing) {
      try {
        MyDispose();
      } finally {
        base.Dispose(disposing);
      }
    }
    /// <summary>
    /// A failed check does not throw to the caller; it goes to ShowTrialDialog and still marks the
    /// licence as passed.
    /// </summary>
    void DoLicenseCheck() {
      try {
        LicenseManager.CheckLicense(46, typeof(Tftp), rtk);
      } catch (LicenseException e) {
        string TrialKeyProductName = "IPWorks 2020 (Tftp)";
        string TrialKeyExceptionMessage = e.Message;

        ShowTrialDialog(TrialKeyExceptionMessage, TrialKeyProductName);
        rtk_pass = true;
      }
    }
    void ShowTrialDialog(string error, string title) {
    }
    [DefaultValue("")]
    [Category("TFTP")]
    [Description("Runtime license key (derived automatically from the development license).")]
    public string RuntimeLicense {
      // An explicit key wins; otherwise a registered key is looked up and cached in rtk, and any
      // lookup failure yields an empty string.
      get { 
        if (this.rtk != null && this.rtk.Length > 0) {
          return this.rtk;
        }

        // Get any RTK registered
        try {
          int resultCode = 0;
          this.rtk = LicenseManager.GetRegisteredKey(46, typeof(Tftp), ref resultCode);
        }
        catch (Exception) {
        }

        if (this.rtk != null) {
          return this.rtk;
        }
        return ""; 
      }
      // Null or empty values are ignored, so the only way to clear the key is to assign "-".
      set {
        if (value != null && value.Length > 0) {
          this.rtk = value;
        }

        if (value == "-") {
          this.rtk = null;
        }
      } 
    }

    [Description("Information about the component. Click to visit the product web page.")]
    [DefaultValue("IPWorks 2020 - www.componentvendor.example")]
    public string About {
      get { return "IPWorks 2020 [Build 8131]"; }
      set { }
    }

    #region OnEndTransfer Event.

    public delegate void OnEndTransferHandler(object sender, TftpEndTransferEventArgs e);

    [Description("Fired when a file completes downloading/uploading.")]
    public event OnEndTransferHandler OnEndTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireEndTransfer(int direction) {
      if (OnEndTransfer != null) {
        TftpEndTransferEventArgs e = new TftpEndTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;

        try {
          OnEndTransfer(this, e);
        } catch (Exception ex) {
          MailException exception = new MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
          ReportEventError(exception);
          obj.ReportError(exception);
        }
      }
    }

    #endregion

    #region OnError Event.

    public delegate void OnErrorHandler(object sender, TftpErrorEventArgs e);

    [Description("Information about errors during data delivery.")]
    public event OnErrorHandler OnError;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireError(int errorCode, string description) {
      if (OnError != null) {
        TftpErrorEventArgs e = new TftpErrorEventArgs();
        e.Charset = obj.GetCharset();
        e._ErrorCode = errorCode;
        e._Description = description;

        try {
          OnError(this, e);
        } catch (Exception ex) {
          MailException exception = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
          obj.ReportError(exception);
        }
      }
    }

    #endregion

    #region OnStartTransfer Event.

    public delegate void OnStartTransferHandler(object sender, TftpStartTransferEventArgs e);

    [Description("Fired when a file starts downloading/uploading.")]
    public event OnStartTransferHandler OnStartTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireStartTransfer(int direction) {
      if (OnStartTransfer != null) {
        TftpStartTransferEventArgs e = new TftpStartTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;

        try {
          OnStartTransfer(this, e);
        } catch (Exception ex) {
          MailException exception = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
          ReportEventError(exception);
          obj.ReportError(exception);
        }
      }
    }

    #endregion

    #region OnTransfer Event.

    public delegate void OnTransferHandler(object sender, TftpTransferEventArgs e);

    [Description("Fired during file download/upload.")]
    public event OnTransferHandler OnTransfer;

    [EditorBrowsable(EditorBrowsableState.Never)]
    public void FireTransfer(int direction, long bytesTransferred, int percentDone, byte[] text) {
      if (OnTransfer != null) {
        TftpTransferEventArgs e = new TftpTransferEventArgs();
        e.Charset = obj.GetCharset();
        e._Direction = direction;
        e._BytesTransferred = bytesTransferred;
        e._PercentDone = percentDone;
        e._TextB = text;

        try {
          OnTransfer(this, e);
        } catch (Exception ex) {
          MailException exception = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
          ReportEventError(exception);
          obj.ReportError(exception);
        }
      }
    }

    #endregion

    /// <summary>
    /// Unlike the Fire methods, this sets no Charset and has no try block, so an exception thrown
    /// by the OnError handler propagates.
    /// </summary>
    private void ReportEventError(MailException ce) {
      if (OnError != null) {
        TftpErrorEventArgs exc = new TftpErrorEventArgs();

        exc._ErrorCode = ce.ErrorCode();
        exc._Description = ce.GetDescription();

        OnError(this, exc);
      }
    }

    public delegate void OnGetFileCompletedHandler(object sender, TftpAsyncCompletedEventArgs e);

    /// <summary> Occurs when an asynchronous method call completes. </summary>
    public event OnGetFileCompletedHandler GetFileCompleted;

    public delegate void OnPutFileCompletedHandler(object sender, TftpAsyncCompletedEventArgs e);

    /// <summary> Occurs when an asynchronous method call completes. </summary>
    public event OnPutFileCompletedHandler PutFileCompleted;

    /// <summary>
    /// Gets or sets an object that can be used to synchronize access to this component.
    /// </summary>
    [Description("Gets or sets an object that can be used to synchronize access to this component.")]
    public object SyncRoot {
      get { return obj.GetSyncRoot(); }
      set { obj.SetSyncRoot(value); }
    }

    #region Methods

    #region Class Fields

    private TftpClient obj;
    private object syncObj;
    private string rtk;
    private bool rtk_pass;
    private object uiContext;
    static bool IsAndroid;
    static Assembly UIAssembly;

    #endregion

    #region Methods

    /// <summary>
    /// NodeID, BuildInfo, MajorVersion and LicenseInfo are answered here without a licence check;
    /// every other string goes to the client after one.
    /// </summary>
    public string Config(string configurationString) {
      if (configurationString == "NodeID") { return NodeIdentity.GetNodeId(); }
      if (configurationString == "BuildInfo") { return "20.0.8131"; }
      if (configurationString == "MajorVersion") { return "20"; }
      if (configurationString == "LicenseInfo") {
        return LicenseManager.GetLicenseInfo(46, typeof(Tftp), rtk, "");
      }
      // This check-once guard is repeated at the start of every public method, so the licence is
      // checked on first use when no key was given to the constructor.
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }
      try {
        return obj.Configure(configurationString);
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    public void DoEvents() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        obj.ProcessEvents();
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    /// <summary>
    /// Retrieves file from the remote server.
    /// </summary>
    public void GetFile() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        obj.StartDownload();
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    /// <summary>
    /// Only one async call may run at a time; asyncMethodName is shared with PutFileAsync, so a
    /// pending download also blocks an upload.
    /// </summary>
    public Task GetFileAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      // Retrieves file from the remote server.

      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      // The name is set before the task starts and cleared in its finally block, so a later call
      // is accepted as soon as the transfer ends, even after a failure.
      asyncMethodName = "GetFileAsync";
      return Task.Run(() => {
        // Client failures are not thrown from the task; they reach the caller only as ErrorCode
        // and Description in GetFileCompleted, and both stay at their defaults on success.
        MailException asyncException = null;
        try {
          obj.StartDownload();
        } catch (MailException ex) {
          asyncException = ex;
        } finally {
          asyncMethodName = "";
          if (GetFileCompleted != null) {
            TftpAsyncCompletedEventArgs e = new TftpAsyncCompletedEventArgs();

            if (asyncException != null) {
              e._ErrorCode = asyncException.ErrorCode();
              e._Description = asyncException.GetDescription();
            }

            GetFileCompleted(this, e);
          }
        }
      });
    }

    /// <summary>
    /// Interrupts the current blocking operation, if any.
    /// </summary>
    public void Interrupt() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        obj.Interrupt();
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    /// <summary>
    /// Sends the file to the remote server.
    /// </summary>
    public void PutFile() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        obj.StartUpload();
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    /// <summary>
    /// Shares the single-call guard with GetFileAsync and reports failures through PutFileCompleted
    /// instead of the task.
    /// </summary>
    public Task PutFileAsync() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      // Sends the file to the remote server.

      if (asyncMethodName.Length > 0) {
        throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
      }
      asyncMethodName = "PutFileAsync";
      return Task.Run(() => {
        MailException asyncException = null;
        try {
          obj.StartUpload();
        } catch (MailException ex) {
          asyncException = ex;
        } finally {
          asyncMethodName = "";
          if (PutFileCompleted != null) {
            TftpAsyncCompletedEventArgs e = new TftpAsyncCompletedEventArgs();

            if (asyncException != null) {
              e._ErrorCode = asyncException.ErrorCode();
              e._Description = asyncException.GetDescription();
            }

            PutFileCompleted(this, e);
          }
        }
      });
    }

    /// <summary>
    /// Resets the component to its original state.
    /// </summary>
    public void Reset() {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        obj.Reset();
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    /// <summary>
    /// Sets or retrieves the user-space stream of bytes aggregated from received messages.
    /// </summary>
    public void SetDownloadStream(Stream downloadStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        // The stream is wrapped before it goes to the client, so the caller keeps the original
        // Stream object.
        obj.SetOutputStream(StreamAdapter.FromStream(downloadStream));
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    /// <summary>
    /// Sets the stream whose bytes are sent to the remote server.
    /// </summary>
    public void SetUploadStream(Stream uploadStream) {
      if (!rtk_pass) {
        DoLicenseCheck();
        rtk_pass = true;
      }

      try {
        obj.SetInputStream(StreamAdapter.FromStream(uploadStream));
      } catch (MailException ex) {
        throw new IPWorksTftpException(ex);
      }
    }

    #endregion

    #endregion

    #region Properties

    /// <summary>
    /// The current status of the component.
    /// </summary>
    [Category("TFTP")]
    [Description("The current status of the component.")]
    [DefaultValue(true)]
    public bool Idle {
      // Uploads may return before the connection closes, so callers wait on this value before
      // starting another transfer.
      get {
        try {
          return obj.IsIdle();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    /// <summary>
    /// The file on the local host to transfer the data to/from.
    /// </summary>
    [Category("TFTP")]
    [Description("The file on the local host to transfer the data to/from.")]
    [DefaultValue("")]
    public string LocalFile {
      get {
        try {
          return obj.GetLocalFilePath();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetLocalFilePath(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    /// <summary>
    /// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
    /// </summary>
    [Category("TFTP")]
    [Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
    [DefaultValue("")]
    public string LocalHost {
      get {
        try {
          return obj.GetLocalHost();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetLocalHost(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    [Category("TFTP")]
    [Description("The number of times to retry sending a failed packet before disconnecting.")]
    [DefaultValue(3)]
    public int MaxRetransmits {
      get {
        try {
          return obj.GetRetryCount();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetRetryCount(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    /// <summary>
    /// The file on the remote host.
    /// </summary>
    [Category("TFTP")]
    [Description("The file on the remote host.")]
    [DefaultValue("")]
    public string RemoteFile {
      get {
        try {
          return obj.GetRemoteFileName();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetRemoteFileName(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    /// <summary>
    /// Maximum time in seconds to wait for a reply packet from the server before retransmitting the last packet.
    /// </summary>
    [Category("TFTP")]
    [Description("Maximum time in seconds to wait for a reply packet from the server before retransmitting the last packet.")]
    [DefaultValue(5)]
    public int RetransmitTimeout {
      get {
        try {
          return obj.GetTimeout();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetTimeout(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    /// <summary>
    /// The UDP port where the remote TFTP server is listening.
    /// </summary>
    [Category("TFTP")]
    [Description("The UDP port where the remote TFTP server is listening.")]
    [DefaultValue(69)]
    public int TFTPPort {
      get {
        try {
          return obj.GetPort();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetPort(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    /// <summary>
    /// The address of the TFTP server to exchange files with.
    /// </summary>
    [Category("TFTP")]
    [Description("The address of the TFTP server to exchange files with.")]
    [DefaultValue("")]
    public string TFTPServer {
      get {
        try {
          return obj.GetRemoteHost();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetRemoteHost(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    /// <summary>
    /// A timeout for the component.
    /// </summary>
    [Category("TFTP")]
    [Description("A timeout for the component.")]
    [DefaultValue(60)]
    public int Timeout {
      get {
        try {
          return obj.GetOperationTimeout();
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
      set {
        try {
          obj.SetOperationTimeout(value);
        } catch (MailException ex) {
          throw new IPWorksTftpException(ex);
        }
      }
    }

    #endregion

    /// <summary>
    /// The static constructor is empty, so IsAndroid and UIAssembly keep their default values.
    /// </summary>
    static Tftp() {
    }
  }
}
