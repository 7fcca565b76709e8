/*
 * Wraps a MimeMessageBuilder, held in obj, as a designer-visible Component that builds and sends
 * HTML mail with a text body, attachments, inline images and directory queueing. Nearly every
 * property forwards to one getter or setter on obj and rethrows a MailException as
 * IPWorksHtmlmailerException. Operation methods first run a license check, which rtk_pass limits
 * to once per instance. The builder calls back into the Fire methods, which build event args,
 * stamp the builder's charset on them and keep handler exceptions from reaching the builder. The
 * Async variants run the same builder calls on the thread pool, allow one outstanding call at a
 * time through asyncMethodName, and report the outcome through matching Completed events.
 */
using System;
using System.ComponentModel;
using Asn1Codec;
using Support;
namespace nsoftware.IPWorks {
/// <summary>
/// Implementing IFileTransferEvents and ISslEvents lets the builder raise the Fire callbacks below.
/// The constructor hands this instance to the builder as its event target.
/// </summary>
public class Htmlmailer : Component, IFileTransferEvents, ISslEvents{
/// <summary>
/// Holds all message, connection and TLS state. It is created once in the constructor and disposed
/// in Dispose, and every property and method below dereferences it without a null check.
/// </summary>
private MimeMessageBuilder obj;
/// <summary>
/// Lock object passed to the builder at construction. SyncRoot reads and replaces the builder's
/// copy through obj rather than touching this field.
/// </summary>
private object syncObj;
/// <summary>
/// Runtime license key. It is filled by the constructor, by the RuntimeLicense setter, or lazily by
/// the RuntimeLicense getter.
/// </summary>
private string rtk;
/// <summary>
/// Becomes true once a license check has run, whatever its outcome, so each operation method calls
/// DoLicenseCheck at most once per instance.
/// </summary>
private bool rtk_pass;
private Object uiContext;
/// <summary>
/// The parameterless and context constructors pass an empty key, so no check runs at construction.
/// The check is deferred to the first operation method.
/// </summary>
public Htmlmailer() : this("") {}
/// <summary>
/// Stores the given context object and is otherwise the same as the parameterless constructor.
/// </summary>
public Htmlmailer(Object context) : this("") {
this.uiContext = context;
}
/// <summary>
/// Name of the Async method now in flight, or empty when none is. Every Async method refuses to
/// start while it is non-empty and clears it in its finally block.
/// </summary>
private String asyncMethodName = "";

/// <summary>
/// Creates the builder, writes an initial value for each message, connection and TLS setting, and
/// then validates a non-empty key right away.
/// </summary>
public Htmlmailer(String rtk) {
   try {
   syncObj = new object();
   // The builder receives this component as the target for its events, together with the shared
   // lock.
   obj = new MimeMessageBuilder(this, syncObj);
// This is the accessor that AuthMechanism reads and writes, so AuthMechanism starts at 0.
obj.SetRetryCount((int)0);
obj.SetBccAddresses("");
obj.SetCcAddresses("");
obj.SetReturnReceiptTo("");
obj.SetFromAddress("");
obj.SetImportance((int)0);
// ConnectTo is the call behind the MailServer setter, so this starts the server name as empty.
obj.ConnectTo("");
obj.SetSourceHtml("");
obj.SetMessageText("");
// Matches the ParseHTML default of true.
obj.SetOutputHtml((bool)true);
obj.SetPriority((int)0);
obj.SetDispositionNotificationTo("");
obj.SetReplyTo("");
obj.SetToAddresses("");
obj.SetSensitivity((int)0);
// Initial value for SSLStartMode, read back through that property as an HtmlmailerSSLStartModes
// member.
obj.SetSslMode((int)3);
obj.SetSubject("");
// Matches the Timeout default of 60.
obj.SetTimeoutCount((int)60);

} catch (MailException) {}
 // A MailException raised while writing defaults is swallowed, and any later defaults are skipped.
 // Construction still completes and the key step below still runs.
 if (rtk != null && rtk.Length > 0) {
  this.rtk = rtk;
  // rtk_pass is set after the check whatever its outcome, so operation methods never repeat it.
  DoLicenseCheck();
  rtk_pass = true;
 }
}
private void MyDispose() {
 obj.Dispose();
}
/// <summary>
/// Disposes the builder first. The finally makes base.Dispose run even if the builder's disposal
/// throws.
/// </summary>
protected override void Dispose(bool disposing) {
 try {
  MyDispose();
 } finally { base.Dispose(disposing); }
}
/// <summary>
/// Validates rtk through LicenseManager. A LicenseException is caught, its message goes to
/// ShowTrialDialog, and the method returns normally, so a failed validation never reaches the
/// caller as that exception.
/// </summary>
private void DoLicenseCheck() {
  try {
   LicenseManager.Validate(42, typeof(Htmlmailer), this.rtk);
  } catch (LicenseException e) {
   String t = "IPWorks 2020 (Htmlmailer)";
   String m = e.Message; 
   ShowTrialDialog(m, t);
   rtk_pass = true;
   return;
  }
}
private void ShowTrialDialog(String error, String title) {
}
[DefaultValue("")]
[Category("HTMLMailer")]
[Description("Runtime license key (derived automatically from the development license).")]
public string RuntimeLicense {
 // Returns a cached non-empty key unchanged. Otherwise it asks LicenseManager for one and caches
 // it in rtk, swallowing any exception. A null result is returned as an empty string.
 get {
  if (this.rtk != null && this.rtk.Length > 0)
   return this.rtk;
  try {
    int rlflags = 0;
    this.rtk = LicenseManager.GetRuntimeLicense(42, typeof(Htmlmailer), ref rlflags);
  } catch (System.Exception) { }
  if (this.rtk != null)
    return this.rtk;
  return "";
 }
 // A null or empty value leaves the key as it was. Assigning "-" first stores it and then replaces
 // it with null, so the next getter call queries LicenseManager again.
 set {
  if (value != null && value.Length > 0)
   rtk = value;
  if (value == "-")
   rtk = null;
 }
}
[Description("Information about the component. Click to visit the product web page.")]
[DefaultValue("IPWorks 2020 - www.nsoftware.example")]
public string About {
 // Returns a fixed build string. The setter discards whatever is assigned.
 get { return "IPWorks 2020 [Build 8131]"; }
 set { }
}

#region Event Dispatcher
[Description("Fired to indicate changes in connection state.")]
public event OnConnectionStatusHandler OnConnectionStatus;
/// <summary>
/// Called by the builder and does nothing when no handler is attached. Each Fire method copies the
/// builder's current charset into the args. Any handler exception becomes a MailException with code
/// -1, which is raised through OnError by ReportEventError and then passed to obj.ReportError. The
/// exception therefore never unwinds into the builder's own code.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
  if (OnConnectionStatus != null) {
  HtmlmailerConnectionStatusEventArgs e = new HtmlmailerConnectionStatusEventArgs();
  e.Charset = obj.GetCharset();
  e._ConnectionEvent = connectionEvent;
  e._StatusCode = statusCode;
  e._Description = description;

  try {
   OnConnectionStatus(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: " + ex.Message);
   ReportEventError(ipwex);
   obj.ReportError(ipwex);
  }
 }
}
[Description("Fired when the message text completes transferring.")]
public event OnEndTransferHandler OnEndTransfer;
/// <summary>
/// Same shape as FireConnectionStatus; the direction value is forwarded unchanged.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireEndTransfer(int direction) {
  if (OnEndTransfer != null) {
  HtmlmailerEndTransferEventArgs e = new HtmlmailerEndTransferEventArgs();
  e.Charset = obj.GetCharset();
  e._Direction = direction;

  try {
   OnEndTransfer(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: " + ex.Message);
   ReportEventError(ipwex);
   obj.ReportError(ipwex);
  }
 }
}
[Description("Information about errors during data delivery.")]
public event OnErrorHandler OnError;
/// <summary>
/// Unlike the other Fire methods, a handler exception here goes only to obj.ReportError. Going
/// through ReportEventError would invoke this same OnError handler a second time.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireError(int errorCode, string description) {
  if (OnError != null) {
  HtmlmailerErrorEventArgs e = new HtmlmailerErrorEventArgs();
  e.Charset = obj.GetCharset();
  e._ErrorCode = errorCode;
  e._Description = description;

  try {
   OnError(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + ex.Message);
   obj.ReportError(ipwex);
  }
 }
}
[Description("Traces the commands sent to the mail server, and the respective replies.")]
public event OnPITrailHandler OnPITrail;
/// <summary>
/// Carries each protocol line and its direction to OnPITrail, with the same error handling as
/// FireConnectionStatus.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FirePITrail(int direction, string message) {
  if (OnPITrail != null) {
  HtmlmailerPITrailEventArgs e = new HtmlmailerPITrailEventArgs();
  e.Charset = obj.GetCharset();
  e._Direction = direction;
  e._Message = message;

  try {
   OnPITrail(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the PITrail event handler: " + ex.Message);
   ReportEventError(ipwex);
   obj.ReportError(ipwex);
  }
 }
}
[Description("Fired after the server presents its certificate to the client.")]
public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
/// <summary>
/// accept is a one-element in/out slot. Its value seeds e._Accept, and the value after the handler
/// runs is copied back so the builder sees the handler's decision. With no handler attached the
/// slot is left untouched.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
  if (OnSSLServerAuthentication != null) {
  HtmlmailerSSLServerAuthenticationEventArgs e = new HtmlmailerSSLServerAuthenticationEventArgs();
  e.Charset = obj.GetCharset();
  e._CertEncodedB = certEncoded;
  e._CertSubject = certSubject;
  e._CertIssuer = certIssuer;
  e._Status = status;
  e._Accept = accept[0];

  try {
   OnSSLServerAuthentication(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: " + ex.Message);
   ReportEventError(ipwex);
   obj.ReportError(ipwex);
  }
  // This sits after the catch, so a handler that changed acceptance before throwing still has its
  // choice passed back.
  accept[0] = e._Accept;
 }
}
[Description("Shows the progress of the secure connection.")]
public event OnSSLStatusHandler OnSSLStatus;
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireSSLStatus(string message) {
  if (OnSSLStatus != null) {
  HtmlmailerSSLStatusEventArgs e = new HtmlmailerSSLStatusEventArgs();
  e.Charset = obj.GetCharset();
  e._Message = message;

  try {
   OnSSLStatus(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: " + ex.Message);
   ReportEventError(ipwex);
   obj.ReportError(ipwex);
  }
 }
}
[Description("Fired when the message text starts transferring.")]
public event OnStartTransferHandler OnStartTransfer;
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireStartTransfer(int direction) {
  if (OnStartTransfer != null) {
  HtmlmailerStartTransferEventArgs e = new HtmlmailerStartTransferEventArgs();
  e.Charset = obj.GetCharset();
  e._Direction = direction;

  try {
   OnStartTransfer(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: " + ex.Message);
   ReportEventError(ipwex);
   obj.ReportError(ipwex);
  }
 }
}
[Description("Fired while the message text gets transferred to MailServer .")]
public event OnTransferHandler OnTransfer;
[EditorBrowsable(EditorBrowsableState.Never)]
public void FireTransfer(int direction, long bytesTransferred, int percentDone) {
  if (OnTransfer != null) {
  HtmlmailerTransferEventArgs e = new HtmlmailerTransferEventArgs();
  e.Charset = obj.GetCharset();
  e._Direction = direction;
  e._BytesTransferred = bytesTransferred;
  e._PercentDone = percentDone;

  try {
   OnTransfer(this, e);
  }catch (Exception ex) {
   MailException ipwex = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: " + ex.Message);
   ReportEventError(ipwex);
   obj.ReportError(ipwex);
  }
 }
}
#endregion

/// <summary>
/// Raises OnError directly with the wrapped exception's code and description. These args get no
/// charset. An exception thrown by this OnError call is not caught here and leaves the Fire method
/// that called it.
/// </summary>
private void ReportEventError(MailException ce) {
 if (OnError != null) {
  HtmlmailerErrorEventArgs e = new HtmlmailerErrorEventArgs();
  e._ErrorCode = ce.ErrorCode();
  e._Description = ce.GetDescription();

  OnError(this, e);
 }
}
/// <summary>
/// Completion events for the Async methods. Each one fires on the thread-pool thread that ran the
/// operation, after asyncMethodName has been cleared.
/// </summary>
public event OnAddAttachmentCompletedHandler AddAttachmentCompleted;
public event OnConnectCompletedHandler ConnectCompleted;
public event OnDisconnectCompletedHandler DisconnectCompleted;
public event OnProcessQueueCompletedHandler ProcessQueueCompleted;
public event OnQueueCompletedHandler QueueCompleted;
public event OnSendCompletedHandler SendCompleted;
public event OnSetMessageHTMLStreamCompletedHandler SetMessageHTMLStreamCompleted;
[Description("Gets or sets an object that can be used to synchronize access to this component.")]
public object SyncRoot {
 get { return obj.GetSyncRoot(); }
 set { obj.SetSyncRoot(value); }
}
[Category("HTMLMailer")]
[Description("The paths of files to attach to the message.")]
public FileAttachmentList Attachments {
 // Every read wraps the builder's current attachment collection in a new FileAttachmentList. Like
 // every property below, a MailException from the builder is rethrown as an
 // IPWorksHtmlmailerException built from it.
 get {
  try {
   return new FileAttachmentList(obj.GetAttachments(), false);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(HtmlmailerAuthMechanisms.amUserPassword)]
[Description("Used when connecting to the mail server.")]
public HtmlmailerAuthMechanisms AuthMechanism {
 // Stored as an int through the builder's RetryCount accessor and cast back on read. An int with
 // no matching enum member comes back as that raw value, because enum casts do not check.
 get {
  try {
   return (HtmlmailerAuthMechanisms) obj.GetRetryCount();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetRetryCount((int) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("A comma separated list of addresses for blind carbon copies (optional).")]
public string BCc {
 get {
  try {
   return obj.GetBccAddresses();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetBccAddresses(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("A comma separated list of addresses for carbon copies (optional).")]
public string Cc {
 get {
  try {
   return obj.GetCcAddresses();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetCcAddresses(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("Used to send additional commands directly to the server.")]
public string Command {
 // Reading always yields an empty string. Each assignment sends the value to the server at once
 // through SendRawCommand and is not stored.
 get {
  try {
   return "";
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SendRawCommand(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(false)]
[Description("Shows whether the component is connected.")]
public bool Connected {
 get {
  try {
   return obj.IsConnected2();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 // The assigned value goes to ConnectInternal rather than being stored, so assigning makes the
 // builder do work, not just change a flag.
 set {
  try {
   obj.ConnectInternal((bool) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("Email address to which to send a delivery notification.")]
public string DeliveryNotificationTo {
 get {
  try {
   return obj.GetReturnReceiptTo();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetReturnReceiptTo(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[Description("A set of properties related to firewall access.")]
public Firewall Firewall {
 // null maps to null in both directions. A non-null value is wrapped in a new Firewall on each
 // read and unwrapped to the builder's FirewallSettings on each write.
 get {
  try {
   FirewallSettings _ret = obj.GetFirewall();
   return _ret != null ? new Firewall(_ret) : null;
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetFirewall(value != null ? value.Unwrap() : null);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}

/// <summary>
/// Follows the component-model ShouldSerialize convention: the designer persists Firewall only when
/// one is set.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeFirewall() {
 return this.Firewall != null;
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The email address of the sender (required).")]
public string From {
 get {
  try {
   return obj.GetFromAddress();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetFromAddress(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The path to a local HTML file.")]
public string HTMLFile {
 get {
  try {
   return obj.GetSourceFilePath();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetSourceFilePath(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(true)]
[Description("The current status of the component.")]
public bool Idle {
 get {
  try {
   return obj.IsIdle();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[Description("The embedded images in the HTML message.")]
public HTMLImageList Images {
 // Every read wraps the builder's inline-image collection in a new HTMLImageList.
 get {
  try {
   return new HTMLImageList(obj.GetInlineImages(), false);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(HtmlmailerImportances.miUnspecified)]
[Description("Importance of the mail message (optional).")]
public HtmlmailerImportances Importance {
 get {
  try {
   return (HtmlmailerImportances) obj.GetImportance();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetImportance((int) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The last reply from the server.")]
public string LastReply {
 get {
  try {
   return obj.GetResponse();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
public string LocalHost {
 get {
  try {
   return obj.GetLocalHost();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetLocalHost(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(25)]
[Description("The server port for SMTP (default 25).")]
public int MailPort {
 get {
  try {
   // Read through GetPort7 and written through SetPort6. The int is passed along without any range
   // check at this level.
   return obj.GetPort7();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetPort6((int) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The name or address of a mail server (mail relay).")]
public string MailServer {
 get {
  try {
   return obj.GetHostName();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  // Assignment goes through ConnectTo, the same call the constructor makes with an empty string.
  try {
   obj.ConnectTo((string) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("*")]
[Description("Date of the mail message (optional).")]
public string MessageDate {
 get {
  try {
   return obj.GetDateHeader();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetDateHeader(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The HTML version of the message.")]
public string MessageHTML {
 // Reads and writes go through different builder accessors, GetPlainText and SetSourceHtml, so a
 // read need not return the exact string just assigned.
 get {
  try {
   return obj.GetPlainText();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetSourceHtml(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("*")]
[Description("The Message Identifier for the message.")]
public string MessageId {
 get {
  try {
   return obj.GetMessageId();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetMessageId(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[Description("The collection of recipients of the message.")]
public MessageRecipientList MessageRecipients {
 get {
  try {
   return new MessageRecipientList(obj.GetRecipients(), false);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The plain text version of the message.")]
public string MessageText {
 get {
  try {
   return obj.GetMessageText();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetMessageText(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("An RFC 822 compliant string consisting of extra headers.")]
public string OtherHeaders {
 get {
  try {
   return obj.GetOtherHeaders();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetOtherHeaders(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(true)]
[Description("Controls the behavior of the MessageHTML property.")]
public bool ParseHTML {
 // Backed by the builder's OutputHtml flag, which the constructor sets to true.
 get {
  try {
   return obj.GetOutputHtml();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetOutputHtml((bool) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("A password for logon to the MailServer .")]
public string Password {
 get {
  try {
   return obj.GetPassword();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetPassword(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(HtmlmailerPriorities.epUnspecified)]
[Description("Priority of the mail message (optional).")]
public HtmlmailerPriorities Priority {
 get {
  try {
   return (HtmlmailerPriorities) obj.GetPriority();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetPriority((int) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("Email address to send a read receipt to.")]
public string ReadReceiptTo {
 get {
  try {
   return obj.GetDispositionNotificationTo();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetDispositionNotificationTo(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("A mail address to which to reply (optional).")]
public string ReplyTo {
 get {
  try {
   return obj.GetReplyTo();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetReplyTo(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("A comma separated list of addresses for destinations (required).")]
public string SendTo {
 get {
  try {
   return obj.GetToAddresses();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetToAddresses(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(HtmlmailerSensitivities.esUnspecified)]
[Description("Sensitivity of the mail message (optional).")]
public HtmlmailerSensitivities Sensitivity {
 get {
  try {
   return (HtmlmailerSensitivities) obj.GetSensitivity();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetSensitivity((int) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
public Certificate SSLAcceptServerCert {
 get {
  try {
   // Each read wraps the builder's Certificate2 in a new Certificate, or returns null for null. A
   // write unwraps the value back, and null clears it.
   Certificate2 _ret = obj.GetSslCertificate();
   return _ret != null ? new Certificate(_ret) : null;
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetSslCertificate(value != null ? value.Unwrap() : null);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}

[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLAcceptServerCert() {
 return SSLAcceptServerCert != null;
}
[Category("HTMLMailer")]
[Description("The certificate to be used during SSL negotiation.")]
public Certificate SSLCert {
 get {
  try {
   // Kept in the builder under its State accessor, with the same null mapping as
   // SSLAcceptServerCert.
   Certificate2 _ret = obj.GetState();
   return _ret != null ? new Certificate(_ret) : null;
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetState(value != null ? value.Unwrap() : null);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}

[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLCert() {
 return SSLCert != null;
}
[Category("HTMLMailer")]
[DefaultValue(false)]
[Description("Whether TLS/SSL is enabled.")]
public bool SSLEnabled {
 get {
  try {
   return obj.IsSslEnabled();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetSslEnabled((bool) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[Description("The server certificate for the last established connection.")]
public Certificate SSLServerCert {
 get {
  try {
   Certificate2 _ret = obj.GetServerCertificate();
   return _ret != null ? new Certificate(_ret) : null;
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}

/// <summary>
/// Always false: this certificate comes from the last connection and has no setter, so the designer
/// never persists it.
/// </summary>
[EditorBrowsable(EditorBrowsableState.Never)]
private bool ShouldSerializeSSLServerCert() {
 return false;
}
[Category("HTMLMailer")]
[DefaultValue(HtmlmailerSSLStartModes.sslNone)]
[Description("Determines how the component starts the SSL negotiation.")]
public HtmlmailerSSLStartModes SSLStartMode {
 get {
  try {
   return (HtmlmailerSSLStartModes) obj.GetSslMode();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetSslMode((int) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("The subject of the mail message (optional).")]
public string Subject {
 get {
  try {
   return obj.GetSubject();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetSubject((string) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue(60)]
[Description("A timeout for the component.")]
public int Timeout {
 get {
  try {
   return obj.GetTimeoutCount();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetTimeoutCount((int) value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}
[Category("HTMLMailer")]
[DefaultValue("")]
[Description("A user identifier to login as in the MailServer .")]
public string User {
 get {
  try {
   return obj.GetUserName8();
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
 set {
  try {
   obj.SetUserName7(value);
  }
  catch (MailException _ex) {
   throw new IPWorksHtmlmailerException(_ex);
  }
 }
}

/// <summary>
/// Like every operation method, this runs the license check once per instance before forwarding to
/// the builder and converting any MailException.
/// </summary>
public void AddAttachment(string fileName) {

 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.AddAttachment(fileName);
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

/// <summary>
/// A second Async call of any kind while one is in flight throws InvalidOperationException on the
/// calling thread, before any work is queued. The license check also runs on the calling thread.
/// Inside Task.Run a MailException is caught and reported through AddAttachmentCompleted, so the
/// returned Task completes normally even on failure. Exceptions of any other type still fault the
/// Task.
/// </summary>
public System.Threading.Tasks.Task AddAttachmentAsync(string fileName) {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 if (asyncMethodName.Length > 0) {
   throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
 }
 asyncMethodName = "AddAttachmentAsync";
 return System.Threading.Tasks.Task.Run(() => {
   MailException _ex = null;
   try {
    obj.AddAttachment(fileName);
    return;
   }
   catch (MailException _e) {
     _ex = _e;
   }
   finally {
   // Cleared before the completion event fires, so a handler may start the next Async call. An
   // exception thrown by that handler faults the returned Task.
   asyncMethodName = "";

   if (AddAttachmentCompleted != null) {
     HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
     if (_ex != null) {
       e._ErrorCode = _ex.ErrorCode();
       e._Description = _ex.GetDescription();
     }
     AddAttachmentCompleted(this, e);
   }
   }
 }
 );

}


/// <summary>
/// NodeID, BuildInfo, MajorVersion and LicenseInfo are answered here without a license check. Any
/// other string is passed to the builder's Configure, and its result is returned. LicenseInfo
/// passes rtk, which is still null if no key was given and the RuntimeLicense getter has not run.
/// </summary>
public string Config(string configurationString) {
 if (configurationString == "NodeID") {
  return NodeIdentity.GetNodeId();
 }
 if (configurationString == "BuildInfo") {
  return "20.0.8131";
 }
 if (configurationString == "MajorVersion") {
  return "20";
 }
 if (configurationString == "LicenseInfo") {
  return LicenseManager.GetLicenseInfo(42, typeof(Htmlmailer), this.rtk, "");
 }
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }

 try {
  return obj.Configure(configurationString);
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

public void Connect() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.Connect();
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

/// <summary>
/// Same guard and completion handling as AddAttachmentAsync, with ConnectCompleted as the event.
/// </summary>
public System.Threading.Tasks.Task ConnectAsync() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 if (asyncMethodName.Length > 0) {
   throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
 }
 asyncMethodName = "ConnectAsync";
 return System.Threading.Tasks.Task.Run(() => {
   MailException _ex = null;
   try {
    obj.Connect();
    return;
   }
   catch (MailException _e) {
     _ex = _e;
   }
   finally {
   asyncMethodName = "";

   if (ConnectCompleted != null) {
     HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
     if (_ex != null) {
       e._ErrorCode = _ex.ErrorCode();
       e._Description = _ex.GetDescription();
     }
     ConnectCompleted(this, e);
   }
   }
 }
 );

}


public void Disconnect() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.Disconnect();
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

/// <summary>
/// Same guard and completion handling as AddAttachmentAsync, with DisconnectCompleted as the event.
/// </summary>
public System.Threading.Tasks.Task DisconnectAsync() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 if (asyncMethodName.Length > 0) {
   throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
 }
 asyncMethodName = "DisconnectAsync";
 return System.Threading.Tasks.Task.Run(() => {
   MailException _ex = null;
   try {
    obj.Disconnect();
    return;
   }
   catch (MailException _e) {
     _ex = _e;
   }
   finally {
   asyncMethodName = "";

   if (DisconnectCompleted != null) {
     HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
     if (_ex != null) {
       e._ErrorCode = _ex.ErrorCode();
       e._Description = _ex.GetDescription();
     }
     DisconnectCompleted(this, e);
   }
   }
 }
 );

}


/// <summary>
/// Forwards to the builder's WaitBriefly, after the one-time license check.
/// </summary>
public void DoEvents() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.WaitBriefly();
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}


public void Interrupt() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.Interrupt();
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

/// <summary>
/// Hands the directory to the builder's SendQueuedFiles. Queue takes a directory of the same kind
/// for EnqueueMessage.
/// </summary>
public void ProcessQueue(string queueDir) {

 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.SendQueuedFiles(queueDir);
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

/// <summary>
/// Same guard and completion handling as AddAttachmentAsync, with ProcessQueueCompleted as the
/// event.
/// </summary>
public System.Threading.Tasks.Task ProcessQueueAsync(string queueDir) {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 if (asyncMethodName.Length > 0) {
   throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
 }
 asyncMethodName = "ProcessQueueAsync";
 return System.Threading.Tasks.Task.Run(() => {
   MailException _ex = null;
   try {
    obj.SendQueuedFiles(queueDir);
    return;
   }
   catch (MailException _e) {
     _ex = _e;
   }
   finally {
   asyncMethodName = "";

   if (ProcessQueueCompleted != null) {
     HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
     if (_ex != null) {
       e._ErrorCode = _ex.ErrorCode();
       e._Description = _ex.GetDescription();
     }
     ProcessQueueCompleted(this, e);
   }
   }
 }
 );

}


/// <summary>
/// Returns the string produced by the builder's EnqueueMessage for this message.
/// </summary>
public string Queue(string queueDir) {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  return obj.EnqueueMessage(queueDir);
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

/// <summary>
/// Unlike the other Async methods, this returns a value. The result is the builder's string on
/// success, or null when a MailException was caught and reported through QueueCompleted, so a
/// caller sees failure as null rather than a faulted Task.
/// </summary>
public System.Threading.Tasks.Task<string> QueueAsync(string queueDir) {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 if (asyncMethodName.Length > 0) {
   throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
 }
 asyncMethodName = "QueueAsync";
 return System.Threading.Tasks.Task.Run(() => {
   MailException _ex = null;
   string ret_val = null;
   try {
    ret_val = obj.EnqueueMessage(queueDir);
    return ret_val;
   }
   catch (MailException _e) {
     _ex = _e;
   }
   finally {
   asyncMethodName = "";

   if (QueueCompleted != null) {
     HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
     if (_ex != null) {
       e._ErrorCode = _ex.ErrorCode();
       e._Description = _ex.GetDescription();
     }
     QueueCompleted(this, e);
   }
   }
   // Reached only after a caught MailException, because the successful path returns from inside
   // the try. ret_val is still null at that point.
   return ret_val;
 }
 );

}


public void Reset() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.Reset();
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}


/// <summary>
/// Forwards to ResetSession5, a different builder call from the Reset that the Reset method uses.
/// </summary>
public void ResetHeaders() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.ResetSession5();
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}


public void Send() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 try {
  obj.Send();
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}

/// <summary>
/// Same guard and completion handling as AddAttachmentAsync, with SendCompleted as the event.
/// </summary>
public System.Threading.Tasks.Task SendAsync() {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 if (asyncMethodName.Length > 0) {
   throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
 }
 asyncMethodName = "SendAsync";
 return System.Threading.Tasks.Task.Run(() => {
   MailException _ex = null;
   try {
    obj.Send();
    return;
   }
   catch (MailException _e) {
     _ex = _e;
   }
   finally {
   asyncMethodName = "";

   if (SendCompleted != null) {
     HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
     if (_ex != null) {
       e._ErrorCode = _ex.ErrorCode();
       e._Description = _ex.GetDescription();
     }
     SendCompleted(this, e);
   }
   }
 }
 );

}

/// <summary>
/// Adapts the .NET stream with StreamAdapter.FromStream before passing it to the builder's
/// SetInputStream.
/// </summary>
public void SetMessageHTMLStream(System.IO.Stream messageStream) {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }

 try {
  obj.SetInputStream(StreamAdapter.FromStream(messageStream));
 }
 catch (MailException _ex) {
  throw new IPWorksHtmlmailerException(_ex);
 }
}
 /// <summary>
 /// The stream is adapted on the worker thread. messageStream should therefore stay open until the
 /// returned Task finishes or SetMessageHTMLStreamCompleted fires.
 /// </summary>
 public System.Threading.Tasks.Task SetMessageHTMLStreamAsync(System.IO.Stream messageStream) {
 if (!rtk_pass) {
  DoLicenseCheck();
  rtk_pass = true;
 }
 if (asyncMethodName.Length > 0) {
   throw new System.InvalidOperationException("The previous call to '"+asyncMethodName+"' has not yet completed.");
 }
 asyncMethodName = "SetMessageHTMLStreamAsync";
 return System.Threading.Tasks.Task.Run(() => {
   MailException _ex = null;
   try {
    obj.SetInputStream(StreamAdapter.FromStream(messageStream));
    return;
   }
   catch (MailException _e) {
     _ex = _e;
   }
   finally {
   asyncMethodName = "";

   if (SetMessageHTMLStreamCompleted != null) {
     HtmlmailerAsyncCompletedEventArgs e = new HtmlmailerAsyncCompletedEventArgs();
     if (_ex != null) {
       e._ErrorCode = _ex.ErrorCode();
       e._Description = _ex.GetDescription();
     }
     SetMessageHTMLStreamCompleted(this, e);
   }
   }
 }
 );

}

   /// <summary>
   /// Handler signatures for the events above. All completion events share
   /// HtmlmailerAsyncCompletedEventArgs, and each of the other events has its own args type.
   /// </summary>
   public delegate void OnAddAttachmentCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
   public delegate void OnConnectCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
   public delegate void OnConnectionStatusHandler(object sender, HtmlmailerConnectionStatusEventArgs e);
   public delegate void OnDisconnectCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
   public delegate void OnEndTransferHandler(object sender, HtmlmailerEndTransferEventArgs e);
   public delegate void OnErrorHandler(object sender, HtmlmailerErrorEventArgs e);
   public delegate void OnPITrailHandler(object sender, HtmlmailerPITrailEventArgs e);
   public delegate void OnProcessQueueCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
   public delegate void OnQueueCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
   public delegate void OnSSLServerAuthenticationHandler(object sender, HtmlmailerSSLServerAuthenticationEventArgs e);
   public delegate void OnSSLStatusHandler(object sender, HtmlmailerSSLStatusEventArgs e);
   public delegate void OnSendCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
   public delegate void OnSetMessageHTMLStreamCompletedHandler(object sender, HtmlmailerAsyncCompletedEventArgs e);
   public delegate void OnStartTransferHandler(object sender, HtmlmailerStartTransferEventArgs e);
   public delegate void OnTransferHandler(object sender, HtmlmailerTransferEventArgs e);
}
}
