/*
 * Shows the records of a chosen data type from a streaming data server, and sends the form's
 * settings and timing objects to bridge clients as they connect. When an item in clbDataTypes is
 * picked, SelectCollection uses its name to choose a type. It asks the selected server for that
 * type's schema and record count, writes both into lstData, and hands the type to
 * PopulateTableTab. A shared counter, _typeSelectionVersion, lets a newer pick make an older,
 * slower one stop partway. When a client connects to the ipRISBridge daemon,
 * ipRISBridge_OnConnected looks up its Connection through GetConnection and sends it status lines,
 * then the Event and Run objects of the timing data set, one at a time with a pause after each.
 */
using RentaVex.Types;
using GaldaLin.Types;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using Newtonsoft.Json;
using nsoftware.IPWorks;
using System;
using System.Data;
using System.Linq;
using System.Runtime.InteropServices.ComTypes;
using System.Threading.Tasks;
using System.Windows.Forms;
using quateVia;
using Message = RentaVex.Types.Message;
using Parallel = System.Threading.Tasks.Parallel;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        /// <summary>
        /// Because the method is async void, no caller receives a Task, so an exception from any
        /// awaited call is raised on the form's synchronization context instead of being returned.
        /// None of the awaits here use ConfigureAwait(false), so each continuation resumes on the
        /// UI thread, and that is what lets lstData be written directly after them.
        /// </summary>
        private async void SelectCollection(object sender, EventArgs e)
        {
            // All three conditions must hold or the call does nothing: a server is selected, its
            // ConnectionState is Streaming, and the sender is clbDataTypes itself. A call whose
            // sender is any other object returns with no effect.
            if (_selectedDataSetServer != null && _selectedDataSetServer.ConnectionState == RisConnectionState.Streaming && sender == clbDataTypes)
            {
                // Each accepted call takes a new number from the shared counter and keeps it in a
                // local. If the user picks A and then B before A's server calls finish, B raises
                // the counter from, say, 4 to 5. A, still holding 4, then fails a check below and
                // returns early.
                var version = ++_typeSelectionVersion;

                // Declared without a value. Every branch of the switch below, default included,
                // assigns it, so the compiler accepts its use after the switch.
                string schema;
                // The selected item's text chooses the generic type argument. A null or non-string
                // item becomes null through 'as', matches no case and falls to default. The same
                // names appear again in the counting switch below, in a different order, so adding
                // a type means adding a case to both. Every call passes the selected data set's
                // Identifier and 15000 as its last argument.
                switch (clbDataTypes.SelectedItem as string)
                {
                    case "Results":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Results>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Flag":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Flag>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Driver":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Driver>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Competitor":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Competitor>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "EngineMileage":
                        schema = await _selectedDataSetServer.FindSchemaAsync<EngineMileage>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Entrant":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Entrant>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "HeartBeat":
                        schema = await _selectedDataSetServer.FindSchemaAsync<HeartBeat>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Lap":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Lap>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "LineCrossing":
                        schema = await _selectedDataSetServer.FindSchemaAsync<LineCrossing>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Loop":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Loop>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "PitStop":
                        schema = await _selectedDataSetServer.FindSchemaAsync<PitStop>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "RacePass":
                        schema = await _selectedDataSetServer.FindSchemaAsync<RacePass>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Run":
                        schema =await _selectedDataSetServer.FindSchemaAsync<Run>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Section":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Section>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "SectionTime":
                        schema = await _selectedDataSetServer.FindSchemaAsync<SectionTime>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Segment":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Segment>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Sequence":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Sequence>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Series":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Series>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Team":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Team>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Event":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Event>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Track":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Track>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TrackIndex":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TrackIndex>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TrackSolution":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TrackSolution>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TrackTemperature":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TrackTemperature>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Weather":
                        schema = await _selectedDataSetServer.FindSchemaAsync<Weather>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TireTypeStatus":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TireTypeStatus>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Message":
                        // Message resolves through the using alias at the top of the file to
                        // RentaVex.Types.Message.
                        schema = await _selectedDataSetServer.FindSchemaAsync<Message>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TPMS":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TPMS>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "BaseTelemetry":
                        schema = await _selectedDataSetServer.FindSchemaAsync<BaseTelemetry>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "ExtendedTelemetry":
                        schema =  await _selectedDataSetServer.FindSchemaAsync<ExtendedTelemetry>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TelevisionTelemetry":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TelevisionTelemetry>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "LocationTelemetry":
                        schema = await _selectedDataSetServer.FindSchemaAsync<LocationTelemetry>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "BaseTelemetryList":
                        schema =  await _selectedDataSetServer.FindSchemaAsync<BaseTelemetryList>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "ExtendedTelemetryList":
                        schema = await _selectedDataSetServer.FindSchemaAsync<ExtendedTelemetryList>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TelevisionTelemetryList":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TelevisionTelemetryList>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "LocationTelemetryList":
                        schema = await _selectedDataSetServer.FindSchemaAsync<LocationTelemetryList>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "HybridTelemetryList":
                        schema =  await _selectedDataSetServer.FindSchemaAsync<HybridTelemetryList>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "HybridStart":
                        schema = await _selectedDataSetServer.FindSchemaAsync<HybridStart>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TrackMapList":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TrackMapList>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "FuelUsage":
                        // FuelUsage is the only type here written with a full global:: path, so it
                        // always means the one in GaldaLin.Types.ExtendedTelemetryTypes, whatever
                        // the imported namespaces make visible.
                        schema = await _selectedDataSetServer.FindSchemaAsync<global::GaldaLin.Types.ExtendedTelemetryTypes.FuelUsage>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "TPMSList":
                        schema = await _selectedDataSetServer.FindSchemaAsync<TPMSList>(SelectedDataSet.Identifier, 15000);
                        break;
                    case "Tire":
                        schema =  await _selectedDataSetServer.FindSchemaAsync<Tire>(SelectedDataSet.Identifier, 15000);
                        break;

                    default:
                        // An unrecognised name gives an empty schema. The counting switch also
                        // falls to its default for that name, so lstData ends up blank.
                        schema ="";
                        break;
                }


                // This is the first check, made after the schema await. If a newer accepted
                // selection has changed the counter by now, this call stops here, leaves its
                // schema unused and does not ask for a count.
                if (version != _typeSelectionVersion)
                    return;

                // SelectedItem is read again here instead of reusing the first switch's match.
                // Each case replaces lstData.Text with the count followed by " records"; for
                // example, a count of 42 gives "42 records".
                switch (clbDataTypes.SelectedItem as string)
                {
                    case "Results":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Results>(SelectedDataSet.Identifier, 15000)).ToString()+" records";
                        break;
                    case "Flag":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Flag>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Driver":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Driver>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Competitor":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Competitor>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "EngineMileage":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<EngineMileage>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Entrant":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Entrant>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "HeartBeat":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<HeartBeat>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Lap":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Lap>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "LineCrossing":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<LineCrossing>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Loop":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Loop>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "PitStop":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<PitStop>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "RacePass":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<RacePass>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Run":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Run>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Section":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Section>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "SectionTime":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<SectionTime>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Segment":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Segment>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Sequence":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Sequence>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Series":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Series>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Team":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Team>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Event":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Event>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Track":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Track>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TrackIndex":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TrackIndex>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TrackSolution":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TrackSolution>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TrackTemperature":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TrackTemperature>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Weather":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Weather>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TireTypeStatus":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TireTypeStatus>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Message":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Message>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TPMS":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TPMS>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "BaseTelemetry":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<BaseTelemetry>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "ExtendedTelemetry":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<ExtendedTelemetry>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TelevisionTelemetry":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TelevisionTelemetry>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "LocationTelemetry":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<LocationTelemetry>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "BaseTelemetryList":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<BaseTelemetryList>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "HybridTelemetryList":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<HybridTelemetryList>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "HybridStart":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<HybridStart>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "ExtendedTelemetryList":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<ExtendedTelemetryList>(SelectedDataSet.Identifier, 15000)).ToString()+" records";
                        break;
                    case "TelevisionTelemetryList":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TelevisionTelemetryList>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "LocationTelemetryList":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<LocationTelemetryList>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TrackMapList":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TrackMapList>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "FuelUsage":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<global::GaldaLin.Types.ExtendedTelemetryTypes.FuelUsage>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "TPMSList":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<TPMSList>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    case "Tire":
                        lstData.Text = (await _selectedDataSetServer.CountCustomObjectsAsync<Tire>(SelectedDataSet.Identifier, 15000)).ToString() + " records";
                        break;
                    // For an unrecognised name the text is cleared, so only the empty schema is
                    // appended to it below.
                    default:
                        lstData.Text= "";
                            break;
                }

                // The counter is checked again after the count await, before the schema is
                // appended and the table tab is filled.
                if (version != _typeSelectionVersion)
                    return;

                // The schema string is added straight after the count text with no separator
                // between them.
                lstData.Text += schema;

                // The bool returned by TryGetValue is not checked, so PopulateTableTab is called
                // whether or not the name was found, with whatever the lookup left in
                // customObjectType.
                CustomObjectTypesByName.TryGetValue(clbDataTypes.SelectedItem as string, out Type customObjectType);
                // The version captured at the start is passed along with the type, and the handler
                // finishes only after PopulateTableTab's task completes.
                await PopulateTableTab(customObjectType, version);
            }
        }
        /// <summary>
        /// Runs when a client connects to the ipRISBridge daemon. Every send is awaited before the
        /// next one starts, so the client receives the messages in exactly this order. First come
        /// seven "*NAME=value" lines built from the form's text boxes and status labels. Then, if a
        /// timing client data set exists, come the timing data set's code and its Event and Run
        /// objects.
        /// </summary>
        private async void ipRISBridge_OnConnected(object sender, IpdaemonConnectedEventArgs e)
        {
            // Maps the event's ConnectionId to the daemon's Connection object. GetConnection
            // returns null when no connection has that id, and that null is then passed to every
            // send below.
            Connection con = GetConnection(e.ConnectionId, ipRISBridge);
            // Each line is a fixed prefix joined directly to a control's current text; for
            // example, a port box holding 5000 sends "*RISPORT=5000". The key names are sent
            // exactly as written, including their mixed case.
            await SendToClientsAsync("*RISSERVER="+edtRISServer.Text, con, false).ConfigureAwait(false);
            await SendToClientsAsync("*RISPORT=" + edtRISPort.Text, con, false).ConfigureAwait(false);
            await SendToClientsAsync("*RISUser=" + edtUser.Text, con, false).ConfigureAwait(false);
            await SendToClientsAsync("*RISStatus=" + labConnectionStatus.Text, con, false).ConfigureAwait(false);
            // The second server gets no user line; only its server, port and status are sent.
            await SendToClientsAsync("*RISSERVER2=" + edtRISServer2.Text, con, false).ConfigureAwait(false);
            await SendToClientsAsync("*RISPORT2=" + edtRISPort2.Text, con, false).ConfigureAwait(false);
            await SendToClientsAsync("*RISStatus2=" + labConnectionStatus2.Text, con, false).ConfigureAwait(false);
            // Everything sent after this point depends on TimingClientDataSet. Without it, the
            // client receives only the single "*TimingDataSet Not Set" line in the else branch.
            if (TimingClientDataSet != null)
            {
                // TimingDataSet can be null while TimingClientDataSet is set. In that case the
                // client gets the Event and Run objects with no "*TimingDataSet=" line before
                // them.
                if (TimingDataSet != null)
                {
                    await SendToClientsAsync("*TimingDataSet=" + TimingDataSet.Code, con, false).ConfigureAwait(false);
                }
                // ToArray copies the results of All<Event>() into a new array before the loop
                // starts. The loop walks that fixed array even though it awaits inside each pass.
                var events = TimingClientDataSet.All<Event>().ToArray();
                // An empty array skips the loop, so no Event objects are sent and no pauses are
                // taken.
                if (events != null & (object)events != null && events.Count() > 0)
                {
                    // Each element splits into two parts; the first part is discarded and only the
                    // second is sent.
                    foreach (var (_, value) in events)
                    {
                        await SendObjectToClientsAsync(value, "*", con, false).ConfigureAwait(false);
                        // A pause of sleeptime follows every object, the last one included. Ten
                        // events therefore mean ten pauses before the first Run is sent.
                        await Task.Delay(sleeptime);
                    }
                }
                // Runs are sent only after every Event has been sent and paused on. They use the
                // same copy into an array, empty check and pause after each object.
                var runs = TimingClientDataSet.All<Run>().ToArray();
                if (runs != null & (object)runs != null && runs.Count() > 0)
                {
                    foreach (var (_, value) in runs)
                    {
                        await SendObjectToClientsAsync(value, "*", con, false).ConfigureAwait(false);
                        await Task.Delay(sleeptime);
                    }
                }
            }
            else
            {
                // Sent in place of the data-set code and objects when no timing client data set
                // exists.
                await SendToClientsAsync("*TimingDataSet Not Set", con, false).ConfigureAwait(false);
            }
        }
        /// <summary>
        /// Searches every connection the daemon holds for one whose ConnectionId equals the given
        /// id.
        /// </summary>
        private Connection GetConnection(string ConnectionId, Ipdaemon server)
        {
            // Starts as null and stays null if nothing matches, so a caller passing an unknown id
            // gets null back.
            Connection connection = null;
            // The loop has no break, so it visits every connection even after a match. If more
            // than one connection had the same id, the last one visited would be returned.
            foreach (Connection connection1 in server.Connections.Values)
            {
                if (connection1.ConnectionId == ConnectionId)
                {
                    connection = connection1;
                }
            }
            return connection;
        }
    }
}
