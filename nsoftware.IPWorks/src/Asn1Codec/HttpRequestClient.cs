/*
 * Sends HTTP requests whose body is built from form and file variables as a multipart/form-data
 * message, on top of the base HTTP request class. Send and SendUrl go through PerformAction. It
 * takes the busy flag under SyncRoot, copies every form and file variable into the MimeMessage
 * held in Request, and hands that message to the base request through a temporary file and a
 * content type that carries the message boundary. It then runs the base action. Reset and
 * Interrupt share the same entry point, while Get, Head, Post and Delete call the base action
 * directly. Callbacks from the base class are passed to the owner when it implements
 * IUploadEvents.
 */
using System;

using Support;

namespace Asn1Codec {
    internal class HttpRequestClient : HttpRequestClient2 {
        /// <summary>
        /// Error code thrown by PerformAction when an action is already running.
        /// </summary>
        public const int BusyErrorCode2 = 532; // Constants - error

        private const int ActionIdle = 0; // Idle
        internal const int ActionBuild = 1;
        private const int ActionReset = 2; // Reset

        /// <summary>
        /// Holds ActionIdle while no action runs. PerformAction sets it under SyncRoot and always
        /// puts it back in its finally block, so a second Send or Reset during a running one fails
        /// with BusyErrorCode2.
        /// </summary>
        private int currentAction;

        /// <summary>
        /// Message that collects the form and file parts on each Send; it is disposed in
        /// HandleInterruptRequest.
        /// </summary>
        protected internal MimeMessage Request;

        /// <summary>
        /// Null when the owner does not implement IUploadEvents; then every event override below
        /// does nothing, apart from the base call in RaiseDisconnected.
        /// </summary>
        private IUploadEvents uploadEvents;

        private ObjectList fileVariables = new ObjectList();
        private ObjectList formVariables = new ObjectList();

        public HttpRequestClient(object owner, object settings) : base(owner, settings) {
            if (owner is IUploadEvents)
                uploadEvents = (IUploadEvents)owner;

            Request = new MimeMessage(null, settings);

            Request.SetEmitLeadingNewline(false);
            Request.SetMaxParts(-1);
        }

        #region Events

        /// <summary>
        /// Disposes the message before the base handler runs.
        /// </summary>
        public override void HandleInterruptRequest(bool disposing) {
            if (Request != null)
                Request.Dispose();

            base.HandleInterruptRequest(disposing);
        }

        /// <summary>
        /// Handles the options this class owns and passes every other name to the base. A set
        /// returns an empty string; a query returns the current value.
        /// </summary>
        protected internal override string ApplyOption(PropertyRequest request) {
            if (request.Matches("DontFoldHeaders"))
                return Request.ApplyOption(request);

            if (request.Matches("FoldHeaders")) {
                // FoldHeaders is the inverse of the message's DontFoldHeaders flag. A query
                // returns the negated flag as a bool string, and a set stores the negated value.
                if (request.IsQuery())
                    return (!Request.IsDontFoldHeaders()).ToString () ?? "";

                Request.SetDontFoldHeaders(!request.GetBool());
            }
            else if (request.Matches("FileVarContentTransferEncoding")) {
                // The value is kept per file variable in its Boundary2 field, which Send later
                // uses as that part's transfer encoding. An index outside the list throws error
                // 202.
                int index = request.GetIndex();

                if (request.IsQuery())
                    return GetFileVariable(index).GetBoundary2 ();

                GetFileVariable(index).SetBoundary2(request.GetValue());
            }
            else if (request.Matches("HTTPMethod")) {
                if (request.IsQuery()) {
                    // An unset method is reported as POST.
                    if (GetHttpMethod ().Length != 0)
                        return GetHttpMethod ();

                    return "POST";
                }
                else
                    SetHttpMethod(request.GetValue());
            }
            else
                return base.ApplyOption(request);

            return "";
        }

