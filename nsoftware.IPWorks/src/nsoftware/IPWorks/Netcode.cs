/*
 * Wraps an internal ByteStream engine as a designer-visible component that encodes and decodes
 * data held in memory buffers, files or streams. Most public properties and methods forward to
 * that engine and rethrow its MailException as IPWorksNetcodeException, so callers see only the
 * wrapper's exception type. Operations that do work first run the license check once per instance,
 * and rtk_pass records that it has run. The engine's progress and error reports are turned into
 * event-args objects and raised as public events by FireProgress and FireError. The Async variants
 * run the same engine call on a thread-pool task, allow only one such call at a time per instance,
 * and report the outcome through a Completed event instead of an exception.
 */
using System;
using System.ComponentModel;
using System.Reflection;
using Asn1Codec;
using Support;
using System.Threading.Tasks;
namespace nsoftware.IPWorks {
/// <summary>
/// The instance passes itself to its ByteStream at construction as the progress reporter, so engine
/// work can call back into the Fire methods below.
/// </summary>
public class Netcode : System.ComponentModel.Component, IProgressReporter {
	/// <summary>
	/// Holds all codec state; the properties below keep no copies of their own. It is created in
	/// the constructor and released by Dispose.
	/// </summary>
	private ByteStream obj;
	/// <summary>
	/// Lock object handed to the engine at construction; SyncRoot reads and replaces the engine's
	/// value afterwards.
	/// </summary>
	private object syncObj;
	private string rtk;
	/// <summary>
	/// False until DoLicenseCheck has run or a non-empty key was given to the constructor; every
	/// licensed operation tests it first.
	/// </summary>
	private bool rtk_pass;
	private object uiContext;
	private static bool IsAndroid;
	private static Assembly UIAssembly;
	///<summary>Creates a default instance of the component.</summary>
	public Netcode() : this("") { }
	///<summary>This constructor creates an instance of the component, using the specified context to support the Android UI.</summary>
	public Netcode(object context) : this("") { this.uiContext = context; }
	/// <summary>
	/// Name of the async call now running, or empty when none is running. It is set before Task.Run
	/// and cleared in the task's finally block, so it works as a busy flag shared by all four Async
	/// methods.
	/// </summary>
	private string asyncMethodName = "";
	///<summary>Creates a default instance of Netcode using the specified license.</summary>
	///<param name="rtk">Runtime license key</param>
	public Netcode(string rtk) {
		// Applies the defaults: empty file names, format 0, mode "0755", no overwrite and a
		// progress step of 1. A MailException from any of these setters is swallowed, so
		// construction still succeeds.
		try {
			syncObj = new Object();
			obj = new ByteStream(this, syncObj);
obj.SetDecodedFile(Convert.ToString(""));
obj.SetEncodedFile(Convert.ToString(""));
obj.SetFileName(Convert.ToString(""));
obj.SetFormat(Convert.ToInt32(0));
obj.SetMode(Convert.ToString("0755"));
obj.SetOverwrite(Convert.ToBoolean(false));
obj.SetProgressStep(Convert.ToInt32(1));
		}
		catch (MailException) { }
		// A non-empty key runs the check at once and marks it done. The parameterless and context
		// constructors pass "", so for them the check is deferred to the first licensed operation.
		if (rtk != null && rtk.Length > 0) {
			this.rtk = rtk;
			DoLicenseCheck();
			rtk_pass = true;
		}
	}
	/// <summary>
	/// Only the engine is released here; Dispose wraps this call in try/finally so the base
	/// Component disposal still runs if the engine throws.
	/// </summary>
	private void MyDispose() {
		obj.Dispose();
	}
	protected override void Dispose(bool disposing) {
		try { MyDispose(); } finally { base.Dispose(disposing); }
	}

	/// <summary>
	/// Uses the same product code as RuntimeLicense and Config. On a LicenseException, the message
	/// is passed to ShowTrialDialog and rtk_pass is set, so a failed check is not repeated on later
	/// calls.
	/// </summary>
	private void DoLicenseCheck() {
		try { LicenseManager.CheckLicense(14, typeof(Netcode), rtk); }
		catch (LicenseException licEx) { string lerr = "IPWorks 2020 (Netcode)";string lmsg = licEx.Message; ShowTrialDialog(lmsg, lerr); rtk_pass = true; }
	}
	private void ShowTrialDialog(string error, string title) {
	}

