using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.ComponentModel.Design;
using System.IO;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Security.Permissions;
using System.Threading;
using System.Threading.Tasks;


using Asn1Codec;
using Support;


namespace nsoftware.IPWorks {
	/// <summary>
	///   The Filemailer component is for sending messages via SMTP.
	/// </summary>
	///   
	/// <remarks>
	///   The Filemailer component is for sending messages via SMTP.
	///   <para> Overview </para>
	///   <para> The Filemailer component provides a straightforward way for you to send email using SMTP. You can send multiple attachments along with your text message. </para>
	///   <para> Filemailer lets you queue messages for later transmission. Use Queue instead of Send to store a message in a queue directory. Later, call ProcessQueue to send the queued messages. </para>
	///   <para> SSL </para>
	///   <para> TLS/SSL is supported through the use of the SSLEnabled and SSLStartMode properties.  </para>
	///   <para> Multiple Recipients and HTML formatted Email.  </para>
	///   <para> Multiple recipients can be set using the SendTo property as a comma delimited list of addresses. To send an HTML formatted message, include the Content-Type header in OtherHeaders (i.e. Content-Type: text/html).   </para>
	///   <para> Other Headers </para>
	///   <para> The OtherHeaders property is provided to send custom headers with your email message.  </para>
	/// </remarks>
	#pragma warning disable 1591
	public class Filemailer : System.ComponentModel.Component, ITransferStatusEvents, ISslEvents {
		#pragma warning restore 1591

		public delegate void OnAddAttachmentCompletedHandler(object sender, FilemailerAsyncCompletedEventArgs e);
		public delegate void OnConnectCompletedHandler(object sender, FilemailerAsyncCompletedEventArgs e);
		public delegate void OnConnectionStatusHandler(object sender, FilemailerConnectionStatusEventArgs e);
		public delegate void OnDisconnectCompletedHandler(object sender, FilemailerAsyncCompletedEventArgs e);
		public delegate void OnEndTransferHandler(object sender, FilemailerEndTransferEventArgs e);
		public delegate void OnErrorHandler(object sender, FilemailerErrorEventArgs e);
		public delegate void OnPITrailHandler(object sender, FilemailerPITrailEventArgs e);
		public delegate void OnProcessQueueCompletedHandler(object sender, FilemailerAsyncCompletedEventArgs e);
		public delegate void OnQueueCompletedHandler(object sender, FilemailerAsyncCompletedEventArgs e);
		public delegate void OnSSLServerAuthenticationHandler(object sender, FilemailerSSLServerAuthenticationEventArgs e);
		public delegate void OnSSLStatusHandler(object sender, FilemailerSSLStatusEventArgs e);
		public delegate void OnSendCompletedHandler(object sender, FilemailerAsyncCompletedEventArgs e);
		public delegate void OnSetMessageStreamCompletedHandler(object sender, FilemailerAsyncCompletedEventArgs e);
		public delegate void OnStartTransferHandler(object sender, FilemailerStartTransferEventArgs e);
		public delegate void OnTransferHandler(object sender, FilemailerTransferEventArgs e);


		#region Public Properties

