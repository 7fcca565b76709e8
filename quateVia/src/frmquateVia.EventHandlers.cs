/*
 * Connects the form to race information server data sets and forwards their data, as text lines,
 * to the clients of the ipRISBridge line server. A data set can be picked from the combo box, from
 * either list box, or through an active series event. Timing-schema sets get a ClientDataSet wired
 * to the three custom-object handlers, stored alongside its fetched DataSet in the parallel
 * SelectedClientDataSets and SelectedDataSets dictionaries and made the TimingClientDataSet.
 * SendToClientsAsync queues its writes behind _sendGate with a timeout, and object sends prefix
 * JSON with a header and the type name. Server event handlers repost themselves to the UI thread
 * before touching labels, and version counters discard async results that a newer selection has
 * superseded.
 */
using RentaVex.Types;
using GaldaLin.Types;
using Microsoft.Extensions.ObjectPool;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.ErrorHandling;
using VALRAVIA.RIS.Sdk.Types;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using IndyCarDataSet = VALRAVIA.RIS.Sdk.Types.DataSet;
using Timer = System.Windows.Forms.Timer;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        /// <summary>
        /// Lists the types that count as simple. decimal, string and the date and time structs are
        /// not primitive in .NET, so they are named one by one. For example, int and bool pass
        /// through IsPrimitive, but Nullable&lt;int&gt; fails because it is a generic struct rather
        /// than a primitive.
        /// </summary>
        private static bool IsSimpleType(Type type) =>
            type.IsPrimitive
            || type.IsEnum
            || type == typeof(string)
            || type == typeof(decimal)
            || type == typeof(DateTime)
            || type == typeof(DateTimeOffset)
            || type == typeof(TimeSpan)
            || type == typeof(Guid);
        /// <summary>
        /// Undoes InitializeNewDataSetSelection for one identifier. It detaches the same three
        /// handlers so the disposed set can no longer call into the form, disposes it, and drops
        /// the identifier from both dictionaries. It does nothing when the identifier is not in
        /// SelectedClientDataSets, and a null identifier makes ContainsKey throw.
        /// </summary>
        private void ClearSelectedClientDataSet(string identifier)
        {
            if (SelectedClientDataSets.ContainsKey(identifier))
            {
                // Unsubscribe event handlers
                SelectedClientDataSets[identifier].OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                SelectedClientDataSets[identifier].OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                SelectedClientDataSets[identifier].OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;

                // Dispose of resources
                SelectedClientDataSets[identifier].Dispose();
                SelectedClientDataSets[identifier] = null;
                // The indexer setter adds a missing key instead of throwing, so this line is
                // harmless when SelectedDataSets lacks the identifier. The Remove calls below
                // still leave neither dictionary holding it.
                SelectedDataSets[identifier] = null;
                SelectedClientDataSets.Remove(identifier);
                SelectedDataSets.Remove(identifier);
            }
        }

        /// <summary>
        /// Runs for a user pick and is also called directly by HandleSeriesEvent with e set to
        /// null, which is never read. Re-picking the data set that is already the timing set does
        /// nothing, because the identifier comparison skips the whole block.
        /// </summary>
        private async void cmbDataSets_SelectionChangeCommitted(object sender, EventArgs e)
        {
            VALRAVIA.RIS.Sdk.Types.DataSet ds = (VALRAVIA.RIS.Sdk.Types.DataSet)((ComboBox)sender).SelectedValue;
            if (ds != null)
            {
                if (TimingClientDataSet == null || TimingDataSet == null || ds.Identifier != TimingDataSet.Identifier)
                {
                    // InitializeTimingDataSet swallows every failure, so success is judged
                    // afterwards by whether the identifier reached SelectedClientDataSets, as the
                    // branch below does.
                    await InitializeTimingDataSet(ds);
                    SelectedDataSet = ds;
                    TimingDataSet = ds;
                    if (SelectedClientDataSets.ContainsKey(ds.Identifier))
                    {
                        TimingClientDataSet = SelectedClientDataSets[ds.Identifier];
                        btnSubscribe.Enabled = true;
                        btnSubscribe.Text = "Subscribe";
                    }
                    else
                    {
                        TimingClientDataSet = null;
                        btnSubscribe.Enabled = false;
                    }
                }
            }
        }
        /// <summary>
        /// Selects ds only when a data set with the same identifier appears in _DataSets, so a set
        /// known only from the second server's list is skipped. The empty catch also absorbs the
        /// exception that SelectIndyCarTimingClientDataSetAsync rethrows after cleaning up.
        /// </summary>
        private async Task InitializeTimingDataSet(VALRAVIA.RIS.Sdk.Types.DataSet ds)
        {
            if (ds != null)
            {
                try
                {
                    VALRAVIA.RIS.Sdk.Types.DataSet? timingDataset = _DataSets.FirstOrDefault(dataset => dataset.Identifier == ds.Identifier);
                    if (timingDataset != null)
                    {
                        await SelectIndyCarTimingClientDataSetAsync(timingDataset.Identifier);
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Swaps the timing selection for dataSetId. Every selected set that passes
        /// DataSetIsBasedOnTimingSchema is cleared first. A new ClientDataSet is then registered
        /// and its DataSet fetched, TimingClientDataSet is pointed at it, and it is optionally
        /// subscribed. Sets that fail the schema check stay selected.
        /// </summary>
        public async Task SelectIndyCarTimingClientDataSetAsync(string dataSetId)
        {
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataset in SelectedDataSets.Values.ToList())
            {
                if (_dataset != null && await DataSetIsBasedOnTimingSchema(_dataset))
                {
                    // The loop runs over a copy of SelectedDataSets.Values, because
                    // ClearSelectedClientDataSet removes entries from that same dictionary.
                    ClearSelectedClientDataSet(_dataset.Identifier);
                }
            }
            // Registers the client set before fetching. SelectedClientDataSets.Add throws
            // ArgumentException if dataSetId is still a key, which happens when it was selected
            // earlier and not cleared by the schema loop.
            InitializeNewDataSetSelection(dataSetId);
            try
            {
                // If the fetch fails, the catch below removes the half-built entry so neither
                // dictionary keeps a set without a DataSet, then rethrows to the caller.
                SelectedDataSets.Add(dataSetId, await SelectedClientDataSets[dataSetId].GetDataSetAsync());
            }
            catch
            {
                ClearSelectedClientDataSet(dataSetId);
                throw;
            }
            // Assigned only after both dictionaries hold the entry, so the subscribe request below
            // already sees the new timing set.
            TimingClientDataSet = SelectedClientDataSets[dataSetId];
            if (ckAutoSubscribe.Checked)
            {
                HandleRaceToolsRequest("SUBSCRIBE ALL");
            }
        }
        /// <summary>
        /// Synchronous send that does not use _sendGate. In broadcast mode each connection's
        /// exception is ignored, so one failing client does not stop the rest. In single-client
        /// mode nothing is sent when the connection is down, and all errors are ignored.
        /// </summary>
        private void SendToClients(string outstring, nsoftware.IPWorks.Connection con = null)
        {
            if (con == null) // send to all
            {
                if (ipRISBridge.Connections.Count > 0)
                {
                    foreach (nsoftware.IPWorks.Connection c in ipRISBridge.Connections.Values)
                    {
                        if (c.Connected)
                        {
                            try
                            {
                                ipRISBridge.SendLine(c.ConnectionId, outstring);
                            }
                            catch { }
                        }
                    }
                }

            }
            else // send to specific individual client
            {
                try
                {
                    if (con.Connected)
                    {
                        try
                        {
                            ipRISBridge.SendLine(con.ConnectionId, outstring);
                        }
                        catch (Exception ex)
                        {
                            outstring = "ERROR " + ex.Message;
                        }
                    }
                    else
                    {
                        return;
                    }
                }
                catch { }
            }
        }
        /// <summary>
        /// Appends one line stamped with local time to the millisecond, in the form "yyyy-MM-dd
        /// HH:mm:ss.fff message". A failed write is ignored, so logging can never throw into the
        /// send path.
        /// </summary>
        private static void LogSendIssue(string message)
        {
            try
            {
                File.AppendAllText(SendLogPath,
                    DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff") + " " + message + Environment.NewLine);
            }
            catch { }
        }

        // SendLineAsync wrapper that (1) serializes sends so concurrent callers can't
        // interleave bytes on a connection, and (2) times out so a backpressured client
        // can't block the send loop indefinitely.
        private async Task SendLineSerializedAsync(string connectionId, string outstring)
        {
            // The gate is shared by every connection, so sends to different clients also wait in
            // line; one slow client can hold the others back by up to SendTimeoutMs. With
            // ConfigureAwait(false) the rest of this method may run off the UI thread, and it
            // touches no controls.
            await _sendGate.WaitAsync().ConfigureAwait(false);
            try
            {
                var sendTask = ipRISBridge.SendLineAsync(connectionId, outstring);
                // WhenAny returns whichever task finishes first. If the delay wins, the send is
                // treated as timed out; the leftover delay task simply runs out on its own.
                Task completed = await Task.WhenAny(sendTask, Task.Delay(SendTimeoutMs)).ConfigureAwait(false);
                if (completed != sendTask)
                {
                    LogSendIssue($"SendLineAsync timed out after {SendTimeoutMs}ms for connection {connectionId} (line length {outstring?.Length ?? 0}). Likely client backpressure (can't keep up) or a dead connection.");
                    // Observe the late task's eventual outcome so a faulted/cancelled send
                    // doesn't surface as an unobserved task exception later.
                    _ = sendTask.ContinueWith(t =>
                    {
                        // A send that ends cancelled after the timeout matches neither branch and
                        // is not logged.
                        if (t.IsFaulted)
                            LogSendIssue($"Delayed SendLineAsync for connection {connectionId} eventually faulted (after the timeout already fired): " + t.Exception?.GetBaseException().Message);
                        else if (t.Status == TaskStatus.RanToCompletion)
                            LogSendIssue($"Delayed SendLineAsync for connection {connectionId} eventually completed on its own (after the timeout already fired).");
                    }, TaskScheduler.Default);
                    // This timeout is already logged above, and the catch filter below lets it
                    // pass so it is not logged a second time. The finally still releases the gate,
                    // so the next send can start while the late one may still be running.
                    throw new TimeoutException($"SendLineAsync to connection {connectionId} timed out after {SendTimeoutMs}ms.");
                }
                // By now sendTask has finished, so this await returns at once or rethrows the
                // transport exception unwrapped from its AggregateException.
                await sendTask.ConfigureAwait(false); // surface transport exceptions
            }
            catch (Exception ex) when (ex is not TimeoutException)
            {
                LogSendIssue($"SendLineAsync failed for connection {connectionId}: {ex.Message}");
                throw;
            }
            finally
            {
                _sendGate.Release();
            }
        }

        /// <summary>
        /// In broadcast mode there is no catch, so the first connection whose send throws,
        /// including a timeout, ends the loop. The later connections are skipped and the exception
        /// reaches the caller whatever throwOnError is. Single-client mode writes errors to the
        /// console and rethrows only when throwOnError is true.
        /// </summary>
        private async Task SendToClientsAsync(string outstring, nsoftware.IPWorks.Connection con = null, bool throwOnError = false)
        {
            if (con == null) // send to all
            {
                if (ipRISBridge.Connections.Count > 0)
                {
                    foreach (nsoftware.IPWorks.Connection c in ipRISBridge.Connections.Values)
                    {
                        if (c.Connected)
                        {
                            await SendLineSerializedAsync(c.ConnectionId, outstring).ConfigureAwait(false);
                        }
                    }
                }
            }
            else // send to specific individual client
            {
                try
                {
                    if (con.Connected)
                    {
                        try
                        {
                            await SendLineSerializedAsync(con.ConnectionId, outstring).ConfigureAwait(false);
                        }
                        catch (Exception ex)
                        {
                            Console.WriteLine("Send Error: " + ex.Message);
                            // With throwOnError set, this rethrow lands in the outer catch. That
                            // catch prints "General Error" as well and rethrows again, so one
                            // failure produces two console lines.
                            if (throwOnError) throw;
                        }
                    }
                    else if (throwOnError)
                    {
                        throw new InvalidOperationException("Client connection is no longer connected.");
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine("General Error: " + ex.Message);
                    if (throwOnError) throw;
                }
            }
        }

        /// <summary>
        /// Builds the same wire text as SendObjectToClientsAsync but starts the async send without
        /// awaiting it, so this returns before the send finishes and its failures never reach the
        /// caller. A null object sends just the header.
        /// </summary>
        private void SendObjectToClients(object customObject, string header = "", nsoftware.IPWorks.Connection c = null)
        {
            if (customObject == null)
            {
                SendToClientsAsync(header, c);
                return;
            }

            var ser = new JsonSerializer();
            StringBuilder sb = new StringBuilder();
            JsonWriter jw = new JsonTextWriter(new StringWriter(sb));
            ser.Serialize(jw, customObject);

            SendToClientsAsync(header + customObject.GetType().ToString() + ":" + sb.ToString(), c).ConfigureAwait(false);
        }

        /// <summary>
        /// Awaited version of the object send. The wire text is header, then the full type name,
        /// then ':', then the JSON. For example, an empty header and a List&lt;int&gt; holding 1
        /// and 2 give "System.Collections.Generic.List`1[System.Int32]:[1,2]".
        /// </summary>
        private async Task SendObjectToClientsAsync(object customObject, string header = "", nsoftware.IPWorks.Connection c = null, bool throwOnError = false)
        {
            if (customObject == null)
            {
                await SendToClientsAsync(header, c, throwOnError).ConfigureAwait(false);
                return;
            }

            using var sw = new StringWriter(new StringBuilder(256));
            using var writer = new JsonTextWriter(sw);
            // Borrow a shared JsonSerializer from the pool.
            var ser = _jsonSerializerPool.Get();
            try
            {
                ser.Serialize(writer, customObject);
            }
            finally
            {
                // The serializer goes back to the pool even when Serialize throws. In that case
                // the exception propagates and nothing is sent.
                _jsonSerializerPool.Return(ser);
            }

            var output = $"{header}{customObject.GetType()}:{sw.ToString()}";
            await SendToClientsAsync(output, c, throwOnError).ConfigureAwait(false);
        }

        /// <summary>
        /// Always binds to _RISServer, never to the second connection. The three handlers attached
        /// here are the ones ClearSelectedClientDataSet removes, and Add throws if dataSetId is
        /// already selected.
        /// </summary>
        private void InitializeNewDataSetSelection(string dataSetId)
        {
            ClientDataSet clientDataSet = new ClientDataSet(_RISServer, dataSetId);
            clientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
            clientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
            clientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
            SelectedClientDataSets.Add(dataSetId, clientDataSet);
        }
        public void Disconnect()
        {
            // The keys are copied first because ClearSelectedClientDataSet removes entries while
            // the loop runs.
            List<string> keysToRemove = new List<string>(SelectedClientDataSets.Keys);
            foreach (string key in keysToRemove)
            {
                ClearSelectedClientDataSet(key);
            }
            if (Connected())
            {
                _RISServer.Disconnect();
            }
        }
        /// <summary>
        /// Any state other than the five listed, including states not yet streaming, counts as
        /// connected.
        /// </summary>
        public bool Connected()
        {
            if (_RISServer.ConnectionState == RisConnectionState.ConnectionFailed ||
                _RISServer.ConnectionState == RisConnectionState.Disconnecting ||
                _RISServer.ConnectionState == RisConnectionState.ConnectionLost ||
                _RISServer.ConnectionState == RisConnectionState.DisconnectedEndPoint ||
                _RISServer.ConnectionState == RisConnectionState.Disconnected)
            {
                return false;
            }
            else
            {
                return true;
            }
        }
        /// <summary>
        /// Off the UI thread, BeginInvoke reposts this same method and returns at once. The repost
        /// runs on the UI thread, where InvokeRequired is false. Only active runs update the
        /// labels.
        /// </summary>
        private void HandleRunEvent(RentaVex.Types.Run customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleRunEventDelegate(this.HandleRunEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "RunEvent:" + DateTime.Now.ToString();
                if (customObject.Active)
                {
                    liveRunId = customObject.Id;  // always track live run
                    if (liveMode) selectedRunId = customObject.Id;
                    // Shows the live run id with the selected one in parentheses. For example, if
                    // run 9 was selected outside live mode and run 12 is now active, the label
                    // reads "RunID:12 (9)".
                    labRunID.Text = "RunID:" + customObject.Id.ToString() + " (" + selectedRunId.ToString() + ")";
                    labRunName.Text = "RunName:" + customObject.Name;
                    labFlag.Text = "Flag:" + customObject.CurrentFlagState.ToString();
                    labTrackState.Text = "Track:" + customObject.CurrentTrackState.ToString();
                    labRunType.Text = "RunType:" + customObject.RunType.ToString();
                    // TimeToGo is read as ticks of 100 ns, so 36,000,000,000 shows as
                    // "01:00:00.000000". The hh specifier drops whole days, so 25 hours also shows
                    // as 01.
                    labTimeToGo.Text = "TimeToGo:" + (TimeSpan.FromTicks((long)customObject.TimeToGo)).ToString(@"hh\:mm\:ss\.ffffff");
                    if (customObject.ElapsedStartTimeAsDateTime() == customObject.StartTimeAsDateTime())
                    {
                        // In a DateTime format hh is the 12-hour clock and no AM/PM marker is
                        // added, so 14:05 shows as "02:05:00.0000".
                        labStartTime.Text = "StartTime: " + customObject.StartTimeAsDateTime().ToString(@"hh\:mm\:ss\.ffff");
                    }
                    else
                    {
                        // An elapsed start more than one day after the Unix epoch is shown with
                        // its full date. Otherwise the label falls back to the start time, with
                        // five fractional digits instead of four.
                        if ((customObject.ElapsedStartTimeAsDateTime() - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalDays > 1.0)
                        {
                            labStartTime.Text = "ElapsedStartTime: " + customObject.ElapsedStartTimeAsDateTime().ToString("MMM' 'd', 'yyyy' 'HH':'mm':'ss'.'ffff");
                        }
                        else
                        {
                            labStartTime.Text = "StartTime: " + customObject.StartTimeAsDateTime().ToString("MMM' 'd', 'yyyy' 'HH':'mm':'ss'.'fffff");
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Like the other handlers below, this only repeats the UI-thread repost pattern and stamps
        /// labRISevents with the local time.
        /// </summary>
        private void HandleDeleteSeriesEvent(RentaVex.Types.Series customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleDeleteSeriesEventDelegate(this.HandleDeleteSeriesEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "DeleteSeriesEvent:" + DateTime.Now.ToString();
            }
        }
        private void HandleDeleteResultsEvent(RentaVex.Types.Results customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleDeleteResultsEventDelegate(this.HandleDeleteResultsEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "DeleteResultsEvent:" + DateTime.Now.ToString();
            }
        }

        private void HandleDeleteRunEvent(RentaVex.Types.Run customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleDeleteRunEventDelegate(this.HandleDeleteRunEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "DeleteRunEvent:" + DateTime.Now.ToString();
            }
        }

        private void HandleSeriesEvent(RentaVex.Types.Series customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleSeriesEventDelegate(this.HandleSeriesEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "SeriesEvent:" + DateTime.Now.ToString();
                // Reacts only to an active series while auto-select is checked, and only when its
                // name differs from the combo text, so repeated events for the same series do
                // nothing.
                if (customObject.Active && ckAutoSelectSeries.Checked)
                {
                    if (customObject.Name != cmbDataSets.Text)
                    {
                        labSeries.Text = "Series: (" + customObject.Name.ToString() + ")";
                        cmbDataSets.Text = customObject.Name;

                        // SelectionChangeCommitted is not raised by changing Text in code, so the
                        // handler is called directly. It reads SelectedValue, so it acts on
                        // whatever item the text assignment selected.
                        cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                    }
                }
            }
        }
        private void HandleResultsEvent(RentaVex.Types.Results customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleResultsEventDelegate(this.HandleResultsEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "ResultsEvent:" + DateTime.Now.ToString();
            }
        }
        private void HandleHeartBeatEvent(RentaVex.Types.HeartBeat customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleHeartBeatEventDelegate(this.HandleHeartBeatEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labTOD.Text = "TOD: " + customObject.TimeOfDayAsDateTime().ToString();

            }
        }
        private void HandleCreatedRunEvent(RentaVex.Types.Run customObject)
        {
            if (InvokeRequired)
            {
                var d = new HandleCreatedRunEventDelegate(this.HandleCreatedRunEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "CreatedRunEvent:" + DateTime.Now.ToString();
            }
        }
        private void HandleUpdateHeartBeatEvent(RentaVex.Types.HeartBeat customObject)
        {
            if (InvokeRequired)
            {
                // Reuses HandleHeartBeatEventDelegate because this method has the same signature.
                var d = new HandleHeartBeatEventDelegate(this.HandleUpdateHeartBeatEvent);
                BeginInvoke(d, new object[] { customObject });
            }
            else
            {
                labTOD.Text = "TOD:" + customObject.TimeOfDayAsDateTime().ToString();
            }
        }
        private async void frmquateVia_Load(object sender, EventArgs e)
        {
            // Load runs on the UI thread, so this captures the UI context, and both connections
            // receive it before any server work starts.
            _syncContext = SynchronizationContext.Current;
            risConnection.SyncContext = _syncContext;
            risConnection2.SyncContext = _syncContext;
            int loopcount = 0;
            if (SelectedDataSets == null) SelectedDataSets = new Dictionary<string, VALRAVIA.RIS.Sdk.Types.DataSet>();
            if (SelectedClientDataSets == null) SelectedClientDataSets = new Dictionary<string, ClientDataSet>();
            if (ClientDataSets == null) ClientDataSets = new Dictionary<string, ClientDataSet>();
            if (ClientDataSets2 == null) ClientDataSets2 = new Dictionary<string, ClientDataSet>();

            // Tries to listen up to 10 times, raising the port by one after each failure. Starting
            // at port P, if P to P+3 fail it listens on P+4. After ten failures the loop stops
            // with LocalPort at P+10, which the failure label shows.
            while (!ipRISBridge.Listening && loopcount < 10)
            {
                // Sets the line terminator that the bridge's line sends append, CRLF, before
                // listening starts.
                ipRISBridge.DefaultEOL = "\r\n";
                try
                {
                    ipRISBridge.Listening = true;
                    labBridgeServerStatus.Text = "daltetix RIS Bridge Listening (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
                }
                catch
                {
                    loopcount += 1;
                    ipRISBridge.LocalPort = ipRISBridge.LocalPort + 1;
                    labBridgeServerStatus.Text = "daltetix RIS Bridge Retrying (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
                    // ConfigureAwait(true) brings the continuation back to the UI thread, which
                    // the label updates need.
                    await Task.Delay(200).ConfigureAwait(true);
                }
            }
            if (ipRISBridge.Listening)
                labBridgeServerStatus.Text = "daltetix RIS Bridge Listening (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
            else
                labBridgeServerStatus.Text = "daltetix RIS Bridge failed (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
            // The form hides whether or not listening succeeded.
            Hide();
        }
        /// <summary>
        /// Shutdown order is the bridge first (stop listening, drop the connected clients,
        /// dispose), then each server connection (prepare, disconnect only if streaming, dispose).
        /// Each dispose block has its own catch, so a failure there shows a message and the
        /// remaining steps still run.
        /// </summary>
        private void frmquateVia_FormClosing(object sender, FormClosingEventArgs e)
        {
            try
            {
                ipRISBridge.Listening = false;
                foreach (nsoftware.IPWorks.Connection c in ipRISBridge.Connections.Values)
                {
                    if (c.Connected)
                    {
                        ipRISBridge.Disconnect(c.ConnectionId);
                    }
                }
                ipRISBridge.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during ipRISBridge cleanup: " + ex.Message);
            }

            risConnection.PrepareForShutdown();

            if (_RISServer.ConnectionState == RisConnectionState.Streaming)
            {
                _RISServer.Disconnect();
            }
            try
            {
                _RISServer.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during RISServer cleanup: " + ex.Message);
            }

            risConnection2.PrepareForShutdown();

            if (risConnection2.Server.ConnectionState == RisConnectionState.Streaming)
            {
                risConnection2.Server.Disconnect();
            }
            try
            {
                risConnection2.Server.Dispose();
            }
            catch (Exception ex)
            {
                MessageBox.Show("Error during telemetry RISServer cleanup: " + ex.Message);
            }

            Properties.Settings.Default.RISServer = edtRISServer.Text;
            Properties.Settings.Default.RISPort = edtRISPort.Text;
            Properties.Settings.Default.RISUser = edtUser.Text;

            var aes = new SimpleAES();
            // The password is saved as SimpleAES.Encrypt output rather than the raw text box
            // contents.
            Properties.Settings.Default.RISPassword = aes.Encrypt(edtPassword.Text);

            Properties.Settings.Default.AutoSelect = ckAutoSelectSeries.Checked;
            Properties.Settings.Default.AutoSubscribe = ckAutoSubscribe.Checked;
            Properties.Settings.Default.RISServer2 = edtRISServer2.Text;
            Properties.Settings.Default.RISPort2 = edtRISPort2.Text;
            Properties.Settings.Default.Save();

            // Ends the message loop on this thread once settings are saved.
            Application.ExitThread();
        }

        /// <summary>
        /// Acts only when the main server is disconnected or streaming and the list index is within
        /// _DataSets. The single '|' evaluates both comparisons but gives the same result as '||'.
        /// </summary>
        private async void SelectDataSet(object sender, EventArgs e)
        {
            if ((_RISServer.ConnectionState == RisConnectionState.Disconnected | _RISServer.ConnectionState == RisConnectionState.Streaming) && lstDataSets.SelectedIndex > -1 && lstDataSets.SelectedIndex < _DataSets.Count())
            {
                // Each selection takes a new version. After every await, a mismatch means a newer
                // selection began, so the method returns without touching the UI. For example,
                // picking A (version 5) and then B (version 6) makes A's late result see 5 != 6
                // and stop.
                long version = ++_dataSetSelectionVersion;
                try
                {
                    SelectedDataSet = _DataSets[lstDataSets.SelectedIndex];
                    // Set before any await, so PopulateTableTab queries the newly chosen server
                    // even while this method is still waiting.
                    _selectedDataSetServer = _RISServer;
                    string[] objectTypes = null;
                    try
                    {
                        // A timeout leaves objectTypes null, so the type list is just cleared and the
                        // method goes on to the schema check.
                        objectTypes = await _RISServer.GetCustomObjectTypeNamesAsync(SelectedDataSet.Identifier, 15000);
                    }
                    catch (TimeoutException) { }
                    if (version != _dataSetSelectionVersion) return;

                    clbDataTypes.Items.Clear();
                    dgvTable.DataSource = null;
                    if (objectTypes != null)
                    {
                        foreach (string s in objectTypes)
                        {
                            clbDataTypes.Items.Add(s);

                        }
                    }

                    // Only timing-schema sets become TimingClientDataSet. For any other set the
                    // timing client is cleared and Subscribe is disabled.
                    bool indyTimingDataset = await DataSetIsBasedOnTimingSchema(SelectedDataSet);
                    if (version != _dataSetSelectionVersion) return;
                    if (indyTimingDataset)
                    {
                        await InitializeTimingDataSet(SelectedDataSet);
                        if (version != _dataSetSelectionVersion) return;
                        if (SelectedClientDataSets.ContainsKey(SelectedDataSet.Identifier))
                        {
                            TimingClientDataSet = SelectedClientDataSets[SelectedDataSet.Identifier];
                            btnSubscribe.Enabled = true;
                            btnSubscribe.Text = "Subscribe";
                        }
                        else
                        {
                            TimingClientDataSet = null;
                            btnSubscribe.Enabled = false;
                        }
                    }
                    else
                    {
                        TimingClientDataSet = null;
                        btnSubscribe.Enabled = false;
                    }
                }
                catch (RaceInformationServerException ex)
                {
                    clbDataTypes.Items.Clear();
                    clbDataTypes.Items.Add(ex.Message);
                    dgvTable.DataSource = null;
                }
            }
        }
        private async void SelectDataSet2(object sender, EventArgs e)
        {
            if ((risConnection2.Server.ConnectionState == RisConnectionState.Disconnected | risConnection2.Server.ConnectionState == RisConnectionState.Streaming) && lstDataSets2.SelectedIndex > -1 && lstDataSets2.SelectedIndex < _DataSets2.Count())
            {
                // Shares _dataSetSelectionVersion with SelectDataSet, so a pick in either list
                // supersedes a pending pick in the other.
                long _version = ++_dataSetSelectionVersion;
                try
                {
                    // No timing-schema step follows, so TimingClientDataSet and the Subscribe
                    // button keep their previous state.
                    SelectedDataSet = _DataSets2[lstDataSets2.SelectedIndex];
                    _selectedDataSetServer = risConnection2.Server;
                    string[] objectTypes = null;
                    try
                    {
                        objectTypes = await risConnection2.Server.GetCustomObjectTypeNamesAsync(SelectedDataSet.Identifier, 15000);
                    }
                    catch (TimeoutException) { }
                    if (_version != _dataSetSelectionVersion) return;
                    clbDataTypes.Items.Clear();
                    dgvTable.DataSource = null;
                    if (objectTypes != null)
                    {
                        foreach (string s in objectTypes)
                        {
                            clbDataTypes.Items.Add(s);
                        }
                    }
                }
                catch (RaceInformationServerException ex)
                {
                    clbDataTypes.Items.Clear();
                    clbDataTypes.Items.Add(ex.Message);
                    dgvTable.DataSource = null;
                }
            }
        }

        /// <summary>
        /// Fills the grid with objects of a type that is only known at run time. It closes the
        /// generic fetch method over objectType, invokes it on the selected server, awaits the
        /// result as a plain Task and reads Result through reflection. Results are dropped if
        /// _typeSelectionVersion or SelectedDataSet changed meanwhile.
        /// </summary>
        private async Task PopulateTableTab(Type objectType, long version)
        {
            // The data set is captured so the staleness checks below can compare it by reference
            // with the current SelectedDataSet.
            var capturedDataSet = SelectedDataSet;
            if (objectType == null || capturedDataSet == null) { dgvTable.DataSource = null; return; }
            try
            {
                var genericMethod = GetCustomObjectsGenericMethod.MakeGenericMethod(objectType);
                var task = (Task)genericMethod.Invoke(
                    _selectedDataSetServer, new object[] { capturedDataSet.Identifier, 0L, 250, 15000 });
                // ConfigureAwait(true) resumes on the UI thread, which dgvTable requires.
                await task.ConfigureAwait(true);

                // Each element of the returned array is a pair type whose Object property holds
                // the value, so the element type and the property are both found through
                // reflection.
                var array = (Array)task.GetType().GetProperty("Result").GetValue(task);
                if (version != _typeSelectionVersion || capturedDataSet != SelectedDataSet) return;

                var kvElementType = array.GetType().GetElementType();
                var objectProp = kvElementType.GetProperty("Object");
                // Read the .Object property of each returned pair via reflection.
                var typedObjects = new object[array.Length];
                for (int i = 0; i < array.Length; i++)
                    typedObjects[i] = objectProp.GetValue(array.GetValue(i));
                var newDt = BuildFlattenedDataTable(typedObjects, objectType);
                // Checked again because building the table happens after the first check and a
                // newer selection may have arrived in between.
                if (version != _typeSelectionVersion || capturedDataSet != SelectedDataSet) return;

                dgvTable.DataSource = null;
                dgvTable.AutoGenerateColumns = true;
                dgvTable.DataSource = newDt;
            }
            catch (TargetInvocationException tex) when (tex.InnerException != null)
            { dgvTable.DataSource = null; ExceptionHandler.Handle(tex.InnerException); }
            catch (Exception ex)
            { dgvTable.DataSource = null; ExceptionHandler.Handle(ex); }
        }
    }
}
