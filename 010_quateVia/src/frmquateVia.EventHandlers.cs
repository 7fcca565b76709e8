/*
 * Handles the main form's events. Callbacks from the race information server are switched onto the
 * UI thread with BeginInvoke and then update status labels; Run and Series events also change the
 * live run id and the selected dataset. Load creates the dataset dictionaries and starts the
 * Ipdaemon listener, moving to the next port each time the bind fails. Closing shuts the listener
 * and the server connection, then saves the settings. Selecting a dataset fills the type list and
 * decides whether subscribing is allowed, which sets the TimingClientDataSet that newly connected
 * bridge clients are sent.
 */
using RentaVex.Types;
using RentaVex;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk.ErrorHandling;
using VALRAVIA.RIS.Sdk.Types;
using VALRAVIA.RIS.Sdk;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows.Forms;
using nsoftware.IPWorks;
using System.Security.Cryptography;
using System.Text.Json.Nodes;
using GaldaLin;
using GaldaLin.Types;
using Newtonsoft.Json.Linq;
using NJsonSchema;
using NJsonSchema.Annotations;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        /// <summary>
        /// Handles a run event. An inactive run only stamps the receipt time; every run field and
        /// the live run id are read only when the run is active.
        /// </summary>
        private void HandleRunEvent(RentaVex.Types.Run customObject)
        {
            // Server callbacks can arrive on a worker thread. Controls must be touched on the UI
            // thread, so the method re-queues itself there.
            if (InvokeRequired)
            {
                // BeginInvoke posts the same method with the same argument to the UI thread and
                // returns without waiting. On that second pass InvokeRequired is false, so the
                // else branch runs.
                BeginInvoke(new HandleRunEventDelegate(HandleRunEvent), new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "RunEvent:" + DateTime.Now.ToString();
                if (customObject.Active)
                {
                    // liveRunId always follows the latest active run, but selectedRunId follows it
                    // only in live mode. With live mode off, a run 12 arriving after run 9 was
                    // selected shows "RunID:12 (9)".
                    liveRunId = customObject.Id;
                    if (liveMode)
                    {
                        selectedRunId = customObject.Id;
                    }
                    labRunID.Text = "RunID:" + customObject.Id.ToString() + " (" + selectedRunId.ToString() + ")";
                    labRunName.Text = "RunName:" + customObject.Name;
                    labFlag.Text = "Flag:" + customObject.CurrentFlagState.ToString();
                    labTrackState.Text = "Track:" + customObject.CurrentTrackState.ToString();
                    labRunType.Text = "RunType:" + customObject.RunType.ToString();
                    // TimeToGo is cast to long and read as 100-nanosecond ticks. For example,
                    // 36,000,000,000 ticks is one hour and shows "01:00:00.000000". The "hh"
                    // TimeSpan specifier gives only the hours part, so whole days are left out of
                    // the label.
                    labTimeToGo.Text = "TimeToGo:" + TimeSpan.FromTicks((long)customObject.TimeToGo).ToString("hh':'mm':'ss'.'ffffff");

                    // The label takes one of three forms. If the elapsed start equals the start,
                    // it shows the start time alone on a 12-hour "hh" clock. Otherwise, if the
                    // elapsed start is more than one day after the Unix epoch, it shows the full
                    // elapsed date. In any other case it shows the start date with five fractional
                    // digits.
                    if (customObject.ElapsedStartTimeAsDateTime() == customObject.StartTimeAsDateTime())
                        labStartTime.Text = "StartTime: " + customObject.StartTimeAsDateTime().ToString("hh':'mm':'ss'.'ffff");
                    else if (customObject.ElapsedStartTimeAsDateTime().Subtract(DateTime.UnixEpoch).TotalDays > 1)
                        labStartTime.Text = "ElapsedStartTime: " + customObject.ElapsedStartTimeAsDateTime().ToString("MMM' 'd', 'yyyy' 'HH':'mm':'ss'.'ffff");
                    else
                        labStartTime.Text = "StartTime: " + customObject.StartTimeAsDateTime().ToString("MMM' 'd', 'yyyy' 'HH':'mm':'ss'.'fffff"); 
                }
            }
        }

        /// <summary>
        /// Only records when the delete notice arrived; the deleted series object is not read.
        /// </summary>
        private void HandleDeleteSeriesEvent(RentaVex.Types.Series customObject)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new HandleDeleteSeriesEventDelegate(HandleDeleteSeriesEvent), new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "DeleteSeriesEvent:" + DateTime.Now.ToString();
            }
        }
        /// <summary>
        /// Only stamps the receipt time of a results delete; the results object is ignored.
        /// </summary>
        private void HandleDeleteResultsEvent(RentaVex.Types.Results customObject)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new HandleDeleteResultsEventDelegate(HandleDeleteResultsEvent), new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "DeleteResultsEvent:" + DateTime.Now.ToString();
            }
        }

        /// <summary>
        /// Only stamps the receipt time of a run delete. liveRunId and selectedRunId are left
        /// unchanged, so the labels keep showing the deleted run.
        /// </summary>
        private void HandleDeleteRunEvent(RentaVex.Types.Run customObject)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new HandleDeleteRunEventDelegate(HandleDeleteRunEvent), new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "DeleteRunEvent:" + DateTime.Now.ToString();
            }
        }

        /// <summary>
        /// Handles a series event. It can switch the selected dataset automatically when the
        /// auto-select box is checked.
        /// </summary>
        private void HandleSeriesEvent(RentaVex.Types.Series customObject)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new HandleSeriesEventDelegate(HandleSeriesEvent), new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "SeriesEvent:" + DateTime.Now.ToString();
                // All three conditions must hold. Comparing the name with the combo text stops the
                // same series from being selected again on every repeated event for it.
                if (customObject.Active && ckAutoSelectSeries.Checked && customObject.Name != cmbDataSets.Text)
                {
                    labSeries.Text = "Series: (" + customObject.Name.ToString() + ")";
                    cmbDataSets.Text = customObject.Name;
                    // Setting Text in code does not raise SelectionChangeCommitted, because
                    // WinForms raises it only for user changes. The handler is therefore called
                    // directly, with null event args.
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
            }
        }

        /// <summary>
        /// Only stamps the receipt time; the results payload is not shown.
        /// </summary>
        private void HandleResultsEvent(RentaVex.Types.Results customObject)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new HandleResultsEventDelegate(HandleResultsEvent), new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "ResultsEvent:" + DateTime.Now.ToString();
            }
        }

        /// <summary>
        /// Heartbeats update only the time-of-day label, not labRISevents, so frequent heartbeats
        /// do not hide the last data event.
        /// </summary>
        private void HandleHeartBeatEvent(RentaVex.Types.HeartBeat customObject)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new HandleHeartBeatEventDelegate(HandleHeartBeatEvent), new object[] { customObject });
            }
            else
            {
                labTOD.Text = "TOD: " + customObject.TimeOfDayAsDateTime().ToString();
            }
        }
        /// <summary>
        /// Only stamps the receipt time of a newly created run. The run's fields are shown later by
        /// HandleRunEvent once the run is active.
        /// </summary>
        private void HandleCreatedRunEvent(RentaVex.Types.Run customObject)
        {

            if (InvokeRequired)
            {
                BeginInvoke(new HandleCreatedRunEventDelegate(HandleCreatedRunEvent), new object[] { customObject });
            }
            else
            {
                labRISevents.Text = "CreatedRunEvent:" + DateTime.Now.ToString();
            }
        }

        /// <summary>
        /// Works like HandleHeartBeatEvent, but the label has no space after the colon. It marshals
        /// through HandleHeartBeatEventDelegate, which has the same HeartBeat signature.
        /// </summary>
        private void HandleUpdateHeartBeatEvent(RentaVex.Types.HeartBeat customObject)
        {
            if (InvokeRequired)
            {
                BeginInvoke(new HandleHeartBeatEventDelegate(HandleUpdateHeartBeatEvent), new object[] { customObject });
            }
            else
            {
                labTOD.Text = "TOD:" + customObject.TimeOfDayAsDateTime().ToString();
            }
        }

        /// <summary>
        /// Runs once when the form loads. It prepares the dataset dictionaries and then brings up
        /// the bridge listener that client programs connect to.
        /// </summary>
        private void frmquateVia_Load(object sender, EventArgs e)
        {

            // Each dictionary is created only when it is null, so any contents filled in before
            // Load are kept.
            if (SelectedDataSets == null)
            {
                SelectedDataSets = new Dictionary<string, VALRAVIA.RIS.Sdk.Types.DataSet>();
            }
            if (SelectedClientDataSets == null)
            {
                SelectedClientDataSets = new Dictionary<string, ClientDataSet>();
            }
            if (ClientDataSets == null)
            {
                ClientDataSets = new Dictionary<string, ClientDataSet>();
            }

            // waitcnt counts failed binds, with a limit of 10. If the starting port and the next
            // one fail, the loop ends listening on the third port. After ten failures the loop
            // stops with LocalPort ten above where it started.
            int waitcnt = 0;
            while (!ipRISBridge.Listening && waitcnt<10) { 
                //Set Server defaults
                ipRISBridge.DefaultEOL = "\r\n";
               try
                {
                    ipRISBridge.Listening = true;
                    labBridgeServerStatus.Text = "daltetix RIS Bridge Listening (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
                }
                catch {
                    // A failed bind is swallowed here. The next port is tried, and the label shows
                    // which port is being retried.
                    waitcnt += 1;
                    ipRISBridge.LocalPort = ipRISBridge.LocalPort+1;
                    labBridgeServerStatus.Text = "daltetix RIS Bridge Retrying (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
                }
            }

            // The label is set again after the loop so that it shows the final result, whether the
            // listener came up on the first try, after retries, or not at all.
            if(ipRISBridge.Listening)
                labBridgeServerStatus.Text = "daltetix RIS Bridge Listening (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
            else
                labBridgeServerStatus.Text = "daltetix RIS Bridge failed (" + ipRISBridge.LocalHost + ":" + ipRISBridge.LocalPort.ToString() + ")";
            Hide();
        }

        /// <summary>
        /// Tears down the bridge and then the server connection, and saves the connection settings.
        /// The settings are saved even if either teardown throws.
        /// </summary>
        private void frmquateVia_FormClosing(object sender, FormClosingEventArgs e)
        {

            // Any exception while stopping the bridge is swallowed so that the server disconnect
            // and the settings save still run.
            try
            {
                // Listening is turned off first so that no new clients are accepted while the
                // existing ones are dropped.
                ipRISBridge.Listening = false;

                // Only connections still marked Connected are disconnected, each by its
                // ConnectionId.
                foreach (nsoftware.IPWorks.Connection connection in ipRISBridge.Connections.Values)
                    if (connection.Connected)
                        ipRISBridge.Disconnect(connection.ConnectionId);
                ipRISBridge.Dispose();
            }
            catch {  }

            btnConnectRIS.Text = "Closing";
            // The state handler is detached before Disconnect so that the shutdown does not
            // trigger the form's connection-state logic.
            _RISServer.ConnectionStateChanged -= ConnectionStateChanged;
            // Disconnect is called only in the Connected state. In the LoggedIn state this step is
            // skipped and only Dispose below runs.
            if (_RISServer.ConnectionState == RisConnectionState.Connected)
            {
                
                _RISServer.Disconnect();
            }

            try
            {
                _RISServer.Dispose();
            }
            catch { }

            // The field values are written back so the next start can fill in the same server,
            // port and user. The password is passed through SimpleAES.Encrypt before it is stored.
            Properties.Settings.Default.RISServer = edtRISServer.Text;
            Properties.Settings.Default.RISPort = edtRISPort.Text;
            Properties.Settings.Default.RISUser = edtUser.Text;
            Properties.Settings.Default.RISPassword = new SimpleAES().Encrypt(edtPassword.Text);
            Properties.Settings.Default.AutoSelect = ckAutoSelectSeries.Checked;
            Properties.Settings.Default.AutoSubscribe = ckAutoSubscribe.Checked;
            Properties.Settings.Default.Save();
        }

        /// <summary>
        /// Stretches each control to the bottom (and for tabView and lstData also to the right) of
        /// its parent's client area, measured from its current Top or Left. Each control keeps its
        /// position and only its size changes.
        /// </summary>
        private void frmquateVia_ResizeEnd(object sender, EventArgs e)
        {
            lstDataSets.Height = lstDataSets.Parent.ClientRectangle.Height - lstDataSets.Top;
            clbDataTypes.Height = clbDataTypes.Parent.ClientRectangle.Height - clbDataTypes.Top;
            tabView.Height = tabView.Parent.ClientRectangle.Height - tabView.Top;
            tabView.Width = tabView.Parent.ClientRectangle.Width - tabView.Left;
            lstData.Height = lstData.Parent.ClientRectangle.Height - lstData.Top; 
            lstData.Width = lstData.Parent.ClientRectangle.Width - lstData.Left;

        }

        /// <summary>
        /// Handles a click in the dataset list. It needs a connected or logged-in server and an
        /// index inside _DataSets. As an async void handler, any exception other than
        /// RaceInformationServerException goes to the UI synchronization context rather than to the
        /// caller.
        /// </summary>
        private async void SelectDataSet(object sender, EventArgs e)
        {

            if ((_RISServer.ConnectionState==RisConnectionState.Connected || _RISServer.ConnectionState == RisConnectionState.LoggedIn) &&
                lstDataSets.SelectedIndex > -1 && lstDataSets.SelectedIndex < _DataSets.Count())
            {

                try
                {
                    // SelectedDataSet is set before anything is awaited. SelectCollection later
                    // reads its Identifier for the schema and count lookups.
                    SelectedDataSet = _DataSets[lstDataSets.SelectedIndex];
                    string[]? objecttypes = null;

                    // The call takes a 15000 timeout argument. A TimeoutException leaves
                    // objecttypes null, so the type list is cleared and stays empty.
                    try
                    {
                        objecttypes = _RISServer.GetCustomObjectTypeNames(SelectedDataSet.Identifier, 15000);
                    }
                    catch (TimeoutException)
                    {
                    }
                    clbDataTypes.Items.Clear();
                    if (objecttypes != null)
                    {
                        foreach (string objecttype in objecttypes)
                            clbDataTypes.Items.Add(objecttype);
                    }

                    // Subscribing is enabled only when the dataset uses the timing schema and
                    // InitializeTimingDataSet has left an entry for its Identifier in
                    // SelectedClientDataSets. In every other case TimingClientDataSet is cleared.
                    if (await DataSetIsBasedOnTimingSchema(SelectedDataSet))
                    {
                        await InitializeTimingDataSet(SelectedDataSet);

                        if (SelectedClientDataSets.ContainsKey(SelectedDataSet.Identifier))
                        {
                            // TimingClientDataSet is what ipRISBridge_OnConnected reads when
                            // sending Event and Run objects to newly connected bridge clients.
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
                    // A server error replaces the type list with one line holding the error
                    // message.
                    clbDataTypes.Items.Clear();
                    clbDataTypes.Items.Add(ex.Message);
                }
            }
        }

        /// <summary>
        /// Shows the record count and schema for the type chosen in clbDataTypes. It runs only when
        /// connected or logged in and only when clbDataTypes raised the event.
        /// </summary>
        private void SelectCollection(object sender, EventArgs e)
        {
            if ((_RISServer.ConnectionState == RisConnectionState.Connected || _RISServer.ConnectionState == RisConnectionState.LoggedIn) && 
                sender == clbDataTypes)
            {
                string schema;
                // Maps the selected type name to the matching generic type for FindSchema. A name
                // not in the list, or no selection (which gives null from the as cast), falls to
                // default and gives an empty schema.
                switch (clbDataTypes.SelectedItem as string)
                {
                    case "Results":
                        schema = _RISServer.FindSchema<RentaVex.Types.Results>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Flag":
                        schema = _RISServer.FindSchema<RentaVex.Types.Flag>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Driver":
                        schema = _RISServer.FindSchema<RentaVex.Types.Driver>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Competitor":
                        schema = _RISServer.FindSchema<RentaVex.Types.Competitor>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "EngineMileage":
                        schema = _RISServer.FindSchema<RentaVex.Types.EngineMileage>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Entrant":
                        schema = _RISServer.FindSchema<RentaVex.Types.Entrant>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "HeartBeat":
                        schema = _RISServer.FindSchema<RentaVex.Types.HeartBeat>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Lap":
                        schema = _RISServer.FindSchema<RentaVex.Types.Lap>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "LineCrossing":
                        schema = _RISServer.FindSchema<RentaVex.Types.LineCrossing>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Loop":
                        schema = _RISServer.FindSchema<RentaVex.Types.Loop>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "PitStop":
                        schema = _RISServer.FindSchema<RentaVex.Types.PitStop>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "RacePass":
                        schema = _RISServer.FindSchema<RentaVex.Types.RacePass>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Run":
                        schema = _RISServer.FindSchema<RentaVex.Types.Run>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Section":
                        schema = _RISServer.FindSchema<RentaVex.Types.Section>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "SectionTime":
                        schema = _RISServer.FindSchema<RentaVex.Types.SectionTime>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Segment":
                        schema = _RISServer.FindSchema<RentaVex.Types.Segment>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Sequence":
                        schema = _RISServer.FindSchema<RentaVex.Types.Sequence>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Series":
                        schema = _RISServer.FindSchema<RentaVex.Types.Series>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Team":
                        schema = _RISServer.FindSchema<RentaVex.Types.Team>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Event":
                        schema = _RISServer.FindSchema<RentaVex.Types.Event>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Track":
                        schema = _RISServer.FindSchema<RentaVex.Types.Track>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TrackIndex":
                        schema = _RISServer.FindSchema<RentaVex.Types.TrackIndex>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TrackSolution":
                        schema = _RISServer.FindSchema<RentaVex.Types.TrackSolution>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TrackTemperature":
                        schema = _RISServer.FindSchema<RentaVex.Types.TrackTemperature>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Weather":
                        schema = _RISServer.FindSchema<RentaVex.Types.Weather>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TireTypeStatus":
                        schema = _RISServer.FindSchema<RentaVex.Types.TireTypeStatus>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Message":
                        schema = _RISServer.FindSchema<RentaVex.Types.Message>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TPMS":
                        schema = _RISServer.FindSchema<GaldaLin.Types.TPMS>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "BaseTelemetry":
                        schema = _RISServer.FindSchema<GaldaLin.Types.BaseTelemetry>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "ExtendedTelemetry":
                        schema = _RISServer.FindSchema<GaldaLin.Types.ExtendedTelemetry>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TelevisionTelemetry":
                        schema = _RISServer.FindSchema<GaldaLin.Types.TelevisionTelemetry>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Tire":
                        schema = _RISServer.FindSchema<GaldaLin.Types.Tire>(SelectedDataSet.Identifier, 15000);
                        break;
                    default:
                        schema = "";
                        break;
                }
                // Mirrors the first switch case for case but counts the objects instead. Each case
                // is a separate server call on the same dataset Identifier, with the same 15000
                // argument.
                switch (clbDataTypes.SelectedItem as string)
                {
                    case "Results":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Results>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Flag":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Flag>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Driver":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Driver>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Competitor":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Competitor>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "EngineMileage":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.EngineMileage>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Entrant":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Entrant>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "HeartBeat":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.HeartBeat>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Lap":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Lap>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "LineCrossing":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.LineCrossing>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Loop":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Loop>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "PitStop":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.PitStop>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "RacePass":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.RacePass>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Run":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Run>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Section":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Section>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "SectionTime":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.SectionTime>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Segment":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Segment>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Sequence":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Sequence>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Series":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Series>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Team":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Team>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Event":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Event>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Track":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Track>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "TrackIndex":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.TrackIndex>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "TrackSolution":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.TrackSolution>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "TrackTemperature":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.TrackTemperature>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Weather":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Weather>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "TireTypeStatus":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.TireTypeStatus>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Message":
                        lstData.Text = _RISServer.CountCustomObjects<RentaVex.Types.Message>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "TPMS":
                        lstData.Text = _RISServer.CountCustomObjects<GaldaLin.Types.TPMS>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "BaseTelemetry":
                        lstData.Text = _RISServer.CountCustomObjects<GaldaLin.Types.BaseTelemetry>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "ExtendedTelemetry":
                        lstData.Text = _RISServer.CountCustomObjects<GaldaLin.Types.ExtendedTelemetry>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "TelevisionTelemetry":
                        lstData.Text = _RISServer.CountCustomObjects<GaldaLin.Types.TelevisionTelemetry>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    case "Tire":
                        lstData.Text = _RISServer.CountCustomObjects<GaldaLin.Types.Tire>(SelectedDataSet.Identifier, 15000).ToString() + " records";
                        break;
                    default:
                        // An unmatched type name gives empty text, so together with the empty
                        // schema the control is blank.
                        lstData.Text = "";
                        break;
                

                }
                // The schema text is appended directly after the count with no separator, giving
                // for example "42 records" followed at once by the schema string.
                lstData.Text = lstData.Text + schema;
            }
        }

        /// <summary>
        /// Handles a newly accepted bridge client. Every message is sent only to that client: first
        /// the server, port, user and status lines, each prefixed with "*", and then the timing
        /// data.
        /// </summary>
        private void ipRISBridge_OnConnected(object sender, IpdaemonConnectedEventArgs e)
        {
          
            // GetConnection returns null when no connection has this id, and that null is passed
            // to SendToClients.
            Connection connection = GetConnection(e.ConnectionId,ipRISBridge);
            SendToClients("*RISSERVER=" + edtRISServer.Text,connection);
            SendToClients("*RISPORT=" + edtRISPort.Text, connection);
            SendToClients("*RISUser=" + edtUser.Text, connection);
            SendToClients("*RISStatus=" + labConnectionStatus.Text, connection);
            // Dataset data is sent only when a timing client dataset is selected. The dataset code
            // line is also sent only when TimingDataSet is non-null.
            if (TimingClientDataSet != null) {
                if (TimingDataSet != null)
                    SendToClients("*TimingDataSet=" + TimingDataSet.Code, connection);
                //send the client all event and run objects
                (string, Event)[]? eventKVPs = TimingClientDataSet.All<Event>().ToArray();
                // All<Event>() gives key and object pairs. Only the object (Item2) is sent, with
                // "*" as the second argument to SendObjectToClients.
                if (eventKVPs != null && eventKVPs.Count() > 0)
                {
                    foreach ((string, Event) eventKVP in eventKVPs)
                        SendObjectToClients(eventKVP.Item2, "*", connection);
                }
                (string, Run)[]? runKVPs = TimingClientDataSet.All<Run>().ToArray();
                // Runs are sent after all Events, so the new client receives the Event objects
                // first.
                if (runKVPs != null && runKVPs.Count() > 0)
                {
                    foreach ((string, Run) runKVP in runKVPs)
                        SendObjectToClients(runKVP.Item2, "*", connection);
                }
            }
            else
                SendToClients("*TimingDataSet Not Set", connection);


        }
        /// <summary>
        /// Scans the server's connections for a matching ConnectionId. The loop does not stop at a
        /// match, so the last match is returned, and null is returned when none matches.
        /// </summary>
        private Connection GetConnection(string ConnectionId, Ipdaemon server)  {

            Connection connection =null;
            foreach (Connection conn in server.Connections.Values)
            {
                if (conn.ConnectionId == ConnectionId) { connection = conn; }
            }
            return connection;
        }
    }
}