        /// <summary>
        /// Appends a part that carries only the field name and file name; no stream or data is
        /// attached here.
        /// </summary>
        public void AddFileVariable(string name, string fileName) {
            fileVariables.Add(new FormDataPart(name, fileName, (StreamAdapter)null, (byte[])null));
        }

        public void AddFormVariable(string name, string value) {
            formVariables.Add(new FormFieldPart(name, value));
        }

        #endregion

        #region Msic functions

        public override void Interrupt() {
            // Interrupt does not check or take the busy flag, so it can be called while an action
            // runs.
            PerformAction(0);
        }

        public override void Reset() {
            // Clears both variable lists and runs base action 4; like Send, it fails with the busy
            // error while another action runs.
            PerformAction(2);
        }

        public void Send() {
            PerformAction(1);
        }

        public void SendUrl(string url) {
            SetUrl(url);
            PerformAction(1);
        }

        #endregion

        #region FormFieldPart Functions

        public FormFieldPart GetFormVariable(int index) // GetFormVar
        {
            EnsureFormVariable(index);
            return (FormFieldPart)formVariables.GetItem(index);
        }

        internal void EnsureFormVariable(int index) {
            // Valid indexes run from 0 to count minus 1; anything else throws error 202. A slot
            // that holds null is filled with a new empty part on first access, so the getters
            // never return null.
            if (index < 0 || index >= formVariables.GetCount())
                throw new MailException (202,
                        "Invalid FormVarIndex.");

            if (formVariables.GetItem(index) == null)
                formVariables.SetItem(new FormFieldPart(), index);
        }

        public ObjectList GetFormVariables() // GetFormVars
        {
            return formVariables;
        }

        public int GetFormVariableCount() // GetFormVarCount
        {
            return formVariables.GetCount();
        }

        public void SetFormVariableCount(int count) // SetFormVarCount
        {
            // Negative counts throw error 202. Resizing is left to ObjectList.SetSize, and any
            // slot that reads back null is filled later by EnsureFormVariable.
            if (count < 0)
                throw new MailException (202,
                        "Invalid FormVarCount.");

            formVariables.SetSize(count);
        }

        public void AppendFormVariable(FormFieldPart field) {
            formVariables.Add(field);
        }

        public void RemoveFormVariable(int index) // RemoveFormVar
        {
            // No index check here; an out-of-range index behaves as ObjectList.RemoveAt does.
            formVariables.RemoveAt(index);
        }

        #endregion

        #region FormDataPart functions

        public FormDataPart GetFileVariable(int index) // GetFileVar
        {
            EnsureFileVariable(index);
            return (FormDataPart)fileVariables.GetItem(index);
        }

        internal void EnsureFileVariable(int index) {
            if (index < 0 || index >= fileVariables.GetCount())
                throw new MailException (202,
                        "Invalid FileVarIndex.");

            if (fileVariables.GetItem(index) == null)
                fileVariables.SetItem(new FormDataPart(), index);
        }

        public int GetFileVariableCount() // GetFileVarCount
        {
            return CountFileVariables ();
        }

        public void SetFileVariableCount(int count) // SetFileVarCount
        {
            GrowFileVariables(count);
        }

        public ObjectList GetFileVariables() // GetFileVars
        {
            return fileVariables;
        }

        public int CountFileVariables() {
            return fileVariables.GetCount();
        }

        /// <summary>
        /// Adds parts up to the count; a count smaller than the current size truncates the list,
        /// so Reset with 0 clears file variables.
        /// </summary>
        private void GrowFileVariables(int count) {
            if (count < 0)
                throw new MailException (202,
                        "Invalid FileVarCount.");

            // Unlike the form list, growing adds real empty parts, so new slots are never null.
            // Example: count 3 with 1 item adds 2 parts.
            if (count > fileVariables.GetCount())
                for (int i = fileVariables.GetCount(); i < count; i++)
                    fileVariables.Add(new FormDataPart());
            else
                fileVariables.SetSize(count);
        }