		/// <summary>
		/// The paths of files to attach to the message.
		/// </summary>
		///   
		/// <remarks>
		/// Use this property to configure and apply attachments to a message.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The paths of files to attach to the message.")]
		public FileAttachmentList Attachments {
			// Each read builds a new wrapper around the inner object's attachment list, so keeping
			// the returned list does not capture a snapshot.
			get {
				try {
					return new FileAttachmentList(this.obj.GetAttachments(),false);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Used when connecting to the mail server.
		/// </summary>
		///   
		/// <remarks>
		/// This property determines the type of authentication to use when connecting to the mail server.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Used when connecting to the mail server.")]
		[DefaultValue(FilemailerAuthMechanisms.amUserPassword)]
		public FilemailerAuthMechanisms AuthMechanism {
			get {
				try {
					return (FilemailerAuthMechanisms) this.obj.GetRetryCount();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetRetryCount(((Int32) value));
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A comma separated list of addresses for blind carbon copies (optional).
		/// </summary>
		///   
		/// <remarks>
		/// A comma separated list of addresses for blind carbon copies (optional).
		/// </remarks>
		[Category("FileMailer")]
		[Description("A comma separated list of addresses for blind carbon copies (optional).")]
		[DefaultValue("")]
		public string BCc {
			get {
				try {
					return this.obj.GetBccAddresses();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetBccAddresses(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A comma separated list of addresses for carbon copies (optional).
		/// </summary>
		///   
		/// <remarks>
		/// A comma separated list of addresses for carbon copies (optional).
		/// </remarks>
		[Category("FileMailer")]
		[Description("A comma separated list of addresses for carbon copies (optional).")]
		[DefaultValue("")]
		public string Cc {
			get {
				try {
					return this.obj.GetCcAddresses();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetCcAddresses(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Used to send additional commands directly to the server.
		/// </summary>
		///   
		/// <remarks>
		/// This property is used to send commands directly to the server when raw protocol messages need to be sent to the server.
		///  For example, additional SMTP commands may be sent using this property.
		///  </remarks>
		[Category("FileMailer")]
		[Description("Used to send additional commands directly to the server.")]
		[DefaultValue("")]
		public string Command {
			// The getter always returns an empty string. Only the setter acts, and it sends the
			// given text to the server immediately instead of storing it.
			get {
				try {
					return "";
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SendRawCommand(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Shows whether the component is connected.
		/// </summary>
		///   
		/// <remarks>
		/// Shows whether this component is connected.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Shows whether the component is connected.")]
		[DefaultValue(false)]
		public bool Connected {
			get {
				try {
					return this.obj.IsConnected2();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			// Assigning this property asks the inner object to act on the connection rather than
			// just recording a flag. The getter reports the live state.
			set { 
				try {
					this.obj.ConnectInternal(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Email address to which to send a delivery notification.
		/// </summary>
		///   
		/// <remarks>
		/// Use this property to specify whether this message should have a delivery notification.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Email address to which to send a delivery notification.")]
		[DefaultValue("")]
		public string DeliveryNotificationTo {
			get {
				try {
					return this.obj.GetReturnReceiptTo();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetReturnReceiptTo(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A set of properties related to firewall access.
		/// </summary>
		[Category("FileMailer")]
		[Description("A set of properties related to firewall access.")]
		public Firewall Firewall {
			get {
				try {
					FirewallSettings retVal__ = this.obj.GetFirewall();
					// A null from the inner object stays null and is not wrapped.
					return retVal__ != null ? new Firewall(retVal__) : null;
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			set {
				try {
					// Assigning null passes null through to clear the setting.
					this.obj.SetFirewall(value != null ? value.Unwrap() : null);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeFirewall() { return this.Firewall != null; }

		/// <summary>
		/// The email address of the sender (required).
		/// </summary>
		///   
		/// <remarks>
		/// The email address of the sender as it should appear in the message. Remember to enclose the display name
		/// in double-quotes if it contains characters that must be quoted according to RFC 822.
		///  
		/// </remarks>
		[Category("FileMailer")]
		[Description("The email address of the sender (required).")]
		[DefaultValue("")]
		public string From {
			get {
				try {
					return this.obj.GetFromAddress();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetFromAddress(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The current status of the component.
		/// </summary>
		///   
		/// <remarks>
		/// This property allows the developer to determine the status of the component.
		///  
		/// This property is read-only.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The current status of the component.")]
		[DefaultValue(true)]
		public bool Idle {
			get {
				try {
					return this.obj.IsIdle();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Importance of the mail message (optional).
		/// </summary>
		///   
		/// <remarks>
		/// Set this property to indicate the importance of this mail message. If not set, no importance will be specified in the
		///  message.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Importance of the mail message (optional).")]
		[DefaultValue(FilemailerImportances.miUnspecified)]
		public FilemailerImportances Importance {
			get {
				try {
					return (FilemailerImportances) this.obj.GetImportance();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetImportance(((Int32) value));
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The last reply from the server.
		/// </summary>
		///   
		/// <remarks>
		/// This property contains the last reply from the server as read by the component.
		///  
		/// This property is read-only.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The last reply from the server.")]
		[DefaultValue("")]
		public string LastReply {
			get {
				try {
					return this.obj.GetResponse();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The name of the local host or user-assigned IP interface through which connections are initiated or accepted.
		/// </summary>
		///   
		/// <remarks>
		/// This property includes the name or IP address of a local network interface to be used with the component. You can set this property
		/// to the name of a local network interface through which connections should be made. Setting this property is not required.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
		[DefaultValue("")]
		public string LocalHost {
			get {
				try {
					return this.obj.GetLocalHost();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetLocalHost(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The server port for SMTP (default 25).
		/// </summary>
		///   
		/// <remarks>
		/// This property contains the server port.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The server port for SMTP (default 25).")]
		[DefaultValue(25)]
		public int MailPort {
			get {
				try {
					return this.obj.GetPort7();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetPort6(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The name or address of a mail server (mail relay).
		/// </summary>
		///   
		/// <remarks>
		/// This property, which must be set before sending a message, contains the name or address of a mail server.
		///  
		/// </remarks>
		[Category("FileMailer")]
		[Description("The name or address of a mail server (mail relay).")]
		[DefaultValue("")]
		public string MailServer {
			get {
				try {
					return this.obj.GetHostName();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.ConnectTo(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Date of the mail message (optional).
		/// </summary>
		///   
		/// <remarks>
		/// Set this property to the date of the message as an RFC 822 compliant date string.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Date of the mail message (optional).")]
		[DefaultValue("*")]
		public string MessageDate {
			get {
				try {
					return this.obj.GetDateHeader();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetDateHeader(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The Message Identifier for the message.
		/// </summary>
		///   
		/// <remarks>
		/// Specify a unique value for this property for each message created.
		///  
		/// </remarks>
		[Category("FileMailer")]
		[Description("The Message Identifier for the message.")]
		[DefaultValue("*")]
		public string MessageId {
			get {
				try {
					return this.obj.GetMessageId();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetMessageId(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The collection of recipients of the message.
		/// </summary>
		///   
		/// <remarks>
		/// Use this property to configure and apply recipients to a message.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The collection of recipients of the message.")]
		public MessageRecipientList MessageRecipients {
			// Each read builds a new wrapper around the inner object's recipient list.
			get {
				try {
					return new MessageRecipientList(this.obj.GetRecipients(),false);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The full text of the message to send (without headers).
		/// </summary>
		///   
		/// <remarks>
		/// Use this property to specify the text of the message to send. If you need specify custom headers, use OtherHeaders property.
		/// 
		/// </remarks>
		[Category("FileMailer")]
		[Description("The full text of the message to send (without headers).")]
		[DefaultValue("")]
		public string MessageText {
			get {
				try {
					return this.obj.GetMessageText();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetMessageText(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// An RFC 822 compliant string consisting of extra headers.
		/// </summary>
		///   
		/// <remarks>
		/// Use this property to specify other headers to include in the message, in addition to any that are handled
		///  by the individual properties. If you are creating a message with HTML in the <see cref="Filemailer.MessageText"/>, be sure to use this setting to specify that the message should be interpreted in HTML rather than as plain text, as shown in the example below:
		/// <code>filemailer.OtherHeaders = "Content-Type: text/html";</code>
		/// <code>filemailer.MessageText = "This message should be interpreted in HTML.";</code>
		/// </remarks>
		[Category("FileMailer")]
		[Description("An RFC 822 compliant string consisting of extra headers.")]
		[DefaultValue("")]
		public string OtherHeaders {
			get {
				try {
					return this.obj.GetOtherHeaders();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetOtherHeaders(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A password for logon to the MailServer .
		/// </summary>
		///   
		/// <remarks>
		/// This property contains a password for logon to the MailServer.
		/// </remarks>
		[Category("FileMailer")]
		[Description("A password for logon to the MailServer .")]
		[DefaultValue("")]
		public string Password {
			get {
				try {
					return this.obj.GetPassword();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetPassword(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Priority of the mail message (optional).
		/// </summary>
		///   
		/// <remarks>
		/// Optional: Set the priority of the message to one of the <see cref="FilemailerPriorities"/> values.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Priority of the mail message (optional).")]
		[DefaultValue(FilemailerPriorities.epUnspecified)]
		public FilemailerPriorities Priority {
			get {
				try {
					return (FilemailerPriorities) this.obj.GetPriority();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetPriority(((Int32) value));
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Email address to send a read receipt to.
		/// </summary>
		///   
		/// <remarks>
		/// If this property is not empty, a read receipt will be requested to the address specified in ReadReceiptTo.
		///  If this property is empty, no return receipt will be requested.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Email address to send a read receipt to.")]
		[DefaultValue("")]
		public string ReadReceiptTo {
			get {
				try {
					return this.obj.GetDispositionNotificationTo();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetDispositionNotificationTo(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A mail address to which to reply (optional).
		/// </summary>
		///   
		/// <remarks>
		/// A mail address to which to reply (optional).
		/// </remarks>
		[Category("FileMailer")]
		[Description("A mail address to which to reply (optional).")]
		[DefaultValue("")]
		public string ReplyTo {
			get {
				try {
					return this.obj.GetReplyTo();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetReplyTo(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A comma separated list of addresses for destinations (required).
		/// </summary>
		///   
		/// <remarks>
		/// A comma separated list of addresses for destinations (required).
		/// </remarks>
		[Category("FileMailer")]
		[Description("A comma separated list of addresses for destinations (required).")]
		[DefaultValue("")]
		public string SendTo {
			get {
				try {
					return this.obj.GetToAddresses();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetToAddresses(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Sensitivity of the mail message (optional).
		/// </summary>
		///   
		/// <remarks>
		/// Set this property to indicate the sensitivity of this mail message.  
		///  
		/// </remarks>
		[Category("FileMailer")]
		[Description("Sensitivity of the mail message (optional).")]
		[DefaultValue(FilemailerSensitivities.esUnspecified)]
		public FilemailerSensitivities Sensitivity {
			get {
				try {
					return (FilemailerSensitivities) this.obj.GetSensitivity();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetSensitivity(((Int32) value));
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.
		/// </summary>
		[Category("FileMailer")]
		[Description("Instructs the component to unconditionally accept the server certificate that matches the supplied certificate.")]
		public Certificate SSLAcceptServerCert {
			get {
				try {
					Certificate2 retVal__ = this.obj.GetSslCertificate();
					return retVal__ != null ? new Certificate(retVal__) : null;
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			set {
				try {
					// A null value clears the accepted server certificate.
					this.obj.SetSslCertificate(value != null ? value.Unwrap() : null);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLAcceptServerCert() { return this.SSLAcceptServerCert != null; }

		/// <summary>
		/// The certificate to be used during SSL negotiation.
		/// </summary>
		[Category("FileMailer")]
		[Description("The certificate to be used during SSL negotiation.")]
		public Certificate SSLCert {
			get {
				try {
					Certificate2 retVal__ = this.obj.GetState();
					return retVal__ != null ? new Certificate(retVal__) : null;
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			set {
				try {
					this.obj.SetState(value != null ? value.Unwrap() : null);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLCert() { return this.SSLCert != null; }

		/// <summary>
		/// Whether TLS/SSL is enabled.
		/// </summary>
		///   
		/// <remarks>
		/// Set this property to true to enable TLS/SSL. The conditions under which it
		///  is enabled are based on the setting of the SSLStartMode property.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Whether TLS/SSL is enabled.")]
		[DefaultValue(false)]
		public bool SSLEnabled {
			get {
				try {
					return this.obj.IsSslEnabled();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetSslEnabled(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The server certificate for the last established connection.
		/// </summary>
		///   
		/// <remarks>
		/// This property includes the server certificate for the last established connection.  
		/// This property is read-only.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The server certificate for the last established connection.")]
		public Certificate SSLServerCert {
			get {
				try {
					Certificate2 retVal__ = this.obj.GetServerCertificate();
					return retVal__ != null ? new Certificate(retVal__) : null;
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}
		/// <summary>
		/// Never serialized, because the property is read-only and reflects only the last
		/// connection.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		private bool ShouldSerializeSSLServerCert() { return false; }

		/// <summary>
		/// Determines how the component starts the SSL negotiation.
		/// </summary>
		///   
		/// <remarks>
		/// Determines how the component starts the SSL negotiation.
		/// </remarks>
		[Category("FileMailer")]
		[Description("Determines how the component starts the SSL negotiation.")]
		[DefaultValue(FilemailerSSLStartModes.sslNone)]
		public FilemailerSSLStartModes SSLStartMode {
			get {
				try {
					return (FilemailerSSLStartModes) this.obj.GetSslMode();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetSslMode(((Int32) value));
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// The subject of the mail message (optional).
		/// </summary>
		///   
		/// <remarks>
		/// Optional: Set this property to a string containing the sender-specified subject of the mail message.
		/// </remarks>
		[Category("FileMailer")]
		[Description("The subject of the mail message (optional).")]
		[DefaultValue("")]
		public string Subject {
			get {
				try {
					return this.obj.GetSubject();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetSubject(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A timeout for the component.
		/// </summary>
		///   
		/// <remarks>
		/// This property includes a timeout for the component.
		///  
		/// By default, the Timeout is set to 60.
		/// </remarks>
		[Category("FileMailer")]
		[Description("A timeout for the component.")]
		[DefaultValue(60)]
		public int Timeout {
			get {
				try {
					return this.obj.GetTimeoutCount();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetTimeoutCount(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}

		/// <summary>
		/// A user identifier to login as in the MailServer .
		/// </summary>
		///   
		/// <remarks>
		/// Specify a username for authentication purpose.
		/// </remarks>
		[Category("FileMailer")]
		[Description("A user identifier to login as in the MailServer .")]
		[DefaultValue("")]
		public string User {
			get {
				try {
					return this.obj.GetUserName8();
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
			
			set { 
				try {
					this.obj.SetUserName7(value);
				} catch(MailException ex) {
					throw new IPWorksFilemailerException(ex);
				}
			}
		}
		#endregion
	
		#region Public Methods

		/// <summary>
		/// Attaches a file to the message.
		/// </summary>
		///   
		/// <remarks>
		/// Performs the same action as adding a FilePath to FileAttachmentList
		/// </remarks>
		public void AddAttachment(string fileName) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.AddFileAttachment(fileName);
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method is the asynchronous version of AddAttachment.
		/// </summary>
		public Task AddAttachmentAsync(string fileName) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			// Only one task-based call may run at a time per instance. The name of the running
			// call is the guard, and an empty string means none. Blocking calls do not check or
			// set it.
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "AddAttachmentAsync";
			
			// A MailException is caught and reported only through the completion event arguments.
			// The returned task still completes normally, so callers must check ErrorCode in the
			// event rather than awaiting a fault. Other exception types are not caught and fault
			// the task, though the finally block still clears the guard and raises the event.
			return Task.Run(() => {
				MailException ex = null;
				try {
					this.obj.AddFileAttachment(fileName);
				} catch(MailException e) {
					ex = e;
				} finally {
					// The guard is cleared before the completion event fires, so a completion
					// handler can start the next async call without getting the "not yet
					// completed" error.
					asyncMethodName = "";
					if (AddAttachmentCompleted != null) {
						FilemailerAsyncCompletedEventArgs _e = new FilemailerAsyncCompletedEventArgs();
						if (ex != null) {
							_e._ErrorCode = ex.ErrorCode();
							_e._Description = ex.GetDescription();
						}
						AddAttachmentCompleted(this, _e);
					}
				}
			});
		}

		/// <summary>
		/// Sets or retrieves a configuration setting.
		/// </summary>
		public string Config(string configurationString) {
			
			// These configuration keys are answered before the license check, so they work even
			// when no license has been validated yet.
			if (configurationString == "NodeID")
				return NodeIdentity.GetNodeId();

			if (configurationString == "BuildInfo")
				return "20.0.8131";

			if (configurationString == "MajorVersion")
				return "20";
			
			if (configurationString == "LicenseInfo")
				return LicenseManager.GetLicenseInfo(41, typeof(Filemailer), rtk, "");
			
			// The license check runs at most once per instance. After the first call, rtk_pass
			// skips it on every later method call.
			if (!rtk_pass)  {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			try {
				return this.obj.Configure(configurationString);
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method connects to the server specified by MailServer.
		/// </summary>
		///   
		/// <remarks>
		/// This method opens a connection to the host specified through the MailServer property
		/// using the port specified in the MailPort property.
		/// </remarks>
		public void Connect() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Connect();
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method is the asynchronous version of Connect.
		/// </summary>
		public Task ConnectAsync() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ConnectAsync";
			
			// Same pattern as AddAttachmentAsync: failures surface only in ConnectCompleted, not
			// in the task.
			return Task.Run(() => {
				MailException ex = null;
				try {
					this.obj.Connect();
				} catch(MailException e) {
					ex = e;
				} finally {
					asyncMethodName = "";
					if (ConnectCompleted != null) {
						FilemailerAsyncCompletedEventArgs _e = new FilemailerAsyncCompletedEventArgs();
						if (ex != null) {
							_e._ErrorCode = ex.ErrorCode();
							_e._Description = ex.GetDescription();
						}
						ConnectCompleted(this, _e);
					}
				}
			});
		}

		/// <summary>
		/// This method disconnects from the server.
		/// </summary>
		public void Disconnect() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Disconnect();
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method is the asynchronous version of Disconnect.
		/// </summary>
		public Task DisconnectAsync() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "DisconnectAsync";
			
			// Same pattern as AddAttachmentAsync: failures surface only in DisconnectCompleted.
			return Task.Run(() => {
				MailException ex = null;
				try {
					this.obj.Disconnect();
				} catch(MailException e) {
					ex = e;
				} finally {
					asyncMethodName = "";
					if (DisconnectCompleted != null) {
						FilemailerAsyncCompletedEventArgs _e = new FilemailerAsyncCompletedEventArgs();
						if (ex != null) {
							_e._ErrorCode = ex.ErrorCode();
							_e._Description = ex.GetDescription();
						}
						DisconnectCompleted(this, _e);
					}
				}
			});
		}

		/// <summary>
		/// Processes events from the internal message queue.
		/// </summary>
		public void DoEvents() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// This pumps pending work on the calling thread. Handlers raised from here run on
				// that thread.
				this.obj.WaitBriefly();
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// Cancels a method that does not return immediately.
		/// </summary>
		///   
		/// <remarks>
		/// This method can be called to interrupt the component when the processing of some
		///  time-consuming operation (such as Send or Queue) is taking too long.
		/// </remarks>
		public void Interrupt() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Interrupt();
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// Sends messages queued in the specified queue directory.
		/// </summary>
		///   
		/// <remarks>
		/// Sends the messages previously stored with Queue in the given directory.
		/// </remarks>
		public void ProcessQueue(string queueDir) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.SendQueuedFiles(queueDir);
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method is the asynchronous version of ProcessQueue.
		/// </summary>
		public Task ProcessQueueAsync(string queueDir) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "ProcessQueueAsync";
			
			// Same pattern as AddAttachmentAsync: failures surface only in ProcessQueueCompleted.
			return Task.Run(() => {
				MailException ex = null;
				try {
					this.obj.SendQueuedFiles(queueDir);
				} catch(MailException e) {
					ex = e;
				} finally {
					asyncMethodName = "";
					if (ProcessQueueCompleted != null) {
						FilemailerAsyncCompletedEventArgs _e = new FilemailerAsyncCompletedEventArgs();
						if (ex != null) {
							_e._ErrorCode = ex.ErrorCode();
							_e._Description = ex.GetDescription();
						}
						ProcessQueueCompleted(this, _e);
					}
				}
			});
		}

		/// <summary>
		/// Queues a message in the specified queue directory.
		/// </summary>
		///   
		/// <remarks>
		/// As an alternative to calling Send, Queue may be called. The Queue method stores the mail message on disk to be sent at a later time.
		///  To send the messages that have been queued, use the ProcessQueue method.
		///  
		/// The return string identifies the file in which the message was queued.
		/// </remarks>
		public string Queue(string queueDir) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				return this.obj.EnqueueMessage(queueDir);
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method is the asynchronous version of Queue.
		/// </summary>
		public Task<string> QueueAsync(string queueDir) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "QueueAsync";
			
			return Task.Run(() => {
				MailException ex = null;
				string retVal__;
				try {
					retVal__ = this.obj.EnqueueMessage(queueDir);
					return retVal__;
				} catch(MailException e) {
					ex = e;
					// On a MailException the task result is null rather than a fault. Callers tell
					// failure apart by the null result or the QueueCompleted error fields.
					return null;
				} finally {
					asyncMethodName = "";
					if (QueueCompleted != null) {
						FilemailerAsyncCompletedEventArgs _e = new FilemailerAsyncCompletedEventArgs();
						if (ex != null) {
							_e._ErrorCode = ex.ErrorCode();
							_e._Description = ex.GetDescription();
						}
						QueueCompleted(this, _e);
					}
				}
			});
		}

		/// <summary>
		/// Resets all properties to their default values.
		/// </summary>
		public void Reset() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Reset();
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// Resets all configurable headers.
		/// </summary>
		///   
		/// <remarks>
		/// Resets all configurable headers (i.e. Subject, SendTo, OtherHeaders, ReadReceiptTo, etc.).
		/// </remarks>
		public void ResetHeaders() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.ResetSession5();
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// Sends the message.
		/// </summary>
		///   
		/// <remarks>
		/// Sends the message to the recipients specified by SendTo with the specified Subject.
		/// </remarks>
		public void Send() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				this.obj.Send();
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method is the asynchronous version of Send.
		/// </summary>
		public Task SendAsync() {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SendAsync";
			
			// Same pattern as AddAttachmentAsync: failures surface only in SendCompleted.
			return Task.Run(() => {
				MailException ex = null;
				try {
					this.obj.Send();
				} catch(MailException e) {
					ex = e;
				} finally {
					asyncMethodName = "";
					if (SendCompleted != null) {
						FilemailerAsyncCompletedEventArgs _e = new FilemailerAsyncCompletedEventArgs();
						if (ex != null) {
							_e._ErrorCode = ex.ErrorCode();
							_e._Description = ex.GetDescription();
						}
						SendCompleted(this, _e);
					}
				}
			});
		}

		/// <summary>
		/// This method will set the MessageText to the content of a stream.
		/// </summary>
		///   
		/// <remarks>
		/// SetMessageStream takes a source of data (MessageStream). This stream will be used to set the MessageText.
		/// </remarks>
		public void SetMessageStream(Stream messageStream) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			try {
				// The caller's Stream is wrapped in the library's adapter, and the inner object
				// reads the message text from it.
				this.obj.AttachStream(Support.StreamAdapter.FromStream(messageStream));
			} catch(MailException ex) {
				throw new IPWorksFilemailerException(ex);
			}
		}

		/// <summary>
		/// This method is the asynchronous version of SetMessageStream.
		/// </summary>
		public Task SetMessageStreamAsync(Stream messageStream) {
			if (!rtk_pass) {
				this.DoLicenseCheck();
				rtk_pass = true;
			}
			
			if (asyncMethodName.Length > 0) throw new System.InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
			asyncMethodName = "SetMessageStreamAsync";
			
			// The stream is read on a worker thread after this method has returned. The caller
			// must keep it open and leave it untouched until SetMessageStreamCompleted fires.
			return Task.Run(() => {
				MailException ex = null;
				try {
					this.obj.AttachStream(Support.StreamAdapter.FromStream(messageStream));
				} catch(MailException e) {
					ex = e;
				} finally {
					asyncMethodName = "";
					if (SetMessageStreamCompleted != null) {
						FilemailerAsyncCompletedEventArgs _e = new FilemailerAsyncCompletedEventArgs();
						if (ex != null) {
							_e._ErrorCode = ex.ErrorCode();
							_e._Description = ex.GetDescription();
						}
						SetMessageStreamCompleted(this, _e);
					}
				}
			});
		}
		#endregion

		#region Public Events

		/// <summary>
		/// Fired when AddAttachmentAsync completes (or fails).
		/// </summary>
		public event OnAddAttachmentCompletedHandler AddAttachmentCompleted;

		/// <summary>
		/// Fired when ConnectAsync completes (or fails).
		/// </summary>
		public event OnConnectCompletedHandler ConnectCompleted;
		/// <summary>
		/// Fired to indicate changes in connection state.
		/// </summary>
		///   
		/// <remarks>
		/// The ConnectionStatus event is fired when the connection status changes. The StatusCode gives a numeric indication of the
		///  current status of the connection. The Description parameter contains text that further describes the event.
		/// </remarks>
		[Description("Fired to indicate changes in connection state.")]
		public event OnConnectionStatusHandler OnConnectionStatus;

		/// <summary>
		/// Fired when DisconnectAsync completes (or fails).
		/// </summary>
		public event OnDisconnectCompletedHandler DisconnectCompleted;
		/// <summary>
		/// Fired when the message text completes transferring.
		/// </summary>
		///   
		/// <remarks>
		/// The EndTransfer event is fired when the component has finished sending the message contents.
		/// </remarks>
		[Description("Fired when the message text completes transferring.")]
		public event OnEndTransferHandler OnEndTransfer;
		/// <summary>
		/// Information about errors during data delivery.
		/// </summary>
		///   
		/// <remarks>
		/// The Error event is fired in case of an exception while processing messages.
		/// </remarks>
		[Description("Information about errors during data delivery.")]
		public event OnErrorHandler OnError;
		/// <summary>
		/// Traces the commands sent to the mail server, and the respective replies.
		/// </summary>
		///   
		/// <remarks>
		/// The PITrail event logs the protocol exchange between the client and the server. The Direction parameter indicates
		///  the origin of the command. The Message parameter contains the text of the command itself.
		/// </remarks>
		[Description("Traces the commands sent to the mail server, and the respective replies.")]
		public event OnPITrailHandler OnPITrail;

		/// <summary>
		/// Fired when ProcessQueueAsync completes (or fails).
		/// </summary>
		public event OnProcessQueueCompletedHandler ProcessQueueCompleted;

		/// <summary>
		/// Fired when QueueAsync completes (or fails).
		/// </summary>
		public event OnQueueCompletedHandler QueueCompleted;
		/// <summary>
		/// Fired after the server presents its certificate to the client.
		/// </summary>
		///   
		/// <remarks>
		/// This event is fired after the server presents its certificate to the client.  Information about the certificate is included
		///  in the properties of this event.
		/// </remarks>
		[Description("Fired after the server presents its certificate to the client.")]
		public event OnSSLServerAuthenticationHandler OnSSLServerAuthentication;
		/// <summary>
		/// Shows the progress of the secure connection.
		/// </summary>
		///   
		/// <remarks>
		/// The SSLStatus event is fired for status updates about the secure connection process.
		/// </remarks>
		[Description("Shows the progress of the secure connection.")]
		public event OnSSLStatusHandler OnSSLStatus;
		/// <summary>
		/// Fired when the message text starts transferring.
		/// </summary>
		///   
		/// <remarks>
		/// The StartTransfer event is fired when the component begins sending the message contents.
		/// </remarks>
		[Description("Fired when the message text starts transferring.")]
		public event OnStartTransferHandler OnStartTransfer;

		/// <summary>
		/// Fired when SendAsync completes (or fails).
		/// </summary>
		public event OnSendCompletedHandler SendCompleted;

		/// <summary>
		/// Fired when SetMessageStreamAsync completes (or fails).
		/// </summary>
		public event OnSetMessageStreamCompletedHandler SetMessageStreamCompleted;
		/// <summary>
		/// Fired while the message text gets transferred to MailServer .
		/// </summary>
		///   
		/// <remarks>
		/// The Transfer event fires as the mail message is transferred from the component to the mail server.
		/// </remarks>
		[Description("Fired while the message text gets transferred to MailServer .")]
		public event OnTransferHandler OnTransfer;
		#endregion

		#region Events Firing Methods

		/// <summary>
		/// Fires ConnectionStatusEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireConnectionStatus(string connectionEvent, int statusCode, string description) {
			// Each event-args object gets the inner object's current charset, so its string
			// accessors use the same encoding as the protocol data.
			if (this.OnConnectionStatus != null) {
				FilemailerConnectionStatusEventArgs e = new FilemailerConnectionStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ConnectionEvent = connectionEvent;
				e._StatusCode = statusCode;
				e._Description = description;
				try {
					this.OnConnectionStatus(this, e);
				} catch (Exception ex) {
					// An exception thrown by a user handler is wrapped with error code -1 and the
					// handler's message. It is then raised on OnError and handed to the inner
					// object, so it never escapes into the protocol code that fired the event.
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the ConnectionStatus event handler: "+ex.Message);
					this.ReportEventError(_iex);
					this.obj.ReportHandlerError(_iex);
				}
			}
		}

		/// <summary>
		/// Fires EndTransferEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireEndTransfer(int direction) {
			if (this.OnEndTransfer != null) {
				FilemailerEndTransferEventArgs e = new FilemailerEndTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
					this.OnEndTransfer(this, e);
				} catch (Exception ex) {
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the EndTransfer event handler: "+ex.Message);
					this.ReportEventError(_iex);
					this.obj.ReportHandlerError(_iex);
				}
			}
		}

		/// <summary>
		/// Fires ErrorEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireError(int errorCode, string description) {
			if (this.OnError != null) {
				FilemailerErrorEventArgs e = new FilemailerErrorEventArgs();
				e.Charset = this.obj.GetCharset();
				e._ErrorCode = errorCode;
				e._Description = description;
				try {
					this.OnError(this, e);
				} catch (Exception ex) {
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: "+ex.Message);
					// An exception from the Error handler goes only to the inner object, not
					// through ReportEventError. Routing it through ReportEventError would raise
					// OnError again from inside its own failure.
					this.obj.ReportHandlerError(_iex);
				}
			}
		}

		/// <summary>
		/// Fires PITrailEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FirePITrail(int direction, string message) {
			if (this.OnPITrail != null) {
				FilemailerPITrailEventArgs e = new FilemailerPITrailEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._Message = message;
				try {
					this.OnPITrail(this, e);
				} catch (Exception ex) {
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the PITrail event handler: "+ex.Message);
					this.ReportEventError(_iex);
					this.obj.ReportHandlerError(_iex);
				}
			}
		}

		/// <summary>
		/// Fires SSLServerAuthenticationEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLServerAuthentication(byte[] certEncoded, string certSubject, string certIssuer, string status, bool[] accept) {
			if (this.OnSSLServerAuthentication != null) {
				FilemailerSSLServerAuthenticationEventArgs e = new FilemailerSSLServerAuthenticationEventArgs();
				e.Charset = this.obj.GetCharset();
				e._CertEncodedB = certEncoded;
				e._CertSubject = certSubject;
				e._CertIssuer = certIssuer;
				e._Status = status;
				// The accept flag travels in a one-element array so the caller can read back the
				// handler's decision. The handler starts from the incoming value, so doing nothing
				// keeps it.
				e._Accept = accept[0];
				try {
					this.OnSSLServerAuthentication(this, e);
				} catch (Exception ex) {
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the SSLServerAuthentication event handler: "+ex.Message);
					this.ReportEventError(_iex);
					this.obj.ReportHandlerError(_iex);
				}
				// This runs even when the handler threw, so any change to Accept made before the
				// throw is still returned to the caller.
				accept[0] = e._Accept;
			}
		}

		/// <summary>
		/// Fires SSLStatusEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireSSLStatus(string message) {
			if (this.OnSSLStatus != null) {
				FilemailerSSLStatusEventArgs e = new FilemailerSSLStatusEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Message = message;
				try {
					this.OnSSLStatus(this, e);
				} catch (Exception ex) {
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the SSLStatus event handler: "+ex.Message);
					this.ReportEventError(_iex);
					this.obj.ReportHandlerError(_iex);
				}
			}
		}

		/// <summary>
		/// Fires StartTransferEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireStartTransfer(int direction) {
			if (this.OnStartTransfer != null) {
				FilemailerStartTransferEventArgs e = new FilemailerStartTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				try {
					this.OnStartTransfer(this, e);
				} catch (Exception ex) {
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the StartTransfer event handler: "+ex.Message);
					this.ReportEventError(_iex);
					this.obj.ReportHandlerError(_iex);
				}
			}
		}

		/// <summary>
		/// Fires TransferEvents.
		/// </summary>
		[EditorBrowsable(EditorBrowsableState.Never)]
		public void FireTransfer(int direction, long bytesTransferred, int percentDone) {
			if (this.OnTransfer != null) {
				FilemailerTransferEventArgs e = new FilemailerTransferEventArgs();
				e.Charset = this.obj.GetCharset();
				e._Direction = direction;
				e._BytesTransferred = bytesTransferred;
				e._PercentDone = percentDone;
				try {
					this.OnTransfer(this, e);
				} catch (Exception ex) {
					MailException _iex = new MailException(ex, -1, "An unhandled error occurred in the Transfer event handler: "+ex.Message);
					this.ReportEventError(_iex);
					this.obj.ReportHandlerError(_iex);
				}
			}
		}

		#endregion
	
		#region Misc Private & Internal

		/// <summary>
		/// This raises OnError directly, with no catch. An exception from this handler propagates
		/// out of the Fire method's catch block.
		/// </summary>
		private void ReportEventError(MailException ce) {
			if (this.OnError != null) {
				// Charset is not set here, unlike in FireError.
				FilemailerErrorEventArgs e = new FilemailerErrorEventArgs();
				e._ErrorCode = ce.ErrorCode();
				e._Description = ce.GetDescription();
				this.OnError(this, e);
			}
		}

		private MessageBuilder obj;

		private string asyncMethodName = "";

		#endregion
		
		#region Public Constructors

		/// <summary>
		/// Filemailer Constructor.
		/// </summary>
		public Filemailer() : this(""){
		}

		/// <summary>
		/// Filemailer Constructor.
		/// </summary>
		public Filemailer(object context) : this("") {
			// The context object is only stored here. Construction still goes through the
			// empty-key constructor.
			this.uiContext = context;
		}

		/// <summary>
		/// Filemailer Constructor.
		/// </summary>
		public Filemailer(string rtk) {
			// The inner object is created with the shared sync object, then given the starting
			// values. These values need to match the DefaultValue attributes on the properties,
			// since the designer uses those to decide what to serialize.
			try {
				syncObj = new object();
				this.obj = new MessageBuilder(this, syncObj);
				this.obj.SetRetryCount(0);
				this.obj.SetBccAddresses("");
				this.obj.SetCcAddresses("");
				this.obj.SetReturnReceiptTo("");
				this.obj.SetFromAddress("");
				this.obj.SetImportance(0);
				this.obj.ConnectTo("");
				this.obj.SetMessageText("");
				this.obj.SetPriority(0);
				this.obj.SetDispositionNotificationTo("");
				this.obj.SetReplyTo("");
				this.obj.SetToAddresses("");
				this.obj.SetSensitivity(0);
				this.obj.SetSslMode(3);
				this.obj.SetSubject("");
				this.obj.SetTimeoutCount(60);
			} catch(MailException){
			}
			
			// With a null or empty key, no check happens here. It is deferred to the first method
			// that tests rtk_pass.
			if (rtk != null && rtk.Length > 0) {
				this.rtk = rtk;
				this.DoLicenseCheck();
				rtk_pass = true;
			}

		}
		#endregion
	
		#region Runtime License

		string rtk = null;
		bool rtk_pass = false;

		static Filemailer() {
		}


		private void MyDispose() {
			obj.Dispose();
		}

		protected override void Dispose(bool disposing) {
			// The try/finally makes sure base.Dispose always runs, even when disposing the inner
			// object throws.
			try {
				MyDispose();
			} finally {
				base.Dispose(disposing);
			}
		}

		private void DoLicenseCheck() {
			try {
				LicenseManager.CheckLicense(41, typeof(Filemailer), rtk);
			} catch (LicenseException ex) {
				string e = "IPWorks 2020 (Filemailer)";
				string m = ex.Message;
				ShowTrialDialog(m, e);
				rtk_pass = true;
			}
		}

		private void ShowTrialDialog(string error, string title) {
		}

		[DefaultValue("")]
		[Category("FileMailer")]
		[Description("Runtime license key (derived automatically from the development license).")]
		public string RuntimeLicense{
			// A derived key is cached in rtk, so later reads return it without asking
			// LicenseManager again. Lookup errors are swallowed, and the getter returns an empty
			// string rather than null when no key exists.
			get {
				if (rtk != null && rtk.Length > 0)  {
					return rtk;
				}
				try{
					int err = 0;
					rtk = LicenseManager.GetRuntimeKey (41, typeof(Filemailer), ref err);
				} catch (Exception){
				}
				if (rtk != null) return rtk;
				return "";
			}
			set {
				// A null or empty value is ignored and leaves any existing key in place.
				if (value != null && value.Length > 0) {
					rtk = value;
				}
				// A value of "-" clears the stored key, so the next read derives it again.
				if (value == "-") {
					rtk = null;
				}
			}
		}

		#endregion

		#region SyncRoot

		private object syncObj;
		/// <summary>
		/// Gets or sets an object that can be used to synchronize access to this component.
		/// </summary>
		[Description("Gets or sets an object that can be used to synchronize access to this component.")]
		public object SyncRoot {
			// The sync root is kept by the inner object, which got syncObj at construction.
			// Setting it replaces the object used to lock the component.
			get {
				return this.obj.GetSyncRoot();
			}
			set {
				this.obj.SetSyncRoot(value);
			}
		}
		#endregion

		private object uiContext;
		private static bool IsAndroid;
		private static Assembly UIAssembly;

		[DefaultValue("IPWorks 2020 - www.component-vendor.example")]
		[Description("Information about the component. Click to visit the product web page.")]
		public string About {
			get {
				return "IPWorks 2020 [Build 8131]";
			}
			set {
			}
		}
	}
}
