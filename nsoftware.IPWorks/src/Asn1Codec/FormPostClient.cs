/*
 * Sends a list of name/value form variables over HTTP in one of three ways chosen by
 * SetEncodingType: as a URL-encoded POST body, as a multipart/form-data POST body built through a
 * MimeMessage, or appended to the request URL as a query for a GET. PerformAction is the single
 * entry point for sending, resetting and interrupting. It marks one action as running under
 * SyncRoot, so a second concurrent send or reset fails instead of overlapping. Transfer, header,
 * status and log callbacks from the base client are passed on to the owner only when the owner
 * implements IHttpEvents.
 */
namespace Asn1Codec {
	internal class FormPostClient : HttpRequestClient2 
	{
		protected const int ActionSend = 0;
		protected internal const int ActionExecute = 1;
		protected const int ActionReset = 2;
		internal const int EncodingUrlEncoded = 0;
		internal const int EncodingMultipart = 1;
		internal const int EncodingRaw = 2;
		/// <summary>
		/// Zero means idle; any other value marks a send or reset in progress and is set and
		/// cleared only under the SyncRoot lock.
		/// </summary>
		private int currentAction;
		/// <summary>
		/// Holds the last value given to SetEncodingType (0 URL-encoded, 1 multipart, 2 query
		/// string); PerformAction reads it to pick how variables are sent.
		/// </summary>
		private int encoding;
		private MimeMessage mimeMessage;
		private IHttpEvents events;
		private Support.ObjectList formVariables = new Support.ObjectList();
		public FormPostClient(object owner, object context) : base(owner, context) 
		{
			if (owner is IHttpEvents) 
			{
				events = (IHttpEvents)owner;
			}
			mimeMessage = new MimeMessage(null, context);
			mimeMessage.SetMaxParts(-1);
		}
		public override void HandleInterruptRequest(bool disposing) {
			if (mimeMessage != null) 
			{
				mimeMessage.Dispose();
			}
			base.HandleInterruptRequest(disposing);
		}
		public void AddFormVariable(string name, string value) {
			formVariables.Add((object)new FormFieldPart(name, value));
		}
		/// <summary>
		/// Goes through PerformAction(0), which raises the interrupt before taking the busy lock,
		/// so it works while another action is running.
		/// </summary>
		public override void Interrupt() 
		{
			PerformAction(0);
		}
		public override void Reset() 
		{
			PerformAction(2);
		}
		public void Execute() 
		{
			PerformAction(1);
		}
		public void ExecuteAt(string url) 
		{
			SetUrl(url);
			PerformAction(1);
		}
		/// <summary>
		/// Joins every variable as name=value with '&amp;' between pairs and none after the last;
		/// names and values both pass through the same transformation. An empty list yields an
		/// empty string, and two variables a/1 and b/2 give "a=1&amp;b=2" before transformation.
		/// </summary>
		private string BuildUrlEncodedQuery() 
		{
			Support.TextBuilder query = new Support.TextBuilder();
			for (int i = 0; i < GetFormVariableCount(); i++) 
			{
				// GetFormVariable fills a null slot with an empty part, so the loop never sees
				// null.
				FormFieldPart variable = GetFormVariable(i);
				query.Append(CodecUtilities.TransformUtf8ToTrimmedString(3, variable.GetName()));
				query.Append('=');
				query.Append(CodecUtilities.TransformUtf8ToTrimmedString(3, variable.GetFieldName()));
				if (i < GetFormVariableCount() - 1) 
				{
					query.Append('&');
				}
			}
			return query.GetText();
		}
		/// <summary>
		/// A query for usePlatformURLEncoder always answers "false"; setting it is accepted but
		/// only returns an empty string. Every other option name goes to the base client.
		/// </summary>
		protected internal override string ApplyOption(PropertyRequest request) {
			if (request.HasName("usePlatformURLEncoder")) 
			{
				if (request.IsQuery()) 
				{
					return "false";
				}
			}
			else 
			{
				return base.ApplyOption(request);
			}
			return "";
		}
		/// <summary>
		/// Get, Head, Post and Delete call the base action directly, so they skip the busy flag and
		/// send no form variables.
		/// </summary>
		public override void Get(string url) 
		{
			SetUrl(url);
			base.ExecuteAction(1);
		}
		public override void Head(string url) 
		{
			SetUrl(url);
			base.ExecuteAction(3);
		}
		public override void Post(string url) 
		{
			SetUrl(url);
			base.ExecuteAction(2);
		}
		public override void Delete(string url) 
		{
			SetUrl(url);
			base.ExecuteAction(6);
		}
		/// <summary>
		/// A rejected call throws from the first locked block, which sits outside the second try,
		/// so the running action keeps its busy flag; a call that got past the check always clears
		/// the flag in the final finally block, even if the request throws.
		/// </summary>
		public void PerformAction(int action) 
		{
			if (action == 0) 
			{
				RaiseInterrupt();
				return;
			}
			object syncRoot = SyncRoot;
			bool lockTaken = false;
			try 
			{
				System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
				if (currentAction != 0) 
				{
					throw new MailException(143, "Busy performing other action.");
				}
				ResetSession();
				currentAction = action;
			} finally 
			{
				if (lockTaken) 
				{
					System.Threading.Monitor.Exit(syncRoot);
				}
			}
			try 
			{
				if (action == 2) 
				{
					// A reset empties the variables and the MIME parts, resets the base client,
					// and returns the encoding to URL-encoded with its content type.
					formVariables.Clear();
					mimeMessage.RunAction(5);
					base.ExecuteAction(4);
					SetEncodingType(0);
					return;
				}
				Support.ObjectList parts;
				int encodingType = encoding;
				switch (encodingType) {
				// An encoding value other than 0, 1 or 2 sends nothing.
				default:
					return;
				case 0:
					SetPostData(CodecUtilities.EncodeUtf8Bytes(BuildUrlEncodedQuery()));
					base.ExecuteAction(2);
					return;
				case 1:
					// The MIME message is emptied first so parts from an earlier send are not
					// carried over.
					mimeMessage.RunAction(5);
					parts = mimeMessage.GetParts();
					for (int i = 0; i < GetFormVariableCount(); i++) 
					{
						FormFieldPart variable = GetFormVariable(i);
						// Each value is sent as UTF-8 bytes inside a part whose
						// Content-Disposition header names the field.
						variable.SetContentBytes(CodecUtilities.EncodeUtf8Bytes(variable.GetFieldName()));
						variable.SetTransferEncodingIndex(0);
						variable.SetHeadersFromText("Content-Disposition: form-data; name=\"" + variable.GetName() + "\"\r\n");
						parts.Add((object)variable);
					}
					// The boundary is read only after this step, and the content type must carry
					// the same boundary that separates the body parts.
					mimeMessage.RunAction(4);
					SetContentType("multipart/form-data; boundary=\"" + mimeMessage.GetBoundary() + "\"");
					SetPostData(mimeMessage.GetRootData());
					base.ExecuteAction(2);
					return;
				case 2:
					// The query is appended to the current request URL, so a URL already holding a
					// query would gain a second '?'.
					SetUrl(GetRequestUrl() + "?" + BuildUrlEncodedQuery());
					base.ExecuteAction(1);
					return;
				}
			} finally 
			{
				syncRoot = SyncRoot;
				lockTaken = false;
				try 
				{
					System.Threading.Monitor.Enter(syncRoot, ref lockTaken);
					currentAction = 0;
				} finally 
				{
					if (lockTaken) 
					{
						System.Threading.Monitor.Exit(syncRoot);
					}
				}
			}
		}
		/// <summary>
		/// Stores the value even if unknown; only 0, 1 and 2 change the content type, and 2 clears
		/// it because the variables travel in the URL.
		/// </summary>
		public void SetEncodingType(int encodingType) 
		{
			encoding = encodingType;
			switch (encoding) {
			default:
				return;
			case 0:
				SetContentType("application/x-www-form-urlencoded");
				return;
			case 1:
				SetContentType("multipart/form-data");
				return;
			case 2:
				SetContentType("");
				return;
			}
		}
		public int GetEncodingType() 
		{
			return encoding;
		}
		public FormFieldPart GetFormVariable(int index) 
		{
			EnsureFormVariable(index);
			return (FormFieldPart)formVariables.GetItem(index);
		}
		/// <summary>
		/// Throws error 202 for an index outside the list and fills a null slot with an empty
		/// FormFieldPart, so callers always get an object.
		/// </summary>
		internal void EnsureFormVariable(int index) 
		{
			if (index < 0 || index >= formVariables.GetCount()) 
			{
				throw new MailException(202, "Invalid FormVarIndex.");
			}
			if (formVariables.GetItem(index) == null) 
			{
				formVariables.SetItem(new FormFieldPart(), index);
			}
		}
		public Support.ObjectList GetFormVariables() 
		{
			return formVariables;
		}
		public int GetFormVariableCount() 
		{
			return formVariables.GetCount();
		}
		public void SetFormVariableCount(int count) 
		{
			if (count < 0) 
			{
				throw new MailException(202, "Invalid FormVarCount.");
			}
			formVariables.SetCount(count);
		}
		public override void RaiseConnected(int statusCode, string description) {
			if (events != null) 
			{
				events.FireConnected(statusCode, description);
			}
		}
		public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
			if (events != null) 
			{
				events.FireConnectionStatus(connectionEvent, statusCode, description);
			}
		}
		public override void FireRedirect(string location, bool[] accept) {
			if (events != null) 
			{
				events.FireRedirect(location, accept);
			}
		}
		public override void RaiseDisconnected(int statusCode, string description) {
			base.RaiseDisconnected(statusCode, description);
			if (events != null) 
			{
				events.FireDisconnected(statusCode, description);
			}
		}
		/// <summary>
		/// Header and cookie events are suppressed while InnerRequest is set, so only the outer
		/// request's headers reach the owner.
		/// </summary>
		public override void FireHeader(string field, string value) {
			if (events != null && InnerRequest == null) 
			{
				events.FireHeader(field, value);
			}
		}
		public override void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
			if (events != null && InnerRequest == null) 
			{
				events.FireSetCookie(name, value, expires, domain, path, secure);
			}
		}
		public override void OnProgress(int direction) {
			if (events != null) 
			{
				events.FireStartTransfer(direction);
			}
		}
		public override void OnData(int direction, long bytesTransferred, byte[] data) {
			if (events != null) 
			{
				// The percent comes from the tracker for this direction, which maps the byte count
				// to progress.
				events.FireTransfer(direction, bytesTransferred, ProgressTrackers[direction].GetPercentDone(bytesTransferred), data);
			}
		}
		public override void OnFinished(int direction) {
			if (events != null) 
			{
				events.FireEndTransfer(direction);
			}
		}
		public override void OnError(int errorCode, string description) {
			if (events != null) 
			{
				events.FireError(errorCode, description);
			}
		}
		public override void RaiseLog(int logLevel, string message, string logType) {
			if (events != null) 
			{
				events.FireLog(logLevel, message, logType);
			}
		}
		public override void FireStatus(string httpVersion, int statusCode, string description) {
			if (events != null) 
			{
				events.FireStatus(httpVersion, statusCode, description);
			}
		}
	}
}
