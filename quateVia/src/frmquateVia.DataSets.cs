/*
 * Loads the data set lists of two server connections and binds change handlers to the data sets
 * that pass schema checks. It also tears those bindings down when a connection ends and forwards
 * object changes to clients. The first connection's list fills lstDataSets and a timing-set combo
 * box, and it binds at most one track and one team data set. The second connection binds up to
 * five telemetry data sets, each gated by a flag. Bound data sets report creates, deletes and
 * edits through the OnCustomObject*Event handlers, which count each object and send it with the
 * prefix "+", "-" or "*". A streaming state change triggers the reload, and a lost connection
 * triggers the teardown.
 */
using RentaVex;
using RentaVex.Types;
using GaldaLin.Types;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.ErrorHandling;
using VALRAVIA.RIS.Sdk.Types;
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Timers.Timer;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        /// <summary>
        /// Builds the first connection's data set list and picks the data sets to bind. Each data
        /// set is tried against the timing, track and team checks in that order, and the first
        /// match wins through continue. A timing match goes to the combo box, while a track or team
        /// match is hooked to the event handlers and sends a subscribe request. The method is async
        /// void, so callers cannot await it or see its exceptions; failures go to the outer catch.
        /// </summary>
        private async void LoadAvailableDataSets()
        {
            // Off the UI thread the call is queued with BeginInvoke and returns at once. The
            // queued rerun then does the work on the UI thread, where the list and combo box may
            // be touched.
            if (InvokeRequired)
            {
                var del = new LoadAvailableDataSetsDelegate(LoadAvailableDataSets);
                BeginInvoke(del);
                return;
            }
            try
            {
                Dictionary<string, VALRAVIA.RIS.Sdk.Types.DataSet> dataSetDropdown = new Dictionary<string, VALRAVIA.RIS.Sdk.Types.DataSet>();
                // The await carries no ConfigureAwait(false), so the rest of the method resumes on
                // the UI thread. The result replaces the _DataSets field, which is later sent to
                // clients whole.
                _DataSets = await _RISServer.Management.GetDataSetsAsync(15000);
                if (lstDataSets.Items.Count > 0)
                {
                    lstDataSets.Items.Clear();
                }

                if (dataSetDropdown.Count > 0)
                {
                    dataSetDropdown.Clear();
                }
             
                foreach (var _dataset in _DataSets)
                {
                    // Every data set is listed by Code, including any that match no check or fail
                    // inside the try below.
                    lstDataSets.Items.Add(_dataset.Code);

                    try
                    {
                        // ClientDataSets is keyed by Identifier and keeps one ClientDataSet per
                        // data set across reloads. A second Add for the same key would throw
                        // ArgumentException, which the inner catch does not take, so the whole
                        // load would end in the outer handler.
                        if (!ClientDataSets.ContainsKey(_dataset.Identifier))
                        {
                            ClientDataSets.Add(_dataset.Identifier, new ClientDataSet(_RISServer, _dataset.Identifier));
                        }

                        // For the timingset dropdown:
                        if (await DataSetIsBasedOnTimingSchema(_dataset))
                        {
                            // The dropdown is keyed by Code. Two timing data sets with the same
                            // Code would make Add throw ArgumentException and stop the load in the
                            // same way.
                            dataSetDropdown.Add(_dataset.Code, _dataset);
                            continue;
                        }
                        if (await DataSetIsBasedOnTrackSchema(_dataset))
                        {
                            // When several data sets pass the track check, each one unhooks the
                            // one before, so only the last track data set in the list stays bound.
                            TrackDataSet = _dataset;

                            // Unhooking before hooking keeps each handler attached once. A reload
                            // that finds the same data set gets the same ClientDataSet object
                            // back, so it goes -= then += on that object and ends with one
                            // subscription, not two.
                            if (TrackClientDataSet != null)
                            {
                                TrackClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                                TrackClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                                TrackClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                            }

                            // The ClientDataSet comes from the map filled above, so the entry
                            // always exists here.
                            TrackClientDataSet = ClientDataSets[TrackDataSet.Identifier];

                            TrackClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                            TrackClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                            TrackClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;

                            HandleRaceToolsRequest("SUBSCRIBE TRACK");
                            continue;
                        }
                        if (await DataSetIsTeam(_dataset))
                        {
                            // The team check and this Name prefix work together: a team data set
                            // whose Name starts with "Telemetry-" is listed but never bound or
                            // subscribed. The prefix test uses Name, while the list shows Code.
                            if (_dataset.Name.StartsWith("Telemetry-"))
                            {
                                continue;
                            }

                            // This repeats the unhook-then-hook pattern used for the track data
                            // set, so the last team data set that passes both checks stays bound.
                            if (TeamClientDataSet != null)
                            {
                                TeamClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                                TeamClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                                TeamClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                            }

                            TeamClientDataSet = ClientDataSets[_dataset.Identifier];

                            TeamClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                            TeamClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                            TeamClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
                            HandleRaceToolsRequest("SUBSCRIBE TEAMTIRE");

                        }
                    }
                    catch (RaceInformationServerException) { /* ignored */ }
                }

                // With one timing set, for example a single entry "T1", it is chosen at once. With
                // two or more, the box is filled but nothing is selected. With none, DataSource
                // keeps whatever an earlier load set, but the box is still shown.
                if (dataSetDropdown.Count == 1)
                {
                    cmbDataSets.DataSource = new BindingSource(dataSetDropdown, null);
                    cmbDataSets.DisplayMember = "Key";
                    cmbDataSets.ValueMember = "Value";
                    cmbDataSets.SelectedIndex = 0;
                    // Setting SelectedIndex in code does not raise SelectionChangeCommitted, which
                    // WinForms fires only on a user choice. The handler is therefore called
                    // directly, with null event arguments.
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
                else
                if (dataSetDropdown.Count > 1)
                {
                    cmbDataSets.DataSource = new BindingSource(dataSetDropdown, null);
                    cmbDataSets.DisplayMember = "Key";
                    cmbDataSets.ValueMember = "Value";

                    // An index of -1 leaves the choice to the user, whose selection then raises
                    // the commit event.
                    cmbDataSets.SelectedIndex = -1;
                }
                cmbDataSets.Visible = true;

                // Clients first get the full data set list, then only the Codes of the timing
                // sets, each under its own prefix.
                await SendObjectToClientsAsync(_DataSets, "*DATASETS=");
                await SendObjectToClientsAsync(dataSetDropdown.Keys, "*TIMINGSETS=");
            }
            catch (Exception ex)
            {
                // The exception text goes to a fixed file in the temp folder, which WriteAllText
                // overwrites on each failure, and is then passed to ExceptionHandler.
                var tempPath = Path.Combine(Path.GetTempPath(), "quateVia_loaddatasets_error.txt");
                File.WriteAllText(tempPath, ex.ToString());
                ExceptionHandler.Handle(ex);
            }
        }
        /// <summary>
        /// Mirrors the first load for the second connection. It has no combo box, no track or team
        /// checks and no timing-set broadcast, and it binds five telemetry kinds instead. Each kind
        /// is bound only when its check passes and its flag is set.
        /// </summary>
        async void LoadAvailableDataSets2()
        {
            if (InvokeRequired)
            {
                var del = new LoadAvailableDataSetsDelegate(LoadAvailableDataSets2);
                BeginInvoke(del);
                return;
            }
            try
            {
                // _DataSets2 and ClientDataSets2 are separate from the first connection's fields,
                // so the two connections never share ClientDataSet objects.
                _DataSets2 = await risConnection2.Server.Management.GetDataSetsAsync(15000);

                if (lstDataSets2.Items.Count > 0)
                {
                    lstDataSets2.Items.Clear();
                }

                foreach (var _dataset in _DataSets2)
                {
                    lstDataSets2.Items.Add(_dataset.Code);

                    try
                    {
                        if (!ClientDataSets2.ContainsKey(_dataset.Identifier))
                        {
                            ClientDataSets2.Add(_dataset.Identifier, new ClientDataSet(risConnection2.Server, _dataset.Identifier));
                        }
                       
                        // The await is evaluated before the flag, so the schema check hits the
                        // server even when basetelem is false. A base telemetry data set with the
                        // flag off falls through to the later checks instead of being skipped.
                        if (await DataSetIsBaseTelemetry2(_dataset) && basetelem) 
                        {
                            if (BaseTelemetryClientDataSet != null)
                            {
                                BaseTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                                BaseTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                                BaseTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;
                            }

                            BaseTelemetryClientDataSet = ClientDataSets2[_dataset.Identifier];

                            BaseTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent2;
                            BaseTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent2;
                            BaseTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent2;
                            HandleRaceToolsRequest("SUBSCRIBE BASETELEMETRY");
                            continue;
                        }
                        // Location and television telemetry are both gated by tvtelem, so one flag
                        // turns both on or off.
                        if (await DataSetIsLocationTelemetry2(_dataset) && tvtelem) 
                        {
                            if (LocationTelemetryClientDataSet != null)
                            {
                                LocationTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                                LocationTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                                LocationTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;
                            }

                            LocationTelemetryClientDataSet = ClientDataSets2[_dataset.Identifier];

                            LocationTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent2;
                            LocationTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent2;
                            LocationTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent2;
                            HandleRaceToolsRequest("SUBSCRIBE LOCATIONTELEMETRY");
                            continue;
                        }
                        if (await DataSetIsTelevisionTelemetry2(_dataset) && tvtelem) 
                        {
                            if (TelevisionTelemetryClientDataSet != null)
                            {
                                TelevisionTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                                TelevisionTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                                TelevisionTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;
                            }

                            TelevisionTelemetryClientDataSet = ClientDataSets2[_dataset.Identifier];

                            TelevisionTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent2;
                            TelevisionTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent2;
                            TelevisionTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent2;
                            HandleRaceToolsRequest("SUBSCRIBE TELEVISIONTELEMETRY");
                            continue;
                        }
                        // Every branch unhooks the earlier holder before hooking the new one, the
                        // same pattern as the first load. If several data sets match one kind, the
                        // last match stays bound.
                        if (await DataSetIsExtendedTelemetry2(_dataset) && extendedtelem) 
                        {
                            if (ExtendedTelemetryClientDataSet != null)
                            {
                                ExtendedTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                                ExtendedTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                                ExtendedTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;
                            }

                            ExtendedTelemetryClientDataSet = ClientDataSets2[_dataset.Identifier];

                            ExtendedTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent2;
                            ExtendedTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent2;
                            ExtendedTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent2;
                            HandleRaceToolsRequest("SUBSCRIBE EXTENDEDTELEMETRY");
                            continue;
                        }
                        if (await DataSetIsTireTelemetry2(_dataset) && tiretelem)
                        {
                            if (TireTelemetryClientDataSet != null)
                            {
                                TireTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                                TireTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                                TireTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;
                            }

                            TireTelemetryClientDataSet = ClientDataSets2[_dataset.Identifier];

                            TireTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent2;
                            TireTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent2;
                            TireTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent2;
                            HandleRaceToolsRequest("SUBSCRIBE TIRETELEMETRY");
                            continue;
                        }
                    }
                    catch (RaceInformationServerException) { /* ignored */ }
                }
                // Only the full list is sent, under its own prefix, so clients can tell it apart
                // from the first connection's list.
                await SendObjectToClientsAsync(_DataSets2, "*DATASETS2=");
            }
            catch (Exception ex)
            {
                var tempPath = Path.Combine(Path.GetTempPath(), "quateVia_loaddatasets2_error.txt");
                File.WriteAllText(tempPath, ex.ToString());
                ExceptionHandler.Handle(ex);
            }
        }

        /// <summary>
        /// Runs before the first connection is torn down. It detaches and disposes the timing,
        /// track and team ClientDataSets. Only TimingClientDataSet is set to null; the track and
        /// team fields keep their disposed objects, which the next load unhooks before rebinding.
        /// </summary>
        private void RisConnection_BeforeTeardown(object sender, EventArgs e)
        {
            if (TimingClientDataSet != null)
            {
                TimingClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                TimingClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                TimingClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;

                TimingClientDataSet.Dispose();
                TimingClientDataSet = null;
            }

            if (TrackClientDataSet != null)
            {
                TrackClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                TrackClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                TrackClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;

                TrackClientDataSet.Dispose();
            }

            if (TeamClientDataSet != null)
            {
                TeamClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                TeamClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                TeamClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;

                TeamClientDataSet.Dispose();
            }

            // This handler may run off the UI thread, so every control change is posted to
            // _syncContext. Post returns at once, so the clears happen after this method has
            // returned.
            _syncContext.Post(_ => { lstDataSets.SelectedIndex = -1; }, null);

            // Clearing the maps makes the next load create fresh ClientDataSet objects, the timing
            // one included, rather than reuse disposed ones.
            ClientDataSets?.Clear();
            // The selection maps are emptied together with ClientDataSets, so no selection can
            // point at a disposed ClientDataSet after a reconnect.
            SelectedClientDataSets?.Clear();
            SelectedDataSets?.Clear();

            _syncContext.Post(_ => { lstDataSets.Items.Clear(); }, null);
            _syncContext.Post(_ => { clbDataTypes.Items.Clear(); }, null);
            _syncContext.Post(_ => { lstData.Clear(); }, null);
            _syncContext.Post(_ => { dgvTable.DataSource = null; }, null);
        }

        /// <summary>
        /// Teardown for the second connection. Each of the five telemetry holders is detached,
        /// disposed and set to null. Clearing ClientDataSets2 makes LoadAvailableDataSets2 create
        /// new ClientDataSet objects for the next connection.
        /// </summary>
        private void RisConnection2_BeforeTeardown(object sender, EventArgs e)
        {
            if (BaseTelemetryClientDataSet != null)
            {
                BaseTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                BaseTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                BaseTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;

                BaseTelemetryClientDataSet.Dispose();
                BaseTelemetryClientDataSet = null;
            }
            if (ExtendedTelemetryClientDataSet != null)
            {
                ExtendedTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                ExtendedTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                ExtendedTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;

                ExtendedTelemetryClientDataSet.Dispose();
                ExtendedTelemetryClientDataSet = null;
            }
            if (LocationTelemetryClientDataSet != null)
            {
                LocationTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                LocationTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                LocationTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;

                LocationTelemetryClientDataSet.Dispose();
                LocationTelemetryClientDataSet = null;
            }
            if (TelevisionTelemetryClientDataSet != null)
            {
                TelevisionTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                TelevisionTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                TelevisionTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;

                TelevisionTelemetryClientDataSet.Dispose();
                TelevisionTelemetryClientDataSet = null;
            }
            if (TireTelemetryClientDataSet != null)
            {
                TireTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent2;
                TireTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent2;
                TireTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent2;

                TireTelemetryClientDataSet.Dispose();
                TireTelemetryClientDataSet = null;
            }
            ClientDataSets2?.Clear();

            _syncContext.Post(_ => { lstDataSets2.Items.Clear(); }, null);
        }

        /// <summary>
        /// Reacts to the first connection's state. Streaming starts a full reload, and a lost or
        /// ended connection drops the selection and disconnects. Other states are ignored.
        /// </summary>
        private void RisConnection_StateChanged(object sender, RisConnectionStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case RisConnectionState.Streaming:
                    // Each CONNECTED state reloads and rebinds all data sets. This relies on the
                    // unhooking in the load method to avoid duplicate handlers. The timing client
                    // data set of an earlier connection is disposed, so the load selects anew.
                    TimingClientDataSet = null;
                    LoadAvailableDataSets();
                    break;
                case RisConnectionState.ConnectionLost: case RisConnectionState.DisconnectedEndPoint:
                    // The timing reference is reset here only when a data set is selected. With no
                    // selection, TimingClientDataSet is left as it is before Disconnect runs.
                    if (SelectedDataSet != null)
                    {
                        ClearSelectedClientDataSet(SelectedDataSet.Identifier);
                        TimingClientDataSet = null;
                    }
                    Disconnect();
                    break;
            }
        }
        /// <summary>
        /// On a lost or ended second connection, the teardown runs directly, not through the
        /// BeforeTeardown event. Server.Disconnect is called only while the connection still
        /// reports Connected().
        /// </summary>
        private void RisConnection2_StateChanged(object sender, RisConnectionStateChangedEventArgs e)
        {
            switch (e.State)
            {
                case RisConnectionState.Streaming:
                    LoadAvailableDataSets2();
                    break;
                case RisConnectionState.ConnectionLost: case RisConnectionState.DisconnectedEndPoint:
                    RisConnection2_BeforeTeardown(sender, e);
                    if (risConnection2.Connected())
                    risConnection2.Server.Disconnect();
                    break;
            }
        }


        /// <summary>
        /// The public OnCustomObjectCreated event is raised first, even when the object is null. A
        /// null object is not counted, sent or dispatched. The type map is rebuilt on each call and
        /// matched on the exact runtime type, so a subclass of Run finds no entry.
        /// </summary>
        private async void OnCustomObjectCreatedEvent(string identifier, Type type, object customObject)
        {
            OnCustomObjectCreated?.Invoke(identifier, type, customObject);
            var handlerMappings = new Dictionary<Type, Action>
            {
                { typeof(Run),        () => HandleCreatedRunEvent((Run)customObject) },
                { typeof(Series),     () => HandleSeriesEvent((Series)customObject) },
                { typeof(Results),    () => HandleResultsEvent((Results)customObject) },
                { typeof(HeartBeat),  () => HandleHeartBeatEvent((HeartBeat)customObject) }
            };

            if (customObject != null)
            {
                createcount += 1;
                // Because of ConfigureAwait(false), the code after this await can continue on a
                // thread-pool thread. The type handlers below may therefore run off the UI thread.
                await SendObjectToClientsAsync(customObject, "+").ConfigureAwait(false);

                var objectType = customObject.GetType();
                if (handlerMappings.ContainsKey(objectType))
                {
                    // A created Run goes to HandleCreatedRunEvent. Series, Results and HeartBeat
                    // use the same handlers as the modified event.
                    handlerMappings[objectType]();
                }
            }
        }
        /// <summary>
        /// Second-connection events are only counted and sent to clients; no public event is raised
        /// and no type handler runs. createcount, deletecount and modcount are the same counters
        /// the first connection's handlers increment.
        /// </summary>
        private async void OnCustomObjectCreatedEvent2(string identifier, Type type, object customObject)
        {
            if (customObject != null)
            {
                createcount += 1;
                await SendObjectToClientsAsync(customObject, "+").ConfigureAwait(false);
            }
        }

        private async void OnCustomObjectDeletedEvent2(string identifier, Type type, object customObject)
        {
            if (customObject != null)
            {
                deletecount += 1;
                await SendObjectToClientsAsync(customObject, "-").ConfigureAwait(false);
            }
        }

        private async void OnCustomObjectModifiedEvent2(string identifier, Type type, object customObject)
        {
            if (customObject != null)
            {
                modcount += 1;

                await SendObjectToClientsAsync(customObject, "*").ConfigureAwait(false);
            }
        }
        /// <summary>
        /// The delete map has no HeartBeat entry, so a deleted HeartBeat is counted and sent with
        /// "-" but reaches no handler.
        /// </summary>
        private async void OnCustomObjectDeletedEvent(string identifier, Type type, object customObject)
        {
            OnCustomObjectDeleted?.Invoke(identifier, type, customObject);
            var handlerMappings = new Dictionary<Type, Action>
            {
                { typeof(Run),        () => HandleDeleteRunEvent((Run)customObject) },
                { typeof(Series),     () => HandleDeleteSeriesEvent((Series)customObject) },
                { typeof(Results),    () => HandleDeleteResultsEvent((Results)customObject) }
            };

            if (customObject != null)
            {
                deletecount += 1;

                await SendObjectToClientsAsync(customObject, "-").ConfigureAwait(false);

                var objectType = customObject.GetType();
                if (handlerMappings.ContainsKey(objectType))
                {
                    handlerMappings[objectType]();
                }
            }
        }

        /// <summary>
        /// A modified Run goes to HandleRunEvent, not the creation handler. Series, Results and
        /// HeartBeat share their handlers with the created event.
        /// </summary>
        private async void OnCustomObjectModifiedEvent(string identifier, Type type, object customObject)
        {
            OnCustomObjectModified?.Invoke(identifier, type, customObject);
            var handlerMappings = new Dictionary<Type, Action>
            {
                { typeof(Run),        () => HandleRunEvent((Run)customObject) },
                { typeof(Series),     () => HandleSeriesEvent((Series)customObject) },
                { typeof(Results),    () => HandleResultsEvent((Results)customObject) },
                { typeof(HeartBeat),  () => HandleHeartBeatEvent((HeartBeat)customObject) }
            };

            if (customObject != null)
            {
                modcount += 1;

                await SendObjectToClientsAsync(customObject, "*").ConfigureAwait(false);

                var objectType = customObject.GetType();
                if (handlerMappings.ContainsKey(objectType))
                {
                    handlerMappings[objectType]();
                }
            }
        }
        /// <summary>
        /// Lets callers on any thread run HandleRaceToolsRequest on the UI thread. On the UI thread
        /// the call runs at once and returns a completed task. Otherwise the call is queued with
        /// BeginInvoke, and the TaskCompletionSource passes on either the result or the exception.
        /// </summary>
        private Task<string> HandleRaceToolsRequestAsync(string request)
        {
            if (!this.InvokeRequired)
            {
                return Task.FromResult(HandleRaceToolsRequest(request));
            }
            // RunContinuationsAsynchronously keeps the caller's continuation from running inline
            // inside the UI callback when SetResult is called.
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

            this.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    tcs.SetResult(HandleRaceToolsRequest(request));
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }));
            return tcs.Task;
        }
        /// <summary>
        /// Same marshalling as HandleRaceToolsRequestAsync, but for the second connection's command
        /// handler.
        /// </summary>
        private Task<string> HandleRaceToolsRequest2Async(string request)
        {
            if (!this.InvokeRequired)
            {
                return Task.FromResult(HandleRaceToolsRequest2(request));
            }
            var tcs = new TaskCompletionSource<string>(TaskCreationOptions.RunContinuationsAsynchronously);

            this.BeginInvoke(new MethodInvoker(() =>
            {
                try
                {
                    tcs.SetResult(HandleRaceToolsRequest2(request));
                }
                catch (Exception ex)
                {
                    tcs.SetException(ex);
                }
            }));
            return tcs.Task;
        }

        /// <summary>
        /// Parses a text command for the second connection. The checks run in a fixed order, and
        /// the first prefix that matches wins. Matching is case-sensitive, so "connect" falls
        /// through to the unknown reply.
        /// </summary>
        private string HandleRaceToolsRequest2(string request)
        {
            if (request.StartsWith("SERVER "))
            {
                // Replace removes every "SERVER " in the string, not just the prefix. Tracing
                // "SERVER host1": the text box gets "host1" and the reply is "SERVER2=host1".
                request = request.Replace("SERVER ", "");
                edtRISServer2.Text = request.Trim();
                return "SERVER2=" + edtRISServer2.Text;
            }
            if (request.StartsWith("PORT "))
            {
                // Tracing "PORT 5000": edtRISPort2 gets "5000" and the reply is "PORT2=5000". The
                // value is not checked as a number here.
                request = request.Replace("PORT ", "");
                edtRISPort2.Text = request.Trim();
                return "PORT2=" + edtRISPort2.Text;
            }
            // "DISCONNECT" does not start with "CONNECT", so the two checks cannot both match
            // whichever order they come in.
            if (request.StartsWith("CONNECT"))
            {
                // The disable flag is set before ConnectToRIS2 is called, and both commands call
                // it, so the flag decides whether it connects.
                risConnection2.SetDisableConnection(false);
                ConnectToRIS2(new object(), null);
                return "CONNECT2";
            }
            if (request.StartsWith("DISCONNECT"))
            {
                risConnection2.SetDisableConnection(true);
                ConnectToRIS2(new object(), null); //simulate an unscheduled disconnect (without actually calling risConnection.Server.Disconnect())
                return "DISCONNECT2";
            }

            // An unrecognised command is sent back unchanged in the reply, after any earlier
            // prefix checks have failed.
            return "UNKNOWN RISSERVER2 command: " + request;
        }

    }
}