	///<summary> This attribute stores the runtime key on a per-component level. It takes precedence over the global key value.	</summary>
	[DefaultValue(""), Category("NetCode"), Description("Runtime license key (derived automatically from the development license).")]
	public string RuntimeLicense {
		// A stored non-empty key is returned as is. Otherwise LicenseManager is asked for one, and
		// the result is cached in rtk. Any exception is ignored, and a null result is reported as
		// "" so the getter never returns null.
		get {
			if (rtk != null && rtk.Length > 0) return rtk;
			try { int version_comp = 0; rtk = LicenseManager.GetRuntimeKey(14, typeof(Netcode), ref version_comp); } catch (Exception) { }
			if (rtk == null) return "";
			else return rtk;
		}

		// Null or empty leaves the key unchanged. "-" is stored by the first line and then
		// replaced with null by the second, so the next get queries LicenseManager again.
		set {
			if (value != null && value.Length > 0) rtk = value;
			if (value == "-") rtk = null;
		}
	}

	///<summary>This method returns information about the class.  Simply click the "about" link to see this information.</summary>
	[DefaultValue("IPWorks 2020 - www.vendor.example"), Description("Information about the component. Click to visit the product web page.")]
	public string About {
		// The getter always returns a fixed string, and the setter discards any value assigned.
		get { return "IPWorks 2020 [Build 8131]" ; }
		set {}
	}
		
	///<summary>Information about errors during data delivery.</summary>
	[Description("Information about errors during data delivery.")]
	public event OnErrorHandler OnError;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireError(int errorCode, string description) {
		// With no subscribers it returns before allocating arguments. Charset is copied from the
		// engine so the args carry the current text encoding.
		if (OnError == null) return;
		NetcodeErrorEventArgs e = new NetcodeErrorEventArgs();
		e.Charset = obj.GetCharset();
		e._ErrorCode = errorCode;
		e._Description = description;
		// An exception thrown by the handler does not escape here. It is wrapped in a
		// MailException with code -1 and handed to the engine's HandleEventError.
		try {
			OnError((object)this,e);
		} catch (Exception ex) {
			MailException ce = new MailException(ex, -1, "An unhandled error occurred in the " + "Error" + " event handler: " + ex.Message);
			obj.HandleEventError(ce);
			
		}
	}

	///<summary>Occurs when PercentDone of the input is read.</summary>
	[Description("Occurs when PercentDone of the input is read.")]
	public event OnProgressHandler OnProgress;
	[EditorBrowsable(EditorBrowsableState.Never)]
	public void FireProgress(int percentDone) {
		// Same shape as FireError, but a failing handler is reported twice. First OnError is
		// raised via ReportEventError, then the engine gets the error. For example, a handler
		// throwing "x" yields OnError code -1 with "An unhandled error occurred in the Progress
		// event handler: x".
		if (OnProgress == null) return;
		NetcodeProgressEventArgs e = new NetcodeProgressEventArgs();
		e.Charset = obj.GetCharset();
		e._PercentDone = percentDone;
		try {
			OnProgress((object)this,e);
		} catch (Exception ex) {
			MailException ce = new MailException(ex, -1, "An unhandled error occurred in the " + "Progress" + " event handler: " + ex.Message);
			ReportEventError(ce);
			obj.HandleEventError(ce);
		}
	}
	/// <summary>
	/// Raises OnError directly without Charset and without a try/catch. An exception from the
	/// OnError handler therefore propagates out of FireProgress before HandleEventError is reached.
	/// </summary>
	private void ReportEventError(MailException ce) {
		if (OnError == null) return;
		NetcodeErrorEventArgs e = new NetcodeErrorEventArgs();
		e._ErrorCode = ce.ErrorCode();
		e._Description = ce.GetDescription();
		OnError((object)this,e);
	}
	///<summary>Occurs when DecodeAsync is finished processing.</summary>
	public event OnDecodeCompletedHandler DecodeCompleted;

