/*
 * Manages the form's connection to a RIS server and relays dataset change notifications to the
 * rest of the program. ConnectToRIS works as a toggle: with a server object, filled-in fields and
 * no connection under way it connects asynchronously; in every other case where a server object
 * exists it tears everything down and, unless the form itself called it, creates a fresh server
 * instance. The three custom-object handlers share one pattern. Each re-raises its event, counts
 * the object and forwards it to clients with a "+", "-" or "*" marker, then dispatches to a
 * handler chosen by the object's exact runtime type.
 */
using System;
using System.Collections.Generic;
using System.Windows.Forms;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;

using Run_ = RentaVex.Types.Run;
using Results_ = RentaVex.Types.Results;

namespace quateVia
{
    public partial class frmquateVia : Form
    {

        /// <summary>
        /// Button and state-change entry point; sender decides the button text and whether a
        /// replacement server is created after teardown.
        /// </summary>
        private async void ConnectToRIS(object sender, EventArgs e)
        {
            // The status timer stays off for the whole method and is switched back on at the end,
            // on both the connect and the teardown path.
            tmrStatus.Enabled = false;
            // Server, port and password must be non-empty, but the user name may be blank. Any
            // other click with a server object present goes to teardown, for example while
            // connected, or while disconnected with an empty password. During the await below the
            // state is Connecting, so a second click in that window also takes the teardown
            // branch.
            if (_RISServer != null && edtRISServer.Text != "" && edtRISPort.Text != "" && edtPassword.Text != "" && _RISServer.ConnectionState != RisConnectionState.Connected && _RISServer.ConnectionState != RisConnectionState.Connecting)
            {

                try
                {
                    btnConnectRIS.Text = "Connecting";
                    // The address is built as host and port joined by a colon, e.g. "server" and
                    // "5000" give "server:5000".
                    await _RISServer.ConnectAsync(edtRISServer.Text + ":" + edtRISPort.Text, edtUser.Text, edtPassword.Text);
                    btnConnectRIS.Text = "Disconnect";
                }
                catch (Exception ex)
                {
                    // Shows the full exception text, stack trace included, in the status label.
                    labConnectionStatus.Text = ex.ToString();

                    // Unsubscribes before disposing so the failed instance raises no further state
                    // events into the form; errors from Dispose are swallowed.
                    _RISServer.ConnectionStateChanged -= ConnectionStateChanged;
                    try
                    {
                        _RISServer.Dispose();
                    }
                    catch
                    {
                    }
                    // When the button reads "Closing", no replacement is created and _RISServer
                    // keeps referring to the disposed instance.
                    if (btnConnectRIS.Text != "Closing")
                    {
                        _RISServer = RisServerSdkFactory.Create();
                        _RISServer.ConnectionStateChanged += ConnectionStateChanged;

                        // The text normally still reads "Connecting" from before the await, so it
                        // becomes "RETRY"; only "Connect" is left unchanged.
                        if (btnConnectRIS.Text != "Connect")
                        {
                            btnConnectRIS.Text = "RETRY";
                        }

                        // Clears lists filled from the previous session so they show no stale
                        // entries.
                        lstDataSets.Items.Clear();
                        clbDataTypes.Items.Clear();
                        lstData.Clear();
                    }

                }
            }
            else if (_RISServer != null)
            {
                _RISServer.ConnectionStateChanged -= ConnectionStateChanged;

                // Each of the six datasets is handled alike: the three handlers are detached, then
                // the dataset is disposed, and a null dataset is skipped. The fields themselves
                // are not reset here.
                if (TimingClientDataSet != null)
                {
                    TimingClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                    TimingClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                    TimingClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                    TimingClientDataSet.Dispose();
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
                if (BaseTelemetryClientDataSet != null)
                {
                    BaseTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                    BaseTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                    BaseTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                    BaseTelemetryClientDataSet.Dispose();
                }
                if (ExtendedTelemetryClientDataSet != null)
                {
                    ExtendedTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                    ExtendedTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                    ExtendedTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                    ExtendedTelemetryClientDataSet.Dispose();
                }
                if (TelevisionTelemetryClientDataSet != null)
                {
                    TelevisionTelemetryClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                    TelevisionTelemetryClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                    TelevisionTelemetryClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                    TelevisionTelemetryClientDataSet.Dispose();
                }
                // The selection is cleared before ClientDataSets is emptied.
                lstDataSets.SelectedIndex = -1;
                ClientDataSets.Clear();

                // Disconnect is called only when fully connected; a server still Connecting goes
                // straight to Dispose.
                if (_RISServer.ConnectionState == RisConnectionState.Connected)
                    _RISServer.Disconnect();
                try
                {
                    _RISServer.Dispose();
                }
                catch
                {
                }

                // A null sender marks the button "RETRY"; any other sender gives "Connect".
                if (sender == null)
                {
                    btnConnectRIS.Text = "RETRY";
                }
                else
                {
                    btnConnectRIS.Text = "Connect";
                }

                // When the form itself is the sender, the disposed instance stays in _RISServer
                // and the lists are not cleared.
                if (!(sender is frmquateVia))
                {
                    _RISServer = RisServerSdkFactory.Create();
                    _RISServer.ConnectionStateChanged += ConnectionStateChanged;
                    lstDataSets.Items.Clear();
                    clbDataTypes.Items.Clear();
                    lstData.Clear();

                    // Moves focus to the first empty field, in the order server, port, user,
                    // password, but only if none of the four already has focus. When all are
                    // filled, focus stays where it is.
                    if (edtRISServer.Focused == false && edtRISPort.Focused == false && edtUser.Focused == false && edtPassword.Focused == false)
                    {
                        if (edtRISServer.Text == "")
                            edtRISServer.Focus();
                        else if (edtRISPort.Text == "")
                            edtRISPort.Focus();
                        else if (edtUser.Text == "")
                            edtUser.Focus();
                        else if (edtPassword.Text == "")
                            edtPassword.Focus();
                    }
                }
            }
            // Also reached when _RISServer is null and neither branch ran.
            tmrStatus.Enabled = true;
        }

        /// <summary>
        /// Handler for objects added to any of the subscribed datasets.
        /// </summary>
        private void OnCustomObjectCreatedEvent(string identifier, Type type, Object customObject)
        {

            // External subscribers are notified before the null check, so they also receive null
            // objects.
            OnCustomObjectCreated?.Invoke(identifier, type, customObject);

            // Built anew on each event. Lookups below use GetType(), so only exact types match and
            // a subclass of, say, Run_ reaches no handler.
            Dictionary<Type, Action> customObjectEvents = new Dictionary<Type, Action>
            {
                { typeof(Run_), () => HandleCreatedRunEvent((Run_)customObject) },
                { typeof(RentaVex.Types.Series), () => HandleSeriesEvent((RentaVex.Types.Series)customObject) },
                { typeof(Results_), () => HandleResultsEvent((Results_)customObject) },
                { typeof(RentaVex.Types.HeartBeat), () => HandleHeartBeatEvent((RentaVex.Types.HeartBeat)customObject) }
            };
            if (customObject is not null)
            {

                // The object is counted and forwarded with "+" before any type-specific handling.
                createcount++;
                SendObjectToClients(customObject, "+");
                // TrackSolution has no entry in the map; its only effect beyond forwarding is this
                // status text.
                if (customObject.GetType() == typeof(RentaVex.Types.TrackSolution))
                {
                    labConnectionStatus.Text = "TrackSolution";
                }

                var runType = customObject.GetType();
                if (customObjectEvents.ContainsKey(runType) && customObject != null)
                {
                    customObjectEvents[runType].Invoke();
                }
            }
           
        }
        /// <summary>
        /// Deletion handler; HeartBeat has no entry here, so deleted heartbeats are only counted
        /// and forwarded.
        /// </summary>
        private void OnCustomObjectDeletedEvent(string identifier, Type type, Object customObject)
        {

            OnCustomObjectDeleted?.Invoke(identifier, type, customObject);

            Dictionary<Type, Action> customObjectEvents = new Dictionary<Type, Action>
            {
                { typeof(Run_), () => HandleDeleteRunEvent((Run_)customObject) },
                { typeof(RentaVex.Types.Series), () => HandleDeleteSeriesEvent((RentaVex.Types.Series)customObject) },
                { typeof(Results_), () => HandleDeleteResultsEvent((Results_)customObject) }
            };
            if (customObject is not null)
            {

                deletecount++;
                // Unlike the created and modified handlers, the status label is set here before
                // the object is forwarded with "-".
                if (customObject.GetType() == typeof(RentaVex.Types.TrackSolution))
                {
                    labConnectionStatus.Text = "TrackSolution";
                }
                SendObjectToClients(customObject, "-");

                var runType = customObject.GetType();
                if (customObjectEvents.ContainsKey(runType) && customObject != null)
                {
                    customObjectEvents[runType].Invoke();
                }
            }
        }
        /// <summary>
        /// Modification handler. A modified Run goes to HandleRunEvent rather than the creation
        /// handler, while Series, Results and HeartBeat share their handlers with creation.
        /// </summary>
        private void OnCustomObjectModifiedEvent(string identifier, Type type, Object customObject)
        {

            OnCustomObjectModified?.Invoke(identifier, type, customObject);

            Dictionary<Type, Action> customObjectEvents = new Dictionary<Type, Action>
            {
                { typeof(Run_), () => HandleRunEvent((Run_)customObject) },
                { typeof(RentaVex.Types.Series), () => HandleSeriesEvent((RentaVex.Types.Series)customObject) },
                { typeof(Results_), () => HandleResultsEvent((Results_)customObject) },
                { typeof(RentaVex.Types.HeartBeat), () => HandleHeartBeatEvent((RentaVex.Types.HeartBeat)customObject) }
            };

            if (customObject is not null)
            {

                modcount++;
                // Forwarded with "*" after the count is incremented.
                SendObjectToClients(customObject, "*");
                if (customObject.GetType() == typeof(RentaVex.Types.TrackSolution))
                {
                    labConnectionStatus.Text = "TrackSolution";
                }

                var runType = customObject.GetType();

                if (customObjectEvents.ContainsKey(runType) && customObject != null)
                {
                    customObjectEvents[runType].Invoke();
                }
            }
        }
    }
}
