using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Threading;
using RentaVex.EnumTypes;
using RentaVex.Types;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using Xunit;

namespace quateVia.Tests
{
    /// <summary>
    /// The bridge's other commands ($HEARTBEAT, $CONFIGURATION, $STATS, $REFRESH, $SHOW, $HIDE,
    /// $RESETUI, ?, $SLEEPTIME, $POST) and the relay of errors to the bridge clients.
    /// </summary>
    public partial class BridgeTests
    {
        [Fact]
        public void RisServerCommandsAreParsedByTheirRules()
        {
            using (var client = _fixture.Connect())
            {
                Assert.Equal("*PORT=4711", Answer(client, "$RISSERVER PORT  4711 "));
                Assert.Equal("*AUTOSUBSCRIBE=False", Answer(client, "$RISSERVER AUTOSUBSCRIBE False"));
                Assert.Equal("*AUTOSUBSCRIBE=True", Answer(client, "$RISSERVER AUTOSUBSCRIBE false"));
                Assert.Equal("*AUTOSERIES=True", Answer(client, "$RISSERVER AUTOSERIES"));
                Assert.Equal("*activeRunId=0", Answer(client, "$RISSERVER RUNID abc"));
                Assert.Equal("*activeRunId=0", Answer(client, "$RISSERVER RUNID 99999999999"));
                Assert.Equal("*activeRunId=7", Answer(client, "$RISSERVER RUNID 7"));
                Assert.Equal("*UNKNOWN RISSERVER command: server x", Answer(client, "$RISSERVER server x"));
                Assert.Equal("Command: $risserver PORT 1 not found.", Answer(client, "$risserver PORT 1"));
                Answer(client, "$RISSERVER PORT " + _fixture.Ris.Port);
                Answer(client, "$RISSERVER AUTOSUBSCRIBE False");
                Answer(client, "$RISSERVER AUTOSERIES False");
                Answer(client, "$RISSERVER RUNID 0");
            }
        }

        [Fact]
        public void StatusCommandsReportTheConnectionTheSettingsAndTheCounters()
        {
            using (var client = Subscribed())
            {
                var heartbeat = Reply(client, "$HEARTBEAT", l => l.StartsWith("*liveRunId=")).SkipWhile(l => !l.StartsWith("*RISStatus=")).ToList();
                Assert.Equal("*RISStatus=Connected", heartbeat[0]);
                Assert.StartsWith("*CONNECTIONS=", heartbeat[1]);
                Assert.StartsWith("*RentaVex.Types.Run:{\"Id\":1,", heartbeat[2]);
                Assert.Equal("*activeRunId=0", heartbeat[heartbeat.Count - 2]);

                var configuration = Reply(client, "$CONFIGURATION", l => l.StartsWith("*RISStatus2="));
                Assert.Equal(new[] { "*RISSERVER", "*RISPORT", "*RISUser", "*RISStatus", "*AUTOSERIES", "*AUTOSUBSCRIBE", "*RISSERVER2", "*RISPORT2", "*RISStatus2" },
                    configuration.Select(l => l.Substring(0, l.IndexOf('='))));
                Assert.Equal("*RISPORT=" + _fixture.Ris.Port, configuration[1]);
                Assert.Equal("*RISStatus=Connected", configuration[3]);

                var stats = Reply(client, "$STATS", l => l.StartsWith("*INPUTSTATS="));
                Assert.StartsWith("*CONNECTIONS=", stats[0]);
                Assert.Equal("*INPUTSTATS=" + _fixture.Field<int>("createcount") + "," + _fixture.Field<int>("modcount") + "," + _fixture.Field<int>("deletecount"), stats[1]);
            }
        }

