/*
 * Turns text commands from connected tools into form actions and answers those tools.
 * HandleRaceToolsRequest matches a keyword prefix and then does one of four things: fills a
 * connection field, toggles the connection, picks a data set or starts synchronizing record types.
 * It then returns a short reply. Picking a data set runs from the combo handler through
 * InitializeTimingDataSet to SelectIndyCarTimingClientDataSetAsync, which keeps
 * SelectedClientDataSets and SelectedDataSets keyed by the same identifier and may subscribe to
 * everything. SendToClients and SendObjectToClients write lines, JSON included, to one bridge
 * connection or to every connected one. Disconnect releases every selection before closing the
 * server link.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using System.Windows.Forms;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Sdk.Types;
using RentaVex;
using GaldaLin;
using RentaVex.Types;
using GaldaLin.Types;
using Newtonsoft.Json;
using nsoftware.IPWorks;
using RisConnectionState = VALRAVIA.RIS.Networking.RisConnectionState;

namespace quateVia
{
    public partial class frmquateVia : Form
    {
        /// <summary>
        /// Handles one command line and returns the reply text. Prefixes are tested in the order
        /// written, case-sensitively, and the first match wins. A line that matches none reaches
        /// the final return. Every branch touches form controls, so the method must run on the UI
        /// thread.
        /// </summary>
        private string HandleRaceToolsRequest(string request)
        {
            // InvokeRequired is true when the caller is not on the thread that created the form.
            // Controls may only be changed from that thread, so the call is queued there instead.
            if (InvokeRequired)
            {
                HandleRaceToolsRequestDelegate d = new HandleRaceToolsRequestDelegate(HandleRaceToolsRequest);
                this.BeginInvoke(d, new object[] { request });
                // BeginInvoke does not wait, so this reply only confirms queuing. The real reply
                // produced on the UI thread is discarded. For example, "PORT 5000" from a worker
                // thread answers "INVOKED PORT 5000" rather than "PORT=5000".
                return "INVOKED " + request.ToString();
            }
            if (request.StartsWith("SERVER "))
            {
                // Replace removes every occurrence of the keyword, not just the leading one. For
                // example, "SERVER  host " becomes " host ", and Trim stores "host".
                request = request.Replace("SERVER ", "");
                edtRISServer.Text = request.Trim();
                return "SERVER=" + edtRISServer.Text;
            }
            if (request.StartsWith("PORT "))
            {
                request = request.Replace("PORT ", "");
                edtRISPort.Text = request.Trim();
                return "PORT=" + edtRISPort.Text;
            }
            if (request.StartsWith("USER "))
            {
                request = request.Replace("USER ", "");
                edtUser.Text = request.Trim();
                return "USER=" + edtUser.Text;
            }
            if (request.StartsWith("PASSWORD "))
            {
                request = request.Replace("PASSWORD ", "");
                edtPassword.Text = request.Trim();
                // The reply shows eight asterisks when a password is set and an empty value when
                // it is not. The stored text and its length are never echoed.
                return "PASSWORD=" + (edtPassword.Text.Length > 0 ? "********" : "");
            }
            // ConnectToRIS is used as a toggle, and the button caption stands in for the current
            // state. It is called only while the caption is not "Disconnect", so repeated CONNECT
            // lines cannot switch the link off. The reply is the same whether or not anything
            // happened.
            if (request.StartsWith("CONNECT"))
            {
                if (btnConnectRIS.Text!="Disconnect")
                {
                    ConnectToRIS(btnConnectRIS, null);
                }
                return "CONNECT";
            }
            // This is the mirror of CONNECT: the toggle fires only while the caption reads
            // "Disconnect". The reply does not report the outcome.
            if (request.StartsWith("DISCONNECT"))
            {
                if (btnConnectRIS.Text == "Disconnect")
                {
                    ConnectToRIS(btnConnectRIS, null);
                }
                return "DISCONNECT";
            }
            // "DATASET name" and "DATASET=name" are handled identically. A new selection is made
            // only when the name differs from the combo text or no timing client data set exists.
            // Sending the current name again is therefore a cheap way to retry after a failed
            // load.
            if (request.StartsWith("DATASET "))
            {
                request = request.Replace("DATASET ", "");
                if (cmbDataSets.Text != request.Trim() || TimingClientDataSet == null)
                {
                    cmbDataSets.Text = request.Trim();
                    // The handler is called directly with the combo as sender, because it reads
                    // the combo's SelectedValue. The text set above takes effect only through the
                    // item it selects. The handler is async void, so it returns at its first
                    // await.
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
                // Because the handler is not awaited, this reply echoes the combo text even when
                // the data set is still loading or failed to load.
                return "DATASET=" + cmbDataSets.Text;
            }
            if (request.StartsWith("DATASET="))
            {
                request = request.Replace("DATASET=", "");
                if (cmbDataSets.Text != request.Trim() || TimingClientDataSet == null)
                {
                    cmbDataSets.Text = request.Trim();
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
                return "DATASET=" + cmbDataSets.Text;
            }
            // Any value other than exactly "False" after trimming checks the box. "AUTOSUBSCRIBE
            // False" leaves " False" and clears it, while "AUTOSUBSCRIBE false" or a bare
            // "AUTOSUBSCRIBE" sets it.
            if (request.StartsWith("AUTOSUBSCRIBE"))
            {
                request = request.Replace("AUTOSUBSCRIBE", "");
                ckAutoSubscribe.Checked = (request.Trim() == "False" ? false : true);
                return "AUTOSUBSCRIBE=" + ckAutoSubscribe.Checked.ToString();
            }
            if (request.StartsWith("AUTOSERIES"))
            {
                // The same rule applies as for AUTOSUBSCRIBE: only an exact "False" clears the
                // box. A bare "AUTOSUBSCRIBE" keeps its keyword after Replace, which is not
                // "False", so it checks the box.
                request = request.Replace("AUTOSERIES ", "");
                ckAutoSelectSeries.Checked = (request.Trim() == "False" ? false : true);
                return "AUTOSERIES=" + ckAutoSelectSeries.Checked.ToString();
            }
            // The text after the keyword must parse as an unsigned integer. "RUNID 42" selects run
            // 42. "RUNID abc" and "RUNID -1" both fall into the catch (format and overflow) and
            // select 0. On failure, liveMode keeps its previous value.
            if (request.StartsWith("RUNID"))
            {
                request = request.Replace("RUNID ", "");
                try
                {
                    selectedRunId = uint.Parse(request.Trim());
                    // Live mode means the chosen run is the one currently marked as live.
                    liveMode = selectedRunId == liveRunId;
                }
                catch (Exception e) when (e is System.FormatException || e is System.OverflowException)
                {
                    selectedRunId = 0;
                }
                return "activeRunId=" + selectedRunId.ToString();
            }
            // The argument is trimmed and upper-cased, so "SUBSCRIBE laps" and "SUBSCRIBE LAPS"
            // behave alike, though the keyword itself must be upper case. None of the
            // SynchronizeAsync calls is awaited, so the reply returns before synchronization
            // completes. A null data set makes its case end silently, yet the reply still echoes
            // the request.
            if (request.StartsWith("SUBSCRIBE "))
            {
                request = request.Replace("SUBSCRIBE ", "");
                switch (request.Trim().ToUpper())
                {
                    // Each single-type timing case synchronizes one record type on the timing data
                    // set. It does so only when that data set exists.
                    case "RESULTS":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Results>();
                        break;
                    case "FLAG":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Flag>();
                        break;
                    case "DRIVER":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Driver>();
                        break;
                    case "COMPETITOR":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Competitor>();
                        break;
                    case "ENGINEMILEAGE":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<EngineMileage>();
                        break;
                    case "ENTRANT":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Entrant>();
                        break;
                    case "LAP":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Lap>();
                        break;
                    case "LINECROSSING":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<LineCrossing>();
                        break;
                    case "PITSTOP":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<PitStop>();
                        break;
                    case "RACEPASS":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<RacePass>();
                        break;
                    case "RUN":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Run>();
                        break;
                    case "SECTIONTIME":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<SectionTime>();
                        break;
                    case "TEAM":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Team>();
                        break;
                    case "EVENT":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Event>();
                        break;
                    case "TIRETYPESTATUS":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<TireTypeStatus>();
                        break;
                    case "MESSAGE":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>();
                        break;
                    // HEARTBEAT+ attaches the *Event handlers to the track data set before
                    // synchronizing heartbeats. Nothing removes them first, so sending it twice
                    // subscribes each handler twice, and it then runs twice per change.
                    case "HEARTBEAT+":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
                        TrackClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
                        TrackClientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
                        TrackClientDataSet.SynchronizeAsync<HeartBeat>();
                        break;
                    // HEARTBEAT- detaches those handlers but still starts heartbeat
                    // synchronization. Removing a handler that was never attached does nothing.
                    case "HEARTBEAT-":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                        TrackClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                        TrackClientDataSet.OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                        TrackClientDataSet.SynchronizeAsync<HeartBeat>();
                        break;
                    case "HEARTBEAT":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<HeartBeat>();
                        break;
                    case "LOOP":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<Loop>();
                        break;
                    case "SECTION":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<Section>();
                        break;
                    case "SEGMENT":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<Segment>();
                        break;
                    case "SEQUENCE":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<Sequence>();
                        break;
                    case "SERIES":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<Series>();
                        break;
                    case "TRACKINDEX":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<TrackIndex>();
                        break;
                    case "TRACKSOLUTION":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<TrackSolution>();
                        break;
                    case "TRACKTEMPERATURE":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<TrackTemperature>();
                        break;
                    case "WEATHER":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.SynchronizeAsync<Weather>();
                        break;
                    // Removing before adding leaves exactly one subscription of each handler
                    // however often the command repeats. These are the handlers without the Event
                    // suffix, which are separate from those attached when a data set is selected.
                    // The team data set then synchronizes both tire record types.
                    case "TEAMTIRE":
                        if (TeamClientDataSet == null) break;
                        TeamClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreated;
                        TeamClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeleted;
                        TeamClientDataSet.OnCustomObjectModified -= OnCustomObjectModified;
                        TeamClientDataSet.OnCustomObjectCreated += OnCustomObjectCreated;
                        TeamClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeleted;
                        TeamClientDataSet.OnCustomObjectModified += OnCustomObjectModified;
                        TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.TPMS>();
                        TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>();
                        break;
                    // TRACK applies the same single-subscription pattern and then synchronizes all
                    // eleven track record types. These include Track, which has no single-type
                    // command of its own.
                    case "TRACK":
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreated;
                        TrackClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeleted;
                        TrackClientDataSet.OnCustomObjectModified -= OnCustomObjectModified;
                        TrackClientDataSet.OnCustomObjectCreated += OnCustomObjectCreated;
                        TrackClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeleted;
                        TrackClientDataSet.OnCustomObjectModified += OnCustomObjectModified;
                        TrackClientDataSet.SynchronizeAsync<HeartBeat>();
                        TrackClientDataSet.SynchronizeAsync<Loop>();
                        TrackClientDataSet.SynchronizeAsync<Section>();
                        TrackClientDataSet.SynchronizeAsync<Segment>();
                        TrackClientDataSet.SynchronizeAsync<Sequence>();
                        TrackClientDataSet.SynchronizeAsync<Series>();
                        TrackClientDataSet.SynchronizeAsync<Track>();
                        TrackClientDataSet.SynchronizeAsync<TrackIndex>();
                        TrackClientDataSet.SynchronizeAsync<TrackSolution>();
                        TrackClientDataSet.SynchronizeAsync<TrackTemperature>();
                        TrackClientDataSet.SynchronizeAsync<Weather>();
                        break;
                    // TIMING synchronizes all sixteen timing record types, the same set covered
                    // one by one by the single-type cases above.
                    case "TIMING":
                        if (TimingClientDataSet == null) break;
                        TimingClientDataSet.SynchronizeAsync<Results>();
                        TimingClientDataSet.SynchronizeAsync<Flag>();
                        TimingClientDataSet.SynchronizeAsync<Driver>();
                        TimingClientDataSet.SynchronizeAsync<Competitor>();
                        TimingClientDataSet.SynchronizeAsync<EngineMileage>();
                        TimingClientDataSet.SynchronizeAsync<Entrant>();
                        TimingClientDataSet.SynchronizeAsync<Lap>();
                        TimingClientDataSet.SynchronizeAsync<LineCrossing>();
                        TimingClientDataSet.SynchronizeAsync<PitStop>();
                        TimingClientDataSet.SynchronizeAsync<RacePass>();
                        TimingClientDataSet.SynchronizeAsync<Run>();
                        TimingClientDataSet.SynchronizeAsync<SectionTime>();
                        TimingClientDataSet.SynchronizeAsync<Team>();
                        TimingClientDataSet.SynchronizeAsync<Event>();
                        TimingClientDataSet.SynchronizeAsync<TireTypeStatus>();
                        TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>();
                        break;
                    // Each named telemetry case proceeds only when its data set exists and its
                    // flag is already set. The flag is then assigned true before synchronizing.
                    case "BASETELEMETRY":
                        if (BaseTelemetryClientDataSet == null || !basetelem) break;
                        basetelem = true;
                        BaseTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.BaseTelemetry>();
                        break;
                    case "TIRETELEMETRY":
                        if (TireTelemetryClientDataSet == null || !tiretelem) break;
                        tiretelem = true;
                        TireTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.TPMS>();
                        TireTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>();
                        break;
                    case "EXTENDEDTELEMETRY":
                        if (ExtendedTelemetryClientDataSet == null || !extendedtelem) break;
                        extendedtelem = true;
                        ExtendedTelemetryClientDataSet.SynchronizeAsync<ExtendedTelemetry>();
                        break;
                    case "TELEVISIONTELEMETRY":
                        if (TelevisionTelemetryClientDataSet == null || !tvtelem) break;
                        tvtelem = true;
                        TelevisionTelemetryClientDataSet.SynchronizeAsync<TelevisionTelemetry>();
                        break;
                    // TELEMETRY tests each of the four telemetry data sets independently, so a
                    // missing one does not block the others. Extended telemetry also synchronizes
                    // Fuel records. The final break ends the case whether or not television
                    // telemetry runs.
                    case "TELEMETRY":
                        if (BaseTelemetryClientDataSet != null && basetelem)
                        {
                            BaseTelemetryClientDataSet.SynchronizeAsync<BaseTelemetry>();
                        }
                        if (TireTelemetryClientDataSet != null && tiretelem)
                        {
                            TireTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.TPMS>();
                            TireTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>();
                        }
                        if (ExtendedTelemetryClientDataSet != null && extendedtelem)
                        {
                            ExtendedTelemetryClientDataSet.SynchronizeAsync<ExtendedTelemetry>();
                            ExtendedTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.ExtendedTelemetryTypes.Fuel>();
                        }
                        if (TelevisionTelemetryClientDataSet == null || !tvtelem) break;
                        TelevisionTelemetryClientDataSet.SynchronizeAsync<TelevisionTelemetry>();
                        break;
                    // ALL synchronizes the timing types when that data set exists, then the track
                    // types with single-subscription handlers. Team tire data is not included
                    // here. Because track comes last, breaking on a null track data set skips
                    // nothing else.
                    case "ALL":
                        if (TimingClientDataSet != null)
                        {
                            TimingClientDataSet.SynchronizeAsync<Results>();
                            TimingClientDataSet.SynchronizeAsync<Flag>();
                            TimingClientDataSet.SynchronizeAsync<Driver>();
                            TimingClientDataSet.SynchronizeAsync<Competitor>();
                            TimingClientDataSet.SynchronizeAsync<EngineMileage>();
                            TimingClientDataSet.SynchronizeAsync<Entrant>();
                            TimingClientDataSet.SynchronizeAsync<Lap>();
                            TimingClientDataSet.SynchronizeAsync<LineCrossing>();
                            TimingClientDataSet.SynchronizeAsync<PitStop>();
                            TimingClientDataSet.SynchronizeAsync<RacePass>();
                            TimingClientDataSet.SynchronizeAsync<Run>();
                            TimingClientDataSet.SynchronizeAsync<SectionTime>();
                            TimingClientDataSet.SynchronizeAsync<Team>();
                            TimingClientDataSet.SynchronizeAsync<Event>();
                            TimingClientDataSet.SynchronizeAsync<TireTypeStatus>();
                            TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>();
                        }
                        if (TrackClientDataSet == null) break;
                        TrackClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreated;
                        TrackClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeleted;
                        TrackClientDataSet.OnCustomObjectModified -= OnCustomObjectModified;
                        TrackClientDataSet.OnCustomObjectCreated += OnCustomObjectCreated;
                        TrackClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeleted;
                        TrackClientDataSet.OnCustomObjectModified += OnCustomObjectModified;
                        TrackClientDataSet.SynchronizeAsync<HeartBeat>();
                        TrackClientDataSet.SynchronizeAsync<Loop>();
                        TrackClientDataSet.SynchronizeAsync<Section>();
                        TrackClientDataSet.SynchronizeAsync<Segment>();
                        TrackClientDataSet.SynchronizeAsync<Sequence>();
                        TrackClientDataSet.SynchronizeAsync<Series>();
                        TrackClientDataSet.SynchronizeAsync<Track>();
                        TrackClientDataSet.SynchronizeAsync<TrackIndex>();
                        TrackClientDataSet.SynchronizeAsync<TrackSolution>();
                        TrackClientDataSet.SynchronizeAsync<TrackTemperature>();
                        TrackClientDataSet.SynchronizeAsync<Weather>();
                        break;
                    // Any unrecognized argument, including an empty one, subscribes to timing,
                    // track and team tire data, so it covers more than ALL. For example,
                    // "SUBSCRIBE foo" replies "SUBSCRIBE foo convert to -> ALL". The team data set
                    // only synchronizes here and its handlers are left as they are.
                    default:
                        if (TimingClientDataSet != null)
                        {
                            TimingClientDataSet.SynchronizeAsync<Results>();
                            TimingClientDataSet.SynchronizeAsync<Flag>();
                            TimingClientDataSet.SynchronizeAsync<Driver>();
                            TimingClientDataSet.SynchronizeAsync<Competitor>();
                            TimingClientDataSet.SynchronizeAsync<EngineMileage>();
                            TimingClientDataSet.SynchronizeAsync<Entrant>();
                            TimingClientDataSet.SynchronizeAsync<Lap>();
                            TimingClientDataSet.SynchronizeAsync<LineCrossing>();
                            TimingClientDataSet.SynchronizeAsync<PitStop>();
                            TimingClientDataSet.SynchronizeAsync<RacePass>();
                            TimingClientDataSet.SynchronizeAsync<Run>();
                            TimingClientDataSet.SynchronizeAsync<SectionTime>();
                            TimingClientDataSet.SynchronizeAsync<Team>();
                            TimingClientDataSet.SynchronizeAsync<Event>();
                            TimingClientDataSet.SynchronizeAsync<TireTypeStatus>();
                            TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>();
                        }
                        if (TrackClientDataSet != null)
                        {
                            TrackClientDataSet.OnCustomObjectCreated -= OnCustomObjectCreated;
                            TrackClientDataSet.OnCustomObjectDeleted -= OnCustomObjectDeleted;
                            TrackClientDataSet.OnCustomObjectModified -= OnCustomObjectModified;
                            TrackClientDataSet.OnCustomObjectCreated += OnCustomObjectCreated;
                            TrackClientDataSet.OnCustomObjectDeleted += OnCustomObjectDeleted;
                            TrackClientDataSet.OnCustomObjectModified += OnCustomObjectModified;
                            TrackClientDataSet.SynchronizeAsync<HeartBeat>();
                            TrackClientDataSet.SynchronizeAsync<Loop>();
                            TrackClientDataSet.SynchronizeAsync<Section>();
                            TrackClientDataSet.SynchronizeAsync<Segment>();
                            TrackClientDataSet.SynchronizeAsync<Sequence>();
                            TrackClientDataSet.SynchronizeAsync<Series>();
                            TrackClientDataSet.SynchronizeAsync<Track>();
                            TrackClientDataSet.SynchronizeAsync<TrackIndex>();
                            TrackClientDataSet.SynchronizeAsync<TrackSolution>();
                            TrackClientDataSet.SynchronizeAsync<TrackTemperature>();
                            TrackClientDataSet.SynchronizeAsync<Weather>();
                        }
                        if (TeamClientDataSet != null)
                        {
                            TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.TPMS>();
                            TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>();
                        }
                        request += " convert to -> ALL";
                        break;
                }
                // The reply echoes the argument as received, before upper-casing, plus any suffix
                // added by the default case.
                return "SUBSCRIBE " + request.ToString();
            }
            // An example is "HELLO", which answers "UNKNOWN RISSERVER command: HELLO".
            return "UNKNOWN RISSERVER command: " + request.ToString();
        }
        /// <summary>
        /// Releases one selected data set: it detaches the three handlers that
        /// InitializeNewDataSetSelection attached, disposes the client data set, and drops both
        /// dictionary entries. An identifier that is not present is ignored.
        /// </summary>
        private void ClearSelectedClientDataSet(string identifier)
        {
            if (SelectedClientDataSets.ContainsKey(identifier))
            {
                SelectedClientDataSets[identifier].OnCustomObjectCreated -= OnCustomObjectCreatedEvent;
                SelectedClientDataSets[identifier].OnCustomObjectModified -= OnCustomObjectModifiedEvent;
                SelectedClientDataSets[identifier].OnCustomObjectDeleted -= OnCustomObjectDeletedEvent;
                SelectedClientDataSets[identifier].Dispose();
                SelectedClientDataSets[identifier] = null;
                SelectedDataSets[identifier] = null;
                // Both keys must go so that InitializeNewDataSetSelection and the later Add can
                // use this identifier again. Dictionary.Add throws on a duplicate key.
                SelectedClientDataSets.Remove(identifier);
                SelectedDataSets.Remove(identifier);
            }
        }

        /// <summary>
        /// Runs both for a user pick and for the DATASET command. It reloads only when nothing is
        /// loaded or the identifier changed. InitializeTimingDataSet swallows every exception, so a
        /// failed load shows up here only as a missing key in SelectedClientDataSets.
        /// </summary>
        private async void cmbDataSets_SelectionChangeCommitted(object sender, EventArgs e)
        {
            // A null SelectedValue yields null and nothing happens. A value of any other type
            // would throw an InvalidCastException from the cast.
            var ds = (VALRAVIA.RIS.Sdk.Types.DataSet)((ComboBox)sender).SelectedValue;
            if (ds != null)
            {
                if (TimingClientDataSet == null || TimingDataSet == null || ds.Identifier != TimingDataSet.Identifier)
                {
                    await InitializeTimingDataSet(ds);
                    SelectedDataSet = ds;
                    TimingDataSet = ds;
                    // The key survives only when SelectIndyCarTimingClientDataSetAsync succeeded,
                    // because its catch clears the entry it had just added.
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
        /// Loads a data set only if one with the same identifier is in _DataSets. Any exception
        /// from the load is discarded, so callers carry on and must check SelectedClientDataSets to
        /// learn whether it worked.
        /// </summary>
        private async Task InitializeTimingDataSet(VALRAVIA.RIS.Sdk.Types.DataSet ds)
        {
            if (ds != null)
            {
                try
                {
                    // FirstOrDefault returns null when no entry matches, which skips the load
                    // without error.
                    var selectedTimingDataSet = System.Linq.Enumerable.FirstOrDefault<VALRAVIA.RIS.Sdk.Types.DataSet>(_DataSets, (dataset) =>
                    {
                        return dataset.Identifier == ds.Identifier;
                    });
                    if (selectedTimingDataSet != null)
                    {
                        await SelectIndyCarTimingClientDataSetAsync(selectedTimingDataSet.Identifier);

                    }
                }
                catch
                {
                }
                return;
            }
        }

        /// <summary>
        /// Makes dataSetId the single timing selection. Stored data sets based on the timing schema
        /// are cleared first, while others stay. A new client data set is then created and its
        /// DataSet fetched. On any fetch failure the new entry is cleared and the exception
        /// rethrown.
        /// </summary>
        public async Task SelectIndyCarTimingClientDataSetAsync(string dataSetId)
        {
            foreach (var _dataset in SelectedDataSets.Values)
            {
                if (_dataset != null && await DataSetIsBasedOnTimingSchema(_dataset))
                {
                    ClearSelectedClientDataSet(_dataset.Identifier);
                }
            }
            // dataSetId must not still be a key in SelectedClientDataSets, or Dictionary.Add in
            // the helper throws before the try below.
            InitializeNewDataSetSelection(dataSetId);
            try
            {
                // Both dictionaries end up with the same key only after the fetch succeeds. That
                // pairing is what ClearSelectedClientDataSet and the combo handler expect.
                SelectedDataSets.Add(dataSetId, await SelectedClientDataSets[dataSetId].GetDataSetAsync());
            }
            catch
            {
                ClearSelectedClientDataSet(dataSetId);
                throw;
            }
            TimingClientDataSet = SelectedClientDataSets[dataSetId];
            if (ckAutoSubscribe.Checked)
            {
                // With auto-subscribe on, the new selection immediately synchronizes all timing
                // and track types. When reached from the combo handler, the await resumes on the
                // UI thread, so the request runs inline rather than being queued.
                HandleRaceToolsRequest("SUBSCRIBE ALL");
            }
        }
        /// <summary>
        /// Without a connection it broadcasts to every connected client of the bridge. Each send is
        /// wrapped on its own, so one failing client does not stop the rest. With a connection it
        /// sends only there. No exception leaves this method either way.
        /// </summary>
        private void SendToClients(string outstring, Connection? con = null)
        {
            if (con == null)
            {
                // The Count check skips the loop when no clients are attached.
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
            else
            {
                try
                {
                    if (con.Connected)
                    {
                        try
                        {
                            ipRISBridge.SendLine(con.ConnectionId, outstring);
                        }
                        catch (Exception e)
                        {
                            outstring = "ERROR " + e.Message;
                        }
                    }
                }
                catch { }
            }
        }


        /// <summary>
        /// Sends one line in the form header + full type name + ":" + JSON. For example, a Flag
        /// with an empty header is sent as "RentaVex.Types.Flag:{...}". A null object sends
        /// the header alone, so tools can still receive plain status lines.
        /// </summary>
        private void SendObjectToClients(object? customObject, string header = "", Connection? c = null)
        {
            if (customObject == null)
            {
                SendToClients(header, c);
                return;
            }
            // Default Newtonsoft settings serialize the object's public members into the
            // StringBuilder through a StringWriter.
            JsonSerializer ser = new JsonSerializer();
            StringBuilder sb = new StringBuilder();
            JsonWriter jsonWriter = new JsonTextWriter(new StringWriter(sb));
            ser.Serialize(jsonWriter, customObject);
            // GetType().ToString() gives the runtime type's full name, so a receiver can pick the
            // target type from the text before the first colon.
            SendToClients(header + customObject.GetType().ToString() + ":" + sb.ToString(), c);
        }
        /// <summary>
        /// Creates a client data set on the current server link and attaches the created, modified
        /// and deleted handlers that ClearSelectedClientDataSet later detaches. Add throws if
        /// dataSetId is already a key.
        /// </summary>
        private void InitializeNewDataSetSelection(string dataSetId)
        {
            var clientDataSet = new ClientDataSet(_RISServer, dataSetId);
            clientDataSet.OnCustomObjectCreated += OnCustomObjectCreatedEvent;
            clientDataSet.OnCustomObjectModified += OnCustomObjectModifiedEvent;
            clientDataSet.OnCustomObjectDeleted += OnCustomObjectDeletedEvent;
            SelectedClientDataSets.Add(dataSetId, clientDataSet);
        }

        public void Disconnect()
        {
            // The keys are copied first because ClearSelectedClientDataSet removes entries.
            // Enumerating the live key collection while removing would throw an
            // InvalidOperationException.
            var selectedClientDataSetKeys = new List<string>(SelectedClientDataSets.Keys);
            foreach (var key in selectedClientDataSetKeys)
            {
                ClearSelectedClientDataSet(key);
            }
            // The server link is closed only after every selection is released, and only when it
            // counts as connected.
            if (Connected())
            {
                _RISServer.Disconnect();
            }
        }
        public bool Connected()
        {
            // Faulted, Uninitialized, SocketConnected and Closed count as not connected. Every
            // other state, including any not listed here, counts as connected.
            if (_RISServer.ConnectionState == RisConnectionState.Faulted ||
                _RISServer.ConnectionState == RisConnectionState.Uninitialized ||
                _RISServer.ConnectionState == RisConnectionState.SocketConnected ||
                _RISServer.ConnectionState == RisConnectionState.Closed
                )
                return false;
            return true;
        }
    }
}
