/*
 * Connects to a race information server through its SDK, sorts the server's data sets by probing
 * which schemas each one holds, and wires the chosen client data sets' object events to the form's
 * handlers. Connection state changes arrive in ConnectionStateChanged, which updates the status
 * label and, on reaching the Receiving state, calls LoadAvailableDataSets. That method refreshes
 * the list, puts timing-type sets in the dropdown, subscribes track, telemetry and team sets, and
 * sends both lists to connected clients. SDK callbacks can come off the UI thread, so the
 * UI-touching methods re-post themselves with BeginInvoke. Each probe helper runs its schema
 * lookups in parallel and returns true only when every lookup finds a schema.
 */
using RentaVex.Types;
using GaldaLin.Types;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.ErrorHandling;
using VALRAVIA.RIS.Sdk.Types;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Forms;
using Timer = System.Windows.Forms.Timer;
using Types = VALRAVIA.RIS.Sdk.Types;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        /// <summary>
        /// Created once in the constructor and shared by every probe, the data set load and each
        /// ClientDataSet built from it.
        /// </summary>
        private IRisServerSdk _RISServer;
        private Types.DataSet[] _DataSets;
        private ClientDataSet[] _ClientDataSets;
        public Dictionary<string, Types.DataSet> SelectedDataSets { get; private set; }
        public Dictionary<string, ClientDataSet> SelectedClientDataSets { get; private set; }
        /// <summary>
        /// Keyed by data set Identifier; an entry is added only when missing, so each identifier
        /// keeps one ClientDataSet instance across repeated loads.
        /// </summary>
        public Dictionary<string, ClientDataSet> ClientDataSets { get; private set; }

        public ClientDataSet SelectedClientDataSet { get; private set; }
        public ClientDataSet TimingClientDataSet { get; private set; }
        public ClientDataSet TrackClientDataSet { get; private set; }
        public ClientDataSet TeamClientDataSet { get; private set; }
        public ClientDataSet TireTelemetryClientDataSet { get; private set; }
        public ClientDataSet BaseTelemetryClientDataSet { get; private set; }
        public ClientDataSet ExtendedTelemetryClientDataSet { get; private set; }
        public ClientDataSet TelevisionTelemetryClientDataSet { get; private set; }
        public Types.DataSet SelectedDataSet { get; private set; }
        public Types.DataSet TimingDataSet { get; private set; }
        public Types.DataSet TrackDataSet { get; private set; }
        public Types.DataSet TelemetryDataSet { get; private set; }

        public event CustomObjectEventHandler OnCustomObjectCreated;
        public event CustomObjectEventHandler OnCustomObjectModified;
        public event CustomObjectEventHandler OnCustomObjectDeleted;
        /// <summary>
        /// Set true when streaming drops (ReceivingDisconnected) and back to false once Receiving
        /// is reached again.
        /// </summary>
        private bool reconnecting;
        private int modcount;
        private int createcount;
        private int deletecount;
        private bool liveMode = true;
        private uint selectedRunId;
        private uint liveRunId;
        private bool showform = true;
        private bool SendDone;
        /// <summary>
        /// The telemetry flags gate the matching branches in LoadAvailableDataSets; only basetelem
        /// starts true, so base telemetry sets are subscribed by default while a set matching only
        /// a false-flagged probe falls through unsubscribed.
        /// </summary>
        private bool tvtelem;
        private bool basetelem = true;
        private bool extendedtelem;
        private bool specialtelem;
        private bool tiretelem;
        private int sleeptime = 2;

        private IContainer components;
        private Timer tmrStatus;
        private Timer tmrHealth;
        private TextBox edtRISServer;
        private Label labRISServer;
        private Label labRISPort;
        private TextBox edtRISPort;
        private Button btnConnectRIS;
        private TextBox edtUser;
        private Label labUser;
        private Label labPassword;
        private TextBox edtPassword;
        private Label labConnectionStatus;
        private ListBox lstDataSets;
        private CheckedListBox clbDataTypes;
        private TabControl tabView;
        private TabPage tabSchema;
        private TabPage tabTable;
        private ComboBox cmbDataSets;
        private CheckBox ckAutoSelectSeries;
        private CheckBox ckAutoSubscribe;
        private Button btnSubscribe;
        private Label labRunID;
        private Label label1;
        private Label labSeries;
        private Label labStartTime;
        private Label labTimeToGo;
        private Label labRunType;
        private Label labTrackState;
        private Label labFlag;
        private Label labRunName;
        private Label labRISevents;
        private TabPage tabPage1;
        private Label labInputCount;
        public nsoftware.IPWorks.Ipdaemon ipRISBridge;
        private RichTextBox lstData;
        private Label labBridgeServerStatus;
        private Label labBridgeOutputStatus;
        private Label label2;
        private TabPage tabInfo;
        private Label labElapsedTime;
        private Label labTOD;

        /// <summary>
        /// Controls must exist before the saved settings are copied into them, and the SDK instance
        /// must exist before its state event is hooked.
        /// </summary>
        public frmquateVia()
        {
            InitializeComponent();
            _RISServer = RisServerSdkFactory.Create();
            // Hooked before any connection attempt, so every state change the SDK raises from then
            // on reaches ConnectionStateChanged.
            _RISServer.ConnectionStateChanged += ConnectionStateChanged;
            edtRISServer.Text = Properties.Settings.Default.RISServer;
            edtRISPort.Text = Properties.Settings.Default.RISPort;
            edtUser.Text = Properties.Settings.Default.RISUser;
            // The stored password is kept encrypted in settings; any exception while decrypting
            // leaves the box empty so the form still opens.
            try
            {
                edtPassword.Text = new SimpleAES().Decrypt(Properties.Settings.Default.RISPassword);
            }
            catch
            {
                edtPassword.Text = string.Empty;
            }
            ckAutoSelectSeries.Checked = Properties.Settings.Default.AutoSelect;
            ckAutoSubscribe.Checked = Properties.Settings.Default.AutoSubscribe;
        }

        /// <summary>
        /// Called from ConnectionStateChanged, which may run on an SDK thread; the first pass
        /// re-posts the same arguments to the UI thread and returns, and the second pass does the
        /// work.
        /// </summary>
        private void UpdateConnectionStatus(string connectState, string connectButtonText, bool connectButtonEnable)
        {
            if (InvokeRequired)
            {
                UpdateConnectionStatusDelegate d = UpdateConnectionStatus;
                // BeginInvoke queues the call without waiting, so the SDK thread is not blocked
                // while the UI updates.
                BeginInvoke(d, connectState, connectButtonText, connectButtonEnable);
                return;
            }

            labConnectionStatus.Text = connectState;
            // An empty caption means keep the button's current text; for example "Connecting"
            // passes "" and the button keeps whatever caption it had.
            if (connectButtonText != "")
                btnConnectRIS.Text = connectButtonText;
            btnConnectRIS.Enabled = connectButtonEnable;
        }

        /// <summary>
        /// A data set counts as a timing set only when the Run, Results and Competitor schemas all
        /// resolve; unlike the other probes, any exception here yields false instead of reaching
        /// the caller.
        /// </summary>
        private async Task<bool> DataSetIsBasedOnTimingSchema(Types.DataSet dataSet)
        {
            try
            {
                var tasks = new[]
                {
                _RISServer.FindSchemaAsync<Run>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<Results>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<Competitor>(dataSet.Identifier),
            };

                await Task.WhenAll(tasks);

                // All tasks have finished after WhenAll, so reading Result does not block.
                return tasks.Select(x => x.Result).All(r => r != null);
            }
            catch
            {
                return false;
            }
        }

        /// <summary>
        /// Requires all seven track schemas, including Series; since
        /// DataSetIsBasedOnTelemetrySchema asks only for Series, any set passing this probe also
        /// passes that one.
        /// </summary>
        private async Task<bool> DataSetIsBasedOnTrackSchema(Types.DataSet dataSet)
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<Series>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<TrackIndex>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<TrackSolution>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<Loop>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<Section>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<Segment>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<Sequence>(dataSet.Identifier),
            };

            // An exception from any lookup is rethrown here and propagates to
            // LoadAvailableDataSets; the same holds for every probe below.
            await Task.WhenAll(tasks);

            return tasks.Select(x => x.Result).All(r => r != null);
        }

        /// <summary>
        /// Needs both TPMS and Tire, while DataSetIsTireTelemetry needs TPMS alone, so a set with
        /// both schemas is taken as a team set first in LoadAvailableDataSets unless its name
        /// excludes it.
        /// </summary>
        private async Task<bool> DataSetIsTeam(Types.DataSet dataSet)
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<GaldaLin.Types.TPMS>(dataSet.Identifier),
                _RISServer.FindSchemaAsync<GaldaLin.Types.Tire>(dataSet.Identifier),
            };

            await Task.WhenAll(tasks);

            return tasks.Select(x => x.Result).All(r => r != null);
        }

        private async Task<bool> DataSetIsTireTelemetry(Types.DataSet dataSet)
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<GaldaLin.Types.TPMS>(dataSet.Identifier),
            };

            await Task.WhenAll(tasks);

            return tasks.Select(x => x.Result).All(r => r != null);
        }

        private async Task<bool> DataSetIsBaseTelemetry(Types.DataSet dataSet)
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<BaseTelemetry>(dataSet.Identifier),
            };

            await Task.WhenAll(tasks);

            return tasks.Select(x => x.Result).All(r => r != null);
        }

        private async Task<bool> DataSetIsExtendedTelemetry(Types.DataSet dataSet)
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<ExtendedTelemetry>(dataSet.Identifier),
            };

            await Task.WhenAll(tasks);

            return tasks.Select(x => x.Result).All(r => r != null);
        }

        private async Task<bool> DataSetIsTelevisionTelemetry(Types.DataSet dataSet)
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<TelevisionTelemetry>(dataSet.Identifier),
            };

            await Task.WhenAll(tasks);

            return tasks.Select(x => x.Result).All(r => r != null);
        }

        private async Task<bool> DataSetIsBasedOnTelemetrySchema(Types.DataSet dataSet)
        {
            var tasks = new[]
            {
                _RISServer.FindSchemaAsync<Series>(dataSet.Identifier),
            };

            await Task.WhenAll(tasks);

            return tasks.Select(x => x.Result).All(r => r != null);
        }

        /// <summary>
        /// Runs once per transition to Receiving, including after a reconnect, so every step below
        /// must tolerate running again on the same ClientDataSets.
        /// </summary>
        private async void LoadAvailableDataSets()
        {
            if (InvokeRequired)
            {
                LoadAvailableDataSetsDelegate d = LoadAvailableDataSets;
                BeginInvoke(d);
                return;
            }

            try
            {
                var dataSetDropdown = new Dictionary<string, Types.DataSet>();
                // The server's current list replaces the previous array; the list box is then
                // rebuilt from it so it shows only sets the server still reports.
                _DataSets = await _RISServer.Management.GetDataSetsAsync();
                if (lstDataSets.Items.Count > 0)
                    lstDataSets.Items.Clear();
                if (dataSetDropdown.Count > 0)
                    dataSetDropdown.Clear();
                // The checks run in a fixed order and the first match ends the data set's handling
                // through continue, so a set matching several probes is handled only by the
                // earliest.
                foreach (var _dataset in _DataSets)
                {
                    lstDataSets.Items.Add(_dataset.Code);
                    // A RaceInformationServerException from one set's probes skips just that set;
                    // other exception types leave the loop and end the whole load in the outer
                    // catch.
                    try
                    {
                        // The ClientDataSet is created before classifying, so every branch below
                        // can index the dictionary without a missing key.
                        if (!ClientDataSets.ContainsKey(_dataset.Identifier))
                        {
                            ClientDataSets.Add(_dataset.Identifier, new ClientDataSet(_RISServer, _dataset.Identifier));
                        }

                        // Timing sets only go into the dropdown keyed by Code; a second set with
                        // the same Code makes Add throw ArgumentException, which the inner catch
                        // does not handle.
                        if (await DataSetIsBasedOnTimingSchema(_dataset))
                        {
                            dataSetDropdown.Add(_dataset.Code, _dataset);
                            continue;
                        }

                        if (await DataSetIsBasedOnTrackSchema(_dataset))
                        {
                            // Only one track set is kept; if several match, the last one in server
                            // order wins.
                            TrackDataSet = _dataset;
                            // Handlers are removed from the previous instance before being added
                            // to the new one, so reloading never stacks handlers; when both are
                            // the same instance the removal and re-add leave exactly one
                            // subscription.
                            if (TrackClientDataSet != null)
                            {
                                TrackClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                                TrackClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                                TrackClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                            }
                            TrackClientDataSet = ClientDataSets[TrackDataSet.Identifier];
                            TrackClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                            TrackClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                            TrackClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
                            // Passes the subscribe command for this kind to HandleRaceToolsRequest
                            // each time a track set is bound, including on every reload.
                            HandleRaceToolsRequest("SUBSCRIBE TRACK");
                            continue;
                        }

                        // The schema query is awaited before the flag is tested, so the server is
                        // asked even when basetelem is false; a false flag lets the set fall
                        // through to the next checks.
                        if (await DataSetIsBaseTelemetry(_dataset) && basetelem)
                            {
                            if (BaseTelemetryClientDataSet != null)
                            {
                                BaseTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                                BaseTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                                BaseTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                            }

                            BaseTelemetryClientDataSet = ClientDataSets[_dataset.Identifier];
                            BaseTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                            BaseTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                            BaseTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
                            HandleRaceToolsRequest("SUBSCRIBE BASETELEMETRY");
                            continue;
                        }

                        // Television telemetry is tested before extended telemetry, so a set with
                        // both schemas and both flags on binds only as television telemetry.
                        if (await DataSetIsTelevisionTelemetry(_dataset) && tvtelem)
                        {
                            if (TelevisionTelemetryClientDataSet != null)
                            {
                                TelevisionTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                                TelevisionTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                                TelevisionTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                            }

                            TelevisionTelemetryClientDataSet = ClientDataSets[_dataset.Identifier];
                            TelevisionTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                            TelevisionTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                            TelevisionTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
                            HandleRaceToolsRequest("SUBSCRIBE TELEVISIONTELEMETRY");
                            continue;
                        }

                        if (await DataSetIsExtendedTelemetry(_dataset) && extendedtelem)
                        {
                            if (ExtendedTelemetryClientDataSet != null)
                            {
                                ExtendedTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                                ExtendedTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                                ExtendedTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                            }

                            ExtendedTelemetryClientDataSet = ClientDataSets[_dataset.Identifier];
                            ExtendedTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                            ExtendedTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                            ExtendedTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
                            HandleRaceToolsRequest("SUBSCRIBE EXTENDEDTELEMETRY");
                            continue;
                        }

                        // Sets whose Name starts with "Telemetry-" are kept out of the team branch
                        // even with both tire schemas, letting them reach the tire telemetry check
                        // below.
                        if (await DataSetIsTeam(_dataset) && !_dataset.Name.StartsWith("Telemetry-"))
                        {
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
                            continue;
                        }

                        // Reached only by sets that failed every earlier check, such as TPMS-only
                        // sets or team-shaped sets excluded by name.
                        if (await DataSetIsTireTelemetry(_dataset) && tiretelem)
                        {
                            if (TireTelemetryClientDataSet != null)
                            {
                                TireTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                                TireTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                                TireTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                            }

                            TireTelemetryClientDataSet = ClientDataSets[_dataset.Identifier];
                            TireTelemetryClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                            TireTelemetryClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                            TireTelemetryClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
                            HandleRaceToolsRequest("SUBSCRIBE TIRETELEMETRY");
                            continue;
                        }
                    }
                    catch (RaceInformationServerException)
                    {
                    }
                }

                // Exactly one timing set: bind it, select it and run the selection handler
                // directly, since WinForms raises SelectionChangeCommitted only for user changes
                // and not for setting SelectedIndex in code.
                if (dataSetDropdown.Count == 1) //We have only a single dataset, display its data until a new one get's selected
                {
                    // The BindingSource over the dictionary exposes KeyValuePair items, so "Key"
                    // shows the Code and "Value" returns the DataSet.
                    cmbDataSets.DataSource = new BindingSource(dataSetDropdown, null);
                    cmbDataSets.DisplayMember = "Key";
                    cmbDataSets.ValueMember = "Value";
                    cmbDataSets.SelectedIndex = 0;
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
                else if (dataSetDropdown.Count > 1)
                {
                    cmbDataSets.DataSource = new BindingSource(dataSetDropdown, null);
                    cmbDataSets.DisplayMember = "Key";
                    cmbDataSets.ValueMember = "Value";
                    // With several timing sets nothing is preselected; with none the dropdown
                    // keeps its earlier binding but is still made visible below.
                    cmbDataSets.SelectedIndex = -1; //We have multiple datasets, don't do anything until a new one get's selected
                }
                cmbDataSets.Visible = true;
                // Both lists go out after classification so the timing list reflects this load;
                // the prefixes tell receiving clients which list each message carries.
                SendObjectToClients(_DataSets, "*DATASETS=");
                SendObjectToClients(dataSetDropdown.Keys, "*TIMINGSETS=");
            }
            catch (Exception exception)
            {
                // Any failure outside the per-set catch, such as the data set fetch itself, goes
                // to the shared handler and stops the rest of this load.
                ExceptionHandler.Handle(exception);
            }
        }


        /// <summary>
        /// Maps each SDK connection state to the status text and button state; states not listed
        /// leave the UI unchanged.
        /// </summary>
        private async void ConnectionStateChanged(object sender, RisConnectionStateChangedEventArgs e)
        {
            switch (e.State)
            {
                // Every branch passes true for the button, so it stays enabled in every state.
                case RisConnectionState.Connecting:
                    UpdateConnectionStatus("Connecting to the server", "", true);
                    break;
                case RisConnectionState.ConnectingFailed:
                    UpdateConnectionStatus("Connection failed to establish", "CONNECT", true);
                    break;
                case RisConnectionState.Connected:
                    UpdateConnectionStatus("Connection is open, trying to authenticate", "", true);
                    break;
                case RisConnectionState.AuthenticateFailed:
                    UpdateConnectionStatus("Failed to authenticate", "Connect", true);
                    break;
                // Reaching Receiving triggers a full data set load each time, which is why the
                // load swaps event handlers rather than adding them blindly.
                case RisConnectionState.Receiving:
                    UpdateConnectionStatus("Receiving streaming data", "Disconnect", true);
                    LoadAvailableDataSets();
                    // Cleared only here, so the flag stays set through ReceivingReconnecting until
                    // streaming actually resumes.
                    reconnecting = false;
                    break;
                case RisConnectionState.ReceivingReconnecting:
                    UpdateConnectionStatus("Trying to reconnect...", "", true);
                    break;
                case RisConnectionState.ReceivingDisconnected:
                    UpdateConnectionStatus("Stopped receiving streaming data", "", true);
                    reconnecting = true;
                    break;
                case RisConnectionState.Disconnecting:
                    UpdateConnectionStatus("Explicitly killed the connection", "Connect", true);
                    break;
                // When the server goes offline the selected set is cleared first, while
                // SelectedDataSet still holds its identifier, and only then is Disconnect called.
                case RisConnectionState.Disconnected:
                    {
                        UpdateConnectionStatus("Server has gone offline", "CONNECT", true);
                        if (SelectedDataSet != null)
                            ClearSelectedClientDataSet(SelectedDataSet.Identifier);
                        Disconnect();
                        break;
                    }
            }
        }
    }
}
