/*
 * Turns one-line text commands from a race-tools client into changes on this form and returns a
 * one-line text reply that reports the result. Each request is first moved onto the form's UI
 * thread and then matched by keyword prefix, and the first match wins. Connection settings go into
 * the edit boxes, CONNECT and DISCONNECT set the connection's disable flag before calling
 * ConnectToRIS, and DATASET drives the dataset combo box. SUBSCRIBE starts synchronization of
 * record types on the timing, track, team and telemetry datasets. The basetelem, tiretelem,
 * extendedtelem and tvtelem fields are shared state: single telemetry commands set or test them,
 * and TELEMETRY refreshes only the datasets whose flag is set.
 */
using RentaVex;
using RentaVex.Types;
using GaldaLin;
using GaldaLin.Types;
using VALRAVIA.RIS.Sdk;
using Newtonsoft.Json;
using System;
using System.Windows.Forms;
using VALRAVIA.RIS.Networking;

namespace quateVia
{
    public partial class frmquateVia : Form {
        /// <summary>
        /// Returns the reply for one request. Each branch returns as soon as its prefix matches,
        /// and any request that matches no prefix falls through to the UNKNOWN reply at the end.
        /// </summary>
        string HandleRaceToolsRequest(string request) {
            // Controls may only be touched on the thread that created them, so a call from another
            // thread is run again through Invoke. Invoke blocks the caller until the UI thread has
            // run this same method, then hands back its string. On the UI thread InvokeRequired is
            // false and execution continues below.
            if (InvokeRequired)
            {
                // It's on a different thread, so use Invoke
                return (string)Invoke(new Func<string>(() => HandleRaceToolsRequest(request)));
            }


            // The setting commands share one shape: remove the keyword and its trailing space,
            // trim, store the value in the edit box and echo KEY=value. Replace removes every
            // occurrence of the keyword, so "SERVER host" leaves "host".
            if (request.StartsWith("SERVER "))
            {
                request = request.Replace("SERVER ", "");
                edtRISServer.Text = request.Trim();
                // The reply reads the value back from the edit box, so it shows what the control
                // holds after the assignment.
                return "SERVER="+edtRISServer.Text;
            }
            // A bare "PORT" without a trailing space does not match here. It reaches no other
            // branch and gets the UNKNOWN reply.
            if (request.StartsWith("PORT "))
            {
                request = request.Replace("PORT ", "");
                // The port is kept as text, so "PORT 8080 " is trimmed to "8080" and echoed as
                // "PORT=8080".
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
                // As with the other settings, the stored text itself is echoed back in the reply.
                return "PASSWORD=" + edtPassword.Text;
            }

            // This is a prefix match, so anything after CONNECT is ignored. DISCONNECT is not
            // caught here because it does not begin with CONNECT.
            if (request.StartsWith("CONNECT"))
            {
                // The disable flag is cleared before ConnectToRIS runs, so that call sees
                // connecting allowed. ConnectToRIS is called like an event handler, with a
                // placeholder sender and null event args.
                risConnection.SetDisableConnection(false);
                ConnectToRIS(new object(), null);
                return "CONNECT";
            }
            if (request.StartsWith("DISCONNECT"))
            {
                // This is the same call as CONNECT, so the only difference between the two
                // commands is the flag value in place when ConnectToRIS runs.
                risConnection.SetDisableConnection(true);
                ConnectToRIS(new object(), null);
                return "DISCONNECT";
            }

            // Two spellings are accepted with identical handling, "DATASET name" and
            // "DATASET=name". Because the reply has the second form, a client can send back the
            // reply it received.
            if (request.StartsWith("DATASET "))
            {
                request = request.Replace("DATASET ", "");
                // Reselecting is skipped when the combo box already shows the requested name and a
                // timing dataset exists, so repeating the command does not run the selection
                // handler again. A null TimingClientDataSet forces the handler to run even for an
                // unchanged name.
                if (cmbDataSets.Text != request.Trim() || this.TimingClientDataSet == null) {
                    cmbDataSets.Text = request.Trim();
                    // In WinForms, assigning Text in code does not raise SelectionChangeCommitted,
                    // because that event fires only for user changes. The handler is therefore
                    // called directly, with null event args.
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
                return "DATASET=" + cmbDataSets.Text;
            }
            if (request.StartsWith("DATASET="))
            {
                request = request.Replace("DATASET=", "");
                if (cmbDataSets.Text != request.Trim() || this.TimingClientDataSet == null) {
                    cmbDataSets.Text = request.Trim();
                    cmbDataSets_SelectionChangeCommitted(cmbDataSets, null);
                }
                return "DATASET=" + cmbDataSets.Text;
            }

            // The keyword is removed without a trailing space, so "AUTOSUBSCRIBE False" leaves "
            // False", which trims to "False". A bare "AUTOSUBSCRIBE" leaves an empty string.
            if (request.StartsWith("AUTOSUBSCRIBE"))
            {
                request = request.Replace("AUTOSUBSCRIBE", "");
                // Only the exact remainder "False" unchecks the box. "AUTOSUBSCRIBE false" leaves
                // "false", which differs in case, and "AUTOSUBSCRIBE=False" leaves "=False", so
                // both check it. An empty remainder also checks it.
                ckAutoSubscribe.Checked = (request.Trim() == "False") ? false : true;
                // bool.ToString yields "True" or "False", so the reply reads like
                // "AUTOSUBSCRIBE=True".
                return "AUTOSUBSCRIBE=" + ckAutoSubscribe.Checked.ToString();
            }

            if (request.StartsWith("AUTOSERIES"))
            {
                // Unlike AUTOSUBSCRIBE, the keyword is removed here with its trailing space. A
                // bare "AUTOSERIES" is therefore left unchanged, is not "False", and checks the
                // box.
                request = request.Replace("AUTOSERIES ", "");
                ckAutoSelectSeries.Checked = (request.Trim() == "False") ? false : true ;
                return "AUTOSERIES=" + ckAutoSelectSeries.Checked.ToString();
            }

            // This matches any request that starts with RUNID. "RUNID 42" selects 42, but
            // "RUNID42" keeps its keyword after Replace, fails to parse and resets the selection
            // to 0.
            if (request.StartsWith("RUNID"))
            {
                request = request.Replace("RUNID ", "");
                try {
                    // uint.Parse accepts only digits within the uint range. "abc" or an empty
                    // value throws FormatException, and "4294967296", one past uint.MaxValue,
                    // throws OverflowException. Both exceptions are caught below.
                    selectedRunId = uint.Parse(request.Trim());
                    // Live mode is on only when the chosen run is the live run. It is updated only
                    // after a successful parse, so a failed parse leaves liveMode as it was while
                    // the run id drops to 0.
                    this.liveMode = (selectedRunId == liveRunId);
                } catch (Exception e) when (e is FormatException || e is OverflowException) {
                    // Zero is the fallback run id for any value that cannot be parsed.
                    selectedRunId = 0;
                }
                // The reply uses the key activeRunId rather than RUNID.
                return "activeRunId=" + selectedRunId.ToString();
            }


            // Only "SUBSCRIBE " with a trailing space reaches this block, and the test is
            // case-sensitive, so "subscribe lap" gets the UNKNOWN reply. The word after the
            // keyword is trimmed and upper-cased for the switch, so "SUBSCRIBE lap" selects LAP.
            if (request.StartsWith("SUBSCRIBE "))
            {
                request = request.Replace("SUBSCRIBE ", "");

                // Most cases check that their dataset exists before using it. A subscription sent
                // before the datasets are created then does nothing for that dataset but still
                // gets the SUBSCRIBE reply.
                switch (request.Trim().ToUpper()) {
                    case "RESULTS":
                        // Results, Flag and Driver pass their synchronization through
                        // SynchronizeQuietly. The single-type cases COMPETITOR through MESSAGE,
                        // plain HEARTBEAT, and LOOP through WEATHER call SynchronizeAsync directly
                        // and do nothing with what it returns.
                        if (TimingClientDataSet != null) SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Results>());
                        break;
                    case "FLAG":
                        if (TimingClientDataSet != null) SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Flag>());
                        break;
                    case "DRIVER":
                        if (TimingClientDataSet != null) SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Driver>());
                        break;
                    case "COMPETITOR":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<Competitor>();
                        break;
                    case "ENGINEMILEAGE":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<EngineMileage>();
                        break;
                    case "ENTRANT":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<Entrant>();
                        break;
                    case "LAP":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<Lap>();
                        break;
                    case "LINECROSSING":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<LineCrossing>();
                        break;
                    case "PITSTOP":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<PitStop>();
                        break;
                    case "RACEPASS":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<RacePass>();
                        break;
                    case "RUN":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<Run>();
                        break;
                    case "SECTIONTIME":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<SectionTime>();
                        break;
                    case "TEAM":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<Team>();
                        break;
                    case "EVENT":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<Event>();
                        break;
                    case "TIRETYPESTATUS":
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<TireTypeStatus>();
                        break;
                    case "MESSAGE":
                        // The full name picks the RentaVex Message type and keeps it apart from
                        // System.Windows.Forms.Message, which the using directives also bring in.
                        if (TimingClientDataSet != null) TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>();
                        break;
                    // These handlers are added without first being removed. With ordinary delegate
                    // events, each repeat of HEARTBEAT+ adds another copy, and every custom-object
                    // event then reaches the handler once per copy. Each HEARTBEAT- removes one
                    // copy.
                    case "HEARTBEAT+":
                        if (TrackClientDataSet != null) {
                            // These are the ...Event handler variants. They are separate from the
                            // OnCustomObjectCreated set that TRACK, TIRECHOICE, ALL and the
                            // default case attach, so both sets can be attached to the track
                            // dataset at once.
                            TrackClientDataSet.OnCustomObjectCreated += this.OnCustomObjectCreatedEvent;
                            TrackClientDataSet.OnCustomObjectDeleted += this.OnCustomObjectDeletedEvent;
                            TrackClientDataSet.OnCustomObjectModified += this.OnCustomObjectModifiedEvent;
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<HeartBeat>());
                        }
                        break;
                    case "HEARTBEAT-":
                        if (TrackClientDataSet != null) {
                            TrackClientDataSet.OnCustomObjectCreated -= this.OnCustomObjectCreatedEvent;
                            TrackClientDataSet.OnCustomObjectDeleted -= this.OnCustomObjectDeletedEvent;
                            TrackClientDataSet.OnCustomObjectModified -= this.OnCustomObjectModifiedEvent;
                            // Detaching is followed by the same HeartBeat synchronization as
                            // attaching, so HEARTBEAT- stops the handler calls but still requests
                            // HeartBeat data.
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<HeartBeat>());
                        }
                        break;
                    // Plain HEARTBEAT only synchronizes and leaves any handlers attached by
                    // HEARTBEAT+ in place.
                    case "HEARTBEAT":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<HeartBeat>();
                        break;
                    case "LOOP":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<Loop>();
                        break;
                    case "SECTION":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<Section>();
                        break;
                    case "SEGMENT":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<RentaVex.Types.Segment>();
                        break;
                    case "SEQUENCE":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<Sequence>();
                        break;
                    case "SERIES":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<Series>();
                        break;
                    case "TRACKINDEX":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<TrackIndex>();
                        break;
                    case "TRACKSOLUTION":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<TrackSolution>();
                        break;
                    case "TRACKTEMPERATURE":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<TrackTemperature>();
                        break;
                    case "WEATHER":
                        if (TrackClientDataSet != null) TrackClientDataSet.SynchronizeAsync<Weather>();
                        break;

