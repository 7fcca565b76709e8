/*
 * Same shape as the rexec client, but on the rsh port (514) and forwarding callbacks to an
 * IErrorAndDataEvents owner. The local user name is kept in the base's Arguments slot and the
 * SetCommand2 value in WorkingDirectory.
 */
using Asn1Codec.Support;
namespace Asn1Codec {
	internal class RshClient : ProcessSession
	{
	internal const int RshPort = 514;

	private IErrorAndDataEvents events = null;

	public RshClient(object owner, object context) : base(context) {
		if (owner is IErrorAndDataEvents) { events = (IErrorAndDataEvents)owner; }
		InitializePort(); }

	public override void Reset() { InitializePort(); }
	/// <summary>
	/// Port errors are ignored, so construction and Reset do not fail here.
	/// </summary>
	private void InitializePort() {
		try { SetRemotePort(RshPort); }
		catch (MailException) { } }


	public string GetCommand2() {
		return GetWorkingDirectory(); }
	
	/// <summary>
	/// The value also becomes the local user name when none is set yet, so the first call fills
	/// both slots; later calls change only WorkingDirectory.
	/// </summary>
	public void SetCommand2(string value) {
		if (GetLocalUserName().Length == 0) { SetLocalUserName(value); }
		SetWorkingDirectory(value); }


	public string GetLocalUserName() {
		return GetArguments(); }

	public void SetLocalUserName(string value) {
		SetArguments(value); }

	public override void RaiseConnected(int code, string description) {
		if (events != null) events.ReportFault(code, description); }

	public override void RaiseConnectionStatus(string eventName, int code, string description, string extra) {
		if (events != null) events.ReportNotice(eventName, code, description); }

	public override void RaiseDisconnected(int code, string description) {
		if (events != null) events.ReportWarn(code, description); }

	public override void OnDataComplete(byte[] data, bool endOfMessage) {
		if (events != null) events.ReportChunk(data, endOfMessage); }
	
	/// <summary>
	/// The owner is notified before the base handler runs.
	/// </summary>
	public override void OnStdoutData(byte[] data, bool endOfMessage) {
		if (events != null) events.ReportPayload(data, endOfMessage);
		base.OnStdoutData(data, endOfMessage); }
	
	public override void OnStatus(int code, string message) {
		if (events != null) events.ReportInfo(code, message); }
}
}
