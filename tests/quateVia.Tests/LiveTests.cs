using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using RentaVex.Types;
using VALRAVIA.RIS.Sdk;
using Xunit;

namespace quateVia.Tests
{
    /// <summary>Live relay, the timing set in the greeting and the health timer.</summary>
    public partial class BridgeTests
    {
        [Fact]
        public void ServerChangesReachEveryClientAndTheLabelsFollow()
        {
            EnsureSubscribed();
            using (var writer = _fixture.Sdk())
            using (var first = _fixture.Connect())
            using (var second = _fixture.Connect())
            {
                int created = _fixture.Field<int>("createcount"), deleted = _fixture.Field<int>("deletecount");
                _fixture.OnUi(() => _fixture.Field<Label>("labRunName").Text = _fixture.Field<Label>("labTOD").Text = "");
                var track = writer.Management.GetDataSets().Single(d => d.Code == "Track").Identifier;
                writer.DeleteCustomObject("heartbeat-1", track, typeof(HeartBeat));

                // The example recreates the heartbeat and results-12, modifies run-1 and deletes results-12.
                _fixture.Feed();
                foreach (var client in new[] { first, second })
                    ReadAll(client, "-RentaVex.Types.HeartBeat:{\"TimeOfDay\":36000000", "+RentaVex.Types.HeartBeat:{\"TimeOfDay\":36000000",
                        "+RentaVex.Types.Results:{\"Id\":3,", "*RentaVex.Types.Run:{\"Id\":1,\"Name\":\"Race\"", "-RentaVex.Types.Results:{\"Id\":3,");

                Assert.Equal(created + 2, _fixture.Field<int>("createcount"));
                Assert.Equal(deleted + 2, _fixture.Field<int>("deletecount"));
                Until(() => _fixture.OnUi(() => _fixture.Field<Label>("labRunName").Text == "RunName:Race"
                    && _fixture.Field<Label>("labTOD").Text.StartsWith("TOD: ")
                    && _fixture.Field<Label>("labInputCount").Text.EndsWith("Delete:" + (deleted + 2))));
            }
        }

        [Fact]
        public void AClientThatConnectsGetsTheTimingSetWithItsEventsAndRuns()
        {
            EnsureSubscribed();
            var tcp = new TcpClient();
            tcp.Connect(IPAddress.Loopback, _fixture.BridgePort);
            using (var client = new BridgeClient(tcp))
            {
                Assert.Equal("*RISStatus=Connected", client.Greeting[3]);
                Assert.Equal("*TimingDataSet=Timing", client.Greeting.Last());
                Assert.StartsWith("*RentaVex.Types.Event:{\"Id\":1,", client.ReadLine());
                Assert.StartsWith("*RentaVex.Types.Run:{\"Id\":1,", client.ReadLine());
            }
        }

        [Fact]
        public void HealthTickSendsTheActiveSeriesAndChoosesTheTimingSet()
        {
            EnsureSubscribed();
            using (var client = _fixture.Connect())
            {
                // A second timing set: the combo then starts with no choice. The active Series names the first set.
                DataSetSteps.WithDataSet(_fixture, client, "Timing2", new[] { typeof(Run), typeof(Results), typeof(Competitor) }, load =>
                {
                    try
                    {
                        client.Reply("$RISSERVER AUTOSERIES False", "*AUTOSERIES=");
                        // Choosing a data set that is not a timing set leaves the program without one; the tick picks the first.
                        _fixture.OnUi(() => _fixture.Field<ListBox>("lstDataSets").SelectedItem = "Track");
                        Until(() => _fixture.Form.TimingClientDataSet == null);
                        HealthTick();
                        Until(() => _fixture.Form.TimingClientDataSet != null && _fixture.Form.TimingDataSet.Code == "Timing");

                        // With Auto Select on, the tick follows the active Series away from the set chosen by hand.
                        Assert.Equal("*DATASET=Timing2", client.Reply("$RISSERVER DATASET Timing2", "*DATASET="));
                        Until(() => _fixture.Form.TimingDataSet.Code == "Timing2");
                        client.Reply("$RISSERVER AUTOSERIES True", "*AUTOSERIES=");
                        HealthTick();
                        Assert.Equal("*SERIES=RentaVex.Types.Series:{\"Id\":1,\"Preamble\":null,\"Name\":\"Timing\",\"Active\":true}",
                            client.ReadUntil(l => l.StartsWith("*SERIES=")).Last());
                        Until(() => _fixture.Form.TimingDataSet.Code == "Timing");
                    }
                    finally
                    {
                        client.Reply("$RISSERVER AUTOSERIES False", "*AUTOSERIES=");
                        _fixture.OnUi(() => _fixture.Field<ListBox>("lstDataSets").SelectedIndex = -1);
                    }
                });
            }
            EnsureSubscribed();
        }

        /// <summary>The health timer's own handler, on the form's thread as a Windows Forms timer runs it.</summary>
        void HealthTick() =>
            _fixture.OnUi(() => typeof(frmquateVia).GetMethod("tmrHealth_Tick", BindingFlags.Instance | BindingFlags.NonPublic)
                .Invoke(_fixture.Form, new object[] { null, EventArgs.Empty }));

        /// <summary>Connects RIS server 1, subscribes to everything and waits until the objects the tests use are in.</summary>
        void EnsureSubscribed()
        {
            _fixture.EnsureConnected();
            using (var client = _fixture.Connect())
                client.Reply("$RISSERVER SUBSCRIBE ALL", "*SUBSCRIBE ");
            Until(() => _fixture.OnUi(() => _fixture.Form.TimingClientDataSet?.All<Run>().Any() == true
                && _fixture.Form.TimingClientDataSet.All<Event>().Any() && _fixture.Form.TimingClientDataSet.All<Results>().Any()
                && _fixture.Form.TrackClientDataSet?.All<Series>().Any() == true && _fixture.Form.TrackClientDataSet.All<HeartBeat>().Any()));
        }

        /// <summary>Reads lines until each start has begun one of them, for at most 20 s.</summary>
        static void ReadAll(BridgeClient client, params string[] starts)
        {
            var lines = new List<string>();
            for (var deadline = DateTime.UtcNow.AddSeconds(20); !starts.All(s => lines.Any(l => l.StartsWith(s))); lines.Add(client.ReadLine()))
                Assert.True(DateTime.UtcNow < deadline, "missing " + string.Join(" ", starts.Where(s => !lines.Any(l => l.StartsWith(s)))));
        }
    }
}