        public void AppendFileVariable(FormDataPart part) {
            fileVariables.Add(part);
        }

        public void RemoveFileVariable(int index) {
            fileVariables.RemoveAt(index);
        }

        #endregion

        /// <summary>
        /// Get, Head, Post and Delete skip PerformAction. They run the base action directly,
        /// without the busy check here and without building a body from the form or file variables.
        /// </summary>
        public override void Get(string url) {
            SetUrl(url);
            base.ExecuteAction(1);
        }

        public override void Head(string url) {
            SetUrl(url);
            base.ExecuteAction(3);
        }

        public override void Post(string url) {
            SetUrl(url);
            base.ExecuteAction(2);
        }

        public override void Delete(string url) {
            SetUrl(url);
            base.ExecuteAction(6);
        }

        /// <summary>
        /// Action 0 raises an interrupt and returns at once, 1 builds and sends the multipart body,
        /// and 2 clears the variables and resets the base. Any other value passes the busy check
        /// and reaches the finally block without running anything.
        /// </summary>
        private void PerformAction(int action) {
            if (action == 0) {
                RaiseInterrupt();
                return;
            }

            FilePath tempFile = null;

            // The busy check and the state change happen under one lock, so two threads cannot
            // both start an action.
            lock (SyncRoot) {
                if (currentAction != 0)
                    throw new MailException (BusyErrorCode2,
                            "Busy performing current action.");

                ResetSession();

                currentAction = action;
            }

            try {
                switch (action) {
                    case 2: // Reset
                        SetFormVariableCount(0);
                        GrowFileVariables(0);

                        base.ExecuteAction(4);
                        break;

                    case 1: // Send
                        Request.RunAction(5);

                        int formCount = GetFormVariableCount();
                        int fileCount = CountFileVariables();

                        ObjectList parts = Request.GetParts();

                        // Form parts are added before file parts, which sets their order in the
                        // body.
                        for (int i = 0; i < formCount; i++) {
                            FormFieldPart field = GetFormVariable(i);

                            // The field name is encoded with the client's charset and stored as
                            // content bytes; a field reported as non-ASCII then gets an empty raw
                            // body.
                            field.SetContentBytes(CodecUtilities.EncodeWithCharset(field.GetFieldName(), GetCharset()));
                            if (field.HasNonAscii())
                                field.SetBodyRaw("");

                            // Form fields get transfer encoding index 0 with no encoding name.
                            field.SetTransferEncodingIndex(0);
                            field.SetTransferEncoding("");
                            parts.Add(field);
                        }

                        for (int j = 0; j < fileCount; j++) {
                            FormDataPart part = GetFileVariable(j);

                            // A file part without a content type is sent as
                            // application/octet-stream.
                            if (part.GetContentType().Length == 0)
                                part.SetContentType("application/octet-stream");

                            // When no per-file value was set through
                            // FileVarContentTransferEncoding, the part uses index 4; otherwise
                            // that value becomes the part's transfer encoding name.
                            if (part.GetBoundary2().Length == 0) {
                                part.SetTransferEncodingIndex(4);
                                part.SetTransferEncoding("");
                            }
                            else
                                part.SetTransferEncoding(part.GetBoundary2());

                            parts.Add(part);
                        }

                        // With no variables at all, no temp file is made, and base action 2 runs
                        // with no body set here.
                        if (formCount + fileCount > 0) {
                            tempFile = FilePath.CreateTemp("galraria", "tmp");

                            // The temp file path, as UTF-8 bytes, is given to the message before
                            // RunAction(3). The same path then becomes the request file name, and
                            // the message boundary is quoted into the content type: boundary abc
                            // gives multipart/form-data; boundary="abc".
                            Request.SetRootData(CodecUtilities.EncodeUtf8Bytes(tempFile.GetPath()));
                            Request.RunAction(3);

                            SetContentType("multipart/form-data; boundary=\"" +
                                 Request.GetBoundary() + "\"");

                            SetFileName(tempFile.GetPath());
                        }

                        base.ExecuteAction(2);
                        break;
                }
            } finally {
                try {
                    // The temp file is removed even when the send failed. A failed delete only
                    // adds a warning, so it does not hide the pending error below.
                    if (tempFile != null)
                        tempFile.Delete();
                }
                catch (Exception) {
                    AddWarning(new MailException (WarningCode,
                            "Could not delete temporary file \"" +
                            tempFile.GetName() + "\"."));
                }

                lock (SyncRoot) {
                    try {
                        if (PendingError != null) {
                            // Error 201 also drops the connection before the pending error is
                            // thrown; any MailException from that disconnect is ignored.
                            if (PendingError.ErrorCode() == 201) { 
                                try {
                                    DisconnectInternal(false, false);
                                }
                                catch (MailException) {}
                            }

                            ThrowPendingError();
                        }
                    }
                    finally {
                        // Runs even when ThrowPendingError throws, so the client always returns to
                        // idle.
                        currentAction = ActionIdle;
                        RestorePreviousThread();
                    }
                }
            }
        }

