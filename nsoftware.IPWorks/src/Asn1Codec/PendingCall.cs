/*
 * Holds one deferred notification for a TcpClientControl. Each Queue method records an action code
 * and its arguments, replacing anything queued before. Flush takes the lock on the control's
 * SyncRoot, clears the action, calls the matching owner method, and pulses all threads waiting on
 * that lock.
 */
namespace Asn1Codec {
	internal class PendingCall {
		private const int ActionSslStatus = 2;
		private const int ActionSslServerAuthentication = 3;
		private const int ActionConnected = 4;
		private const int ActionDisconnected = 5;
		private const int ActionResult = 6;
		private const int ActionStatus = 7;
		private const int ActionSslHandshake = 8;
		private TcpClientControl owner;
		private object syncRoot;
		private int action;
		private MailException error;
		private string statusText;
		private object firstArg;
		private object secondArg;
		private byte[] certificate;
		private string certSubject;
		private string certIssuer;
		private string text;
		private bool[] accept;
		internal PendingCall(TcpClientControl control) {
			owner = control;
			syncRoot = control.SyncRoot;
		}
		internal void QueueEndElement(MailException e) {
			action = ActionConnected;
			error = e;
		}
		internal void QueueNamedStart(string message, MailException e) {
			action = ActionStatus;
			statusText = message;
			error = e;
		}
		internal void QueueCharacters(MailException e) {
			action = ActionDisconnected;
			error = e;
		}
		internal void QueueRaw(byte[] cert, string subject, string issuer, string status, bool[] accepted) {
			action = ActionSslServerAuthentication;
			certificate = cert;
			certSubject = subject;
			certIssuer = issuer;
			text = status;
			accept = accepted;
		}
		internal void QueueText(string message) {
			action = ActionSslStatus;
			text = message;
		}
		internal void QueueTwoArgs(MailException e, object first, object second) {
			action = ActionResult;
			error = e;
			firstArg = first;
			secondArg = second;
		}
		/// <summary>
		/// Unlike QueueTwoArgs, this clears both extra arguments.
		/// </summary>
		internal void QueueNullArgs(MailException e) {
			action = ActionSslHandshake;
			error = e;
			firstArg = null;
			secondArg = null;
		}
		internal void Flush() {
			lock (syncRoot) {
				// The action is cleared before the owner call. So IsIdle reads true during the
				// callback, a second Flush does nothing, and a call queued from inside the
				// callback is kept for the next Flush.
				int pending = action;
				action = 0;
				switch (pending) {
				case ActionSslStatus:
					owner.ReportSslStatus(text);
					break;
				case ActionSslServerAuthentication:
					owner.OnSslServerAuthentication(certificate, certSubject, certIssuer, text, accept);
					break;
				case ActionResult:
					owner.OnSslClosed(error, firstArg, secondArg);
					break;
				case ActionSslHandshake:
					owner.OnSslHandshakeResult(error);
					break;
				case ActionConnected:
					owner.NotifyConnectResult(error);
					break;
				case ActionStatus:
					owner.LogStatus(statusText, error);
					break;
				case ActionDisconnected:
					owner.NotifyDisconnect(error);
					break;
				}
				// Waiters are pulsed even when nothing was pending.
				SystemUtil.PulseAll(syncRoot);
			}
		}
		/// <summary>
		/// Zero means nothing is queued; the field is read without taking the lock.
		/// </summary>
		internal bool IsIdle() {
			return action == 0;
		}
	}
}
