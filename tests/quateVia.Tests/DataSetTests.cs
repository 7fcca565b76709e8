using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Windows.Forms;
using GaldaLin.Types;
using RentaVex.Types;
using VALRAVIA.RIS.Sdk;
using Xunit;

namespace quateVia.Tests
{
    /// <summary>The data sets: their load on connect, the window's views and the timing set choice.</summary>
    public partial class BridgeTests
    {
        [Fact]
        public void ConnectLoadsAndClassifiesTheDataSets()
        {
            _fixture.EnsureConnected();
            var form = _fixture.Form;
            var earlierTiming = _fixture.OnUi(() => form.TimingClientDataSet);
            using (var client = _fixture.Connect())
            {
                client.Reply("$RISSERVER DISCONNECT", "*DISCONNECT");
                client.Send("$RISSERVER CONNECT");
                var load = client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
                Assert.Contains(load, l => l.StartsWith("*DATASETS=VALRAVIA.RIS.Sdk.Types.DataSet[]:[{") && l.Contains("\"Code\":\"Telemetry-TV\""));
                Assert.EndsWith("KeyCollection[System.String,VALRAVIA.RIS.Sdk.Types.DataSet]:[\"Timing\"]", load.Last());

                // The timing set is selected anew on this connection; the track set is bound and
                // subscribed, and the team set (not "Telemetry-TV") is bound.
                Until(() => _fixture.OnUi(() => form.TimingClientDataSet != null && form.TimingClientDataSet != earlierTiming
                    && form.TrackClientDataSet.All<Track>().Any()));
                var team = _fixture.Field<VALRAVIA.RIS.Sdk.Types.DataSet[]>("_DataSets").Single(d => d.Code == "Team");
                Assert.True(_fixture.OnUi(() => form.TeamClientDataSet == form.ClientDataSets[team.Identifier]));
                var combo = _fixture.Field<ComboBox>("cmbDataSets");
                Assert.Equal("Timing", _fixture.OnUi(() => combo.GetItemText(combo.SelectedItem)));

                Assert.StartsWith("*TIMINGDATASET=Timing=VALRAVIA.RIS.Sdk.ClientDataSet:{", client.Reply("$TIMINGDATASET", "*TIMINGDATASET="));
                Assert.StartsWith("*TRACKDATASET=Track=VALRAVIA.RIS.Sdk.ClientDataSet:{", client.Reply("$TRACKDATASET", "*TRACKDATASET="));
                client.Send("$OBJECTTYPES");
                var types = client.ReadUntil(l => l == "*OBJECTTYPES=Timing.Run");
                Assert.Contains("*OBJECTTYPES=Track.Loop", types);
                Assert.Contains("*OBJECTTYPES=Timing.Competitor", types);
            }
        }

        [Fact]
        public void ATeamSchemaSetNamedTelemetryIsNotBoundAsTheTeamSet()
        {
            _fixture.EnsureConnected();
            var form = _fixture.Form;
            var team = _fixture.OnUi(() => form.TeamClientDataSet);
            using (var client = _fixture.Connect())
            {
                DataSetSteps.WithDataSet(_fixture, client, "Telemetry-Tire", new[] { typeof(TPMSList), typeof(Tire) }, load =>
                {
                    Assert.Contains(load, l => l.StartsWith("*DATASETS=") && l.Contains("\"Code\":\"Telemetry-Tire\""));
                    Assert.Same(team, _fixture.OnUi(() => form.TeamClientDataSet));
                });
            }
        }