	///<summary>Occurs when EncodeAsync is finished processing.</summary>
	public event OnEncodeCompletedHandler EncodeCompleted;

	///<summary>Occurs when SetInputStreamAsync is finished processing.</summary>
	public event OnSetInputStreamCompletedHandler SetInputStreamCompleted;

	///<summary>Occurs when SetOutputStreamAsync is finished processing.</summary>
	public event OnSetOutputStreamCompletedHandler SetOutputStreamCompleted;

	///<summary>Gets or sets an object that can be used to synchronize access to this component.</summary>
	[Description("Gets or sets an object that can be used to synchronize access to this component.")]
	public object SyncRoot { get { return obj.GetSyncRoot(); } set { obj.SetSyncRoot(value); } }

	///<summary>The decoded data.</summary>
	[Category("NetCode"), Description("The decoded data.")]
	public byte[] DecodedDataB {
		get {
			try { return obj.GetDecodedData(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			// The array is cloned, so later edits to the caller's array do not reach the engine;
			// null is passed through unchanged.
			try { obj.SetDecodedData((value != null) ? (byte[])value.Clone() : null); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}


	///<summary>The decoded data.</summary>
	[DefaultValue(""), Category("NetCode"), Description("The decoded data.")]
	public string DecodedData {
		get {
			// Bytes are turned into text with the engine's current Charset, so changing the
			// charset changes what this returns for the same bytes.
			try { return TextCodec.GetString(obj.GetDecodedData(), obj.GetCharset()); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetDecodedData((byte[])TextCodec.GetBytes(value, obj.GetCharset())); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	/// <summary>
	/// Hands the engine only the range that SliceBytes selects by offset and length, instead of the
	/// whole array.
	/// </summary>
	public void SetDecodedData(byte[] value, int offset, int length) { try { obj.SetDecodedData(CodecUtilities.SliceBytes(value, offset, length)); } catch(MailException e) { throw new IPWorksNetcodeException(e); } }

	///<summary>The filename of the decoded data.</summary>
	[Category("NetCode"), Description("The filename of the decoded data."), DefaultValue("")]
	public string DecodedFile {
		get {
			try { return obj.GetDecodedFile(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetDecodedFile((string)(value)); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	///<summary>The encoded data.</summary>
	[Category("NetCode"), Description("The encoded data.")]
	public byte[] EncodedDataB {
		get {
			try { return obj.GetEncodedData(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			// Cloned like DecodedDataB, so the engine's copy is isolated from the caller's array.
			try { obj.SetEncodedData((value != null) ? (byte[])value.Clone() : null); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}


	///<summary>The encoded data.</summary>
	[DefaultValue(""), Category("NetCode"), Description("The encoded data.")]
	public string EncodedData {
		get {
			try { return TextCodec.GetString(obj.GetEncodedData(), obj.GetCharset()); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			// Text is encoded to bytes with the engine's Charset before storing, mirroring the
			// getter above.
			try { obj.SetEncodedData((byte[])TextCodec.GetBytes(value, obj.GetCharset())); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	public void SetEncodedData(byte[] value, int offset, int length) { try { obj.SetEncodedData(CodecUtilities.SliceBytes(value, offset, length)); } catch(MailException e) { throw new IPWorksNetcodeException(e); } }

	///<summary>Filename of the encoded data.</summary>
	[Category("NetCode"), Description("Filename of the encoded data."), DefaultValue("")]
	public string EncodedFile {
		get {
			try { return obj.GetEncodedFile(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetEncodedFile((string)(value)); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	///<summary>Shows the number of encoded files the component has read from or written into.</summary>
	[DefaultValue(0), Category("NetCode"), Description("Shows the number of encoded files the component has read from or written into.")]
	public int FileCnt {
		get {
			// Read-only count kept by the engine; there is no setter.
			try { return obj.GetFileCount(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}

	///<summary>The destination filename for the encoded data.</summary>
	[Category("NetCode"), Description("The destination filename for the encoded data."), DefaultValue("")]
	public string FileName {
		get {
			try { return obj.GetFileName(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetFileName((string)(value)); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	///<summary>The type of encoding to be used.</summary>
	[Category("NetCode"), Description("The type of encoding to be used."), DefaultValue(NetcodeFormats.fmtUUEncode)]
	public NetcodeFormats Format {
		get {
			// The engine keeps the format as an int. The getter casts it to the enum and the
			// setter casts the enum back, with no range check at this layer.
			try { return (NetcodeFormats) obj.GetFormat(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetFormat((int)(value)); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	///<summary>The UNIX-style filemode when uuencoding / uudecoding.</summary>
	[DefaultValue("0755"), Category("NetCode"), Description("The UNIX-style filemode when uuencoding / uudecoding.")]
	public string Mode {
		get {
			try { return obj.GetMode(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetMode((string)(value)); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	///<summary>Controls whether created file(s) should overwrite already existing file(s).</summary>
	[Category("NetCode"), Description("Controls whether created file(s) should overwrite already existing file(s)."), DefaultValue(false)]
	public bool Overwrite {
		get {
			try { return obj.GetOverwrite(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetOverwrite((bool)(value)); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	///<summary>Controls the granularity at which the Progress event is fired.  Values 0-100.</summary>
	[DefaultValue(1), Category("NetCode"), Description("Controls the granularity at which the Progress event is fired.  Values 0-100.")]
	public int ProgressStep {
		get {
			try { return obj.GetProgressStep(); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
		set {
			try { obj.SetProgressStep((int)(value)); }
			catch(MailException e) { throw new IPWorksNetcodeException(e); }
		}
	}
	/// <summary>Gets/sets the value of the given configuration setting.</summary>
	public string Config(string configurationString)  {
		// Four keys are answered locally without a license check or a call to the engine. The
		// comparisons are exact and case-sensitive, so "nodeid" falls through to the engine. All
		// other keys trigger the deferred license check and are forwarded.
		if (configurationString == "NodeID") return NodeIdentity.GetNodeId();
		if (configurationString == "BuildInfo") return "20.0.8131";
		if (configurationString == "MajorVersion") return "20";
		if (configurationString == "LicenseInfo") return LicenseManager.GetLicenseInfo(14, typeof(Netcode), rtk, "");
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try { return obj.Config(configurationString); }
		catch (MailException e) { throw new IPWorksNetcodeException(e); }
	}
	///<summary>Decodes the given encoded data.</summary>
	public void Decode() {
		// Deferred check: the first licensed call on an instance runs DoLicenseCheck, and later
		// calls skip it because rtk_pass stays true.
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try { obj.Decode(); }
		catch (MailException e) { throw new IPWorksNetcodeException(e); }
	}
	#region Asynchronous methods
	/// <summary>
	/// The busy check throws synchronously, before any task starts. For example, calling
	/// EncodeAsync while this method is still running fails with "The previous call to
	/// 'DecodeAsync' has not yet completed."
	/// </summary>
	public Task DecodeAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) { throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
		asyncMethodName = "DecodeAsync";
		return Task.Run(() => {
			MailException ex = null;
			// A MailException is captured instead of thrown, so the task still completes normally.
			// Any other exception type faults the task once the finally block has run.
			try { obj.Decode();
			} catch (MailException e) { ex = e; } finally { asyncMethodName = ""; if (DecodeCompleted != null) {
			NetcodeAsyncCompletedEventArgs e = new NetcodeAsyncCompletedEventArgs();
			if (ex != null) { e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription(); }
			DecodeCompleted((object) this, e);
		}
		}});
	}
	#endregion

	///<summary>Encodes the given data.</summary>
	public void Encode() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try { obj.Encode(); }
		catch (MailException e) { throw new IPWorksNetcodeException(e); }
	}
	#region Asynchronous methods
	/// <summary>
	/// Same busy-flag and completion pattern as DecodeAsync, around Encode, reporting through
	/// EncodeCompleted.
	/// </summary>
	public Task EncodeAsync() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) { throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
		asyncMethodName = "EncodeAsync";
		return Task.Run(() => {
			MailException ex = null;
			try { obj.Encode();
			} catch (MailException e) { ex = e; } finally { asyncMethodName = ""; if (EncodeCompleted != null) {
			NetcodeAsyncCompletedEventArgs e = new NetcodeAsyncCompletedEventArgs();
			if (ex != null) { e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription(); }
			EncodeCompleted((object) this, e);
		}
		}});
	}
	#endregion

	///<summary>Resets all component properties.</summary>
	public void Reset() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try { obj.Reset(); }
		catch (MailException e) { throw new IPWorksNetcodeException(e); }
	}
	///<summary>Deallocates the internal buffer in which the DecodedData is stored.</summary>
	public void ResetData() {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try { obj.ResetData(); }
		catch (MailException e) { throw new IPWorksNetcodeException(e); }
	}
	///<summary>Sets the input stream.</summary>
	public void SetInputStream(System.IO.Stream inputStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		// The System.IO.Stream is wrapped by StreamAdapter before the engine receives it.
		try { obj.SetInputStream(StreamAdapter.FromStream(inputStream)); }
		catch (MailException e) { throw new IPWorksNetcodeException(e); }
	}
	#region Asynchronous methods
	/// <summary>
	/// Same pattern as DecodeAsync; only attaching the stream runs on the task, and the outcome
	/// goes to SetInputStreamCompleted.
	/// </summary>
	public Task SetInputStreamAsync(System.IO.Stream inputStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) { throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
		asyncMethodName = "SetInputStreamAsync";
		return Task.Run(() => {
			MailException ex = null;
			try { obj.SetInputStream(StreamAdapter.FromStream(inputStream));
			} catch (MailException e) { ex = e; } finally { asyncMethodName = ""; if (SetInputStreamCompleted != null) {
			NetcodeAsyncCompletedEventArgs e = new NetcodeAsyncCompletedEventArgs();
			if (ex != null) { e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription(); }
			SetInputStreamCompleted((object) this, e);
		}
		}});
	}
	#endregion

	///<summary>Sets the output stream.</summary>
	public void SetOutputStream(System.IO.Stream outputStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		try { obj.SetOutputStream(StreamAdapter.FromStream(outputStream)); }
		catch (MailException e) { throw new IPWorksNetcodeException(e); }
	}
	#region Asynchronous methods
	/// <summary>
	/// Same pattern as DecodeAsync around attaching the output stream, reporting through
	/// SetOutputStreamCompleted.
	/// </summary>
	public Task SetOutputStreamAsync(System.IO.Stream outputStream) {
		if (!rtk_pass) { DoLicenseCheck(); rtk_pass = true; }
		if (asyncMethodName.Length > 0) { throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed."); }
		asyncMethodName = "SetOutputStreamAsync";
		return Task.Run(() => {
			MailException ex = null;
			try { obj.SetOutputStream(StreamAdapter.FromStream(outputStream));
			} catch (MailException e) { ex = e; } finally { asyncMethodName = ""; if (SetOutputStreamCompleted != null) {
			NetcodeAsyncCompletedEventArgs e = new NetcodeAsyncCompletedEventArgs();
			if (ex != null) { e._ErrorCode = ex.ErrorCode(); e._Description = ex.GetDescription(); }
			SetOutputStreamCompleted((object) this, e);
		}
		}});
	}
	#endregion

		#region EventArgs classes

	///<summary>Event data for the DecodeCompleted event.</summary>
	public delegate void OnDecodeCompletedHandler(object sender, NetcodeAsyncCompletedEventArgs e);

	///<summary>Event data for the EncodeCompleted event.</summary>
	public delegate void OnEncodeCompletedHandler(object sender, NetcodeAsyncCompletedEventArgs e);

	///<summary>Event data for the Error event.</summary>
	public delegate void OnErrorHandler(object sender, NetcodeErrorEventArgs e);

	///<summary>Event data for the Progress event.</summary>
	public delegate void OnProgressHandler(object sender, NetcodeProgressEventArgs e);

	///<summary>Event data for the SetInputStreamCompleted event.</summary>
	public delegate void OnSetInputStreamCompletedHandler(object sender, NetcodeAsyncCompletedEventArgs e);

	///<summary>Event data for the SetOutputStreamCompleted event.</summary>
	public delegate void OnSetOutputStreamCompletedHandler(object sender, NetcodeAsyncCompletedEventArgs e);

		#endregion
}

}