        #region Multiple events

        public override void RaiseConnected(int statusCode, string description) {
            if (uploadEvents != null)
                uploadEvents.FireConnected(statusCode, description);
        }

        /// <summary>
        /// The extra argument is not passed on.
        /// </summary>
        public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
            if (uploadEvents != null)
                uploadEvents.FireConnectionStatus(connectionEvent, statusCode, description);
        }

        public override void FireRedirect(string location, bool[] accept) {
            if (uploadEvents != null)
                uploadEvents.FireRedirect(location, accept);
        }

        public override void RaiseDisconnected(int statusCode, string description) {
            base.RaiseDisconnected(statusCode, description);

            if (uploadEvents != null)
                uploadEvents.FireDisconnected(statusCode, description);
        }

        public override void OnError(int errorCode, string description) {
            if (uploadEvents != null)
                uploadEvents.FireError(errorCode, description);
        }

        public override void FireHeader(string field, string value) {
            // Header and cookie events are suppressed once an error is pending.
            if (uploadEvents != null && PendingError == null)
                uploadEvents.FireHeader(field, value);
        }

        public override void FireSetCookie(string name, string value, string expires, string domain, string path, bool secure) {
            if (uploadEvents != null && PendingError == null)
                uploadEvents.FireSetCookie(name, value, expires, domain, path, secure);
        }

        /// <summary>
        /// Direction 0 is the upload: its start reports 0 percent, its data reports the tracker's
        /// percent and its end reports 100. Other directions map to the start, transfer and end
        /// transfer events.
        /// </summary>
        public override void OnProgress(int direction) {
            if (uploadEvents != null) {
                if (direction == 0)
                    uploadEvents.FireUploadProgress(0);
                else
                    uploadEvents.FireStartTransfer(direction);
            }
        }

        public override void OnData(int direction, long bytesTransferred, byte[] data) {
            if (uploadEvents != null) {
                // The percent comes from the tracker kept for this direction, based on the bytes
                // transferred so far.
                int percent = ProgressTrackers[direction].GetPercent(bytesTransferred);

                if (direction == 0)
                    uploadEvents.FireUploadProgress(percent);
                else
                    uploadEvents.FireTransfer(direction, bytesTransferred, percent, data);
            }
        }

        public override void OnFinished(int direction) {
            if (uploadEvents != null) {
                if (direction == 0)
                    uploadEvents.FireUploadProgress(100);
                else
                    uploadEvents.FireEndTransfer(direction);
            }
        }

        #endregion

        #region Single events

        public override void RaiseLog(int logLevel, string message, string logType) {
            if (uploadEvents != null)
                uploadEvents.FireLog(logLevel, message, logType);
        }

        public override void FireStatus(string httpVersion, int statusCode, string description) {
            if (uploadEvents != null)
                uploadEvents.FireStatus(httpVersion, statusCode, description);
        }

        #endregion
    }
}
