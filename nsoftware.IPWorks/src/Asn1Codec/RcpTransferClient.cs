/*
 * Copies one file to or from a remote host with the rcp protocol, using RunCommand on the base
 * ProcessSession with the rexec or rsh port chosen by SetProtocol. PerformAction marks the client
 * busy and runs the handshake. Its finally block closes the local file, disconnects and clears the
 * busy flag. During a download the header's size goes into bytesRemaining, and RaiseDataIn writes
 * incoming bytes to localFile until the count reaches zero. Output from OnStdoutData collects in
 * errorOutput for error messages.
 */
using System;
using System.IO;
using Asn1Codec.Support;
namespace Asn1Codec
{
    internal class RcpTransferClient : ProcessSession
    {
	public const int BusyErrorCode = 305;
	public const int MissingLocalFileErrorCode = 306;
	public const int MissingRemoteFileErrorCode = 307;
	public const int FileOpenErrorCode = 309;
	public const int ProtocolErrorCode = 311;
	public const int InvalidResponseErrorCode = 310;
	public const int ResponseErrorCode = 344;
	public const int ServerErrorCode = 345;
	private const int ActionNone = 0;	
	private const int ActionDownload = 1;
	private const int ActionUpload = 2;
	private const int ProtocolRexec = 0;
	private const int ProtocolRsh = 1;
	private int bytesRemaining;
	private FileSource localFile;
	private int protocol;
	private int currentAction;
	private ILogEvents logEvents = null;

	/// <summary>
	/// Sent verbatim as the mode in the upload header, as in "C0600 1234 name\n".
	/// </summary>
	private string filePermissions = "0600";
	private string remoteFile = "";
	private ByteBuffer errorOutput = new ByteBuffer();

	public RcpTransferClient(object owner, object context) : base(context) {
		if (owner is ILogEvents) { logEvents = (ILogEvents)owner; }
		ResetState(); }

	public override void Reset() { ResetState(); }
	private void ResetState() {
		filePermissions = "0600";
		bytesRemaining = 0;
		remoteFile = "";
		errorOutput = new ByteBuffer();
		localFile = null;
		protocol = 0;
		currentAction = 0; }
	
	/// <summary>
	/// Wraps value in single quotes and turns each quote into '\'' so the shell reads one literal
	/// argument. For example, it's becomes 'it'\''s'.
	/// </summary>
	private static string QuoteShellArgument(string value) {
		return "'" + value.Replace("'", "'\\''") + "'"; }

	public void StartDownload() {
		RunAction(ActionDownload); }
	
	public void StartUpload() {
		RunAction(ActionUpload); }

	public int GetCurrentAction() {
		return currentAction; }

	public string GetFilePermissions() {
		return filePermissions; }

	public void SetFilePermissions(string value) {
		filePermissions = (value != null ? value : ""); 
		}

	public string GetRemoteFile() {
		return remoteFile; }

	public void SetRemoteFile(string value) {
		remoteFile = (value != null ? value : ""); }


	/// <summary>
	/// The user name and password are kept in the base's Arguments and WorkingDirectory slots.
	/// </summary>
	public string GetUserName9() {
		return GetArguments(); }

	public void SetUserName8(string value) {
		SetArguments(value); }

	public string GetPassword() {
		return GetWorkingDirectory(); }
	
	public void SetPassword(string value) {
		SetWorkingDirectory(value); }

	public int GetProtocol() {
		return protocol; }
	
	/// <summary>
	/// 0 selects the rexec port (512) and 1 the rsh port (514). Any other value throws 202 before
	/// protocol changes.
	/// </summary>
	public void SetProtocol(int value) {
		switch (value) {
		  case ProtocolRexec: SetRemotePort(RexecClient.RexecPort); break;
		  case ProtocolRsh: SetRemotePort(RshClient.RshPort); break;
		  default: throw new MailException(202, "Invalid protocol."); } 
		protocol = value; }


	public bool IsIdle2() {
		return (currentAction == ActionNone); }
	
	public void RunAction(int action) {
		PerformAction(action); }