        [Fact]
        public void ChoosingADataSetAndATypeShowsItsTypesCountSchemaAndObjects()
        {
            _fixture.EnsureConnected();
            var sets = _fixture.Field<ListBox>("lstDataSets");
            var types = _fixture.Field<CheckedListBox>("clbDataTypes");
            var schema = _fixture.Field<RichTextBox>("lstData");
            var table = _fixture.Field<DataGridView>("dgvTable");
            _fixture.OnUi(() => sets.SelectedIndex = -1);
            _fixture.OnUi(() => sets.SelectedIndex = sets.Items.IndexOf("Timing"));
            Until(() => _fixture.OnUi(() => types.Items.Contains("Competitor")));
            Assert.True(_fixture.OnUi(() => types.Items.Contains("Results") && types.Items.Contains("Run")));

            _fixture.OnUi(() => types.SelectedIndex = types.Items.IndexOf("Competitor"));
            Until(() => _fixture.OnUi(() => table.DataSource is DataTable));
            Assert.StartsWith("3 records{", _fixture.OnUi(() => schema.Text));
            Assert.Contains("\"title\": \"Competitor\"", _fixture.OnUi(() => schema.Text));
            var rows = _fixture.OnUi(() => ((DataTable)table.DataSource).Rows.Cast<DataRow>().Select(r => r["Transponder"].ToString()).ToList());
            Assert.Equal(new[] { "1003", "1007", "1012" }, rows);
        }

        [Fact]
        public void TheTimingSetIsChosenByComboOrCommandAndSubscribeSynchronizesIt()
        {
            _fixture.EnsureConnected();
            var form = _fixture.Form;
            var combo = _fixture.Field<ComboBox>("cmbDataSets");
            using (var client = _fixture.Connect())
            {
                DataSetSteps.WithDataSet(_fixture, client, "Timing2", new[] { typeof(Run), typeof(Results), typeof(Competitor) }, load =>
                {
                    Assert.EndsWith(":[\"Timing\",\"Timing2\"]", load.Last());
                    _fixture.OnUi(() =>
                    {
                        combo.SelectedIndex = combo.FindStringExact("Timing2");
                        return typeof(ComboBox).GetMethod("OnSelectionChangeCommitted", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(combo, new object[] { EventArgs.Empty });
                    });
                    Until(() => _fixture.OnUi(() => form.TimingDataSet.Code == "Timing2"));
                    Assert.StartsWith("*TIMINGDATASET=Timing2=", client.Reply("$TIMINGDATASET", "*TIMINGDATASET="));

                    // The second switch clears the first's client data set and selects anew.
                    var timing2 = _fixture.OnUi(() => form.TimingClientDataSet);
                    Assert.Equal("*DATASET=Timing", client.Reply("$RISSERVER DATASET Timing", "*DATASET="));
                    Until(() => _fixture.OnUi(() => form.TimingDataSet.Code == "Timing" && form.TimingClientDataSet != timing2));
                    Assert.StartsWith("*TIMINGDATASET=Timing=", client.Reply("$TIMINGDATASET", "*TIMINGDATASET="));
                });

                Assert.Equal("*SUBSCRIBE NOSUCH convert to -> ALL", client.Reply("$RISSERVER SUBSCRIBE NOSUCH", "*SUBSCRIBE"));
                Until(() => _fixture.OnUi(() => form.TimingClientDataSet.All<Results>().Any() && form.TimingClientDataSet.All<Competitor>().Any()));
                client.Send("$REFRESH RESULTS ALL");
                Assert.Contains(client.ReadUntil(l => l.EndsWith(" Results sent.")), l => l.StartsWith("*RentaVex.Types.Results:{\"Id\":"));
            }
        }
    }

    static class DataSetSteps
    {
        /// <summary>
        /// Creates a data set with these schemas on the stand-in and reloads the program's lists
        /// with $DATASETS, runs the action with the reload's lines, then deletes the set and
        /// reloads again.
        /// </summary>
        public static void WithDataSet(BridgeFixture fixture, BridgeClient client, string code, Type[] schemas, Action<List<string>> action)
        {
            var sdk = fixture.Sdk();
            try
            {
                var id = sdk.Management.CreateDataSet(code, code, code);
                foreach (var type in schemas) sdk.Management.RegisterSchema(id, type, "{}");
                try { action(Reload(client)); }
                finally
                {
                    sdk.Management.DeleteDataSet(id);
                    Reload(client);
                }
            }
            finally
            {
                sdk.Disconnect();
                sdk.Dispose();
            }
        }

        static List<string> Reload(BridgeClient client)
        {
            client.Send("$DATASETS");
            return client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
        }
    }
}
