/*
 * Turns each complete text line received by the ipRISBridge daemon into a command and answers the
 * connection that sent it, mostly by streaming RIS objects held in the timing, track and team
 * client data sets. The trimmed line is tested against one long if/else chain of exact strings and
 * prefixes, so a command that is a prefix of another must stay below the longer form. Text replies
 * go through SendToClientsAsync and objects through SendObjectToClientsAsync, and most object
 * loops await Task.Delay(sleeptime) after each send to throttle output. Many refresh commands keep
 * only records whose RunId equals the shared selectedRunId. Other commands change shared state
 * instead: sleeptime, showform, resetui and the RIS connection itself.
 */
using System;
using System.Data;
using System.Text;
using System.Windows.Forms;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using nsoftware.IPWorks;
using System.Threading;
using System.Linq;
using System.Threading.Tasks;
using System.Net;
using System.IO;
using RentaVex.Types;
using RentaVex;
using Newtonsoft.Json;
using RentaVex.EnumTypes;
using Newtonsoft.Json.Linq;
using System.Xml.Serialization;
using System.Diagnostics.Eventing.Reader;
using Newtonsoft.Json.Serialization;
using System.IO.Compression;
using SWF = System.Windows.Forms;
using System.Security.Cryptography;
using System.Runtime.CompilerServices;

using static System.Windows.Forms.VisualStyles.VisualStyleElement;
using static System.Windows.Forms.DataFormats;
using GaldaLin.Types;
using Message = RentaVex.Types.Message;
using static System.Windows.Forms.LinkLabel;
using static System.Windows.Forms.AxHost;
using static System.Net.WebRequestMethods;