	/// <summary>
	/// Action 0 interrupts instead of starting a transfer. The busy check and the state change
	/// happen under SyncRoot, so a second call during a transfer fails with 305.
	/// </summary>
	private void PerformAction(int action) {
		if (action == ActionNone) { RaiseInterrupt(); return; }
		lock (SyncRoot) {
			if (currentAction != ActionNone) {
				throw new MailException(BusyErrorCode, "Busy performing current action."); }
			ResetSession();
			currentAction = action; }
		try {
			if (GetFilePath().Length == 0) {
				throw new MailException(MissingLocalFileErrorCode,
					"A valid local file is required for this operation."); }
			if (remoteFile.Length == 0) {
				throw new MailException(MissingRemoteFileErrorCode,
					"A valid remote file is required for this operation."); }
			errorOutput.Clear();
			SetCustomData(EmptyBytes._u6c);
			// -1 makes RaiseDataIn pass data to the base until the file size is known.
			bytesRemaining = -1;
			switch (action) {
			  case ActionDownload:
				RunCommand("rcp -f " + QuoteShellArgument(remoteFile), false);
				SendAndReceive(NulTextBytes);
				// A leading "D" response gets one more NUL, after which a "C" line is required.
				// Otherwise the error quotes the response if it starts with NUL, or else the
				// collected error output.
				if (ResponseText.StartsWith("D", StringComparison.Ordinal)) {
					SendAndReceive(NulTextBytes); }
				if (!ResponseText.StartsWith("C", StringComparison.Ordinal)) {
					string message = "RCP protocol error. " + (ResponseText.StartsWith(NulText, StringComparison.Ordinal) ?
							ResponseText :
							errorOutput._ycC());
					throw new MailException(ProtocolErrorCode, message); }
				int start, end;
				// The size is the field between the first two spaces. In "C0644 1234 name", start
				// is 6 and end is 10, giving 1234. A missing or non-numeric field becomes error
				// 311.
				start = ResponseText.IndexOf(' ') + 1;
				end = ResponseText.IndexOf(' ', start);
				try {
					bytesRemaining = int.Parse(CodecUtilities.SubstringRange(ResponseText, start, end)); }
				catch (Exception) {
					throw new MailException(ProtocolErrorCode, "RCP protocol error. Invalid server response"); }
				try {
					localFile = new FileSource(GetFilePath());
				}
				catch (IOException) {
					throw new MailException(ErrorWrite, "Cannot write to file \"" + GetFilePath() + "\"."); }
				// A NUL then asks for the body, auto-read is enabled and Drain is called; the body
				// is written by RaiseDataIn.
				SetCustomData(EmptyBytes.NoBytes);
				SendBytesChecked(NulTextBytes);
				SetAutoRead(true);
				Drain();
				break;
			  case ActionUpload:
				RunCommand("rcp -t " + QuoteShellArgument(remoteFile), false);
				Support.FilePath source = new Support.FilePath(FilePath);
				SetCustomData(NulTextBytes);
				// The header carries the permissions, the local file's length and the remote name.
				// Any response text rejects the upload with 311 before SendFile runs.
				SendAndReceive(CodecUtilities.EncodeUtf8Bytes(
						"C" + filePermissions + " " + source.Length + " " + remoteFile + "\n"));
				if (ResponseText.Length > 0) { 
					throw new MailException(ProtocolErrorCode, "RCP protocol error. "+ ResponseText + "."); }
				SendFile(FilePath, 2, 1, false);
				ConnectInternal(false);
				break; }
					} 
			catch (MailException ex) { KeepError(ex); }
			finally {
				// Runs on success and on failure. A non-empty statusMessage becomes a 311 error.
				// BackgroundError is read before disconnecting and rethrown only after
				// currentAction is cleared, so a failed action does not leave the client busy.
				if (statusMessage.Length > 0) {
					KeepError(new MailException(ProtocolErrorCode, "RCP protocol error. "+ statusMessage + ".")); }
				lock (SyncRoot) {	/* Close file, reset state. */
					if (localFile != null) {
						try { localFile.Close(); }
						catch (IOException) { 
							KeepError(new MailException(ErrorWrite, "Cannot write to local file.")); } }
					MailException pending = BackgroundError;
					DisconnectInternal(false, false);
					currentAction = ActionNone;
					RestorePreviousThread();
					if (pending != null) { throw pending; }
				} }}

	public override void RaiseConnected(int code, string description) { 
		if (logEvents != null) logEvents.LogInfo(code, description); }

	public override void RaiseConnectionStatus(string eventName, int code, string description, string extra) { 
		if (logEvents != null) logEvents.LogWarning(eventName, code, description); }

	public override void RaiseDisconnected(int code, string description) { 
		if (logEvents != null) logEvents.LogError(code, description); }
	
	/// <summary>
	/// Writes at most bytesRemaining bytes of each chunk: with 10 remaining and 12 received, 10 are
	/// written and the count drops to -2. Math.Max keeps later copy lengths from going negative. At
	/// zero or below, a NUL is sent and ConnectInternal(false) runs, with errors ignored. A write
	/// failure records an error and disconnects without updating the count.
	/// </summary>
	public override void RaiseDataIn(byte[] data, bool endOfMessage) {
		if (bytesRemaining == -1) { base.RaiseDataIn(data, endOfMessage); return; }
		try {
			byte[] chunk = data;
			if (data.Length > bytesRemaining) {
				chunk = new byte[Math.Max(bytesRemaining, 0)];
				Array.Copy(data, chunk, chunk.Length); }
			localFile.WriteAll(chunk); }
		catch (IOException) {
			KeepError(new MailException(ErrorWrite, "Cannot write to file."));
			try { DisconnectInternal(false, false); }
			catch (MailException) { } return; }
		bytesRemaining -= data.Length;
		if (bytesRemaining <= 0) {
			try { SendBytesChecked(NulTextBytes); } catch (MailException) { }
			try { ConnectInternal(false); } catch (MailException) { } }}
	
	/// <summary>
	/// Collected so that protocol error messages can quote it.
	/// </summary>
	public override void OnStdoutData(byte[] data, bool endOfMessage) { errorOutput.Append(data); }

}
}
