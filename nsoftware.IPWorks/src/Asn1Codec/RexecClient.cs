/*
 * Runs remote commands on the rexec port (512) on top of ProcessSession, and forwards connection,
 * data and status callbacks to the owner when it is a RexecEventSink. The user name and password
 * live in the base's Arguments and WorkingDirectory slots.
 */
using Asn1Codec.Support;

namespace Asn1Codec {
	internal class RexecClient : ProcessSession
	{
	public const int RexecPort = 512;

	private RexecEventSink eventSink = null;

	public RexecClient(object owner, object context) : base(context) {
		if (owner is RexecEventSink) { eventSink = (RexecEventSink)owner; }
		InitializePort(); }

	public override void Reset() { InitializePort(); }
	/// <summary>
	/// A MailException from setting the port is ignored, so construction and Reset do not fail
	/// here.
	/// </summary>
	private void InitializePort() {
		try { SetRemotePort(RexecPort); }
		catch (MailException) { } }


	public string GetUserName7() {
		return GetArguments(); }

	public void SetUserName6(string value) {
		SetArguments(value); }

	public string GetPassword() {
		return GetWorkingDirectory(); }
	
	public void SetPassword(string value) {
		SetWorkingDirectory(value); }

	public override void RaiseConnected(int code, string description) {
		if (eventSink != null) eventSink._qRA(code, description); }

	public override void RaiseConnectionStatus(string eventName, int code, string description, string extra) {
		if (eventSink != null) eventSink._Qs(eventName, code, description); }

	/// <summary>
	/// command is cleared after the owner is notified.
	/// </summary>
	public override void RaiseDisconnected(int code, string description) {
		if (eventSink != null) eventSink._dic(code, description);
		command = ""; }

	public override void OnDataComplete(byte[] data, bool endOfMessage) {
		if (eventSink != null) eventSink._p8(data, endOfMessage); }
	
	/// <summary>
	/// The owner sees the data before the base handler runs.
	/// </summary>
	public override void OnStdoutData(byte[] data, bool endOfMessage) {
		if (eventSink != null) eventSink._Vrc(data, endOfMessage);
		base.OnStdoutData(data, endOfMessage); }
	
	public override void OnStatus(int code, string message) {
		if (eventSink != null) eventSink._vRC(code, message); }
}
}
