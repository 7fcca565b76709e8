/*
 * Performs a WHOIS lookup over a line-based connection on port 43. When no server is set, Lookup
 * first asks the default server and scans its replies for a refer: line (for whois.iana.org) or a
 * whois server: line to find the registrar server. It then sends the domain to that server and
 * appends every reply line to the result until the connection closes. The state flag, taken under
 * SyncRoot, stops a second lookup or a server change from starting while one runs. Connection
 * events are passed to the owner when it implements IConnectionEvents.
 */
using System;
using System.Globalization;

using Support;

namespace Asn1Codec {
    internal class WhoisClient : TransferSession {
        public const int ErrorNoRegistrar = 125; // Constants - error

        public const int ErrorBusy = 531; // Constants  - error

        private const int WhoisPort = 43; // Constants  - WHOIS

        private const int StateIdle = 0; // Idle
        private const int StateBusy = 1; // Doing

        private int state;

        private IConnectionEvents events;

        /// <summary>
        /// Empty means the registrar is looked up through the default server. A referral found by
        /// Lookup is stored here and used directly by later lookups until Reset or SetServer
        /// changes it.
        /// </summary>
        private string server = "";
        private string defaultServer = "whois.internic.net";

        private TextBuilder result = new TextBuilder();

        public WhoisClient(object owner, object settings) : base(owner, settings) {
            if (owner is IConnectionEvents)
                events = (IConnectionEvents)owner;

            // A MailException while setting port 43 or single-line mode is ignored.
            try {
                SetPort5(WhoisPort);
                SetSingleLineMode(true);
            }
            catch (MailException) {}
        }

        /// <summary>
        /// Restores the default server and clears the server and result, without checking the busy
        /// flag.
        /// </summary>
        public override void Reset() {
            state = StateIdle;
            server = "";
            defaultServer = "whois.internic.net";

            result = new TextBuilder();
        }

        #region Properties

        public bool IsIdle() {
            return state == StateIdle;
        }