                    /* Telemetry */ 
                    case "TEAMTIRE":
                        // Removing before adding keeps a single copy of each handler on the team
                        // dataset, however often TEAMTIRE arrives. With ordinary delegate events,
                        // removing a handler that is not attached does nothing, and the add that
                        // follows restores exactly one copy.
                        if (TeamClientDataSet != null)
                        {
                            TeamClientDataSet.OnCustomObjectCreated -= this.OnCustomObjectCreated;
                            TeamClientDataSet.OnCustomObjectDeleted -= this.OnCustomObjectDeleted;
                            TeamClientDataSet.OnCustomObjectModified -= this.OnCustomObjectModified;
                            TeamClientDataSet.OnCustomObjectCreated += this.OnCustomObjectCreated;
                            TeamClientDataSet.OnCustomObjectDeleted += this.OnCustomObjectDeleted;
                            TeamClientDataSet.OnCustomObjectModified += this.OnCustomObjectModified;
                            SynchronizeQuietly(TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.TPMS>());
                            SynchronizeQuietly(TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>());
                        }
                        break;
                    /* Track */
                    case "TRACK":
                        // This reattaches the custom-object handlers once and synchronizes the
                        // eleven track record types. The same block appears in TIRECHOICE, ALL and
                        // the default case, so a change to the track set has to be made in all
                        // four places.
                        if (TrackClientDataSet != null)
                        {
                            TrackClientDataSet.OnCustomObjectCreated -= this.OnCustomObjectCreated;
                            TrackClientDataSet.OnCustomObjectDeleted -= this.OnCustomObjectDeleted;
                            TrackClientDataSet.OnCustomObjectModified -= this.OnCustomObjectModified;
                            TrackClientDataSet.OnCustomObjectCreated += this.OnCustomObjectCreated;
                            TrackClientDataSet.OnCustomObjectDeleted += this.OnCustomObjectDeleted;
                            TrackClientDataSet.OnCustomObjectModified += this.OnCustomObjectModified;
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<HeartBeat>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Loop>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Section>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<RentaVex.Types.Segment>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Sequence>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Series>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Track>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackIndex>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackSolution>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackTemperature>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Weather>());
                        }
                        break;
                    /* Timing */
                    case "TIMING":
                        {
                            // These are the sixteen timing record types. ALL and the default case
                            // synchronize the same sixteen, with ALL using a different order, so a
                            // type added here belongs there too.
                            if (TimingClientDataSet != null)
                            {
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Results>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Flag>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Driver>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Competitor>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<EngineMileage>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Entrant>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Lap>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<LineCrossing>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<PitStop>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<RacePass>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Run>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<SectionTime>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Team>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Event>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<TireTypeStatus>());
                                SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>());
                            }
                        }
                        break;
                    /* Timing + Track */
                    case "TIRECHOICE":
                        {
                            // TIRECHOICE takes eleven timing types, leaving out EngineMileage,
                            // PitStop, RacePass, SectionTime and Message, and then the full track
                            // set.
                            if (TimingClientDataSet != null)
                            {
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Driver>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Competitor>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Entrant>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Team>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Event>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Run>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Results>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Flag>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Lap>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<LineCrossing>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<TireTypeStatus>());
                            }

                            // The track block is not nested under the timing check, so track data
                            // is still synchronized when only the timing dataset is missing.
                            if (TrackClientDataSet != null) {
                                TrackClientDataSet.OnCustomObjectCreated -= this.OnCustomObjectCreated;
                                TrackClientDataSet.OnCustomObjectDeleted -= this.OnCustomObjectDeleted;
                                TrackClientDataSet.OnCustomObjectModified -= this.OnCustomObjectModified;
                                TrackClientDataSet.OnCustomObjectCreated += this.OnCustomObjectCreated;
                                TrackClientDataSet.OnCustomObjectDeleted += this.OnCustomObjectDeleted;
                                TrackClientDataSet.OnCustomObjectModified += this.OnCustomObjectModified;
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<HeartBeat>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Loop>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Section>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<RentaVex.Types.Segment>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Sequence>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Series>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Track>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackIndex>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackSolution>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackTemperature>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Weather>());
                            }
                        }
                        break;

                    case "BASETELEMETRY":
                        // The guard already requires basetelem to be true, so the assignment
                        // inside never changes it. This command synchronizes only when basetelem
                        // is already set.
                        if (BaseTelemetryClientDataSet != null && basetelem) {
                            basetelem = true;
                            SynchronizeQuietly(BaseTelemetryClientDataSet.SynchronizeAsync<BaseTelemetryList>());
                        }
                        break;
                    case "LOCATIONTELEMETRY":
                        // This case has no null check and no flag test. With no location dataset,
                        // the ?. operator yields null, and that null is what SynchronizeQuietly
                        // receives.
                        SynchronizeQuietly(LocationTelemetryClientDataSet?.SynchronizeAsync<LocationTelemetryList>());
                        break;
                    case "TIRETELEMETRY":
                        // As with BASETELEMETRY, the guard already requires tiretelem to be true.
                        // The assignment leaves it unchanged, and nothing is synchronized while
                        // the flag is false.
                        if (TireTelemetryClientDataSet != null && tiretelem) {
                            tiretelem = true;
                            SynchronizeQuietly(TireTelemetryClientDataSet.SynchronizeAsync<TPMSList>());
                            SynchronizeQuietly(TireTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>());
                        }
                        break;
                    case "EXTENDEDTELEMETRY":
                        // The flag is set before the null check, so a later TELEMETRY includes
                        // extended telemetry once the dataset exists, even if this command arrived
                        // while it was null.
                        extendedtelem = true;
                        if (ExtendedTelemetryClientDataSet != null)
                        {
                            extendedtelem = true;
                            SynchronizeQuietly(ExtendedTelemetryClientDataSet.SynchronizeAsync<ExtendedTelemetryList>());
                        }
                        break;
                    case "TELEVISIONTELEMETRY":
                        // As with extended telemetry, tvtelem is set whether or not the dataset
                        // exists yet, so later TELEMETRY commands pick it up.
                        tvtelem = true;
                        if (TelevisionTelemetryClientDataSet != null)
                        {
                            SynchronizeQuietly(TelevisionTelemetryClientDataSet.SynchronizeAsync<TelevisionTelemetryList>());
                        }
                        break;
                    // This refreshes every telemetry dataset that both exists and has its flag
                    // set. Location telemetry is gated on basetelem rather than a flag of its own,
                    // so it follows base telemetry. For example, after EXTENDEDTELEMETRY alone,
                    // with the other flags false, only ExtendedTelemetryList is synchronized.
                    case "TELEMETRY":
                        if (BaseTelemetryClientDataSet != null && basetelem)
                        {
                            SynchronizeQuietly(BaseTelemetryClientDataSet.SynchronizeAsync<BaseTelemetryList>());
                        }
                        if (LocationTelemetryClientDataSet != null && basetelem)
                        {
                            SynchronizeQuietly(LocationTelemetryClientDataSet.SynchronizeAsync<LocationTelemetryList>());
                        }
                        if (TireTelemetryClientDataSet != null && tiretelem) {
                            // Tire telemetry always takes the same pair, the TPMS list and the
                            // GaldaLin Tire records, just as TIRETELEMETRY does.
                            SynchronizeQuietly(TireTelemetryClientDataSet.SynchronizeAsync<TPMSList>());
                            SynchronizeQuietly(TireTelemetryClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>());
                        }
                        if (ExtendedTelemetryClientDataSet != null && extendedtelem)
                        {
                            SynchronizeQuietly(ExtendedTelemetryClientDataSet.SynchronizeAsync<ExtendedTelemetryList>());
                        }
                        if (TelevisionTelemetryClientDataSet != null && tvtelem)
                        {
                            SynchronizeQuietly(TelevisionTelemetryClientDataSet.SynchronizeAsync<TelevisionTelemetryList>());
                        }
                        break;

                    /*
                     * TIMING + TRACK
                     */
                    case "ALL":
                        {
                            // ALL covers timing plus track only. Unlike the default case, it does
                            // not synchronize the team TPMS or Tire records.
                            if (TimingClientDataSet != null)
                            {
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Driver>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Competitor>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Entrant>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Team>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Event>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Run>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Results>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Flag>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<EngineMileage>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<Lap>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<LineCrossing>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<PitStop>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<RacePass>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<SectionTime>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<TireTypeStatus>());
                                SynchronizeQuietly( TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>());
                            }

                            if (TrackClientDataSet != null) {
                                TrackClientDataSet.OnCustomObjectCreated -= this.OnCustomObjectCreated;
                                TrackClientDataSet.OnCustomObjectDeleted -= this.OnCustomObjectDeleted;
                                TrackClientDataSet.OnCustomObjectModified -= this.OnCustomObjectModified;
                                TrackClientDataSet.OnCustomObjectCreated += this.OnCustomObjectCreated;
                                TrackClientDataSet.OnCustomObjectDeleted += this.OnCustomObjectDeleted;
                                TrackClientDataSet.OnCustomObjectModified += this.OnCustomObjectModified;
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<HeartBeat>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Loop>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Section>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<RentaVex.Types.Segment>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Sequence>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Series>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Track>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackIndex>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackSolution>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackTemperature>());
                                SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Weather>());
                            }
                            break;
                        }

                    // *** DEFAULT behaviors

                    default:
                        // Any word not listed above lands here, including the empty word from
                        // "SUBSCRIBE " with nothing after it. This case subscribes timing, track
                        // and team data. The team TPMS and Tire records are synchronized without
                        // attaching team custom-object handlers, which only TEAMTIRE does.
                        if (TimingClientDataSet != null) {
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Results>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Flag>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Driver>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Competitor>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<EngineMileage>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Entrant>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Lap>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<LineCrossing>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<PitStop>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<RacePass>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Run>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<SectionTime>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Team>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<Event>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<TireTypeStatus>());
                            SynchronizeQuietly(TimingClientDataSet.SynchronizeAsync<RentaVex.Types.Message>());
                        }

                        if (TrackClientDataSet != null) {
                            TrackClientDataSet.OnCustomObjectCreated -= this.OnCustomObjectCreated;
                            TrackClientDataSet.OnCustomObjectDeleted -= this.OnCustomObjectDeleted;
                            TrackClientDataSet.OnCustomObjectModified -= this.OnCustomObjectModified;
                            TrackClientDataSet.OnCustomObjectCreated += this.OnCustomObjectCreated;
                            TrackClientDataSet.OnCustomObjectDeleted += this.OnCustomObjectDeleted;
                            TrackClientDataSet.OnCustomObjectModified += this.OnCustomObjectModified;

                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<HeartBeat>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Loop>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Section>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<RentaVex.Types.Segment>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Sequence>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Series>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Track>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackIndex>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackSolution>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<TrackTemperature>());
                            SynchronizeQuietly(TrackClientDataSet.SynchronizeAsync<Weather>());
                        }

                        // Team data gets only the TPMS and Tire pair here, the same pair TEAMTIRE
                        // requests.
                        if (TeamClientDataSet != null) {
                            SynchronizeQuietly(TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.TPMS>());
                            SynchronizeQuietly(TeamClientDataSet.SynchronizeAsync<GaldaLin.Types.Tire>());
                        }

                        // The reply echoes the remainder after the keyword was removed, untrimmed
                        // and in its original case, with this note appended. "SUBSCRIBE foo"
                        // yields "SUBSCRIBE foo convert to -> ALL".
                        request += " convert to -> ALL";
                        break;
                }
                // Named cases echo the same raw remainder, so "SUBSCRIBE lap" returns "SUBSCRIBE
                // lap" even though the switch matched LAP.
                return "SUBSCRIBE " + request.ToString();
            }

            // No prefix matched, and each earlier branch changes request only inside its own block
            // before returning. The original request is therefore echoed here unchanged.
            return "UNKNOWN RISSERVER command: " + request.ToString();
        }

    }
}
