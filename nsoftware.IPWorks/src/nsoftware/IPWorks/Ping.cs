namespace nsoftware.IPWorks {
using System;
using System.ComponentModel;
using System.ComponentModel.Design.Serialization;
using System.Reflection;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

using Asn1Codec;
using Support;

/// <summary>
///   The exception thrown for Ping-specific exceptions.
/// </summary>
public class IPWorksPingException : IPWorksException {

	/// <summary>
	///   Creates a new IPWorksPingException.
	/// </summary>
	public IPWorksPingException() {}

	/// <summary>
	///   Creates a new IPWorksPingException.
	/// </summary>
	public IPWorksPingException(string msg) : base(msg) {}

	/// <summary>
	///   Creates a new IPWorksPingException.
	/// </summary>
	public IPWorksPingException(string msg, Exception e) : base(msg, e) {}

	internal IPWorksPingException(MailException e) : base(e) {}
}

/// <summary>
///   Information about errors during data delivery.
/// </summary>
public class PingErrorEventArgs : EventArgs {
	internal string Charset = null;

	internal int _ErrorCode;
	///<summary>
	///  Error code.
	///</summary>
	public int ErrorCode {
		get { return _ErrorCode; }
	}

	internal string _Description;
	///<summary>
	///  Error description.
	///</summary>
	public string Description {
		get { return _Description; }
	}

	/// <summary>
	///  Creates a new ErrorEventArgs.
	/// </summary>
	public PingErrorEventArgs() { }

};

/// <summary>
///   Fired when a response packet is received.
/// </summary>
public class PingResponseEventArgs : EventArgs {
	internal string Charset = null;

	internal int _RequestId;
	///<summary>
	///  The unique numeric identifier of the ping in question.
	///</summary>
	public int RequestId {
		get { return _RequestId; }
	}

	internal string _ResponseSource;
	///<summary>
	///  The source of the PING response.
	///</summary>
	public string ResponseSource {
		get { return _ResponseSource; }
	}

	internal string _ResponseStatus;
	///<summary>
	///  The response status.
	///</summary>
	///<remarks>
	///  The response status.
	///</remarks>
	public string ResponseStatus {
		get { return _ResponseStatus; }
	}

	internal int _ResponseTime;
	///<summary>
	///  Time elapsed between sending the original packet and the remote host reply.
	///</summary>
	///<remarks>
	///  Time elapsed between sending the original packet and the remote host reply.
	///</remarks>
	public int ResponseTime {
		get { return _ResponseTime; }
	}

	/// <summary>
	///  Creates a new ResponseEventArgs.
	/// </summary>
	public PingResponseEventArgs() { }

};

/// <summary>
///   Information about the results of an asynchronous operation.
/// </summary>
public class PingAsyncCompletedEventArgs : EventArgs {

	internal int _ErrorCode;
	///<summary>
	///  Error code.
	///</summary>
	public int ErrorCode {
		get { return _ErrorCode; }
	}

	internal string _Description;
	///<summary>
	///  Error description.  Use this to get more information about the error.
	///</summary>
	public string Description {
		get { return _Description; }
	}

	/// <summary>
	///  Creates a new AsyncCompletedEventArgs.
	/// </summary>
	public PingAsyncCompletedEventArgs() { }

};

/// <summary>
/// Component wrapper that forwards every property and method to an inner PingClient and rethrows
/// its MailException as IPWorksPingException, so callers only ever see the Ping-specific exception
/// type from these members.
/// </summary>
public class Ping : System.ComponentModel.Component, IResponseEvents {

	#region Runtime Licensing

	PingClient obj;
	object syncObj;
	string rtk;
	bool rtk_pass;

	object uiContext;

	static bool IsAndroid = false;
	static Assembly UIAssembly = null;

	/// <summary>
	///   Ping component's default constructor.
	/// </summary>
	public Ping() : this("") {}

	/// <summary>
	///   Ping component's constructor.
	/// </summary>
	public Ping(Object context) : this("") {
		this.uiContext = context;
	}

	string asyncMethodName = "";

	/// <summary>
	///   Ping component's constructor with a runtime license key.
	/// </summary>
	public Ping(string rtk) {
		// Setup failures from the inner client are swallowed so construction itself never throws a
		// MailException; the defaults set here (packet size 64, empty remote host, timeout 60)
		// match the DefaultValue attributes on the matching properties.
		try {
			syncObj = new object();
			obj = new PingClient(this, syncObj);
			// class constructor
	    		obj.SetPacketSize(64);
	    		obj.SetRemoteHost("");
	    		obj.SetTimeout(60);
		} catch (MailException) {}

		// A key passed here is checked at once and marks the license as passed, so later calls
		// skip the deferred check; a null or empty key leaves the check to the first public method
		// call.
		if (rtk != null && rtk.Length > 0) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
	}

	private void MyDispose() {
		obj.Dispose();
	}

	/// <summary>
	///   Overrides Disposal of the Ping object.
	/// </summary>
	protected override void Dispose(bool disposing) {
		// The finally block makes sure the base component is disposed even when disposing the
		// inner client throws.
		try { MyDispose(); }
		finally { base.Dispose(disposing);}
	}

	/// <summary>
	/// A LicenseException is caught and still leaves rtk_pass true, so the check runs at most once
	/// per instance and never stops later calls.
	/// </summary>
	private void DoLicenseCheck() {
		try {
			Asn1Codec.LicenseManager.Validate(44, typeof(Ping), this.rtk);
		} catch (LicenseException e) {
			ShowTrialDialog(e.Message, "IPWorks 2020 (Ping)");
			rtk_pass = true;
		}
	}

	private void ShowTrialDialog(string error, string title) {

	}

	[DefaultValue(""),
	Category("Ping"),
	Description("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense {
		// A key that was already set is returned without a lookup; otherwise one lookup is
		// attempted and any failure is ignored, giving an empty string rather than null.
		get {
			if (this.rtk != null && this.rtk.Length > 0) {
				return this.rtk;
			}

			try {			
				int at = 0;
				// The lookup result is cached in rtk, so a later read returns it without another
				// lookup.
				this.rtk = Asn1Codec.LicenseManager.GetLicense(44, typeof(Ping), ref at);
			}
			catch (Exception) { }

			if (this.rtk != null) {
				return this.rtk;
			}

        		return "";
		}
		set{
			// Null or empty values are ignored and leave the current key in place; only the
			// literal "-" clears the key back to null.
			if (value != null && value.Length > 0) {
				this.rtk = value;
			}

			if (value == "-") {
				this.rtk = null;
			}
		}
	}

	#endregion

	#region Properties

	/// <summary>
	///   Information about the component.
	/// </summary>
	[Description("Information about the component. Click to visit the product web page.")]
	[DefaultValue("IPWorks 2020 - www.vendor.example")]
	public string About {
		get { return "IPWorks 2020 [Build 8131]"; }
		set { }
	}
	#endregion
	#region Events

	/// <summary>
	///   Information about errors during data delivery.
	/// </summary>
	[Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		// Returns before building the event data when no handler is attached, so the charset is
		// only read when someone will receive it.
		if (OnError == null) return;
		PingErrorEventArgs e = new PingErrorEventArgs();
		e.Charset = obj.GetCharset();
		e._ErrorCode = errorCode; e._Description = description;
		try {
			OnError(this, e);
		}
		catch (Exception innerE) {
			// An exception thrown by a handler is wrapped with error code -1 and passed to the
			// inner client instead of going back to the caller; a handler error never reaches the
			// code that raised the event.
			MailException be = new MailException(innerE, -1, "An unhandled error occurred in the Error event handler: " + innerE.Message);
			obj.ReportHandlerError(be);
		}
	}

	/// <summary>
	///   Fired when a response packet is received.
	/// </summary>
	[Description("Fired when a response packet is received.")]
	public event OnResponseHandler OnResponse;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireResponse(int requestId, string responseSource, string responseStatus, int responseTime) {
		if (OnResponse == null) return;
		PingResponseEventArgs e = new PingResponseEventArgs();
		e.Charset = obj.GetCharset();
		e._RequestId = requestId; e._ResponseSource = responseSource; e._ResponseStatus = responseStatus; e._ResponseTime = responseTime;
		try {
			OnResponse(this, e);
		}
		catch (Exception innerE) {
			MailException be = new MailException(innerE, -1, "An unhandled error occurred in the Response event handler: " + innerE.Message);
			// A failing Response handler is first reported through OnError, then passed to the
			// inner client as well. ReportEventError does not guard its own OnError call, so an
			// exception from that Error handler escapes here.
			ReportEventError(be);
			obj.ReportHandlerError(be);
		}
	}

  /// <summary>
  ///   An unhandled error has occurred in an event handler.
  /// </summary>
	private void ReportEventError(MailException ce) {
		// Does nothing when no Error handler is attached; the Charset field of these event args is
		// left null.
		if (OnError == null) return;
		PingErrorEventArgs errorE = new PingErrorEventArgs();
		errorE._ErrorCode = ce.ErrorCode();
		errorE._Description = ce.GetDescription();
		OnError(this, errorE);
	}

	/// <summary>
	///   Fired when an asynchronously-executing <see cref='nsoftware.IPWorks.Ping.PingHost(String)'>PingHost(String)</see> has completed.
	/// </summary>
	public event OnPingHostCompletedHandler PingHostCompleted;
	/// <summary>
	///   Fired when an asynchronously-executing <see cref='nsoftware.IPWorks.Ping.WakeOnLAN(String,String)'>WakeOnLAN(String,String)</see> has completed.
	/// </summary>
	public event OnWakeOnLANCompletedHandler WakeOnLANCompleted;

	#endregion


	#region Public Properties

	/// <summary>
	///   Gets or sets an object that can be used to synchronize access to this component.
	/// </summary>
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot {
		// The inner client owns the sync root; this property only forwards to it.
		get { return obj.GetSyncRoot(); }
		set { obj.SetSyncRoot(value); }
	}

[Category("Ping")]
	[Description("Enables or disables receiving of data.")]
	[DefaultValue(false)]
	public bool Active {
		get { try { return obj.IsActive();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
		set { try { obj.SetActive(value);
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("The current status of the component.")]
	[DefaultValue(true)]
	public bool Idle {
		get { try { return obj.IsComplete();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("The name of the local host or user-assigned IP interface through which connections are initiated or accepted.")]
	[DefaultValue("")]
	public string LocalHost {
		get { try { return obj.GetLocalHost();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
		set { try { obj.SetLocalHost(value);
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("The size of the packet to send as the ping request.")]
	[DefaultValue(64)]
	public int PacketSize {
		get { try { return obj.GetPacketSize();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
		set { try { obj.SetPacketSize(value);
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("The address of the RemoteHost.  Domain names are resolved to IP addresses.")]
	[DefaultValue("")]
	public string RemoteHost {
		get { try { return obj.GetRemoteHost();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
		set { try { obj.SetRemoteHost(value);
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}
[Category("Ping")]
	[Description("A unique identifier for outgoing packets.")]
	[DefaultValue(0)]
	public int RequestId {
		get { try { return obj.GetIdentifier();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("The source of the last PING response.")]
	[DefaultValue("")]
	public string ResponseSource {
		get { try { return obj.GetResponderAddress();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("Time elapsed between sending the original packet and the remote host reply.")]
	[DefaultValue(0)]
	public int ResponseTime {
		get { try { return obj.GetRoundTripTime();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("A timeout for the component.")]
	[DefaultValue(60)]
	public int Timeout {
		get { try { return obj.GetTimeout();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
		set { try { obj.SetTimeout(value);
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("The time to live (TTL) value for the ICMP packets sent by the component.")]
	[DefaultValue(0)]
	public int TimeToLive {
		get { try { return obj.GetTimeToLive();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
		set { try { obj.SetTimeToLive(value);
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

[Category("Ping")]
	[Description("The type of the ICMP message sent as a ping request.")]
	[DefaultValue(8)]
	public int TypeOfService {
		// This property reads and writes through the GetTimeToLive2 and SetTimeToLive2 accessors,
		// not through the ones used by TimeToLive.
		get { try { return obj.GetTimeToLive2();
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
		set { try { obj.SetTimeToLive2(value);
	 } catch (MailException e) { throw new IPWorksPingException(e); } }
	}

	#endregion

  #region Public Methods

	/// <summary>
	///   Sets or retrieves a configuration setting.
	/// </summary>
	public string Config(string configurationString) {
		// These four keys are answered locally, before the license check, so they work even when
		// no license has been validated.
		if (configurationString == "NodeID")
			return NodeIdentity.GetNodeId();
		if (configurationString == "BuildInfo")
			return "20.0.8131";
		if (configurationString == "MajorVersion")
			return "20";
		if (configurationString == "LicenseInfo")
			return Asn1Codec.LicenseManager.GetLicenseInfo(44,typeof(Ping),rtk,"");
		// Any other key goes to the inner client, and the deferred license check runs first, the
		// same way it does in each method below.
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try { return obj.Config(configurationString);
	 } catch (MailException e) { throw new IPWorksPingException(e); }
	}

	/// <summary>
	///   Processes events from the internal message queue.
	/// </summary>
	public void DoEvents() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try { obj.DoEvents();
	 } catch (MailException e) { throw new IPWorksPingException(e); }
	}

	/// <summary>
	///   Interrupts the current action.
	/// </summary>
	public void Interrupt() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try { obj.Interrupt();
	 } catch (MailException e) { throw new IPWorksPingException(e); }
	}

	/// <summary>
	///   Sends a ping request message.
	/// </summary>
	public void PingHost(string host) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try { obj.PingHost(host);
	 } catch (MailException e) { throw new IPWorksPingException(e); }
	}

	/// <summary>
	///   Sends a ping request message.
	/// </summary>
	public Task PingHostAsync(string host) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		// Only one async operation can run per instance; an empty asyncMethodName means none is
		// running. A second async call, of either kind, throws before any task is started.
		if (asyncMethodName.Length > 0)
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

		asyncMethodName = "PingHostAsync";

		// The guard name is set before the task starts and cleared only in the finally block, so
		// it stays set for the whole operation, even when it fails.
		return Task.Run(() => {
			MailException ex = null;

			// A MailException is stored, not thrown. The failure reaches the caller only through
			// the error code and description of PingHostCompleted; the returned task still
			// completes normally. Other exception types escape and fault the task.
			try { obj.PingHost(host); } catch (MailException e) { ex = e; }

			finally {
				// The guard is cleared before the completion event is raised, so a handler can
				// start the next async call from inside the event.
				asyncMethodName = "";

				if (PingHostCompleted != null) {
					// On success the event args keep their defaults, an error code of 0 and a null
					// description.
					PingAsyncCompletedEventArgs e = new PingAsyncCompletedEventArgs();
					if (ex != null) {
						 e._ErrorCode = ex.ErrorCode();
						 e._Description = ex.GetDescription();
    				}
					PingHostCompleted(this, e);
				}
			}
		});
	}

	/// <summary>
	///   Resets the component to its initial state.
	/// </summary>
	public void Reset() {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		try { obj.Reset();
	 } catch (MailException e) { throw new IPWorksPingException(e); }
	}

	/// <summary>
	///   Sends a special magic packet containing the correct remote host MAC address to a preset end point using the UDP transport protocol.
	/// </summary>
	public void WakeOnLAN(string remoteHost, string MACAddress) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		// WakeOnLAN forwards to the inner client's SendWithPattern with the host and MAC address
		// unchanged.
		try { obj.SendWithPattern(remoteHost, MACAddress);
	 } catch (MailException e) { throw new IPWorksPingException(e); }
	}

	/// <summary>
	///   Sends a special magic packet containing the correct remote host MAC address to a preset end point using the UDP transport protocol.
	/// </summary>
	public Task WakeOnLANAsync(string remoteHost, string MACAddress) {
		if (!rtk_pass) {
			DoLicenseCheck();
			rtk_pass = true;
		}

		if (asyncMethodName.Length > 0)
			throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");

		asyncMethodName = "WakeOnLANAsync";

		return Task.Run(() => {
			MailException ex = null;

			// As in PingHostAsync, a MailException is reported through WakeOnLANCompleted instead
			// of faulting the returned task.
			try { obj.SendWithPattern(remoteHost, MACAddress); } catch (MailException e) { ex = e; }

			finally {
				// The guard is cleared before WakeOnLANCompleted runs, so the handler can start
				// another async operation.
				asyncMethodName = "";

				if (WakeOnLANCompleted != null) {
					PingAsyncCompletedEventArgs e = new PingAsyncCompletedEventArgs();
					if (ex != null) {
						 e._ErrorCode = ex.ErrorCode();
						 e._Description = ex.GetDescription();
    				}
					WakeOnLANCompleted(this, e);
				}
			}
		});
	}

  #endregion

	/// <summary>
	/// Delegate signatures for the events above; both completion events share
	/// PingAsyncCompletedEventArgs.
	/// </summary>
	public delegate void OnErrorHandler(object sender, PingErrorEventArgs e);
	public delegate void OnPingHostCompletedHandler(object sender, PingAsyncCompletedEventArgs e);
	public delegate void OnResponseHandler(object sender, PingResponseEventArgs e);
	public delegate void OnWakeOnLANCompletedHandler(object sender, PingAsyncCompletedEventArgs e);
}

}