namespace quateVia
{
    public partial class frmquateVia
    {
        /// <summary>
        /// Processes incoming packets.
        /// </summary>
        private async void ipRISBridge_OnDataIn(object sender, IpdaemonDataInEventArgs e)
        {
            // Only complete lines are handled. When EOL is false the event carries a partial
            // chunk, and the whole body is skipped: nothing is replied and nothing is buffered
            // here. All the branches below therefore see one full command line at a time.
            if (e.EOL)
            {
                // We look for a simple set of commands the start with a "$" to perform a task like testing, show/hide form, etc...
                string recvstr = e.Text.Trim();
                // Trimming means a command followed by stray spaces or a carriage return still
                // matches its exact branch. "$RISSERVER2 ..." never enters this branch, because
                // the character after RISSERVER is '2' rather than a space. So the two RIS server
                // prefixes cannot capture each other's traffic, whichever order they are tested
                // in.
                if (recvstr.StartsWith("$RISSERVER "))
                {
                    // The reply target is looked up from the event's ConnectionId on ipRISBridge.
                    // The answer goes back only to the client that asked, not to every connected
                    // client.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // Replace removes every occurrence of the prefix text, not only the leading
                    // one. What is left is the sub-command string. For example, "$RISSERVER PORT
                    // 5000" becomes "PORT 5000", and that is passed on unchanged.
                    recvstr = recvstr.Replace("$RISSERVER ", "");
                    // The sub-command is interpreted entirely by HandleRaceToolsRequestAsync. This
                    // branch only forwards the string returned from it.
                    string resultstring = await HandleRaceToolsRequestAsync(recvstr).ConfigureAwait(false);
                    // The returned text is sent with a leading "*" and false as the third
                    // argument. ConfigureAwait(false) lets the code after each await resume on a
                    // thread-pool thread. Any later code in a branch therefore cannot rely on
                    // being on the form's UI thread.
                    await SendToClientsAsync("*" + resultstring, con, false).ConfigureAwait(false);
                }
                else if (recvstr.StartsWith("$RISSERVER2 "))
                {
                    // Same shape as the $RISSERVER branch, but the sub-command goes to
                    // HandleRaceToolsRequest2Async instead.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    recvstr = recvstr.Replace("$RISSERVER2 ", "");
                    // The reply is again the handler's string with a "*" prefix, sent only to the
                    // requesting connection.
                    string resultstring = await HandleRaceToolsRequest2Async(recvstr).ConfigureAwait(false);
                    await SendToClientsAsync("*" + resultstring, con, false).ConfigureAwait(false);
                }
                else if (recvstr.StartsWith("$POST "))
                {
                    // After "$POST " is stripped, only the TireTypeStatus sub-command is
                    // recognised. Any other $POST payload falls out of this branch without a
                    // reply, and it does not reach the "not found" answer at the end either.
                    recvstr = recvstr.Replace("$POST ", "");
                    if (recvstr.StartsWith("TireTypeStatus "))
                    {
                        recvstr = recvstr.Replace("TireTypeStatus ", "");
                        // Fields are separated by the U+FFFD character, as the help text
                        // documents. The positions are: 0 car number, 1 lap number, 2 TireState
                        // name, 3 TireType name, 4 record id.
                        string[] strvalues = recvstr.Split('�');
                        // At least five fields are needed, and both the id (index 4) and the lap
                        // (index 1) must parse as uint after trimming. Any other input is dropped
                        // silently. For example, "12<sep>7<sep><state><sep><type>" has only four
                        // fields and posts nothing. A lap of "-1" also posts nothing, because it
                        // fails the uint parse.
                        if (strvalues.Count() > 4 && uint.TryParse(strvalues[4].Trim(), out uint tireid) && uint.TryParse(strvalues[1].Trim(), out uint lapno))
                        {
                            // The TryParse results are discarded. If a name does not parse, the
                            // out value is default(TireState), the enum's zero value, and that
                            // value is posted instead of the message being rejected. The same
                            // holds for TireType on the next line.
                            Enum.TryParse<TireState>(strvalues[2].Trim(), out TireState tirechangestate);
                            Enum.TryParse<TireType>(strvalues[3].Trim(), out TireType tirechangetype);

                            // RunId comes from the shared selectedRunId, not from the message. A
                            // post is therefore attached to whichever run is selected when it
                            // arrives. The same run id is used in the matching filter further
                            // down.
                            var newobject = new TireTypeStatus
                            {
                                Id = tireid,
                                RunId = selectedRunId,
                                CarNo = strvalues[0].Trim(),
                                LapNo = lapno,
                                TireChangeState = tirechangestate,
                                TireChangeType = tirechangetype,
                            };
                            // Before posting, the TireTypeStatus schema is looked up in the timing
                            // data set. If FindSchema returns null, a schema generated
                            // automatically from the type is registered, so the create or modify
                            // calls below have a schema to work with.
                            try
                            {
                                var result = _RISServer.FindSchema<TireTypeStatus>(TimingDataSet.Identifier);
                                if (result == null)
                                {
                                    _RISServer.Management.RegisterSchema<TireTypeStatus>(TimingDataSet.Identifier, SchemaGenerator.GenerateAutomaticSchema<TireTypeStatus>());
                                }
                            }
                            catch {
                                // A failure while looking up or registering the schema tells the
                                // sender to reconnect. Execution then continues, and the post
                                // below is still attempted.
                                Connection conE = GetConnection(e.ConnectionId, ipRISBridge);
                                await SendToClientsAsync("*ERROR - Please reconnect to RIS Server.", conE).ConfigureAwait(false);
                            }

                            // With no timing client data set there is nothing to compare against,
                            // so the post is skipped. The client gets no reply in that case.
                            if (TimingClientDataSet != null)
                            {
                                // This flag records any exception from the create and modify calls
                                // below. A single error reply is then sent after the try block,
                                // instead of from inside the catch.
                                int postError = 0;
                                try
                                {
                                    // If All returns null, no comparison is possible. The record
                                    // is created directly under a fresh GUID string id in
                                    // SelectedDataSet.
                                    if (TimingClientDataSet.All<TireTypeStatus>() == null)
                                    {
                                        string MyCustomId = Guid.NewGuid().ToString();
                                        await _RISServer.CreateCustomObjectAsync<TireTypeStatus>(MyCustomId, SelectedDataSet.Identifier, newobject);
                                    }
                                    else
                                    {

                                        // Lap number, car number and run id together act as the
                                        // key for an upsert. For example, a post for car "12", lap
                                        // 7 replaces whatever TireTypeStatus records already hold
                                        // car "12", lap 7 in the selected run.
                                        var customObjects = TimingClientDataSet.All<TireTypeStatus>().Where(x => x.Item2.LapNo == newobject.LapNo && x.Item2.CarNo == newobject.CarNo && x.Item2.RunId == selectedRunId);
                                        // No record with that key exists, so a new object is
                                        // created under a new GUID id.
                                        if (customObjects.Count() < 1)
                                        {
                                            string MyCustomId = Guid.NewGuid().ToString();
                                            await _RISServer.CreateCustomObjectAsync<TireTypeStatus>(MyCustomId, SelectedDataSet.Identifier, newobject);
                                        }
                                        else
                                        {
                                            // Every matching record is overwritten with the same
                                            // new values, addressed by its id in Item1. If
                                            // duplicates exist, they all end up identical rather
                                            // than being merged into one.
                                            foreach (var resultdata in customObjects) { await _RISServer.ModifyCustomObjectAsync(resultdata.Item1, SelectedDataSet.Identifier, newobject); }
                                        }
                                    }
                                }
                                catch
                                {
                                    postError = 1;
                                }
                                // One reconnect message is sent, however many of the create or
                                // modify calls failed.
                                if (postError == 1)
                                {
                                    Connection cone = GetConnection(e.ConnectionId, ipRISBridge);
                                    await SendToClientsAsync("*ERROR - Please reconnect to RIS Server.", cone).ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }
                else if (recvstr == "$HEARTBEAT")
                {
                    // The RIS status line is the label's current text, read straight from the
                    // control.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    await SendToClientsAsync("*RISStatus=" + labConnectionStatus.Text, con).ConfigureAwait(false);
                    // The count includes the requesting connection itself.
                    await SendToClientsAsync("*CONNECTIONS=" + ipRISBridge.Connections.Count, con).ConfigureAwait(false);
                    // Run if not null
                    if (TimingClientDataSet != null)
                    {
                        // Every Run object is sent without a run filter, each followed by the
                        // throttle delay. ToArray takes a snapshot, so Count and the loop see the
                        // same items.
                        var runs = TimingClientDataSet.All<Run>().ToArray();
                        if (runs != null && runs.Count() > 0)
                        {
                            foreach (var resultdata in runs)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            // "*RUN=EMPTY" means the timing data set exists but holds no runs. The
                            // next marker below covers the case where there is no timing data set
                            // at all.
                            await SendToClientsAsync("*RUN=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        await SendToClientsAsync("*TIMINGDATASET=EMPTY", con).ConfigureAwait(false);
                    }
                    // The selected and live run ids are always sent last, even when the timing
                    // data set is null. A client can therefore learn the current run ids from
                    // every heartbeat.
                    await SendToClientsAsync("*activeRunId=" + selectedRunId, con).ConfigureAwait(false);
                    await SendToClientsAsync("*liveRunId=" + liveRunId, con).ConfigureAwait(false);
                }
                else if (recvstr == "$CONFIGURATION")
                {
                    // $CONFIGURATION echoes the current values of the connection fields and
                    // checkboxes. Each value is read directly from a form control at the moment of
                    // the request.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    await SendToClientsAsync("*RISSERVER=" + edtRISServer.Text, con).ConfigureAwait(false);
                    await SendToClientsAsync("*RISPORT=" + edtRISPort.Text, con).ConfigureAwait(false);
                    await SendToClientsAsync("*RISUser=" + edtUser.Text, con).ConfigureAwait(false);
                    await SendToClientsAsync("*RISStatus=" + labConnectionStatus.Text, con).ConfigureAwait(false);
                    // Checkbox states come from bool.ToString, so they arrive as "True" or
                    // "False".
                    await SendToClientsAsync("*AUTOSERIES=" + ckAutoSelectSeries.Checked.ToString(), con).ConfigureAwait(false);
                    await SendToClientsAsync("*AUTOSUBSCRIBE=" + ckAutoSubscribe.Checked.ToString(), con).ConfigureAwait(false);
                    await SendToClientsAsync("*RISSERVER2=" + edtRISServer2.Text, con).ConfigureAwait(false);
                    await SendToClientsAsync("*RISPORT2=" + edtRISPort2.Text, con).ConfigureAwait(false);
                    await SendToClientsAsync("*RISStatus2=" + labConnectionStatus2.Text, con).ConfigureAwait(false);
                }
                else if (recvstr == "$STATS")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    await SendToClientsAsync("*CONNECTIONS=" + ipRISBridge.Connections.Count, con).ConfigureAwait(false);
                    // The three input counters are sent as one comma-separated value in the order
                    // create, modify, delete. For example, counters of 3, 10 and 0 produce
                    // "*INPUTSTATS=3,10,0".
                    await SendToClientsAsync("*INPUTSTATS=" + createcount + "," + modcount + "," + deletecount, con).ConfigureAwait(false);
                }
                else if (recvstr == "$DATASETS")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // LoadAvailableDataSets runs before _DataSets is read, so the reply reflects a
                    // reload rather than an earlier cached list. A null result after the reload is
                    // reported as EMPTY.
                    LoadAvailableDataSets();
                    if (_DataSets != null)
                    {
                        // The whole collection goes out as a single object message behind the
                        // "*DATASETS=" prefix.
                        await SendObjectToClientsAsync(_DataSets, "*DATASETS=", con).ConfigureAwait(false);
                    }
                    else
                    {
                        await SendToClientsAsync("*DATASETS=EMPTY", con).ConfigureAwait(false);
                    }
                }
                else if (recvstr == "$TIMINGDATASET")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The prefix names the data set by its code, for example
                        // "*TIMINGDATASET=<code>=", followed by the serialised client data set.
                        await SendObjectToClientsAsync(TimingClientDataSet, "*TIMINGDATASET=" + TimingDataSet.Code + "=", con).ConfigureAwait(false);
                    }
                    else
                    {
                        await SendToClientsAsync("*TIMINGDATASET=EMPTY", con).ConfigureAwait(false);
                    }
                }
                else if (recvstr == "$TRACKDATASET")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // Both the client data set and the data set descriptor must exist, because the
                    // reply prefix uses TrackDataSet.Code.
                    if (TrackClientDataSet != null && TrackDataSet != null)
                    {
                        await SendObjectToClientsAsync(TrackClientDataSet, "*TRACKDATASET=" + TrackDataSet.Code + "=", con).ConfigureAwait(false);
                    }
                    else
                    {
                        await SendToClientsAsync("*TRACKDATASET=EMPTY", con).ConfigureAwait(false);
                    }
                }
                else if (recvstr == "$OBJECTTYPES")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackDataSet != null)
                    {
                        // Type names are listed for each data set that is present, one line each
                        // in the form "Code.name", with the throttle delay after each line. The
                        // order is track, then telemetry, then timing.
                        string[] names = _RISServer.GetCustomObjectTypeNames(TrackDataSet.Identifier);
                        foreach (string name in names)
                        {
                            await SendToClientsAsync("*OBJECTTYPES=" + TrackDataSet.Code + "." + name, con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                        }
                    }
                    if (TelemetryDataSet != null)
                    {
                        string[] names = _RISServer.GetCustomObjectTypeNames(TelemetryDataSet.Identifier);
                        foreach (string name in names)
                        {
                            await SendToClientsAsync("*OBJECTTYPES=" + TelemetryDataSet.Code + "." + name, con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                        }
                    }
                    // The else below belongs only to this timing check. "*OBJECTTYPES=EMPTY" is
                    // sent whenever the timing data set is null, even if track or telemetry names
                    // were just listed. When timing is present, no end marker follows the list.
                    if (TimingDataSet != null)
                    {
                        string[] names = _RISServer.GetCustomObjectTypeNames(TimingDataSet.Identifier);
                        foreach (string name in names)
                        {
                            await SendToClientsAsync("*OBJECTTYPES=" + TimingDataSet.Code + "." + name, con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                        }
                    }
                    else
                    {
                        await SendToClientsAsync("*OBJECTTYPES=EMPTY", con).ConfigureAwait(false);
                    }
                }
                else if (recvstr == "$REFRESH COMPETITOR")
                {
                    // Only competitors of the selected run are sent. When the timing client data
                    // set is null, this command produces no reply at all; the same is true for the
                    // other timing refresh commands below.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The ToArray snapshot keeps the count in the trailer line equal to the
                        // number of objects actually iterated.
                        var resultsData = TimingClientDataSet.All<Competitor>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            // The "#Comment" trailer tells the client how many objects preceded
                            // it. A client can use it to confirm the stream is complete.
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Competitors sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*COMPETITOR=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH COMPETITOR ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The ALL variant drops the run filter and sends competitors from every
                        // run in the timing data set.
                        var resultsData = TimingClientDataSet.All<Competitor>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Competitors sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*COMPETITOR=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH DRIVER")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Drivers carry no run filter, so this command has no separate ALL form.
                        var resultsData = TimingClientDataSet.All<Driver>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Drivers sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*DRIVER=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH ENGINEMILEAGE")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Engine mileage is sent unfiltered and, unlike drivers, without a
                        // trailing count comment. A client only sees the objects, or the EMPTY
                        // marker.
                        var resultsData = TimingClientDataSet.All<EngineMileage>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*ENGINEMILEAGE=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH ENTRANT")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Entrants are unfiltered and are followed by a count trailer.
                        var resultsData = TimingClientDataSet.All<Entrant>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Entrants sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*ENTRANT=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH EVENT")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Events are unfiltered and have no count trailer.
                        var resultsData = TimingClientDataSet.All<Event>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*EVENT=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH FLAG")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Flags are limited to the selected run. "$REFRESH FLAG ALL" below sends
                        // flags from every run.
                        var resultsData = TimingClientDataSet.All<Flag>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Flags sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*FLAG=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH FLAG ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        var resultsData = TimingClientDataSet.All<Flag>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Flags sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*FLAG=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH LAP ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Laps for all runs are sent with a "Sending N" header before and an "N
                        // sent" trailer after. This lets a client size or track a large transfer.
                        var resultsData = TimingClientDataSet.All<Lap>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Laps.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Laps sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*LAP=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr.StartsWith("$REFRESH LAP "))
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The argument is the text after the prefix. When it contains a comma, it
                        // is split into a car number and a lap number.
                        string CarNo = recvstr.Replace("$REFRESH LAP ", "");
                        uint LapNo = 0;
                        if (CarNo.Contains(","))
                        {
                            string[] vals = CarNo.Split(',');
                            CarNo = vals[0].Trim();
                            // A lap value that does not parse leaves LapNo at 0. The filter then
                            // looks for LapCount 0 rather than rejecting the request. For example,
                            // "$REFRESH LAP 7,3" gives car "7" and lap 3, while "$REFRESH LAP 7,x"
                            // gives car "7" and lap 0.
                            uint.TryParse(vals[1].Trim(), out LapNo);
                            // Only laps of the selected run that match both the car and the lap
                            // count are sent. Car numbers are compared as exact, case-sensitive
                            // strings.
                            var resultsData = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo && x.Item2.LapCount == LapNo).ToArray();
                            if (resultsData != null && resultsData.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Laps.", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultsData)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Laps sent.", con).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendToClientsAsync("*LAP=EMPTY", con).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // With no comma, the whole argument is taken as the car number, and
                            // every lap of that car in the selected run is sent.
                            var resultsData = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo).ToArray();
                            if (resultsData != null && resultsData.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Laps.", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultsData)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Laps sent.", con).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendToClientsAsync("*LAP=EMPTY", con).ConfigureAwait(false);
                            }
                        }

                    }
                }
                else if (recvstr == "$REFRESH LAP")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The bare command sends the selected run's laps. It can only be reached
                        // with nothing after "LAP", because any argument would have been caught by
                        // the branches above.
                        var resultsData = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Laps.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Laps sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*LAP=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH LINECROSSING ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The connection's Timeout is set to 0 before a potentially long stream.
                        // The setting stays on this connection after the command finishes.
                        con.Timeout = 0;
                        var resultsData = TimingClientDataSet.All<LineCrossing>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " LineCrossings.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            // Each send is attempted on its own. A failure is swallowed,
                            // SendObjectToClientsAsync is called with a null object and the
                            // "Error" prefix, and the loop moves on to the next crossing. The
                            // closing count still reports the full array length, not the number of
                            // successful sends.
                            foreach (var resultdata in resultsData)
                            {
                                int sendError = 0;
                                try
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                catch
                                {
                                    sendError = 1;
                                }
                                if (sendError == 1)
                                {
                                    await SendObjectToClientsAsync(null, "Error", con).ConfigureAwait(false);
                                }
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " LineCrossings sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*LINECROSSING=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH LINECROSSING")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        con.Timeout = 0;
                        // Same as the ALL variant but limited to the selected run. It is tested
                        // before the prefix form below, so the bare command never reaches the
                        // car-filtered branch.
                        var resultsData = TimingClientDataSet.All<LineCrossing>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " LineCrossings.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                int sendError = 0;
                                try
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                catch
                                {
                                    sendError = 1;
                                }
                                if (sendError == 1)
                                {
                                    await SendObjectToClientsAsync(null, "Error", con).ConfigureAwait(false);
                                }
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " LineCrossings sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*LINECROSSING=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr.StartsWith("$REFRESH LINECROSSING "))
                {
                    // Everything after the prefix is taken as the car number. For example,
                    // "$REFRESH LINECROSSING 12" filters on car "12". The text is compared
                    // exactly, so "012" would not match "12".
                    string CarNo = recvstr.Replace("$REFRESH LINECROSSING ", "");
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        con.Timeout = 0;
                        // Crossings are filtered by both the selected run and the car. The
                        // per-send error handling is the same as in the other line-crossing
                        // branches.
                        var resultsData = TimingClientDataSet.All<LineCrossing>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " LineCrossings.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                int sendError = 0;
                                try
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                catch
                                {
                                    sendError = 1;
                                }
                                if (sendError == 1)
                                {
                                    await SendObjectToClientsAsync(null, "Error", con).ConfigureAwait(false);
                                }
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " LinCrossings sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*LINECROSSING=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr.StartsWith("$REFRESH LOOPCROSSING "))
                {
                    int LoopId = 0;
                    // The loop id must parse as an int. If it does not, this command sends no
                    // reply at all.
                    if (int.TryParse(recvstr.Replace("$REFRESH LOOPCROSSING ", ""), out LoopId))
                    {
                        Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                        if (TimingClientDataSet != null)
                        {
                            con.Timeout = 0;
                            // Matching is done on the LoopId property of LineCrossing records
                            // within the selected run. Despite the command name, no separate
                            // loop-crossing type is read.
                            var resultsData = TimingClientDataSet.All<LineCrossing>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.LoopId == LoopId).ToArray();
                            if (resultsData != null && resultsData.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " LineCrossings.", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultsData)
                                {
                                    int sendError = 0;
                                    try
                                    {
                                        await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                        await Task.Delay(sleeptime);
                                    }
                                    catch
                                    {
                                        sendError = 1;
                                    }
                                    if (sendError == 1)
                                    {
                                        await SendObjectToClientsAsync(null, "Error", con).ConfigureAwait(false);
                                    }
                                }
                                await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " LinCrossings sent.", con).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendToClientsAsync("*LINECROSSING=EMPTY", con).ConfigureAwait(false);
                            }
                        }
                    }
                }
                else if (recvstr == "$REFRESH PITSTOP")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Pit stops are limited to the selected run. "$REFRESH PITSTOP ALL" below
                        // sends pit stops from every run.
                        var resultsData = TimingClientDataSet.All<PitStop>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Pitstops.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Pitstops sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*PITSTOP=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH RACEPASS")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Race passes are limited to the selected run and have no ALL variant.
                        var resultsData = TimingClientDataSet.All<RacePass>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " RacePass.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " RacePass sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*RACEPASS=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH RESULTS ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Results from every run are sent. myresultscount is counted separately
                        // from the array length.
                        var resultsData = TimingClientDataSet.All<Results>().ToArray();
                        int myresultscount = 0;
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Results.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                // The counter only grows after a send completes. If a send throws,
                                // the exception leaves the handler before the trailer is sent, so
                                // the trailer never reports a partial count.
                                myresultscount = myresultscount + 1;
                                await Task.Delay(sleeptime);
                            }
                            // The extra delay after the trailer is unique to this branch.
                            await SendToClientsAsync("#Comment " + myresultscount.ToString() + " Results sent.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                        }
                        else
                        {
                            await SendToClientsAsync("*RESULTS=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH PITSTOP ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Pit stops from every run, with the same header and trailer format as the
                        // run-filtered variant.
                        var resultsData = TimingClientDataSet.All<PitStop>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " PitStops.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " PitStops sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*PITSTOP=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH RESULTS")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Results are limited to the selected run, with a header and a trailer.
                        var resultsData = TimingClientDataSet.All<Results>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Results.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Results sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*RESULTS=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH RUN")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // This repeats the run-sending part of $HEARTBEAT without the status
                        // lines.
                        var runs = TimingClientDataSet.All<Run>().ToArray();
                        if (runs != null && runs.Count() > 0)
                        {
                            foreach (var resultdata in runs)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*RUN=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH SECTIONTIME")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Section times are limited to the selected run. The ALL variant below
                        // removes the filter.
                        var resultsData = TimingClientDataSet.All<SectionTime>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " SectionTimes.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " SectionTimes sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*SECTIONTIME=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH SECTIONTIME ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        var resultsData = TimingClientDataSet.All<SectionTime>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " SectionTimes.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " SectionTimes sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*SECTIONTIME=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr.StartsWith("$REFRESH SECTIONTIME "))
                {
                    // The argument is split at the first space into a car number and an optional
                    // lap number, both kept as strings. For example, "12 5" gives car "12" and lap
                    // "5"; "12" alone gives car "12" and an empty lap.
                    recvstr = recvstr.Replace("$REFRESH SECTIONTIME ", "");
                    string CarNo = "";
                    string LapNo = "";
                    if (recvstr.Contains(" "))
                    {
                        CarNo = recvstr.Substring(0, recvstr.IndexOf(" ")).Trim();
                        LapNo = recvstr.Substring(recvstr.IndexOf(" ") + 1).Trim();
                    }
                    else
                    {
                        CarNo = recvstr.Trim();
                    }

                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // An empty lap means every section time of the car in the selected run is
                        // sent.
                        if (LapNo == "")
                        {
                            var resultsData = TimingClientDataSet.All<SectionTime>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo).ToArray();
                            if (resultsData != null && resultsData.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " SectionTimes.", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultsData)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " SectionTimes sent.", con).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendToClientsAsync("*SECTIONTIME=EMPTY", con).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            // The lap is compared as text against LapCount.ToString(). "5" matches
                            // a LapCount of 5, but "05" or "5.0" match nothing and produce the
                            // EMPTY marker.
                            var resultsData = TimingClientDataSet.All<SectionTime>().Where(x => x.Item2.RunId == selectedRunId && x.Item2.CarNo == CarNo && x.Item2.LapCount.ToString() == LapNo).ToArray();
                            if (resultsData != null && resultsData.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " SectionTimes.", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultsData)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " SectionTimes sent.", con).ConfigureAwait(false);
                            }
                            else
                            {
                                await SendToClientsAsync("*SECTIONTIME=EMPTY", con).ConfigureAwait(false);
                            }
                        }
                    }
                }
                else if (recvstr == "$REFRESH TEAM")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Teams are sent without a run filter and without a count trailer.
                        var resultsData = TimingClientDataSet.All<Team>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*TEAM=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH TIRETYPESTATUS")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Tire type statuses are limited to the selected run, which is the run
                        // assigned to records posted through $POST above.
                        var resultsData = TimingClientDataSet.All<TireTypeStatus>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*TIRETYPESTATUS=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH TIRETYPESTATUS ALL")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // The ALL variant sends tire type statuses from every run.
                        var resultsData = TimingClientDataSet.All<TireTypeStatus>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*TIRETYPESTATUS=EMPTY", con).ConfigureAwait(false);
                        }
                    }

                }
                else if (recvstr == "$REFRESH MESSAGE")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TimingClientDataSet != null)
                    {
                        // Message here resolves through the using alias to RentaVex.Types.Message,
                        // not the Windows Forms type. Only messages of the selected run are sent.
                        var resultsData = TimingClientDataSet.All<Message>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Messages.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Messages sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*MESSAGE=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH LOOP")
                {
                    // Loops, like the other track-side types below, are read from the track client
                    // data set. These branches are skipped without a reply when the track client
                    // data set is null.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        var resultsData = TrackClientDataSet.All<Loop>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*LOOP=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH SECTION")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Sections come from the track client data set and are sent without any
                        // run filter.
                        var resultsData = TrackClientDataSet.All<Section>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*SECTION=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH SEGMENT")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Segments come from the track client data set and are sent without any
                        // run filter.
                        var resultsData = TrackClientDataSet.All<Segment>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*SEGMENT=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH SEQUENCE")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Sequences come from the track client data set and are sent without any
                        // run filter.
                        var resultsData = TrackClientDataSet.All<Sequence>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*SEQUENCE=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH SERIES")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Series come from the track client data set rather than the timing one.
                        var resultsData = TrackClientDataSet.All<Series>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*SERIES=EMPTY", con).ConfigureAwait(false);
                        }

                    }
                }
                else if (recvstr == "$REFRESH TRACK")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Tracks come from the track client data set and are sent without any run
                        // filter.
                        var resultsData = TrackClientDataSet.All<Track>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*TRACK=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH TRACKINDEX")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Track index records come from the track client data set and are sent
                        // without any run filter.
                        var resultsData = TrackClientDataSet.All<TrackIndex>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*TRACKINDEX=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH TRACKSOLUTION")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Track solution records come from the track client data set and are sent
                        // without any run filter.
                        var resultsData = TrackClientDataSet.All<TrackSolution>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*TRACKSOLUTION=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH TRACKTEMPERATURE")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Track temperatures come from the track client data set and are sent
                        // without any run filter.
                        var resultsData = TrackClientDataSet.All<TrackTemperature>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*TRACKTEMPERATURE=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH WEATHER")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Weather is the only track-side refresh with a count header and trailer.
                        var resultsData = TrackClientDataSet.All<Weather>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Weather.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Weather sent.", con).ConfigureAwait(false);
                        }
                        else
                        {
                            await SendToClientsAsync("*WEATHER=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH TEAMTIRE")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // Team tire data comes from the team client data set: first TPMS records, then
                    // Tire records. If that data set is null, no reply is sent.
                    if (TeamClientDataSet != null)
                    {
                        var resultsData = TeamClientDataSet.All<TPMS>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        else
                        {
                            // An empty TPMS collection is reported as a "#Comment" line rather
                            // than an "=EMPTY" marker, and the Tire part still runs afterwards.
                            await SendToClientsAsync("#Comment No TPMS data", con).ConfigureAwait(false);
                        }
                        var resultsData2 = TeamClientDataSet.All<Tire>().ToArray();
                        if (resultsData2 != null && resultsData2.Count() > 0)
                        {
                            // Tire records are sent back to back, with no throttle delay between
                            // them.
                            foreach (var resultdata in resultsData2)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("#Comment No Tire data.", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH HEARTBEAT")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    if (TrackClientDataSet != null)
                    {
                        // Heartbeat objects come from the track client data set. Here the delay
                        // comes before each send instead of after it.
                        var resultsData = TrackClientDataSet.All<HeartBeat>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await Task.Delay(sleeptime);
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                            }
                        }
                        else
                        {
                            await SendToClientsAsync("*HEARTBEAT=EMPTY", con).ConfigureAwait(false);
                        }
                    }
                }
                else if (recvstr == "$REFRESH TRACKINFO")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // The header goes out before any data set check. A client receives it even
                    // when neither data set exists and nothing else follows.
                    await SendToClientsAsync("#Comment Sending Track Info.", con).ConfigureAwait(false);
                    //Event with track name, track length, track direction is sent by TIMING dataset.
                    if (TimingClientDataSet != null)
                    {
                        var resultsData = TimingClientDataSet.All<Event>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                    }
                    if (TrackClientDataSet != null)
                    {
                        // Track objects are sent in a fixed order: Loop, Section, Segment,
                        // Sequence, Series, Track, TrackIndex, TrackSolution. A type with no
                        // records is skipped without any marker.
                        var resultLoop = TrackClientDataSet.All<Loop>().ToArray();
                        if (resultLoop != null && resultLoop.Count() > 0)
                        {
                            foreach (var resultdata in resultLoop)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSection = TrackClientDataSet.All<Section>().ToArray();
                        if (resultSection != null && resultSection.Count() > 0)
                        {
                            foreach (var resultdata in resultSection)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSegment = TrackClientDataSet.All<Segment>().ToArray();
                        if (resultSegment != null && resultSegment.Count() > 0)
                        {
                            foreach (var resultdata in resultSegment)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSequence = TrackClientDataSet.All<Sequence>().ToArray();
                        if (resultSequence != null && resultSequence.Count() > 0)
                        {
                            foreach (var resultdata in resultSequence)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSeries = TrackClientDataSet.All<Series>().ToArray();
                        if (resultSeries != null && resultSeries.Count() > 0)
                        {
                            foreach (var resultdata in resultSeries)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultTrack = TrackClientDataSet.All<Track>().ToArray();
                        if (resultTrack != null && resultTrack.Count() > 0)
                        {
                            foreach (var resultdata in resultTrack)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultTrackIndex = TrackClientDataSet.All<TrackIndex>().ToArray();
                        if (resultTrackIndex != null && resultTrackIndex.Count() > 0)
                        {
                            foreach (var resultdata in resultTrackIndex)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultTrackSolution = TrackClientDataSet.All<TrackSolution>().ToArray();
                        if (resultTrackSolution != null && resultTrackSolution.Count() > 0)
                        {
                            foreach (var resultdata in resultTrackSolution)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        // The completion comment is sent before the track temperatures.
                        // Temperature objects therefore arrive after "TrackInfo Complete", and
                        // nothing signals their end.
                        await SendToClientsAsync("#Comment TrackInfo Complete.", con).ConfigureAwait(false);
                        var resultTrackTemperature = TrackClientDataSet.All<TrackTemperature>().ToArray();
                        if (resultTrackTemperature != null && resultTrackTemperature.Count() > 0)
                        {
                            foreach (var resultdata in resultTrackTemperature)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                    }
                }
                else if (recvstr == "$REFRESH CURRENT")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // $REFRESH CURRENT sends the same event and track sequence as TRACKINFO, then
                    // a second pass of timing data. Line crossings and section times are not
                    // included.
                    await SendToClientsAsync("#Comment Sending all data.", con).ConfigureAwait(false);
                    //Event with track name, track length, track direction is sent by TIMING dataset.
                    if (TimingClientDataSet != null)
                    {
                        var resultsData = TimingClientDataSet.All<Event>().ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                    }
                    if (TrackClientDataSet != null)
                    {
                        var resultLoop = TrackClientDataSet.All<Loop>().ToArray();
                        if (resultLoop != null && resultLoop.Count() > 0)
                        {
                            foreach (var resultdata in resultLoop)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSection = TrackClientDataSet.All<Section>().ToArray();
                        if (resultSection != null && resultSection.Count() > 0)
                        {
                            foreach (var resultdata in resultSection)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSegment = TrackClientDataSet.All<Segment>().ToArray();
                        if (resultSegment != null && resultSegment.Count() > 0)
                        {
                            foreach (var resultdata in resultSegment)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSequence = TrackClientDataSet.All<Sequence>().ToArray();
                        if (resultSequence != null && resultSequence.Count() > 0)
                        {
                            foreach (var resultdata in resultSequence)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultSeries = TrackClientDataSet.All<Series>().ToArray();
                        if (resultSeries != null && resultSeries.Count() > 0)
                        {
                            foreach (var resultdata in resultSeries)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultTrack = TrackClientDataSet.All<Track>().ToArray();
                        if (resultTrack != null && resultTrack.Count() > 0)
                        {
                            foreach (var resultdata in resultTrack)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultTrackIndex = TrackClientDataSet.All<TrackIndex>().ToArray();
                        if (resultTrackIndex != null && resultTrackIndex.Count() > 0)
                        {
                            foreach (var resultdata in resultTrackIndex)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultTrackSolution = TrackClientDataSet.All<TrackSolution>().ToArray();
                        if (resultTrackSolution != null && resultTrackSolution.Count() > 0)
                        {
                            foreach (var resultdata in resultTrackSolution)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        await SendToClientsAsync("#Comment TrackInfo Complete.", con).ConfigureAwait(false);
                        var resultTrackTemperature = TrackClientDataSet.All<TrackTemperature>().ToArray();
                        if (resultTrackTemperature != null && resultTrackTemperature.Count() > 0)
                        {
                            foreach (var resultdata in resultTrackTemperature)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                    }
                    if (TimingClientDataSet != null)
                    {
                        // Run, Team, Driver, Entrant and EngineMileage are sent unfiltered.
                        // Competitor, Flag, Results, Lap and TireTypeStatus are limited to the
                        // selected run.
                        var runs = TimingClientDataSet.All<Run>().ToArray();
                        if (runs != null && runs.Count() > 0)
                        {
                            foreach (var resultdata in runs)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultTeams = TimingClientDataSet.All<Team>().ToArray();
                        if (resultTeams != null && resultTeams.Count() > 0)
                        {
                            foreach (var resultdata in resultTeams)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultDrivers = TimingClientDataSet.All<Driver>().ToArray();
                        if (resultDrivers != null && resultDrivers.Count() > 0)
                        {
                            foreach (var resultdata in resultDrivers)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultEntrants = TimingClientDataSet.All<Entrant>().ToArray();
                        if (resultEntrants != null && resultEntrants.Count() > 0)
                        {
                            foreach (var resultdata in resultEntrants)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultCompetitor = TimingClientDataSet.All<Competitor>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultCompetitor != null && resultCompetitor.Count() > 0)
                        {
                            foreach (var resultdata in resultCompetitor)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultEngineMileage = TimingClientDataSet.All<EngineMileage>().ToArray();
                        if (resultEngineMileage != null && resultEngineMileage.Count() > 0)
                        {
                            foreach (var resultdata in resultEngineMileage)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                        }
                        var resultFlag = TimingClientDataSet.All<Flag>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultFlag != null && resultFlag.Count() > 0)
                        {
                            foreach (var resultdata in resultFlag)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }

                        }
                        // In this sequence, only results and laps get a "Sending" header and a
                        // "sent" trailer.
                        var resultResults = TimingClientDataSet.All<Results>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultResults != null && resultResults.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultResults.Count().ToString() + " Results.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultResults)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultResults.Count().ToString() + " Results sent.", con).ConfigureAwait(false);
                        }
                        var resultsData = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultsData != null && resultsData.Count() > 0)
                        {
                            await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Laps.", con).ConfigureAwait(false);
                            await Task.Delay(sleeptime);
                            foreach (var resultdata in resultsData)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con);
                                await Task.Delay(sleeptime);
                            }
                            await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Laps sent.", con).ConfigureAwait(false);
                        }
                        // Tire type statuses are the last objects sent. No closing comment marks
                        // the end of the whole refresh.
                        var resultTireTypeStatus = TimingClientDataSet.All<TireTypeStatus>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                        if (resultTireTypeStatus != null && resultTireTypeStatus.Count() > 0)
                        {
                            foreach (var resultdata in resultTireTypeStatus)
                            {
                                await SendObjectToClientsAsync(resultdata.Item2, "*", con);
                                await Task.Delay(sleeptime);
                            }
                        }
                    }
                }
                else if (recvstr == "$REFRESH")
                {
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // Every send in this branch passes true as the third argument, unlike most
                    // other commands, which use the default.
                    await SendToClientsAsync("#Comment Sending all data.", con, true).ConfigureAwait(false);
                    //Event with track name, track length, track direction is sent by TIMING dataset.

                    int refreshError = 0;
                    // The exception is kept so that the error reply and ExceptionHandler.Handle
                    // run after the try block. Any exception ends the remaining sends at that
                    // point.
                    Exception refreshException = null;
                    try
                    {
                        // The first part matches $REFRESH CURRENT: the event, then track objects
                        // in the same fixed order.
                        if (TimingClientDataSet != null)
                        {
                            var resultsData = TimingClientDataSet.All<Event>().ToArray();
                            if (resultsData != null && resultsData.Count() > 0)
                            {
                                foreach (var resultdata in resultsData)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                        }
                        if (TrackClientDataSet != null)
                        {
                            var resultLoop = TrackClientDataSet.All<Loop>().ToArray();
                            if (resultLoop != null && resultLoop.Count() > 0)
                            {
                                foreach (var resultdata in resultLoop)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultSection = TrackClientDataSet.All<Section>().ToArray();
                            if (resultSection != null && resultSection.Count() > 0)
                            {
                                foreach (var resultdata in resultSection)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultSegment = TrackClientDataSet.All<Segment>().ToArray();
                            if (resultSegment != null && resultSegment.Count() > 0)
                            {
                                foreach (var resultdata in resultSegment)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultSequence = TrackClientDataSet.All<Sequence>().ToArray();
                            if (resultSequence != null && resultSequence.Count() > 0)
                            {
                                foreach (var resultdata in resultSequence)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultSeries = TrackClientDataSet.All<Series>().ToArray();
                            if (resultSeries != null && resultSeries.Count() > 0)
                            {
                                foreach (var resultdata in resultSeries)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultTrack = TrackClientDataSet.All<Track>().ToArray();
                            if (resultTrack != null && resultTrack.Count() > 0)
                            {
                                foreach (var resultdata in resultTrack)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultTrackIndex = TrackClientDataSet.All<TrackIndex>().ToArray();
                            if (resultTrackIndex != null && resultTrackIndex.Count() > 0)
                            {
                                foreach (var resultdata in resultTrackIndex)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultTrackSolution = TrackClientDataSet.All<TrackSolution>().ToArray();
                            if (resultTrackSolution != null && resultTrackSolution.Count() > 0)
                            {
                                foreach (var resultdata in resultTrackSolution)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            // As in TRACKINFO, the "TrackInfo Complete" comment comes before the
                            // track temperatures.
                            await SendToClientsAsync("#Comment TrackInfo Complete.", con, true).ConfigureAwait(false);
                            var resultTrackTemperature = TrackClientDataSet.All<TrackTemperature>().ToArray();
                            if (resultTrackTemperature != null && resultTrackTemperature.Count() > 0)
                            {
                                foreach (var resultdata in resultTrackTemperature)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                        }
                        // The timing pass matches $REFRESH CURRENT and then adds section times and
                        // line crossings of the selected run at the end.
                        if (TimingClientDataSet != null)
                        {
                            var runs = TimingClientDataSet.All<Run>().ToArray();
                            if (runs != null && runs.Count() > 0)
                            {
                                foreach (var resultdata in runs)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultTeams = TimingClientDataSet.All<Team>().ToArray();
                            if (resultTeams != null && resultTeams.Count() > 0)
                            {
                                foreach (var resultdata in resultTeams)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultDrivers = TimingClientDataSet.All<Driver>().ToArray();
                            if (resultDrivers != null && resultDrivers.Count() > 0)
                            {
                                foreach (var resultdata in resultDrivers)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultEntrants = TimingClientDataSet.All<Entrant>().ToArray();
                            if (resultEntrants != null && resultEntrants.Count() > 0)
                            {
                                foreach (var resultdata in resultEntrants)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }

                            // Competitors, flags, results, laps, tire type statuses, section times
                            // and line crossings are limited to the selected run. The other timing
                            // types are sent whole.
                            var resultCompetitor = TimingClientDataSet.All<Competitor>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                            if (resultCompetitor != null && resultCompetitor.Count() > 0)
                            {
                                foreach (var resultdata in resultCompetitor)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultEngineMileage = TimingClientDataSet.All<EngineMileage>().ToArray();
                            if (resultEngineMileage != null && resultEngineMileage.Count() > 0)
                            {
                                foreach (var resultdata in resultEngineMileage)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            var resultFlag = TimingClientDataSet.All<Flag>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                            if (resultFlag != null && resultFlag.Count() > 0)
                            {
                                foreach (var resultdata in resultFlag)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }

                            }
                            var resultResults = TimingClientDataSet.All<Results>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                            if (resultResults != null && resultResults.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultResults.Count().ToString() + " Results.", con, true).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultResults)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true).ConfigureAwait(false);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultResults.Count().ToString() + " Results sent.", con, true).ConfigureAwait(false);
                            }
                            var resultsData = TimingClientDataSet.All<Lap>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                            if (resultsData != null && resultsData.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultsData.Count().ToString() + " Laps.", con, true).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultsData)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultsData.Count().ToString() + " Laps sent.", con, true).ConfigureAwait(false);
                            }
                            var resultTireTypeStatus = TimingClientDataSet.All<TireTypeStatus>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                            if (resultTireTypeStatus != null && resultTireTypeStatus.Count() > 0)
                            {
                                foreach (var resultdata in resultTireTypeStatus)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true);
                                    await Task.Delay(sleeptime);
                                }
                            }
                            // Section times are only sent by the full $REFRESH, not by CURRENT.
                            // They come with their own header and trailer.
                            var resultSectionTime = TimingClientDataSet.All<SectionTime>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                            if (resultSectionTime != null && resultSectionTime.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultSectionTime.Count().ToString() + " SectionTimes.", con, true).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultSectionTime)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultSectionTime.Count().ToString() + " SectionTimes sent.", con, true).ConfigureAwait(false);
                            }
                            // Line crossings are sent last, with a header and trailer. Unlike the
                            // LINECROSSING branches, a failed send here is not caught per item; it
                            // aborts the whole refresh.
                            var resultLineCrossing = TimingClientDataSet.All<LineCrossing>().Where(x => x.Item2.RunId == selectedRunId).ToArray();
                            if (resultLineCrossing != null && resultLineCrossing.Count() > 0)
                            {
                                await SendToClientsAsync("#Comment Sending " + resultLineCrossing.Count().ToString() + " LineCrossings.", con, true).ConfigureAwait(false);
                                await Task.Delay(sleeptime);
                                foreach (var resultdata in resultLineCrossing)
                                {
                                    await SendObjectToClientsAsync(resultdata.Item2, "*", con, true);
                                    await Task.Delay(sleeptime);
                                }
                                await SendToClientsAsync("#Comment " + resultLineCrossing.Count().ToString() + " LineCrossings sent.", con, true).ConfigureAwait(false);
                            }
                            // "REFRESH COMPLETE" is sent only when the timing data set exists and
                            // nothing threw. With only a track data set, the client never receives
                            // it.
                            await SendToClientsAsync("#Comment REFRESH COMPLETE.", con, true).ConfigureAwait(false);
                        }
                    }
                    catch (Exception ex)
                    {
                        refreshException = ex;
                        refreshError = 1;
                    }
                    if (refreshError == 1)
                    {
                        // The client gets the exception's message, sent without the third
                        // argument. The exception itself is also handed to
                        // ExceptionHandler.Handle.
                        await SendToClientsAsync("*ERROR - $REFRESH incomplete: " + refreshException.Message, con).ConfigureAwait(false);
                        ExceptionHandler.Handle(refreshException);
                    }
                }
                else if (recvstr == "$SHOW")
                {
                    // Sets the showform field only. No reply is sent.
                    showform = true;
                }
                else if (recvstr == "$HIDE")
                {
                    // Clears showform. No reply is sent.
                    showform = false;
                }

                else if (recvstr == "$DISCONNECT")
                {
                    // Automatic connection is disabled before the RIS connection state is acted on
                    // below.
                    risConnection.SetDisableConnection(true);
                    // The button text is changed through _syncContext.Post because a Windows Forms
                    // control must be updated on its own thread. Post does not wait, so the label
                    // may change after the code below has already run.
                    _syncContext.Post((_) =>
                    {
                        // Call UI-related code here
                        btnConnectRIS.Text = "Connect";
                    }, null);
                    // What follows depends on the state. If Disconnected, ConnectToRIS is called
                    // with this sender and null event args. If Streaming, Disconnect is called. In
                    // any other state nothing more is done.
                    if (_RISServer.ConnectionState == RisConnectionState.Disconnected) { ConnectToRIS(sender, null); }
                    else if (_RISServer.ConnectionState == RisConnectionState.Streaming) { _RISServer.Disconnect(); }
                }
                else if (recvstr == "$CONNECT")
                {
                    // Re-enables automatic connection. In the StoppedStreaming state, nothing else
                    // happens.
                    risConnection.SetDisableConnection(false);
                    if (_RISServer.ConnectionState != RisConnectionState.StoppedStreaming)
                    {
                        // The button text is read directly from the control here. If it shows
                        // "RETRY", it is reset to "Connect" through the synchronisation context.
                        if (btnConnectRIS.Text == "RETRY")
                        {
                            _syncContext.Post((_) =>
                            {
                                // Call UI-related code here
                                btnConnectRIS.Text = "Connect";
                            }, null);
                        }
                        // ConnectToRIS is called with the original sender and null event args, the
                        // same way the $DISCONNECT branch calls it.
                        ConnectToRIS(sender, null);
                    }
                }
                else if (recvstr == "$QUIT")
                {
                    risConnection.SetDisableConnection(true);
                    // Connection is disabled first, then the application is asked to exit. No
                    // reply is sent to the client.
                    Application.Exit();
                }
                else if (recvstr == "$RESETUI")
                {
                    // Sets the resetui field only. No reply is sent.
                    resetui = true;
                }

                else if (recvstr == "?")
                {
                    // The help is one literal string, so adding or renaming a command means
                    // editing this text as well. Lines end with "\n\r", in that order.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    await SendToClientsAsync("Help: \n\r"
                        + "-- General --\n\r"
                        + "? - show this help\n\r"
                        + "$SHOW - show interface\n\r"
                        + "$HIDE - hide interface\n\r"
                        + "$RESETUI - reset UI window to top left\n\r"
                        + "$CONNECT - connect to RIS server (alias for $RISSERVER CONNECT)\n\r"
                        + "$DISCONNECT - disconnect from RIS server (alias for $RISSERVER DISCONNECT)\n\r"
                        + "$QUIT - close the application\n\r"
                        + "$SLEEPTIME - report the current inter-send throttle delay (ms)\n\r"
                        + "$SLEEPTIME <ms> - set the inter-send throttle delay\n\r"
                        + "$TESTTHROUGHPUT - measure send throughput to connected clients\n\r"
                        + "\n\r"
                        + "-- Status / info --\n\r"
                        + "$CONFIGURATION - report RIS server/user/status and auto-select/subscribe flags\n\r"
                        + "$STATS - report connection count and create/modify/delete input counts\n\r"
                        + "$DATASETS - list available RIS DataSets\n\r"
                        + "$TIMINGDATASET - report the currently selected timing DataSet\n\r"
                        + "$TRACKDATASET - report the currently selected track DataSet\n\r"
                        + "$OBJECTTYPES - list object types available in the selected DataSet\n\r"
                        + "\n\r"
                        + "-- RIS server control ($RISSERVER <subcommand>) --\n\r"
                        + "$RISSERVER SERVER <address> - set the RIS server address\n\r"
                        + "$RISSERVER PORT <port> - set the RIS server port\n\r"
                        + "$RISSERVER USER <user> - set the RIS user\n\r"
                        + "$RISSERVER PASSWORD <password> - set the RIS password\n\r"
                        + "$RISSERVER CONNECT - connect to the RIS server\n\r"
                        + "$RISSERVER DISCONNECT - disconnect from the RIS server\n\r"
                        + "$RISSERVER DATASET <id> (or DATASET=<id>) - select the active DataSet\n\r"
                        + "$RISSERVER AUTOSUBSCRIBE [True|False] - toggle auto-subscribe on connect\n\r"
                        + "$RISSERVER AUTOSERIES [True|False] - toggle auto-select series\n\r"
                        + "$RISSERVER RUNID <id> - set the active run id\n\r"
                        + "$RISSERVER SUBSCRIBE <TYPE> - subscribe to a data type. TYPE = RESULTS, FLAG, DRIVER,\n\r"
                        + "    COMPETITOR, ENGINEMILEAGE, ENTRANT, LAP, LINECROSSING, PITSTOP, RACEPASS, RUN,\n\r"
                        + "    SECTIONTIME, TEAM, EVENT, TIRETYPESTATUS, MESSAGE, HEARTBEAT (or HEARTBEAT+/-),\n\r"
                        + "    LOOP, SECTION, SEGMENT, SEQUENCE, SERIES, TRACKINDEX, TRACKSOLUTION,\n\r"
                        + "    TRACKTEMPERATURE, WEATHER, TEAMTIRE, TRACK, TIMING, TIRECHOICE, BASETELEMETRY,\n\r"
                        + "    LOCATIONTELEMETRY, TIRETELEMETRY, EXTENDEDTELEMETRY, TELEVISIONTELEMETRY,\n\r"
                        + "    TELEMETRY, or ALL\n\r"
                        + "\n\r"
                        + "-- Post data --\n\r"
                        + "$POST TireTypeStatus <CarNo>�<LapNo>�<TireState>�<TireType>�<Id> - create/update a\n\r"
                        + "    TireTypeStatus record (fields separated by U+FFFD; TireState/TireType are enum names)\n\r"
                        + "\n\r"
                        + "-- Refresh data ($REFRESH ...) --\n\r"
                        + "$REFRESH - refresh everything in the currently selected DataSet\n\r"
                        + "$REFRESH CURRENT - refresh all current data (excludes LineCrossing/SectionTime)\n\r"
                        + "$REFRESH TRACKINFO - refresh all track-related data (Loop, Section, Segment, Sequence,\n\r"
                        + "    Series, Track, TrackIndex, TrackSolution, TrackTemperature)\n\r"
                        + "$REFRESH <TYPE> - refresh a single type. TYPE = COMPETITOR, DRIVER, ENGINEMILEAGE,\n\r"
                        + "    ENTRANT, EVENT, FLAG, HEARTBEAT, LAP, LINECROSSING, LOOP, MESSAGE, PITSTOP,\n\r"
                        + "    RACEPASS, RESULTS, RUN, SECTION, SECTIONTIME, SEGMENT, SEQUENCE, SERIES, TEAM,\n\r"
                        + "    TEAMTIRE, TIRETYPESTATUS, TRACK, TRACKINDEX, TRACKSOLUTION, TRACKTEMPERATURE,\n\r"
                        + "    WEATHER\n\r"
                        + "$REFRESH <TYPE> ALL - refresh all records of type. TYPE = COMPETITOR, FLAG, LAP,\n\r"
                        + "    LINECROSSING, PITSTOP, RESULTS, SECTIONTIME, TIRETYPESTATUS\n\r"
                        + "$REFRESH LAP <CarNo>,<LapNo> - refresh a specific lap for a car\n\r"
                        + "$REFRESH LINECROSSING <CarNo> - refresh line crossings for a car\n\r"
                        + "$REFRESH LOOPCROSSING <LoopId> - refresh line crossings for a loop\n\r"
                        + "$REFRESH SECTIONTIME <CarNo> [LapNo] - refresh section times for a car, optionally\n\r"
                        + "    for a specific lap\n\r"
                        , con).ConfigureAwait(false);
                }
                else if (recvstr.StartsWith("$SLEEPTIME"))
                {
                    // Both "$SLEEPTIME 50" and "$SLEEPTIME=50" yield "50". "$SLEEPTIME = 50"
                    // leaves "= 50" after trimming, because TrimStart runs before the spaces are
                    // removed, so that form is rejected. Any text starting with "$SLEEPTIME" lands
                    // here, including unknown words that merely begin with it.
                    recvstr = recvstr.Replace("$SLEEPTIME", "").TrimStart('=').Trim();
                    if (recvstr != "")
                    {
                        Connection con2 = GetConnection(e.ConnectionId, ipRISBridge);
                        // Only non-negative integers are accepted. A value of 0 turns every
                        // throttle delay into Task.Delay(0), which completes immediately.
                        if (int.TryParse(recvstr, out int newSleeptime) && newSleeptime >= 0)
                        {
                            // sleeptime is one shared field, so the new value throttles replies to
                            // every connection, not just this one.
                            sleeptime = newSleeptime;
                            await SendToClientsAsync("Sleeptime=" + sleeptime.ToString(), con2).ConfigureAwait(false);
                        }
                        else
                        {
                            // A rejected value is echoed back in the error, and the current delay
                            // is left unchanged.
                            await SendToClientsAsync("*ERROR - $SLEEPTIME expects a non-negative integer (ms), got: " + recvstr, con2).ConfigureAwait(false);
                        }
                    }
                    else
                    {
                        Connection con2 = GetConnection(e.ConnectionId, ipRISBridge);
                        // With no argument, the current delay is reported in milliseconds.
                        await SendToClientsAsync("Sleeptime=" + sleeptime.ToString(), con2).ConfigureAwait(false);
                    }
                }
                else if (recvstr == "$TESTTHROUGHPUT")
                {
                    // Sends each result's JSON 10000 times to this client without any
                    // per-send throttle, to measure how fast data can be pushed out.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    // Every Results record is used as the sample, from all runs. When the timing
                    // data set is null or empty, nothing is sent and no reply is given.
                    if (TimingClientDataSet != null)
                    {
                        var sample = TimingClientDataSet.All<Results>().ToArray();
                        if (sample != null && sample.Count() > 0)
                        {
                            foreach (var resultdata in sample)
                            {
                                // Each result is serialised to JSON once, outside the send loop,
                                // so the timed part is the sending rather than the serialisation.
                                JsonSerializer serializer2 = new JsonSerializer();
                                StringBuilder sb = new StringBuilder();
                                JsonWriter writer;
                                writer = new JsonTextWriter(new StringWriter(sb));
                                serializer2.Serialize(writer, resultdata.Item2);
                                // There is no throttle delay and no start or end marker. With 20
                                // results, the client receives 200,000 lines.
                                for (int i = 0; i < 10000; i++)
                                {
                                    // Each line is "*" followed by the object's full type name, a
                                    // colon and the JSON text.
                                    await SendToClientsAsync("*" + resultdata.Item2.GetType().ToString() + ":" + sb.ToString(), con).ConfigureAwait(false);
                                }
                            }
                        }
                    }
                }
                else if (recvstr != "")
                {
                    // Any other non-empty line gets a "not found" reply that echoes the command. A
                    // line that is empty after trimming gets no reply.
                    Connection con = GetConnection(e.ConnectionId, ipRISBridge);
                    await SendToClientsAsync("Command: " + recvstr + " not found.", con, false).ConfigureAwait(false);
                }
            }
        }
    }
}
