using System;
using System.IO;
using System.ComponentModel;
using System.Threading.Tasks;
using Asn1Codec;
using Support;
using System.Reflection;


namespace nsoftware.BribeNex {
/// <summary>
/// Component wrapping a MimeMessage; each public operation runs the license check once before its
/// first call.
/// </summary>
public class Mime : System.ComponentModel.Component, IProgressEvents {
	/* Event handler delegate definitions. */
	public delegate void OnDecodeFromFileCompletedHandler(object sender, MimeAsyncCompletedEventArgs e);
	public delegate void OnDecodeFromStreamCompletedHandler(object sender, MimeAsyncCompletedEventArgs e);
	public delegate void OnDecodeFromStringCompletedHandler(object sender, MimeAsyncCompletedEventArgs e);
	public delegate void OnEncodeToFileCompletedHandler(object sender, MimeAsyncCompletedEventArgs e);
	public delegate void OnEncodeToStreamCompletedHandler(object sender, MimeAsyncCompletedEventArgs e);
	public delegate void OnEncodeToStringCompletedHandler(object sender, MimeAsyncCompletedEventArgs e);
	public delegate void OnErrorHandler(object sender, MimeErrorEventArgs e);
	public delegate void OnHeaderHandler(object sender, MimeHeaderEventArgs e);
	public delegate void OnProgressHandler(object sender, MimeProgressEventArgs e);

	/* Properties. */
	private MimeMessage obj;
	private object syncObj;
  private string rtk;
  private bool rtk_pass = false;
  private static bool IsAndroid;
  private static Assembly UIAssembly;
	private object uiContext = null;
  private string asyncMethodName = "";

  /// <summary>
  /// Empty static constructor; IsAndroid and UIAssembly keep their defaults.
  /// </summary>
  static Mime() {
  }

  // Constructors.

	/// <summary>
	/// Creates a custom component.
	/// </summary>
	public Mime() : this("") {}

	/// <summary>
	/// Creates a custom component.
	/// </summary>
	public Mime(Object context) : this("") {
		// Stored but not read by any of the methods here.
		uiContext = context;
	}

	/// <summary>
	/// Creates a new Mime class with the specified runtime license.
	/// </summary>
	/// <param name="rtk">The runtime license.</param>
	public Mime(string rtk) {
    // Initialize the Native Object.
    try {
      // The same lock object is handed to the message, so SyncRoot starts out as this object.
      syncObj = new object();
      obj = new MimeMessage(this, syncObj);
	    // Setter exceptions are swallowed so construction still succeeds with whatever defaults
	    // the message holds.
	    obj.SetBoundary(""); // Boundary
	    obj.SetContentType(""); // ContentType
	    obj.SetContentId(""); // ContentTypeAttr
	    obj.SetRootMarker(""); // MessageHeadersString
    } catch(MailException) {
    }

    // A null or empty key skips the check here; it then runs on the first operation instead.
    if ((rtk != null) && (rtk.Length > 0)) {
      this.rtk = rtk;
      DoLicenseCheck();
      // Set even when the check fails, so the check never repeats for this instance.
      rtk_pass = true;
    }
  } // Mime

  /// <summary>
  /// Disposes the wrapped message; calling any member afterwards goes to a disposed object.
  /// </summary>
  private void MyDispose() {
    obj.Dispose();
  } // MyDispose

  protected override void Dispose(bool disposing) {
    try {
      // base.Dispose still runs in finally even if disposing the message throws.
      MyDispose();
    } finally {
      base.Dispose(disposing);
    }
  } // Dispose

  private void DoLicenseCheck() {
    // General license check.
    try {
      // 28 is the license ID passed to every LicenseManager call in this class.
      Asn1Codec.LicenseManager.CheckLicense(28, typeof(Mime), rtk); // License ID.
    } catch(Asn1Codec.LicenseException btrtme) {
      string caption = "BribeNex 2020 (Mime)";
      string msg = btrtme.Message;
      ShowTrialDialog(msg, caption);
      // A failed check still marks the license as passed, so operations go ahead after the trial
      // dialog.
      rtk_pass = true;
    }
  } // DoLicenseCheck