        [Fact]
        public void HelpAndSleeptimeAnswerTheSender()
        {
            using (var client = _fixture.Connect())
            {
                var help = Reply(client, "?", l => l.EndsWith("for a specific lap")).SkipWhile(l => l != "Help: ").Where(l => l != "").ToList();
                Assert.Equal("-- General --", help[1]);
                Assert.Contains("$POST TireTypeStatus <CarNo>\uFFFD<LapNo>\uFFFD<TireState>\uFFFD<TireType>\uFFFD<Id> - create/update a", help);

                var sleeptime = Reply(client, "$SLEEPTIME", l => l.StartsWith("Sleeptime=")).Last();
                try
                {
                    Assert.Equal("Sleeptime=5", Reply(client, "$SLEEPTIME=5", l => l.StartsWith("Sleeptime=")).Last());
                    Assert.Equal("*ERROR - $SLEEPTIME expects a non-negative integer (ms), got: -1",
                        Reply(client, "$SLEEPTIME -1", l => l.StartsWith("*ERROR")).Last());
                    Assert.Equal("Sleeptime=5", Reply(client, "$SLEEPTIME", l => l.StartsWith("Sleeptime=")).Last());
                }
                finally
                {
                    Reply(client, "$SLEEPTIME " + sleeptime.Substring("Sleeptime=".Length), l => l.StartsWith("Sleeptime="));
                }
            }
        }

        [Fact]
        public void RefreshSendsTheTrackSetThenTheTimingSetOfTheActiveRun()
        {
            using (var client = Subscribed())
            {
                Reply(client, "$RISSERVER RUNID 1", l => l.StartsWith("*activeRunId="));
                try
                {
                    var lines = Reply(client, "$REFRESH", l => l == "#Comment REFRESH COMPLETE." || l.StartsWith("*ERROR"))
                        .SkipWhile(l => l != "#Comment Sending all data.").ToList();
                    Assert.Equal("#Comment REFRESH COMPLETE.", lines.Last());
                    var track = lines.IndexOf("#Comment TrackInfo Complete.");
                    Assert.Equal(2, lines.Take(track).Count(l => l.StartsWith("*RentaVex.Types.Loop:")));
                    Assert.Contains(lines.Take(track), l => l.StartsWith("*RentaVex.Types.Track:"));
                    Assert.Contains(lines.Skip(track), l => l.StartsWith("*RentaVex.Types.Run:"));
                    Assert.Equal(3, lines.Skip(track).Count(l => l.StartsWith("*RentaVex.Types.Competitor:")));
                    var results = lines.Skip(track).Count(l => l.StartsWith("*RentaVex.Types.Results:"));
                    Assert.True(results > 0);
                    Assert.Contains("#Comment " + results + " Results sent.", lines);
                }
                finally
                {
                    Reply(client, "$RISSERVER RUNID 0", l => l.StartsWith("*activeRunId="));
                }
            }
        }

