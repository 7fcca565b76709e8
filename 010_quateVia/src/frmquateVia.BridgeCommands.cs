/*
 * Reads one line of text from a bridge client, matches it against a chain of "$" commands and
 * answers on that client's connection. Some commands write to or read from the timing, track and
 * team client data sets. Others report connection settings, or change form state and the pause
 * used between sent objects. Most branches first resolve the client's Connection through
 * GetConnection, then reply with SendToClients or SendObjectToClients: data lines start with "*"
 * and progress notes with "#Comment". Two shared fields steer the branches: selectedRunId narrows
 * the per-run queries, and sleeptime paces the long send loops.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VALRAVIA.RIS.Sdk;
using VALRAVIA.RIS.Networking;
using nsoftware.IPWorks;
using RentaVex;
using RentaVex.Types;

namespace quateVia

{
    public partial class frmquateVia : Form
    {

        /// <summary>
        /// Every command runs inside this one handler. A branch runs to its end before the handler
        /// returns, except for what Application.DoEvents lets other events do in between. Matching
        /// is case-sensitive, and the first branch that fits wins, so branches with longer commands
        /// have to come before the prefix tests that would also match them.
        /// </summary>
        private void ipRISBridge_OnDataIn(object sender, IpdaemonDataInEventArgs e)
        {
            // Only text flagged as ending a line is handled. Text without the end-of-line flag
            // leaves the method with no reply and no state change.
            if (e.EOL == true)
            {
                string txt;
                // Trimming removes trailing spaces and a carriage return before matching, so
                // "$REFRESH \r" still counts as "$REFRESH". It also means a prefix test that ends
                // in a space, such as "$REFRESH LAP ", only fits when an argument follows the
                // space.
                txt = e.Text.Trim();
                // Hands the rest of the line to HandleRaceToolsRequest and sends its returned
                // string back with a "*" in front. For example, "$RISSERVER abc" passes "abc" and
                // replies "*" plus whatever that call returns.
                if (txt.StartsWith("$RISSERVER "))
                {
                    // The Connection is looked up from the event's connection id and the daemon.
                    // The returned object is what every reply in this branch is addressed with.
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    txt = txt.Replace("$RISSERVER ", "");
                    SendToClients("*" + HandleRaceToolsRequest(txt), connection);
                }
                else if (txt.StartsWith("$POST "))
                {
                    txt = txt.Replace("$POST ", "");
                    // TireTypeStatus is the only kind of $POST handled. Any other $POST payload
                    // ends the branch with no reply and no write.
                    if (txt.StartsWith("TireTypeStatus "))
                    {
                        txt = txt.Replace("TireTypeStatus ", "");
                        // Fields are split on "¨" in this order: car number, lap number, tire
                        // state, tire type, id. For example, "12¨5¨S¨T¨7" gives CarNo "12", LapNo
                        // 5, state text "S", type text "T" and Id 7.
                        System.String[] parms = txt.Split("¨");
                        // The post needs at least five fields, and both the id and the lap number
                        // must parse as unsigned integers. Otherwise it is dropped with no reply.
                        // A lap of "-1", "5a" or an empty field fails this test, and so does a
                        // post with only four fields.
                        if (parms.Count() > 4 && uint.TryParse(parms[4].Trim(), out uint _Id) && UInt32.TryParse(parms[1].Trim(), out uint _LapNo))
                        {
                            EnumTypes.TireState _TireState;
                            // If the state or type text names no member and holds no number,
                            // Enum.TryParse leaves the enum's default value. The post still goes
                            // ahead with that default stored in the record.
                            Enum.TryParse<EnumTypes.TireState>(parms[2].Trim(), out _TireState);
                            EnumTypes.TireType _TireType;
                            Enum.TryParse<EnumTypes.TireType>(parms[3].Trim(), out _TireType);
                            // RunId comes from selectedRunId, not from the posted text. The record
                            // is therefore attached to whichever run is selected when the line
                            // arrives, and the same run is used below to find existing records.
                            Types.TireTypeStatus _TireTypeStatus = new Types.TireTypeStatus()
                            {
                                Id = _Id,
                                RunId = selectedRunId,
                                CarNo = parms[0].Trim(),
                                LapNo = _LapNo,
                                TireChangeState = _TireState,
                                TireChangeType = _TireType
                            };
                            try
                            {
                                // Makes sure the TireTypeStatus schema exists in the timing data
                                // set before any object is written. FindSchema runs first.
                                // RegisterSchema, with a schema generated from the type, runs only
                                // when FindSchema returns null. Both calls take a timeout argument
                                // of 15000.
                                var newtireschema = _RISServer.FindSchema<Types.TireTypeStatus>(TimingDataSet.Identifier, 15000);
                                if (newtireschema == null)
                                {
                                    _RISServer.Management.RegisterSchema<Types.TireTypeStatus>(TimingDataSet.Identifier, VALRAVIA.RIS.Sdk.SchemaGenerator.GenerateAutomaticSchema<Types.TireTypeStatus>(), 15000);
                                }
                            }
                            catch
                            {
                                // A failure while finding or registering the schema sends the
                                // reconnect message to this client. The method does not stop, so
                                // the write below is still attempted.
                                Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                                SendToClients("*ERROR - Please reconnect to RIS Server.", connection);
                            }
                            // Writing needs the timing client set. When it is null, the post is
                            // parsed and the schema checked, but nothing is stored and the client
                            // gets no reply.
                            if (TimingClientDataSet != null)
                            {
                                try
                                {
                                    // A null result from All is treated as an empty store, so the
                                    // record is created without looking for matching ones.
                                    if (TimingClientDataSet.All<TireTypeStatus>() == null)
                                    {
                                        // A new GUID string becomes the new object's key. The
                                        // create call's returned task is not awaited here, so the
                                        // handler moves on without waiting for the object to be
                                        // stored.
                                        var trackid = System.Guid.NewGuid().ToString();
                                        _RISServer.CreateCustomObjectAsync(trackid, SelectedDataSet.Identifier, _TireTypeStatus, 15000);
                                    }
                                    else
                                    {
                                        // Existing records are matched on lap number, car number
                                        // and the selected run, which together act as the update
                                        // key. For example, with run 3 selected, a post for car
                                        // "12" lap 5 matches stored records with those three
                                        // values and leaves the car's lap-6 record alone.
                                        var _TireTypeStatuses = TimingClientDataSet.All<TireTypeStatus>().Where(x => x.Item2.LapNo == _TireTypeStatus.LapNo && x.Item2.CarNo == _TireTypeStatus.CarNo && x.Item2.RunId == selectedRunId);

                                        // When nothing matches, one new record is created.
                                        // Otherwise each matching record is overwritten with the
                                        // posted values under its own key, Item1. If two stored
                                        // records share the same car, lap and run, both get the
                                        // same new values and no record is added.
                                        if (_TireTypeStatuses.Count() < 1)
                                        {
                                            var trackid = System.Guid.NewGuid().ToString();
                                            _RISServer.CreateCustomObjectAsync(trackid, SelectedDataSet.Identifier, _TireTypeStatus, 15000);
                                        }
                                        else
                                        {
                                            foreach (var _TireTypeStatus_ in _TireTypeStatuses)
                                            {
                                                _RISServer.ModifyCustomObjectAsync(_TireTypeStatus_.Item1, SelectedDataSet.Identifier, _TireTypeStatus, 15000);
                                            }
                                        }
                                    }
                                }
                                catch
                                {
                                    // Any exception from the lookup, or from starting a create or
                                    // modify, sends the same reconnect message as the schema step
                                    // above.
                                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                                    SendToClients("*ERROR - Please reconnect to RIS Server.", connection);
                                }
                            }
                        }
                    }


                }
                else if (txt == "$HEARTBEAT")

                {
                    // The status line carries the text of the connection status label as shown on
                    // the form. It goes out first, before the run objects and the run ids.
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    SendToClients("*RISStatus=" + labConnectionStatus.Text, connection);

                    // Without a timing set, the run objects are replaced by
                    // "*TIMINGDATASET=EMPTY". With a set but no runs, the reply is "*RUN=EMPTY".
                    // The two run-id lines below are sent in every case.
                    if (TimingClientDataSet != null)
                    {
                        var getrun = TimingClientDataSet.All<Types.Run>().ToArray();
                        if (getrun != null && getrun.Count() > 0)
                        {

                            foreach (var _getrun in getrun)
                            {
                                // Every stored run is sent, not just the selected one. Each object
                                // goes out with the plain "*" prefix.
                                SendObjectToClients(_getrun.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*RUN=EMPTY", connection);
                        }
                    }
                    else
                    {
                        SendToClients("*TIMINGDATASET=EMPTY", connection);
                    }
                    // selectedRunId is the run that the per-run refresh commands filter on, and
                    // liveRunId is reported next to it. Both are sent as decimal text after their
                    // keys.
                    SendToClients("*activeRunId=" + selectedRunId.ToString(), connection);
                    SendToClients("*liveRunId=" + liveRunId.ToString(), connection);


                }
                else if (txt == "$CONFIGURATION")
                {

                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    // Echoes the form's current server, port, user and status text, then the two
                    // auto-select checkboxes, each as a "*KEY=value" line. Checked.ToString gives
                    // "True" or "False", so a client sees "*AUTOSERIES=True" for a ticked box.
                    SendToClients("*RISSERVER=" + edtRISServer.Text, connection);
                    SendToClients("*RISPORT=" + edtRISPort.Text, connection);
                    SendToClients("*RISUser=" + edtUser.Text, connection);
                    SendToClients("*RISStatus=" + labConnectionStatus.Text, connection);
                    SendToClients("*AUTOSERIES=" + ckAutoSelectSeries.Checked.ToString(), connection);
                    SendToClients("*AUTOSUBSCRIBE=" + ckAutoSubscribe.Checked.ToString(), connection);

                }
                else if (txt == "$DATASETS")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    // LoadAvailableDataSets runs on every $DATASETS request, before _DataSets is
                    // tested. If _DataSets is still null afterwards, the client gets no reply.
                    LoadAvailableDataSets();
                    if (_DataSets != null)
                    {
                        // The whole collection is passed in one call with the "*DATASETS=" prefix.
                        // The refresh loops elsewhere pass single objects with "*".
                        SendObjectToClients(_DataSets, "*DATASETS=", connection);
                    }
                }
                else if (txt == "$TIMINGDATASET")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The header puts the timing data set's Code between two "=" signs. A set
                        // coded "ABC" is sent as "*TIMINGDATASET=ABC=" followed by what
                        // SendObjectToClients writes for the client set.
                        SendObjectToClients(TimingClientDataSet, "*TIMINGDATASET=" + TimingDataSet.Code + "=", connection);
                    }
                    else
                    {
                        SendToClients("*TIMINGDATASET=EMPTY", connection);
                    }
                }
                else if (txt == "$TRACKDATASET")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    // Both the track client set and the TrackDataSet descriptor must be present,
                    // because the header uses TrackDataSet.Code. If either is missing,
                    // "*TRACKDATASET=EMPTY" is sent.
                    if (TrackClientDataSet != null && TrackDataSet != null)
                    {
                        SendObjectToClients(TrackClientDataSet, "*TRACKDATASET=" + TrackDataSet.Code + "=", connection);
                    }
                    else
                    {
                        SendToClients("*TRACKDATASET=EMPTY", connection);
                    }
                }
                else if (txt == "$OBJECTTYPES")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackDataSet != null)
                    {
                        // Type names are fetched from the server for each data set that is
                        // present, in the order track, telemetry, timing. Each fetch takes a
                        // timeout argument of 15000, so this reply may wait on three server calls.
                        var tracktypes = _RISServer.GetCustomObjectTypeNames(TrackDataSet.Identifier, 15000);
                        foreach (var type in tracktypes)
                        {
                            // Each name is qualified by its data set's Code, for example
                            // "*OBJECTTYPES=TRK.Loop" for a set coded "TRK".
                            SendToClients("*OBJECTTYPES=" + TrackDataSet.Code + "." + type, connection);
                        }
                    }
                    if (TelemetryDataSet != null)
                    {
                        var telemtypes = _RISServer.GetCustomObjectTypeNames(TelemetryDataSet.Identifier, 15000);
                        foreach (var type in telemtypes)
                        {
                            SendToClients("*OBJECTTYPES=" + TelemetryDataSet.Code + "." + type, connection);
                        }
                    }
                    if (TimingDataSet != null)
                    {
                        var timetypes = _RISServer.GetCustomObjectTypeNames(TimingDataSet.Identifier, 15000);
                        foreach (var type in timetypes)
                        {
                            SendToClients("*OBJECTTYPES=" + TimingDataSet.Code + "." + type, connection);
                        }

                    }
                    else
                    {
                        SendToClients("*OBJECTTYPES=EMPTY", connection);
                    }
                }
                else if (txt == "$REFRESH COMPETITOR")
                {
                    // Sends the competitors of the selected run one object at a time, then a
                    // "#Comment" with their count. When the timing set is null, the client gets no
                    // reply at all.
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // With selectedRunId 3 and competitors stored for runs 2 and 3, only the
                        // run-3 competitors are sent and counted. "$REFRESH COMPETITOR ALL" is a
                        // separate exact command, so it never reaches this branch.
                        var comp = TimingClientDataSet.All<Competitor>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                            SendToClients("#Comment " + comp.Count() + " Competitors sent.", connection);
                        }
                        else
                        {
                            SendToClients("*COMPETITOR=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH COMPETITOR ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Same loop without the run filter, so competitors from every stored run
                        // are sent. The count line reports all of them.
                        var comp = TimingClientDataSet.All<Competitor>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                            SendToClients("#Comment " + comp.Count() + " Competitors sent.", connection);
                        }
                        else
                        {
                            SendToClients("*COMPETITOR=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH DRIVER")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Drivers are not filtered by run. All stored drivers are sent, followed
                        // by a count line.
                        var comp = TimingClientDataSet.All<Driver>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                            SendToClients("#Comment " + comp.Count() + " Drivers sent.", connection);
                        }
                        else
                        {
                            SendToClients("*DRIVER=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH ENGINEMILEAGE")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Engine mileage is sent unfiltered, with no count line after it.
                        // "*ENGINEMILEAGE=EMPTY" is sent only when the timing set exists but holds
                        // none.
                        var comp = TimingClientDataSet.All<EngineMileage>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*ENGINEMILEAGE=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH ENTRANT")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Entrants are sent unfiltered, followed by a count line. A null timing
                        // set gets no reply.
                        var comp = TimingClientDataSet.All<Entrant>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                            SendToClients("#Comment " + comp.Count() + " Entrants sent.", connection);
                        }
                        else
                        {
                            SendToClients("*ENTRANT=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH EVENT")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Events are sent unfiltered, with no count line. "*EVENT=EMPTY" covers an
                        // empty store.
                        var comp = TimingClientDataSet.All<Event>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*EVENT=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH FLAG")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Flags are narrowed to the selected run. The "ALL" variant below sends
                        // flags from every run.
                        var comp = TimingClientDataSet.All<Flag>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                            SendToClients("#Comment " + comp.Count() + " Flags sent.", connection);
                        }
                        else
                        {
                            SendToClients("*FLAG=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH FLAG ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        var comp = TimingClientDataSet.All<Flag>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                            SendToClients("#Comment " + comp.Count() + " Flags sent.", connection);
                        }
                        else
                        {
                            SendToClients("*FLAG=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH LAP ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // This exact "ALL" test has to stay ahead of the "$REFRESH LAP " prefix
                        // test. Otherwise "ALL" would be read as a car number and match no laps.
                        var comp = TimingClientDataSet.All<Lap>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            // The "Sending" note goes out before the loop and the "sent" note
                            // after it, so a client can tell a long transfer from an empty one.
                            SendToClients("#Comment Sending " + comp.Count() + " Laps.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                // Pauses sleeptime milliseconds after each lap. With sleeptime 20
                                // and 500 laps, the loop takes at least ten seconds.
                                System.Threading.Thread.Sleep(sleeptime);
                                  // Application.DoEvents lets the form process waiting messages
                                  // between laps. The window stays responsive, but other queued
                                  // events can also be handled before this loop ends.
                                  Application.DoEvents();
                            }
                            SendToClients("#Comment " + comp.Count() + " Laps sent.", connection);
                        }
                        else
                        {
                            SendToClients("*LAP=EMPTY", connection);
                        }
                    }
                }
                else if (txt.StartsWith("$REFRESH LAP "))
                {
                    // The text after the prefix is taken as the car number and compared as an
                    // exact string with Lap.CarNo. "$REFRESH LAP 12" sends car "12"'s laps in the
                    // selected run, but not those stored as "012".
                    var CarNo = txt.Replace("$REFRESH LAP ", "");
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        var comp = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " Laps.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                                 Application.DoEvents();
                            }
                            SendToClients("#Comment " + comp.Count() + " Laps sent.", connection);
                        }
                        else
                        {
                            SendToClients("*LAP=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH LAP")
                {
                    // Only a bare "$REFRESH LAP" reaches here, since trimming has already removed
                    // any trailing space. Laps are limited to the selected run, across all cars.
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        var comp = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " Laps.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                                  Application.DoEvents();
                            }
                            SendToClients("#Comment " + comp.Count() + " Laps sent.", connection);
                        }
                        else
                        {
                            SendToClients("*LAP=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH LINECROSSING ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Timeout is set to 0 on this connection before the crossings are sent.
                        // Nothing in this method restores it afterwards.
                        connection.Timeout = 0;
                        var comp = TimingClientDataSet.All<LineCrossing>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " LineCrossings.", connection);
                            foreach (var _comp in comp)
                            {
                                // Each send is wrapped on its own. A failed object sends a null
                                // object with the "Error" prefix, and the loop moves on to the
                                // next crossing.
                                try
                                {
                                    SendObjectToClients(_comp.Item2, "*", connection);
                                    System.Threading.Thread.Sleep(sleeptime);
                                      Application.DoEvents();
                                }
                                catch
                                {
                                    SendObjectToClients(null, "Error", connection);

                                }
                            }
                            // The closing count is the number of crossings found, not the number
                            // sent without error.
                            SendToClients("#Comment " + comp.Count() + " LineCrossings sent.", connection);
                        }
                        else
                        {
                            SendToClients("*LINECROSSING=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH LINECROSSING")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        connection.Timeout = 0;
                        // Narrowed to the selected run across all cars. This exact test comes
                        // after the "ALL" one and before the car-number prefix test.
                        var comp = TimingClientDataSet.All<LineCrossing>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " LineCrossings.", connection);
                            foreach (var _comp in comp)
                            {
                                try
                                {
                                    SendObjectToClients(_comp.Item2, "*", connection);
                                    System.Threading.Thread.Sleep(sleeptime);
                                      Application.DoEvents();
                                }
                                catch
                                {
                                    SendObjectToClients(null, "Error", connection);

                                }
                            }
                            SendToClients("#Comment " + comp.Count() + " LineCrossings sent.", connection);
                        }
                        else
                        {
                            SendToClients("*LINECROSSING=EMPTY", connection);
                        }
                    }
                }
                else if (txt.StartsWith("$REFRESH LINECROSSING "))
                {
                    // The text after the prefix is the car number, matched as an exact string in
                    // the same way as for laps.
                    var CarNo = txt.Replace("$REFRESH LINECROSSING ", "");
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        connection.Timeout = 0;
                        // Both the run and the car must match. For example, "$REFRESH LINECROSSING
                        // 7" with run 3 selected sends only car "7"'s crossings from run 3.
                        var comp = TimingClientDataSet.All<LineCrossing>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " LineCrossings.", connection);
                            foreach (var _comp in comp)
                            {
                                try
                                {
                                    SendObjectToClients(_comp.Item2, "*", connection);
                                    System.Threading.Thread.Sleep(sleeptime);
                                     Application.DoEvents();
                                }
                                catch
                                {
                                    SendObjectToClients(null, "Error", connection);

                                }
                            }
                            SendToClients("#Comment " + comp.Count() + " LinCrossings sent.", connection);
                        }
                        else
                        {
                            SendToClients("*LINECROSSING=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH PITSTOP")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Pit stops of the selected run are sent with the sleeptime pause. This
                        // loop does not call Application.DoEvents between objects.
                        var comp = TimingClientDataSet.All<Types.PitStop>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " Pitstops.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " Pitstops sent.", connection);
                        }
                        else
                        {
                            SendToClients("*PITSTOP=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH RACEPASS")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // RacePass objects are narrowed to the selected run and paced with
                        // sleeptime, with count notes before and after the loop.
                        var comp = TimingClientDataSet.All<Types.RacePass>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " RacePass.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " RacePass sent.", connection);
                        }
                        else
                        {
                            SendToClients("*RACEPASS=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH RESULTS ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Results from every run are sent with the pause, and the count line
                        // reports them all.
                        var comp = TimingClientDataSet.All<Results>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " Results.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " Results sent.", connection);
                        }
                        else
                        {
                            SendToClients("*RESULTS=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH PITSTOP ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // All pit stops across runs are sent. This is an exact-match branch, so
                        // its place after the results branches does not affect matching.
                        var comp = TimingClientDataSet.All<Types.PitStop>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " PitStops.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " PitStops sent.", connection);
                        }
                        else
                        {
                            SendToClients("*PITSTOP=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH RESULTS")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Results are narrowed to the selected run. This loop does not call
                        // Application.DoEvents between sends.
                        var comp = TimingClientDataSet.All<Results>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " Results.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " Results sent.", connection);
                        }
                        else
                        {
                            SendToClients("*RESULTS=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH RUN")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Every stored run is sent without a filter, which matches what $HEARTBEAT
                        // sends for runs.
                        var comp = TimingClientDataSet.All<Types.Run>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*RUN=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH SECTIONTIME")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Section times are narrowed to the selected run, paced with sleeptime and
                        // interleaved with DoEvents.
                        var comp = TimingClientDataSet.All<SectionTime>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " SectionTimes.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                                 Application.DoEvents();
                            }
                            SendToClients("#Comment " + comp.Count() + " SectionTimes sent.", connection);
                        }
                        else
                        {
                            SendToClients("*SECTIONTIME=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH SECTIONTIME ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // This exact "ALL" test has to come before the "$REFRESH SECTIONTIME "
                        // prefix test. Otherwise "ALL" would be read as a car number.
                        var comp = TimingClientDataSet.All<SectionTime>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " SectionTimes.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " SectionTimes sent.", connection);
                        }
                        else
                        {
                            SendToClients("*SECTIONTIME=EMPTY", connection);
                        }
                    }
                }
                else if (txt.StartsWith("$REFRESH SECTIONTIME "))
                {
                    // Splits the argument at its first space into a car number and an optional
                    // lap. "12 5" gives car "12", lap "5". "12" gives car "12" and an empty lap.
                    // "12 5 6" gives lap "5 6", which matches no stored lap.
                    txt = txt.Replace("$REFRESH SECTIONTIME ", "");
                    var CarNo = "";
                    var LapNo = "";
                    if (txt.Contains(" "))
                    {
                        CarNo = txt.Substring(0, txt.IndexOf(" ")).Trim();
                        LapNo = txt.Substring(txt.IndexOf(" ") + 1).Trim();
                    }
                    else
                    {
                        CarNo = txt.Trim();
                    }
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // An empty LapNo matches any lap. Otherwise LapCount is turned into text
                        // and compared exactly, so "05" does not match lap 5.
                        var comp = TimingClientDataSet.All<SectionTime>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo && (LapNo == "" || x.Item2.LapCount.ToString() == LapNo)).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " SectionTimes.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " SectionTimes sent.", connection);
                        }
                        else
                        {
                            SendToClients("*SECTIONTIME=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TEAM")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Teams are sent unfiltered with no pause or count line.
                        var comp = TimingClientDataSet.All<Types.Team>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*TEAM=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TIRETYPESTATUS")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Tire statuses, as written by $POST TireTypeStatus, are narrowed to the
                        // selected run and paced with sleeptime. There is no count line.
                        var comp = TimingClientDataSet.All<Types.TireTypeStatus>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
 
                            }
                        }
                        else
                        {
                            SendToClients("*TIRETYPESTATUS=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TIRETYPESTATUS ALL")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // All tire statuses from every run are sent. "*TIRETYPESTATUS=EMPTY"
                        // covers an empty store.
                        var comp = TimingClientDataSet.All<Types.TireTypeStatus>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
 
                            }
                        }
                        else
                        {
                            SendToClients("*TIRETYPESTATUS=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH MESSAGE")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Messages are narrowed to the selected run, paced, and bracketed by count
                        // notes.
                        var comp = TimingClientDataSet.All<Types.Message>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " Messages.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + comp.Count() + " Messages sent.", connection);
                        }
                        else
                        {
                            SendToClients("*MESSAGE=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH LOOP")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    // This branch and the ones after it down to TRACKTEMPERATURE read the track
                    // client set, not the timing set. A null track set gets no reply.
                    if (TrackClientDataSet != null)
                    {
                        var comp = TrackClientDataSet.All<Loop>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*LOOP=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH SECTION")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Sections from the track set are sent unfiltered, with "*SECTION=EMPTY"
                        // when there are none.
                        var comp = TrackClientDataSet.All<Section>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*SECTION=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH SEGMENT")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Segments are sent unfiltered, one object per line.
                        var comp = TrackClientDataSet.All<Segment>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*SEGMENT=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH SEQUENCE")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Sequences are sent unfiltered from the track set.
                        var comp = TrackClientDataSet.All<Sequence>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*SEQUENCE=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH SERIES")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Series objects are read from the track set, not the timing set.
                        var comp = TrackClientDataSet.All<Series>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*SERIES=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TRACK")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Track objects are sent unfiltered, with "*TRACK=EMPTY" when none are
                        // stored.
                        var comp = TrackClientDataSet.All<Types.Track>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*TRACK=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TRACKINDEX")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Track index objects are sent unfiltered from the track set.
                        var comp = TrackClientDataSet.All<TrackIndex>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*TRACKINDEX=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TRACKSOLUTION")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Track solution objects are sent unfiltered from the track set.
                        var comp = TrackClientDataSet.All<Types.TrackSolution>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*TRACKSOLUTION=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TRACKTEMPERATURE")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Track temperature readings are sent unfiltered, with no pause between
                        // them.
                        var comp = TrackClientDataSet.All<Types.TrackTemperature>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*TRACKTEMPERATURE=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH WEATHER")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Weather objects come from the track set and are bracketed by count
                        // notes. They are not paced.
                        var comp = TrackClientDataSet.All<Types.Weather>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + comp.Count() + " Weather.", connection);
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                            SendToClients("#Comment " + comp.Count() + " Weather sent.", connection);
                        }
                        else
                        {
                            SendToClients("*WEATHER=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH TEAMTIRE")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    // Reads the team client set. TPMS objects are sent first, then tire objects.
                    // When either group is empty, a "#Comment" note is sent instead of an EMPTY
                    // line. A null team set gets no reply.
                    if (TeamClientDataSet != null)
                    {
                        var tires = TeamClientDataSet.All<GaldaLin.Types.TPMS>().ToArray();
                        if (tires != null && tires.Count() > 0)
                        {
                            foreach (var tire in tires)
                            {
                                SendObjectToClients(tire.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("#Comment No TPMS data", connection);
                        }
                        var tirecheck = TeamClientDataSet.All<GaldaLin.Types.Tire>().ToArray();
                        if (tirecheck != null && tirecheck.Count() > 0)
                        {
                            foreach (var tire in tirecheck)
                            {
                                SendObjectToClients(tire.Item2, "*", connection);
                            }

                        }
                        else
                        {
                            SendToClients("#Comment No Tire data.", connection);

                        }
                    }
                }
                else if (txt == "$REFRESH HEARTBEAT")
                {
                    // Sends HeartBeat objects stored in the track set. This is a different command
                    // from the bare "$HEARTBEAT" status request handled earlier.
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        var comp = TrackClientDataSet.All<Types.HeartBeat>().ToArray();
                        if (comp != null && comp.Count() > 0)
                        {
                            foreach (var _comp in comp)
                            {
                                SendObjectToClients(_comp.Item2, "*", connection);
                            }
                        }
                        else
                        {
                            SendToClients("*HEARTBEAT=EMPTY", connection);
                        }
                    }
                }
                else if (txt == "$REFRESH")
                {
                    // Sends a full resend in a fixed order: events, then the track set's types,
                    // then the timing set's types. Empty types are skipped silently, with no EMPTY
                    // lines, so a client sees only what exists.
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        var getevent = TimingClientDataSet.All<Event>().ToArray();
                        if (getevent != null && getevent.Count() > 0)
                        {
                            
                            foreach (var _getevent in getevent)
                            {
                                SendObjectToClients(_getevent.Item2, "*", connection);
                            }

                        }
                       
                    }

                    // Track set order: loops, sections, segments, sequences, series, tracks, track
                    // index, track solutions and track temperatures. All are unfiltered and sent
                    // back to back.
                    if (TrackClientDataSet != null)
                    {
                        var getloop = TrackClientDataSet.All<Loop>().ToArray();
                        if (getloop != null && getloop.Count() > 0)
                        {
                            foreach (var _getloop in getloop)
                            {
                                SendObjectToClients(_getloop.Item2, "*", connection);
                            }
                        }
                        // A single DoEvents call after the loops lets the form process messages
                        // once before the remaining track types are sent.
                        Application.DoEvents();
                        var getsection = TrackClientDataSet.All<Section>().ToArray();
                        if (getsection != null && getsection.Count() > 0)
                        {
                            foreach (var _getsection in getsection)
                            {
                                SendObjectToClients(_getsection.Item2, "*", connection);
                            }
                        }
                        var getsegment = TrackClientDataSet.All<Segment>().ToArray();
                        if (getsegment != null && getsegment.Count() > 0)
                        {
                            foreach (var _getsegment in getsegment)
                            {
                                SendObjectToClients(_getsegment.Item2, "*", connection);
                            }
                        }
                        var getsequence = TrackClientDataSet.All<Sequence>().ToArray();
                        if (getsequence != null && getsequence.Count() > 0)
                        {
                            foreach (var _getsequence in getsequence)
                            {
                                SendObjectToClients(_getsequence.Item2, "*", connection);
                            }
                        }
                        var getseries = TrackClientDataSet.All<Series>().ToArray();
                        if (getseries != null && getseries.Count() > 0)
                        {
                            foreach (var _getseries in getseries)
                            {
                                SendObjectToClients(_getseries.Item2, "*", connection);
                            }
                        }
                        var gettrack = TrackClientDataSet.All<Types.Track>().ToArray();
                        if (gettrack != null && gettrack.Count() > 0)
                        {
                            foreach (var _gettrack in gettrack)
                            {
                                SendObjectToClients(_gettrack.Item2, "*", connection);
                            }
                        }
                        var gettrackindex = TrackClientDataSet.All<TrackIndex>().ToArray();
                        if (gettrackindex != null && gettrackindex.Count() > 0)
                        {
                            foreach (var _gettrackindex in gettrackindex)
                            {
                                SendObjectToClients(_gettrackindex.Item2, "*", connection);
                            }
                        }
                        var gettracksolution = TrackClientDataSet.All<Types.TrackSolution>().ToArray();
                        if (gettracksolution != null && gettracksolution.Count() > 0)
                        {
                            foreach (var _gettracksolution in gettracksolution)
                            {
                                SendObjectToClients(_gettracksolution.Item2, "*", connection);
                            }
                        }
                        var gettracktemp = TrackClientDataSet.All<Types.TrackTemperature>().ToArray();
                        if (gettracktemp != null && gettracktemp.Count() > 0)
                        {
                            foreach (var _gettracktemp in gettracktemp)
                            {
                                SendObjectToClients(_gettracktemp.Item2, "*", connection);
                            }
                        }
                    }

                    // Timing set order: runs, teams, drivers, entrants, competitors, engine
                    // mileage, flags, results, laps, tire statuses, section times and line
                    // crossings. Competitors and everything from flags on are limited to the
                    // selected run.
                    if (TimingClientDataSet != null)
                    {
                        var getrun = TimingClientDataSet.All<Types.Run>().ToArray();
                        if (getrun != null && getrun.Count() > 0)
                        {
                            foreach (var _getrun in getrun)
                            {
                                SendObjectToClients(_getrun.Item2, "*", connection);
                            }
                        }
                        var getteam = TimingClientDataSet.All<Types.Team>().ToArray();
                        if (getteam != null && getteam.Count() > 0)
                        {
                            foreach (var _getteam in getteam)
                            {
                                SendObjectToClients(_getteam.Item2, "*", connection);
                            }
                        }
                        var getdriver = TimingClientDataSet.All<Driver>().ToArray();
                        if (getdriver != null && getdriver.Count() > 0)
                        {
                            foreach (var _getdriver in getdriver)
                            {
                                SendObjectToClients(_getdriver.Item2, "*", connection);
                            }
                        }
                        var getentrant = TimingClientDataSet.All<Entrant>().ToArray();
                        if (getentrant != null && getentrant.Count() > 0)
                        {
                            foreach (var _getentrant in getentrant)
                            {
                                SendObjectToClients(_getentrant.Item2, "*", connection);
                            }
                        }
                        var getcomp = TimingClientDataSet.All<Competitor>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (getcomp != null && getcomp.Count() > 0)
                        {
                            foreach (var _getcomp in getcomp)
                            {
                                SendObjectToClients(_getcomp.Item2, "*", connection);
                            }
                        }
                        var getengmil = TimingClientDataSet.All<EngineMileage>().ToArray();
                        if (getengmil != null && getengmil.Count() > 0)
                        {
                            foreach (var _getengmil in getengmil)
                            {
                                SendObjectToClients(_getengmil.Item2, "*", connection);
                            }
                        }
                        var getflag = TimingClientDataSet.All<Flag>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (getflag != null && getflag.Count() > 0)
                        {
                            foreach (var _getflag in getflag)
                            {
                                SendObjectToClients(_getflag.Item2, "*", connection);
                                // From flags on, each object is followed by the sleeptime pause.
                                // The earlier groups in this command are sent without pausing.
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                        }
                        var getresults = TimingClientDataSet.All<Results>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (getresults != null && getresults.Count() > 0)
                        {
                            // Only results, laps, section times and line crossings get "Sending"
                            // and "sent" count notes within this command.
                            SendToClients("#Comment Sending " + getresults.Count() + " Results.", connection);
                            foreach (var _getresults in getresults)
                            {
                                SendObjectToClients(_getresults.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + getresults.Count() + " Results sent.", connection);
                        }
                        var getlap = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (getlap != null && getlap.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + getlap.Count() + " Laps.", connection);
                            foreach (var _getlap in getlap)
                            {
                                SendObjectToClients(_getlap.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + getlap.Count() + " Laps sent.", connection);
                        }
                        var getttp = TimingClientDataSet.All<TireTypeStatus>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (getttp != null && getttp.Count() > 0)
                        {
                            foreach (var _getttp in getttp)
                            {
                                SendObjectToClients(_getttp.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                        }
                        var getsectiontime = TimingClientDataSet.All<SectionTime>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (getsectiontime != null && getsectiontime.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + getsectiontime.Count() + " SectionTimes.", connection);
                            foreach (var _getsectiontime in getsectiontime)
                            {
                                SendObjectToClients(_getsectiontime.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                            }
                            SendToClients("#Comment " + getsectiontime.Count() + " SectionTimes sent.", connection);
                        }
                        var getlinecrossing = TimingClientDataSet.All<LineCrossing>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (getlinecrossing != null && getlinecrossing.Count() > 0)
                        {
                            SendToClients("#Comment Sending " + getlinecrossing.Count() + " LineCrossings.", connection);
                            foreach (var _getlinecrossing in getlinecrossing)
                            {
                                SendObjectToClients(_getlinecrossing.Item2, "*", connection);
                                System.Threading.Thread.Sleep(sleeptime);
                                // Line crossings are the only group in this command that calls
                                // DoEvents between objects.
                                Application.DoEvents();
                            }
                            SendToClients("#Comment " + getlinecrossing.Count() + " LineCrossings sent.", connection);
                        }
                       
                    }


                }
                else if (txt == "$SHOW")
                {
                    // Only sets the showform flag. Nothing in this handler shows or hides the
                    // window directly, and no reply is sent.
                    showform = true;
                }
                else if (txt == "$HIDE")
                {
                    showform = false;
                }
                else if (txt == "$DISCONNECT")
                {
                    // $DISCONNECT and $CONNECT both call ConnectToRIS with the daemon as sender
                    // and null event args. The connection-state check decides whether each command
                    // does anything, so $CONNECT while already connected has no effect.
                    if (_RISServer.ConnectionState == RisConnectionState.Connected)
                    {
                        ConnectToRIS(sender, null);
                    }
                }
                else if (txt == "$CONNECT")
                {
                    // Runs only when the RIS connection state is anything other than Connected. No
                    // reply is sent either way.
                    if (_RISServer.ConnectionState != RisConnectionState.Connected)
                    {
                        ConnectToRIS(sender, null);
                    }
                }
                else if (txt == "$QUIT")
                {
                    // Exit the form
                   Environment.Exit(0);
                }
                else if (txt == "$RESETUI")
                {
                    // Moves the form to the top-left screen corner and sets it to 810 by 540
                    // pixels. No reply is sent.
                    Top = 0;
                    Left = 0;
                    Width = 810;
                    Height = 540;
                }
                else if (txt == "?")
                {
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    // The help text separates lines with "\n\r" and is sent without the "*"
                    // prefix.
                    txt = "$SHOW - show interface\n\r$HIDE - hide interface\n\r$RESETUI - reset UI window to top left\n\r";
                    SendToClients("Help: \n\r" + txt, connection);
                }
                else if (txt.StartsWith("$SLEEPTIME"))
                {
                    // Removes the command word and parses the rest. "$SLEEPTIME 25" leaves " 25",
                    // which Int32.TryParse accepts despite the leading space, setting sleeptime to
                    // 25. A non-number such as "$SLEEPTIME x" makes TryParse write 0, which
                    // removes the pauses. Setting the value sends no reply.
                    txt = txt.Replace("$SLEEPTIME", "");
                    if (txt.Trim() != "")
                    {
                        System.Int32.TryParse(txt, out sleeptime);
                    }
                    else
                    {
                        // A bare "$SLEEPTIME" reports the current value as "Sleeptime=n", without
                        // the "*" prefix.
                        Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                        SendToClients("Sleeptime=" + sleeptime.ToString(), connection);
                    }
                }
                else
                {
                    // Reached by any line that no branch above matched, including commands in a
                    // different case such as "$refresh", since matching is case-sensitive. The
                    // unknown text is echoed back in the reply.
                    Connection connection = GetConnection(e.ConnectionId, ipRISBridge);
                    SendToClients("Command: " + txt + " not found.", connection);

                }
            }
        }
    }
}