        public void Lookup(string domain) {
            // A null domain does nothing; an empty one raises an interrupt instead of a lookup.
            if (domain == null)
                return;

            if (domain.Length == 0) {
                RaiseInterrupt();
                return;
            }

            lock (SyncRoot) {
                if (state != StateIdle)
                    throw new MailException (ErrorBusy,
                            "Busy performing current action.");

                ResetSession();

                state = StateBusy;
            }

            try {
                if (server.Length == 0) {
                    SetRemoteHost(defaultServer);

                    lock (SyncRoot)
                        DisconnectInternal(true, true);

                    // whois.iana.org, compared without case, gets the bare domain; any other
                    // default server gets it prefixed with domain and a space.
                    if (defaultServer.ToLower(
                            CultureInfo.
                                InvariantCulture).Equals(
                            "whois.iana.org"))
                        SendBytesChecked(
                            CodecUtilities.EncodeUtf8Bytes(
                                domain + LineTerminator));
                    else
                        SendBytesChecked(
                            CodecUtilities.EncodeUtf8Bytes(
                                "domain " +
                                domain + LineTerminator));

                    // Keeps reading responses until one yields a non-empty server name.
                    while (true) {
                        ReceiveResponse();

                        int start = -1;

                        // The search runs on a lowercase copy, so Refer: and REFER: also match.
                        if (defaultServer.ToLower(
                                CultureInfo.
                                    InvariantCulture).Equals(
                                "whois.iana.org"))
                            start = ResponseText.ToLower(
                                     CultureInfo.
                                         InvariantCulture)
                                    .IndexOf(
                                        "refer:", StringComparison.Ordinal);
                        else
                            start = ResponseText.ToLower(
                                     CultureInfo.
                                         InvariantCulture)
                                    .IndexOf(
                                        "whois server:", StringComparison.Ordinal);

                        int end = 0;

                        if (start != -1) {
                            try {
                                start += defaultServer.ToLower(
                                             CultureInfo.InvariantCulture).Equals(
                                             "whois.iana.org")
                                    ? "refer:".Length
                                    : "whois server:".Length;

                                // Example: for refer:  host1, start moves past refer: and both
                                // spaces. The end scan then runs off the string, and the caught
                                // exception leaves end at the string length, so server becomes
                                // host1. A token followed by a space or tab stops there instead.
                                for (; ResponseText[start] == ' ' ||
                                       ResponseText[start] == '\t'; start++)
                                    ;
                            }
                            catch (System.Exception) {}

                            try {
                                end = start;

                                for (; ResponseText[end] != ' ' &&
                                       ResponseText[end] != '\t'; end++)
                                    ;
                            }
                            catch (System.Exception) {}

                            server =
                                CodecUtilities.SubstringRange(ResponseText, start,
                                          end);
                        }

                        if (server.Length != 0) {
                            lock (SyncRoot)
                                DisconnectInternal(false, true);

                            break;
                        }
                    }
                }

                // The result is cleared only here, so a lookup that fails before this point keeps
                // the previous text.
                result.SetLength(0);

                SetRemoteHost(server);
                Disconnect2();

                SendBytesChecked(
                    CodecUtilities.EncodeUtf8Bytes(
                        domain + LineTerminator));

                try {
                    // Each response is appended with a line terminator. A MailException with
                    // ConnectionClosedCode ends the read normally; any other is rethrown.
                    while (IsConnected2()) {
                        ReceiveResponse();

                        result.Append(ResponseText)
                            .Append(LineTerminator);
                    }
                }
                catch (MailException ex) {
                    if (ex.ErrorCode() != ConnectionClosedCode)
                        throw ex;
                }
            } finally {
                // Always disconnects, ignoring disconnect errors, and returns to idle before the
                // check below.
                lock (SyncRoot) {
                    try {
                        DisconnectInternal(false, true);
                    }
                    catch (MailException) {}

                    state = StateIdle;

                    RestorePreviousThread();
                }

                // With no server found or set, this throw replaces any exception already leaving
                // the try block.
                if (server.Length == 0) {
                    string message =
                        "Can't find registrar server for domain. " +
                        "Please supply in the Server property.";

                    throw new MailException (ErrorNoRegistrar, message);
                }
            }
        }

        public string GetResult() {
            return result.GetText();
        }

        public string GetServer() {
            return server;
        }

        /// <summary>
        /// Null is stored as empty; changing the value during a lookup throws ErrorBusy.
        /// </summary>
        public void SetServer(string value) {
            lock (SyncRoot) {
                if (state != StateIdle)
                    throw new MailException (ErrorBusy,
                            "Busy performing current action.");

                server = value != null ? value : "";
            }
        }

        public string GetDefaultServer() {
            return defaultServer;
        }

        public void SetDefaultServer(string value) {
            lock (SyncRoot) {
                if (state != StateIdle)
                    throw new MailException (ErrorBusy,
                            "Busy performing current action.");

                defaultServer = value != null ? value : "";
            }
        }

        public int GetPort6() {
            return GetRemotePort();
        }

        public void SetPort5(int port) {
            SetRemotePort(port);
        }

        #endregion

        public override void RaiseConnected(int statusCode, string description) {
            if (events != null)
                events.FireConnected(statusCode, description);
        }

        public override void RaiseConnectionStatus(string connectionEvent, int statusCode, string description, string extra) {
            if (events != null)
                events.FireConnectionStatus(connectionEvent, statusCode, description);
        }

        public override void RaiseDisconnected(int statusCode, string description) {
            if (events != null)
                events.FireDisconnected(statusCode, description);
        }

        /// <summary>
        /// Status reports are passed to the owner as error events.
        /// </summary>
        public override void OnStatus(int errorCode, string description) {
            if (events != null)
                events.FireError(errorCode, description);
        }
    }
}