        [Fact]
        public void RefreshFormsFilterByRunCarLapOrLoopAndReplyEmpty()
        {
            using (var client = Subscribed())
            using (var sdk = _fixture.Sdk())
            {
                var timing = sdk.Management.GetDataSets().First(d => d.Code == "Timing").Identifier;
                var added = new List<(string, Type)>();
                void Add<T>(string id, T value)
                {
                    sdk.CreateCustomObject(id, timing, value);
                    added.Add((id, typeof(T)));
                }
                try
                {
                    Add("flag-run-1", new Flag { Id = "cmds-1", RunId = 1 });
                    Add("flag-run-2", new Flag { Id = "cmds-2", RunId = 2 });
                    Add("lap-3-1", new Lap { Id = 901, RunId = 1, CarNo = "3", LapCount = 1 });
                    Add("lap-3-2", new Lap { Id = 902, RunId = 1, CarNo = "3", LapCount = 2 });
                    Add("linecrossing-3", new LineCrossing { Id = 901, RunId = 1, CarNo = "3", LoopId = 2 });
                    Read(client, l => l.StartsWith("+RentaVex.Types.LineCrossing:"));

                    Reply(client, "$RISSERVER RUNID 1", l => l.StartsWith("*activeRunId="));
                    Assert.Equal(1, Refresh(client, "$REFRESH FLAG", "Flag"));
                    Assert.Equal(2, Refresh(client, "$REFRESH FLAG ALL", "Flag"));
                    Assert.Equal(2, Refresh(client, "$REFRESH LAP 3", "Lap"));
                    Assert.Contains(",\"LapCount\":2,", Reply(client, "$REFRESH LAP 3,2", Done).Single(l => l.StartsWith("*RentaVex.Types.Lap:")));
                    Assert.Equal(1, Refresh(client, "$REFRESH LOOPCROSSING 2", "LineCrossing"));
                    Assert.Equal("*LINECROSSING=EMPTY", Reply(client, "$REFRESH LOOPCROSSING 1", Done).Last());
                    Assert.Equal("*SECTIONTIME=EMPTY", Reply(client, "$REFRESH SECTIONTIME 3 2", Done).Last());

                    Reply(client, "$RISSERVER RUNID 2", l => l.StartsWith("*activeRunId="));
                    Assert.Equal("*LAP=EMPTY", Reply(client, "$REFRESH LAP", Done).Last());
                    Assert.Equal(2, Refresh(client, "$REFRESH LAP ALL", "Lap"));
                    Assert.Equal("*LINECROSSING=EMPTY", Reply(client, "$REFRESH LINECROSSING 3", Done).Last());
                    Assert.Equal(new[] { "#Comment No TPMS data", "#Comment No Tire data." },
                        Reply(client, "$REFRESH TEAMTIRE", l => l == "#Comment No Tire data." || l.StartsWith("*RentaVex")));
                }
                finally
                {
                    Reply(client, "$RISSERVER RUNID 0", l => l.StartsWith("*activeRunId="));
                    foreach (var (id, type) in added) sdk.DeleteCustomObject(id, timing, type);
                }
            }
        }

        [Fact]
        public void HideShowAndResetUiAreAppliedByTheStatusTimer()
        {
            var bounds = _fixture.OnUi(() => _fixture.Form.Bounds);
            using (var client = _fixture.Connect())
            {
                try
                {
                    client.Send("$HIDE");
                    Until(() => !_fixture.OnUi(() => _fixture.Form.Visible));
                    client.Send("$RESETUI");
                    client.Send("$SHOW");
                    Until(() => _fixture.OnUi(() => _fixture.Form.Visible && _fixture.Form.Bounds == new Rectangle(0, 0, 800, 500)));
                }
                finally
                {
                    client.Send("$SHOW");
                    Until(() => _fixture.OnUi(() => _fixture.Form.Visible));
                    _fixture.OnUi(() => _fixture.Form.Bounds = bounds);
                }
            }
        }

        [Fact]
        public void PostTireTypeStatusRegistersTheMissingSchemaThenCreatesAndModifies()
        {
            using (var client = Subscribed())
            using (var sdk = _fixture.Sdk())
            {
                var timing = sdk.Management.GetDataSets().First(d => d.Code == "Timing").Identifier;
                var schema = sdk.FindSchema<TireTypeStatus>(timing);
                // An empty schema is no schema to the server: the program must register its own.
                sdk.Management.RegisterSchema<TireTypeStatus>(timing, "");
                try
                {
                    client.Send("$POST TireTypeStatus 99\uFFFD4\uFFFDUsed\uFFFDAlternate\uFFFD7");
                    Assert.Contains("\"CarNo\":\"99\",\"LapNo\":4,",
                        Read(client, l => l.StartsWith("+RentaVex.Types.TireTypeStatus:") || l.StartsWith("*ERROR")).Last());
                    Assert.Contains("\"TireTypeStatus\"", sdk.FindSchema<TireTypeStatus>(timing));

                    client.Send("$POST TireTypeStatus 99\uFFFD4\uFFFDNew\uFFFDWets\uFFFD7");
                    Read(client, l => l.StartsWith("*RentaVex.Types.TireTypeStatus:") || l.StartsWith("*ERROR"));
                    var stored = sdk.GetCustomObjects<TireTypeStatus>(timing, 0, 1000).Single(o => o.Object.CarNo == "99").Object;
                    Assert.Equal((TireState.New, TireType.Wets, 4u), (stored.TireChangeState, stored.TireChangeType, stored.LapNo));
                }
                finally
                {
                    foreach (var o in sdk.GetCustomObjects<TireTypeStatus>(timing, 0, 1000).Where(o => o.Object.CarNo == "99"))
                        sdk.DeleteCustomObject(o.ObjectIdentifier, timing, typeof(TireTypeStatus));
                    sdk.Management.RegisterSchema<TireTypeStatus>(timing, schema);
                }
            }
        }