  /// <summary>
  /// Empty body: a license failure only records the pass flag.
  /// </summary>
  private void ShowTrialDialog(string error, string title){
  }

  [DefaultValue("")]
  [Category("MIME")]
  [Description("Runtime license key (derived automatically from the development license).")]
  public string RuntimeLicense {
    get {
      if ((this.rtk != null) && (this.rtk.Length > 0)) {
        return this.rtk;
      }
      else {
        // A failure here leaves rtk as it was, and the getter then returns "" rather than
        // throwing.
        try {
          int size_u8 = 0;
          this.rtk = Asn1Codec.LicenseManager.GetRuntimeLicense(28, typeof(Mime), ref size_u8);
        }
        catch (System.Exception) {
          // ignore errors; return empty string
        }
        if (this.rtk != null) {
          return this.rtk;
        }
        else {
          return "";
        }
      }
    }
    set {
      if ((value != null) && (value.Length > 0)) {
        this.rtk = value;
      }
      // "-" clears the stored key; any other empty or null value leaves it unchanged.
      if (value == "-") {
        this.rtk = null;
      }
    }
  }

  [DefaultValue("BribeNex 2020 - www.nsoftware.example")]
  [Description("Information about the component. Click to visit the product web page.")]
  public string About {
    get {
      return "BribeNex 2020 [Build 8131]";
    }
    // The setter ignores its value so designers can serialize the property.
    set {}
  }

  #region Events

  // Event implementation-related declarations.

  /// <summary>
  /// <para>Information about errors during data delivery.</para>
  /// </summary>
  [Description("Information about errors during data delivery.")]
  public event OnErrorHandler OnError;

  /// <summary>
  /// Fires the <see cref="OnError" /> event.
  /// </summary>
  /// <remarks>
	///	Internal use only.  This method is used to fire events on the main thread or the background thread and should not be called directly.
  /// </remarks>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireError(int errorCode, String description) {
    // With no subscribers the args are not built and the charset is not read.
    if (OnError == null) return;  // Do not fire.

    MimeErrorEventArgs e = new MimeErrorEventArgs();
    e.Charset = obj.GetCharset();
    e._ErrorCode = errorCode;
    e._Description = description;

    try {
      OnError(this, e);
    }
    catch (Exception ex) {
      string msg = ex.Message;
      MailException ire = new MailException(ex, -1, "An unhandled error occurred in the Error event handler: " + msg);
      // Errors thrown by an Error handler go only to the message, never back to OnError, which
      // avoids recursion.
      obj.ReportError(ire);
    }
  } // FireError

  /// <summary>
  /// <para>Fired every time a header is parsed.</para>
  /// <para>This event is fired once for every top-level header in the Mime data. The begin and end of sub-parts will also call this event.</para>
  /// </summary>
  [Description("Fired every time a header is parsed.")]
  public event OnHeaderHandler OnHeader;

  /// <summary>
  /// Fires the <see cref="OnHeader" /> event.
  /// </summary>
  /// <remarks>
	///	Internal use only.  This method is used to fire events on the main thread or the background thread and should not be called directly.
  /// </remarks>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireHeader(int partIndex, string field, byte[] value) {
    if (OnHeader == null) return;  // Do not fire.

    MimeHeaderEventArgs e = new MimeHeaderEventArgs();
    e.Charset = obj.GetCharset();
    e._PartIndex = partIndex;
    e._Field = field;
    e._ValueB = value;