        [Fact]
        public void AnErrorReachesTheBridgeClientsAsAComment()
        {
            // A client that leaves during $REFRESH ends it with an error that goes through
            // ExceptionHandler (no dialog for it) to the clients that stay.
            using (var client = Subscribed())
            {
                var sleeptime = Reply(client, "$SLEEPTIME", l => l.StartsWith("Sleeptime=")).Last();
                Reply(client, "$SLEEPTIME 300", l => l.StartsWith("Sleeptime="));
                try
                {
                    using (var leaving = _fixture.Connect())
                    {
                        leaving.Send("$REFRESH");
                        Read(leaving, l => l == "#Comment Sending all data.");
                    }
                    Assert.Equal("#Comment ERROR: Client connection is no longer connected.",
                        Read(client, l => l.StartsWith("#Comment ERROR: ")).Last());
                }
                finally
                {
                    Reply(client, "$SLEEPTIME " + sleeptime.Substring("Sleeptime=".Length), l => l.StartsWith("Sleeptime="));
                }
            }
        }

        /// <summary>The line that ends a $REFRESH reply: "N ... sent." or "*TYPE=EMPTY".</summary>
        static readonly Predicate<string> Done = l => l.EndsWith(" sent.") || l.EndsWith("=EMPTY");

        /// <summary>Sends a command; its reply up to the line that ends it.</summary>
        static List<string> Reply(BridgeClient client, string command, Predicate<string> last)
        {
            client.Send(command);
            return Read(client, last);
        }

        /// <summary>Sends a command; the first line of its reply after the greeting's Events and Runs.</summary>
        static string Answer(BridgeClient client, string command) =>
            Reply(client, command, l => !l.StartsWith("*RentaVex.Types.")).Last();

        /// <summary>
        /// Lines up to the first that matches, without the health timer's *SERIES= lines; those
        /// come every 10 s, so the wait has its own limit.
        /// </summary>
        static List<string> Read(BridgeClient client, Predicate<string> last)
        {
            var lines = new List<string>();
            for (var deadline = DateTime.UtcNow.AddSeconds(30); lines.Count == 0 || !last(lines[lines.Count - 1]);)
            {
                Assert.True(DateTime.UtcNow < deadline, "no line ended the reply: " + string.Join(" | ", lines));
                lines.Add(client.ReadLine() ?? throw new InvalidOperationException("the bridge closed the connection"));
            }
            return lines.Where(l => !l.StartsWith("*SERIES=")).ToList();
        }

        /// <summary>Sends a $REFRESH form; how many objects of the type it sent.</summary>
        static int Refresh(BridgeClient client, string command, string type) =>
            Reply(client, command, Done).Count(l => l.StartsWith("*RentaVex.Types." + type + ":"));

        /// <summary>A bridge client once RIS server 1 is connected and the timing set synchronized.</summary>
        BridgeClient Subscribed()
        {
            _fixture.EnsureConnected();
            var client = _fixture.Connect();
            // The timing set is chosen a little after *TIMINGSETS=, and SUBSCRIBE ALL does nothing
            // before that; subscribing again is harmless.
            TimingSetListsItsRun(client);
            return client;
        }
    }
}