    try {
      OnHeader(this, e);
    }
    catch (Exception ex) {
      string msg = ex.Message;
      MailException ire = new MailException(ex, -1, "An unhandled error occurred in the Header event handler: " + msg);
      // The handler's exception is turned into an OnError event first, then recorded on the
      // message.
      ReportEventError(ire);
      obj.ReportError(ire);
    }
  } // FireHeader

  /// <summary>
  /// <para>Shows the progress of decoding/encoding the input data.</para>
  /// <para>The event is fired at a regular interval to give a reasonably accurate indication of progress in the access to the file.</para>
  /// </summary>
  [Description("Shows the progress of decoding/encoding the input data.")]
  public event OnProgressHandler OnProgress;

  /// <summary>
  /// Fires the <see cref="OnProgress" /> event.
  /// </summary>
  /// <remarks>
	///	Internal use only.  This method is used to fire events on the main thread or the background thread and should not be called directly.
  /// </remarks>
  [EditorBrowsable(EditorBrowsableState.Never)]
  public void FireProgress(int percentDone) {
    if (OnProgress == null) return;  // Do not fire.

    MimeProgressEventArgs e = new MimeProgressEventArgs();
    e.Charset = obj.GetCharset();
    e._PercentDone = percentDone;

    try {
      OnProgress(this, e);
    }
    catch (Exception ex) {
      string msg = ex.Message;
      MailException ire = new MailException(ex, -1, "An unhandled error occurred in the Progress event handler: " + msg);
      ReportEventError(ire);
      obj.ReportError(ire);
    }
  } // FireProgress

  /// <summary>
  /// <para>Called when the DecodeFromFile operation ends.</para>
  /// <para>This event is fired by the component when the <code>DecodeFromFileAsync</code> operation completes.</para>
  /// </summary>
  public event OnDecodeFromFileCompletedHandler DecodeFromFileCompleted;
  /// <summary>
  /// <para>Called when the DecodeFromStream operation ends.</para>
  /// <para>This event is fired by the component when the <code>DecodeFromStreamAsync</code> operation completes.</para>
  /// </summary>
  public event OnDecodeFromStreamCompletedHandler DecodeFromStreamCompleted;
  /// <summary>
  /// <para>Called when the DecodeFromString operation ends.</para>
  /// <para>This event is fired by the component when the <code>DecodeFromStringAsync</code> operation completes.</para>
  /// </summary>
  public event OnDecodeFromStringCompletedHandler DecodeFromStringCompleted;
  /// <summary>
  /// <para>Called when the EncodeToFile operation ends.</para>
  /// <para>This event is fired by the component when the <code>EncodeToFileAsync</code> operation completes.</para>
  /// </summary>
  public event OnEncodeToFileCompletedHandler EncodeToFileCompleted;
  /// <summary>
  /// <para>Called when the EncodeToStream operation ends.</para>
  /// <para>This event is fired by the component when the <code>EncodeToStreamAsync</code> operation completes.</para>
  /// </summary>
  public event OnEncodeToStreamCompletedHandler EncodeToStreamCompleted;
  /// <summary>
  /// <para>Called when the EncodeToString operation ends.</para>
  /// <para>This event is fired by the component when the <code>EncodeToStringAsync</code> operation completes.</para>
  /// </summary>
  public event OnEncodeToStringCompletedHandler EncodeToStringCompleted;
  
  /// <summary>
  /// Unlike FireError, this does not set Charset and does not catch exceptions from OnError
  /// handlers.
  /// </summary>
  private void ReportEventError(MailException ce) {
    if (OnError != null) {
      MimeErrorEventArgs e = new MimeErrorEventArgs();
      e._ErrorCode = ce.ErrorCode();
      e._Description = ce.GetDescription();
      OnError(this, e);
    }
  } // ReportEventError

  #endregion

  #region Properties
  /// <summary>
  /// Gets or sets an object that can be used to synchronize access to this component.
  /// </summary>
  [Description("Gets or sets an object that can be used to synchronize access to this component.")]
  public Object SyncRoot {
    // Reads through to the message, so a value set here replaces the lock made in the constructor.
    get { return obj.GetSyncRoot(); }
    set { obj.SetSyncRoot(value); }
  }


  /// <summary>
  /// <para>The boundary separating the MIME parts. Maximum length of 80 bytes.</para>
  /// </summary>
  [Category("MIME")]
  [Description("The boundary separating the MIME parts. Maximum length of 80 bytes.")]
  [DefaultValue("")]
  public string Boundary {
    get {
      try {
        return obj.GetBoundary();
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
    set {
      try {
        obj.SetBoundary(value);
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  /// <summary>
  /// <para>The value of the content-type header of the message which was encoded/decoded.</para>
  /// </summary>
  [Category("MIME")]
  [Description("The value of the content-type header of the message which was encoded/decoded.")]
  [DefaultValue("")]
  public string ContentType {
    get {
      try {
        return obj.GetContentType();
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
    set {
      try {
        obj.SetContentType(value);
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  /// <summary>
  /// <para>The attributes for content-type header of the message which was encoded/decoded.</para>
  /// </summary>
  [Category("MIME")]
  [Description("The attributes for content-type header of the message which was encoded/decoded.")]
  [DefaultValue("")]
  public string ContentTypeAttr {
    get {
      try {
        return obj.GetContentId();
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
    set {
      try {
        obj.SetContentId(value);
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  /// <summary>
  /// <para>Contains the encoded message text or a path to a file which contains the encoded message text.</para>
  /// </summary>
  [Category("MIME")]
  [Description("Contains the encoded message text or a path to a file which contains the encoded message text.")]
  public byte[] MessageB { 
    get {
      try {
        return obj.GetRootData();
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
    set {
      try {
        // The array is cloned so later changes by the caller do not alter the stored message.
        obj.SetRootData((value != null) ? (byte[])value.Clone() : null);
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  /// <summary>
  /// <para>Contains the encoded message text or a path to a file which contains the encoded message text.</para>
  /// </summary>
  [Category("MIME")]
  [Description("Contains the encoded message text or a path to a file which contains the encoded message text.")]
  [DefaultValue("")]
  public string Message {
    get {
      try {
        return TextCodec.GetString(obj.GetRootData(), obj.GetCharset());
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
    set {
      try {
        // The text is encoded with the message's current charset; changing the charset later
        // changes how Message reads back.
        obj.SetRootData(TextCodec.GetBytes(value, obj.GetCharset()));
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  /// <summary>
  /// Contains the encoded message text or a path to a file which contains the encoded message text.
  /// </summary>
  public void SetMessage(byte[] value, int offset, int length) {
    try {
      // Only bytes offset to offset+length are stored.
      obj.SetRootData(CodecUtilities.SliceBytes(value, offset, length));
    }
    catch(MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  }

  /// <summary>
  /// <para>The headers of the MIME message.</para>
  /// </summary>
  [Category("MIME")]
  [Description("The headers of the MIME message.")]
  public HeaderList MessageHeaders {
    get {
      try {
        // The list wraps the message's live headers; the false flag is passed to the list as
        // given.
        return new HeaderList(obj.GetRootHeaders(), false);
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  /// <summary>
  /// <para>String version of the MIME message headers.</para>
  /// </summary>
  [Category("MIME")]
  [Description("String version of the MIME message headers.")]
  [DefaultValue("")]
  public string MessageHeadersString {
    get {
      try {
        return obj.GetRootMarker();
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
    set {
      try {
        obj.SetRootMarker(value);
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  /// <summary>
  /// <para>Contains information about all parts of a MIME message.</para>
  /// </summary>
  [Category("MIME")]
  [Description("Contains information about all parts of a MIME message.")]
  public MIMEPartList Parts {
    get {
      try {
        return new MIMEPartList(obj.GetParts(), false);
      }
      catch(MailException ex) {
        throw new BribeNexMimeException(ex);
      }
    }
  }

  #endregion

  #region Methods
  /// <summary>
  /// <para>Sets or retrieves a configuration setting.</para>
  /// </summary>
  public string Config(string configurationString) {
    // These keys are answered before the license check, so they work on an unlicensed instance.
    if (configurationString == "NodeID") {
      return NodeIdentity.GetNodeId();
    }
    if (configurationString == "BuildInfo") {
      // Config("BuildInfo") returns this fixed string; it must track the build number in About.
      return "20.0.8131";
    }
	  if (configurationString == "MajorVersion") {
			return "20";
		}
    if (configurationString == "LicenseInfo") {
      return Asn1Codec.LicenseManager.GetLicenseInfo(28, typeof(Mime), rtk, "");
    }

    // Any other key triggers the one-time license check before being passed to the message.
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      return obj.Config(configurationString);
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // Config

  /// <summary>
  /// <para>Decodes a MIME message contained in a file.</para>
  /// </summary>
  public void DecodeFromFile() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.LoadFromFile();
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // DecodeFromFile

  public Task DecodeFromFileAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    // Only one async operation runs at a time per instance; the name is cleared in the background
    // task's finally.
    if (asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    // The check and set are not atomic, so two threads calling at once can both start.
    asyncMethodName = "DecodeFromFileAsync";

    return Task.Run(() => {
      MailException ex = null;
      try {
        obj.LoadFromFile();
      }
      catch (MailException outerEx) {
        ex = outerEx;
      }
      finally {
        // Cleared before the Completed event fires, so a handler may start the next async call.
        asyncMethodName = "";
        if (DecodeFromFileCompleted != null) {
          MimeAsyncCompletedEventArgs e = new MimeAsyncCompletedEventArgs();
          // Only MailException is captured; any other exception faults the returned Task and no
          // error data is reported.
          if (ex != null) { 
            e._ErrorCode = ex.ErrorCode();
            e._Description = ex.GetDescription();
          }
          // Raised on the thread-pool thread, not the caller's context.
          DecodeFromFileCompleted(this, e);
        }
      }
      if (ex != null) throw new BribeNexMimeException(ex);
    });
  } // DecodeFromFileAsync

  /// <summary>
  /// <para>Decodes a MIME message contained in a stream.</para>
  /// </summary>
  public void DecodeFromStream(System.IO.Stream inputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // The caller keeps ownership of the stream; it must stay open until decoding finishes.
      obj.LoadFromStream(StreamAdapter.FromStream(inputStream));
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // DecodeFromStream

  public Task DecodeFromStreamAsync(System.IO.Stream inputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "DecodeFromStreamAsync";

    return Task.Run(() => {
      MailException ex = null;
      try {
        // For the async form the stream must stay usable until the Completed event or the Task
        // ends.
        obj.LoadFromStream(StreamAdapter.FromStream(inputStream));
      }
      catch (MailException outerEx) {
        ex = outerEx;
      }
      finally {
        asyncMethodName = "";
        if (DecodeFromStreamCompleted != null) {
          MimeAsyncCompletedEventArgs e = new MimeAsyncCompletedEventArgs();
          if (ex != null) { 
            e._ErrorCode = ex.ErrorCode();
            e._Description = ex.GetDescription();
          }
          DecodeFromStreamCompleted(this, e);
        }
      }
      if (ex != null) throw new BribeNexMimeException(ex);
    });
  } // DecodeFromStreamAsync

  /// <summary>
  /// <para>Decodes a MIME message contained in a property.</para>
  /// </summary>
  public void DecodeFromString() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // Decodes from the data previously stored through Message, MessageB or SetMessage.
      obj.LoadFromMemory();
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // DecodeFromString

  public Task DecodeFromStringAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "DecodeFromStringAsync";

    return Task.Run(() => {
      MailException ex = null;
      try {
        obj.LoadFromMemory();
      }
      catch (MailException outerEx) {
        ex = outerEx;
      }
      finally {
        asyncMethodName = "";
        if (DecodeFromStringCompleted != null) {
          MimeAsyncCompletedEventArgs e = new MimeAsyncCompletedEventArgs();
          if (ex != null) { 
            e._ErrorCode = ex.ErrorCode();
            e._Description = ex.GetDescription();
          }
          DecodeFromStringCompleted(this, e);
        }
      }
      if (ex != null) throw new BribeNexMimeException(ex);
    });
  } // DecodeFromStringAsync

  /// <summary>
  /// <para>Encodes a MIME message and stores it in a file.</para>
  /// </summary>
  public void EncodeToFile() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SaveToFile();
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // EncodeToFile

  public Task EncodeToFileAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "EncodeToFileAsync";

    return Task.Run(() => {
      MailException ex = null;
      try {
        obj.SaveToFile();
      }
      catch (MailException outerEx) {
        ex = outerEx;
      }
      finally {
        asyncMethodName = "";
        if (EncodeToFileCompleted != null) {
          MimeAsyncCompletedEventArgs e = new MimeAsyncCompletedEventArgs();
          if (ex != null) { 
            e._ErrorCode = ex.ErrorCode();
            e._Description = ex.GetDescription();
          }
          EncodeToFileCompleted(this, e);
        }
      }
      if (ex != null) throw new BribeNexMimeException(ex);
    });
  } // EncodeToFileAsync

  /// <summary>
  /// <para>Encodes a MIME message and stores it in a stream.</para>
  /// </summary>
  public void EncodeToStream(System.IO.Stream outputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      obj.SaveToStream(StreamAdapter.FromStream(outputStream));
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // EncodeToStream

  public Task EncodeToStreamAsync(System.IO.Stream outputStream) {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "EncodeToStreamAsync";

    return Task.Run(() => {
      MailException ex = null;
      try {
        obj.SaveToStream(StreamAdapter.FromStream(outputStream));
      }
      catch (MailException outerEx) {
        ex = outerEx;
      }
      finally {
        asyncMethodName = "";
        if (EncodeToStreamCompleted != null) {
          MimeAsyncCompletedEventArgs e = new MimeAsyncCompletedEventArgs();
          if (ex != null) { 
            e._ErrorCode = ex.ErrorCode();
            e._Description = ex.GetDescription();
          }
          EncodeToStreamCompleted(this, e);
        }
      }
      if (ex != null) throw new BribeNexMimeException(ex);
    });
  } // EncodeToStreamAsync

  /// <summary>
  /// <para>Encodes a MIME message and stores it as a string in MessageB.</para>
  /// </summary>
  public void EncodeToString() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // The encoded result is stored in the message data, readable through Message or MessageB.
      obj.SaveToMemory();
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // EncodeToString

  public Task EncodeToStringAsync() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    if (asyncMethodName.Length > 0) {
      throw new InvalidOperationException("The previous call to '" + asyncMethodName + "' has not yet completed.");
    }
    asyncMethodName = "EncodeToStringAsync";

    return Task.Run(() => {
      MailException ex = null;
      try {
        obj.SaveToMemory();
      }
      catch (MailException outerEx) {
        ex = outerEx;
      }
      finally {
        asyncMethodName = "";
        if (EncodeToStringCompleted != null) {
          MimeAsyncCompletedEventArgs e = new MimeAsyncCompletedEventArgs();
          if (ex != null) { 
            e._ErrorCode = ex.ErrorCode();
            e._Description = ex.GetDescription();
          }
          EncodeToStringCompleted(this, e);
        }
      }
      if (ex != null) throw new BribeNexMimeException(ex);
    });
  } // EncodeToStringAsync

  /// <summary>
  /// <para>Resets all properties and clears the Parts array.</para>
  /// </summary>
  public void Reset() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // Clears everything, including settings kept by the constructor such as Boundary and
      // ContentType.
      obj.Reset();
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // Reset

  /// <summary>
  /// <para>Resets data related properties and clears the Parts array.</para>
  /// </summary>
  public void ResetData() {
    if (!rtk_pass) {
      DoLicenseCheck();
      rtk_pass = true;
    }
    try {
      // Clears only data related properties, unlike Reset.
      obj.ClearMessage();
    } catch (MailException ex) {
      throw new BribeNexMimeException(ex);
    }
  } // ResetData

  #endregion
}
}
