using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using RisStandInServer;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Protocol.v1;
using VALRAVIA.RIS.Sdk.ErrorHandling;
using VALRAVIA.RIS.Sdk.ResponseHandling;
using VALRAVIA.RIS.Sdk.Subscriptions;
using VALRAVIA.RIS.Sdk.Subscriptions.ConnectionTracking;
using VALRAVIA.RIS.Sdk.Types;
using Xunit;

namespace VALRAVIA.RIS.Sdk.Tests
{
    /// <summary>The stand-in RIS server, in-process on a free loopback port.</summary>
    public sealed class StandIn : IDisposable
    {
        public const string User = "admin", Password = "secret";
        public readonly StandInServer Server = new StandInServer();

        public StandIn() => Server.Start(0, User, Password);

        public string Address => "127.0.0.1:" + Server.Port;

        public IRisServerSdk Connect()
        {
            var sdk = RisServerSdkFactory.Create();
            sdk.Connect(Address, User, Password);
            return sdk;
        }

        public void Dispose() => Server.Stop();
    }

    public class Lap
    {
        public int Number { get; set; }
        public string Driver { get; set; }
    }

    public class SdkTests : IClassFixture<StandIn>
    {
        private readonly StandIn _StandIn;

        public SdkTests(StandIn standIn) => _StandIn = standIn;

        private static void WaitFor(Func<bool> condition)
        {
            var deadline = DateTime.UtcNow.AddSeconds(10);
            while (!condition() && DateTime.UtcNow < deadline)
            {
                Thread.Sleep(20);
            }

            Assert.True(condition());
        }

        [Fact]
        public void ConnectsWithItsPasswordAndIsRefusedWithAnother()
        {
            var sdk = RisServerSdkFactory.Create();
            sdk.Connect(_StandIn.Address, StandIn.User, StandIn.Password);
            Assert.Equal(RisConnectionState.Streaming, sdk.ConnectionState);
            sdk.Disconnect();
            Assert.Equal(RisConnectionState.Disconnected, sdk.ConnectionState);
            sdk.Dispose();

            using var refused = RisServerSdkFactory.Create();
            var error = Assert.Throws<NetworkingException>(() => refused.Connect(_StandIn.Address, StandIn.User, "wrong"));
            Assert.Contains(ErrorCodes.AuthenticationFailed.ToString(), error.Message);
            Assert.Equal(RisConnectionState.AuthenticationFailed, refused.ConnectionState);
        }

        [Fact]
        public void DataSetsAreCreatedListedModifiedAndDeleted()
        {
            using var sdk = _StandIn.Connect();
            var id = sdk.Management.CreateDataSet("T1", "Timing", "first");
            Assert.Contains(sdk.Management.GetDataSets(), d => d.Identifier == id && d.Code == "T1" && d.Name == "Timing");

            sdk.Management.ModifyDataSet(id, "T2", "Track", "second");
            var modified = sdk.Management.GetDataSets().Single(d => d.Identifier == id);
            Assert.Equal(("T2", "Track", "second"), (modified.Code, modified.Name, modified.Description));

            sdk.Management.DeleteDataSet(id);
            Assert.DoesNotContain(sdk.Management.GetDataSets(), d => d.Identifier == id);
        }

        [Fact]
        public void UsersGetRolesWithTheirPermissions()
        {
            using var sdk = _StandIn.Connect();
            var permissions = new PermissionAssignments
            {
                Permissions = new[] { Permission.QueryDataSets, Permission.QueryEventLogs },
                DataSetPermissions = new[] { new DataSetPermissionAssignment { DataSetIdentifier = "ds", Permission = DataSetPermission.ManageJsonSchemas } }
            };
            sdk.Management.CreateRole("viewer", "Viewer", permissions);
            sdk.Management.CreateUser("u1", "user one", "pw");
            sdk.Management.AssignRolesToUser("u1", new[] { "viewer" });
            sdk.Management.PromoteToAdministrator("u1");

            var role = sdk.Management.GetRoles().Single(r => r.Identifier == "viewer");
            Assert.Equal(permissions.Permissions, role.Permissions.Permissions);
            Assert.Equal(DataSetPermission.ManageJsonSchemas, role.Permissions.DataSetPermissions.Single().Permission);
            var user = sdk.Management.GetUsers().Single(u => u.Identifier == "u1");
            Assert.True(user.IsAdministrator);
            Assert.Equal(new[] { "viewer" }, user.RoleIdentifiers);

            sdk.Management.DemoteToNormalUser("u1");
            sdk.Management.RevokeRolesFromUser("u1", new[] { "viewer" });
            user = sdk.Management.GetUsers().Single(u => u.Identifier == "u1");
            Assert.False(user.IsAdministrator);
            Assert.Empty(user.RoleIdentifiers);

            sdk.Management.ModifyUser("u1", "user 1");
            sdk.Management.ChangePassword("u1", "pw2");
            using (var asUser = RisServerSdkFactory.Create())
            {
                asUser.Connect(_StandIn.Address, "user 1", "pw2");
                Assert.Equal(RisConnectionState.Streaming, asUser.ConnectionState);
            }

            sdk.Management.DeleteRole("viewer");
            sdk.Management.DeleteUser("u1");
            Assert.DoesNotContain(sdk.Management.GetUsers(), u => u.Identifier == "u1");
            Assert.DoesNotContain(sdk.Management.GetRoles(), r => r.Identifier == "viewer");
        }

        [Fact]
        public void SchemasAreRegisteredAndFoundByType()
        {
            using var sdk = _StandIn.Connect();
            var id = sdk.Management.CreateDataSet("S", "Schemas", "");
            const string schema = "{\"type\":\"object\",\"title\":\"Lap\"}";

            sdk.Management.RegisterSchema<Lap>(id, schema);

            Assert.Equal(schema, sdk.FindSchema<Lap>(id));
            Assert.Null(sdk.FindSchema<DataSet>(id));
        }

        [Fact]
        public void CustomObjectsAreStoredCountedAndSynchronizedPastOnePage()
        {
            using var sdk = _StandIn.Connect();
            var id = sdk.Management.CreateDataSet("C", "Objects", "");
            for (var i = 0; i < 260; i++)
            {
                sdk.CreateCustomObject("lap" + i, id, new Lap { Number = i });
            }

            sdk.ModifyCustomObject("lap7", id, new Lap { Number = 7, Driver = "Ann" });
            sdk.DeleteCustomObject("lap8", id, typeof(Lap));

            Assert.Equal(259, sdk.CountCustomObjects<Lap>(id));
            Assert.Equal(new[] { "Lap" }, sdk.GetCustomObjectTypeNames(id));
            Assert.Equal("Ann", sdk.GetCustomObject<Lap>("lap7", id).Driver);
            using var dataSet = new ClientDataSet(sdk, id);
            dataSet.Synchronize<Lap>();
            var all = dataSet.All<Lap>().ToDictionary(pair => pair.Item1, pair => pair.Item2);
            Assert.Equal(259, all.Count);
            Assert.Equal("Ann", all["lap7"].Driver);
            Assert.False(all.ContainsKey("lap8"));
        }

        [Fact]
        public void ASynchronizeThatFailedCanBeTriedAgain()
        {
            using var sdk = _StandIn.Connect();
            var id = sdk.Management.CreateDataSet("F", "Failed", "");
            sdk.CreateCustomObject("a", id, new Lap { Number = 1 });
            using var dataSet = new ClientDataSet(sdk, id);
            sdk.Disconnect();
            Assert.ThrowsAny<Exception>(() => dataSet.Synchronize<Lap>());

            sdk.Connect(_StandIn.Address, StandIn.User, StandIn.Password);
            dataSet.Synchronize<Lap>();
            Assert.Equal(1, dataSet.GetCustomObject<Lap>("a").Number);
        }

        [Fact]
        public void AResynchronizeThatFailedLeavesTheSetUsable()
        {
            using var sdk = _StandIn.Connect();
            var id = sdk.Management.CreateDataSet("G", "Gone", "");
            using var set = new Data.ClientCustomObjectSet<Lap>(sdk, id);
            set.Synchronize();
            sdk.Management.DeleteDataSet(id);

            Assert.Throws<RaceInformationServerException>(() => set.Resynchronize());
            Assert.False(set.IsSynchronizing);
            Assert.Empty(set.All());
        }

        [Fact]
        public void ClientDataSetRaisesEventsForAnotherClientsChanges()
        {
            using var writer = _StandIn.Connect();
            using var reader = _StandIn.Connect();
            var id = writer.Management.CreateDataSet("E", "Events", "");
            writer.CreateCustomObject("a", id, new Lap { Number = 1 });
            using var dataSet = new ClientDataSet(reader, id);
            dataSet.Synchronize<Lap>();
            var seen = new ConcurrentQueue<string>();
            dataSet.OnCustomObjectCreated += (identifier, type, o) => seen.Enqueue($"created {identifier} {((Lap)o).Number}");
            dataSet.OnCustomObjectModified += (identifier, type, o) => seen.Enqueue($"modified {identifier} {((Lap)o).Number}");
            dataSet.OnCustomObjectDeleted += (identifier, type, o) => seen.Enqueue($"deleted {identifier} {o == null}");

            writer.CreateCustomObject("b", id, new Lap { Number = 2 });
            writer.ModifyCustomObject("a", id, new Lap { Number = 3 });
            writer.DeleteCustomObject("b", id, typeof(Lap));

            WaitFor(() => seen.Count == 3);
            Assert.Equal(new[] { "created b 2", "modified a 3", "deleted b False" }, seen);
            Assert.Equal(3, dataSet.GetCustomObject<Lap>("a").Number);
            Assert.Null(dataSet.GetCustomObject<Lap>("b"));
        }

        [Fact]
        public void AfterALostLinkSubscriptionsAreRestoredAndTheDataSetResynchronized()
        {
            using var standIn = new StandIn();
            using var sdk = standIn.Connect();
            var id = sdk.Management.CreateDataSet("R", "Reconnect", "");
            using var dataSet = new ClientDataSet(sdk, id);
            dataSet.Synchronize<Lap>();
            var resynchronized = new ManualResetEventSlim();
            dataSet.Resynchronized += (sender, e) => resynchronized.Set();

            standIn.Server.Stop();
            standIn.Server.Start(standIn.Server.Port, StandIn.User, StandIn.Password);
            Assert.True(resynchronized.Wait(TimeSpan.FromSeconds(20)));

            using var writer = standIn.Connect();
            writer.CreateCustomObject("x", id, new Lap { Number = 5 });
            WaitFor(() => dataSet.GetCustomObject<Lap>("x") != null);
        }

        [Fact]
        public void ConnectedClientsAreListedAndTracked()
        {
            using var sdk = _StandIn.Connect();
            var events = new ConcurrentQueue<EventSubscriptionCallbackArgs<ConnectionInformation>>();
            sdk.Management.TrackClientConnections<ConnectionInformation>(events.Enqueue);

            var other = _StandIn.Connect();
            Assert.Contains(sdk.Management.GetConnectedClients(), c => c.Username == StandIn.User && c.AddressFamily == System.Net.Sockets.AddressFamily.InterNetwork);
            WaitFor(() => events.Any(e => e.Kind == ConnectionTrackingEventKind.ClientLoggedIn));
            var connected = events.First(e => e.Kind == ConnectionTrackingEventKind.ClientConnected).Object;
            other.Disconnect();
            WaitFor(() => events.Any(e => e.Kind == ConnectionTrackingEventKind.ClientDisconnected && e.Object.Id == connected.Id));
            sdk.Management.StopTrackingClientConnections();
            other.Dispose();

            Assert.Equal(System.Net.Sockets.SocketType.Stream, connected.SocketType);
            Assert.True(connected.ConnectedAt > DateTime.UtcNow.AddMinutes(-1));
            Assert.Equal(StandIn.User, events.First(e => e.Kind == ConnectionTrackingEventKind.ClientLoggedIn).Object.Username);
        }

        [Fact]
        public void ServerConfigurationIsReadBackAndARestartAcknowledged()
        {
            using var sdk = _StandIn.Connect();
            var configuration = sdk.Configuration;
            configuration.ConfigureServerSettings("ris-1", 500);
            configuration.ConfigureLogTargets("logs", true);
            configuration.ConfigureProjections(250);
            configuration.ConfigureSnapshotting(true, 60, 100, 1000);
            configuration.ConfigureEndPoints(new[] { new ListenEndPoint { Address = "127.0.0.1", Port = 23232, NetworkInterfaceCard = "lo" } });
            configuration.ConfigureAsMaster();
            configuration.ConfigureAsStandAlone();
            configuration.ConfigureAsSlave("ris-0", "127.0.0.1", 23233, "admin", "pw", 5);

            var current = configuration.GetCurrentConfiguration();
            Assert.Equal(("ris-1", 500, true, "logs", 250), (current.ServerIdentifier, current.MessageQueueLimit, current.UseConsole, current.FileLocation, current.DispatchInterval));
            Assert.Equal((true, 60, 100, 1000), (current.SnapshottingEnabled, current.SnapshottingInterval, current.SnapshottingMaximumBatchSize, current.SnapshottingThreshold));
            Assert.Equal(("127.0.0.1", 23232, "lo"), (current.ListenEndPoints.Single().Address, current.ListenEndPoints.Single().Port, current.ListenEndPoints.Single().NetworkInterfaceCard));
            Assert.Equal((SynchronizationRole.Slave, "ris-0", "127.0.0.1", 23233, 5), (current.SynchronizationRole, current.MasterServerIdentifier, current.MasterServerAddress, current.MasterServerPort, current.HoldOffDelay));

            sdk.Management.RequestServerRestart();
        }

        [Fact]
        public async Task LogFilesAreListedAndDownloadedInBlocksAndEventLogsRead()
        {
            using var sdk = _StandIn.Connect();
            var content = new byte[StandInServer.LogBlockSize + 1000];
            new Random(1).NextBytes(content);
            File.WriteAllBytes(Path.Combine(_StandIn.Server.LogDirectory, "big.log"), content);
            Assert.Contains(sdk.Management.QueryLogInformation(), l => l.Filename == "big.log" && l.FileSize == content.Length);

            var local = Path.GetTempFileName();
            sdk.Management.DownloadLogFile("big.log", local);
            Assert.Equal(content, File.ReadAllBytes(local));
            // A second download on the same SDK starts once the first has ended.
            await sdk.Management.DownloadLogFileAsync("big.log", local);
            Assert.Equal(content, File.ReadAllBytes(local));
            File.Delete(local);

            var since = DateTime.UtcNow.AddSeconds(-1);
            sdk.Management.RequestServerRestart();
            var entry = sdk.Management.GetEventLogsFromDateTime(since).Last();
            Assert.Equal(EventLogLevel.Warning, entry.Level);
            Assert.Contains("RequestServerRestartCommand", entry.Message);
        }

        [Fact]
        public void PingLatencyCountersAndServerInformationAreReported()
        {
            using var sdk = _StandIn.Connect();
            sdk.Management.Ping();

            Assert.True(sdk.Instrumentation.LastMeasuredLatencyMs >= 0);
            var counters = sdk.Management.GetPerformanceCounters();
            Assert.True(counters.ConnectedClients >= 1);
            Assert.True(counters.RequestsReceived >= 2);
            var information = sdk.GetServerInformation();
            Assert.False(string.IsNullOrEmpty(information.Version));
            Assert.True(information.StartedAt <= DateTime.UtcNow);
        }

        [Fact]
        public async Task AServerErrorIsThrownWithItsCode()
        {
            using var sdk = _StandIn.Connect();

            var error = Assert.Throws<RaceInformationServerException>(() => sdk.Management.DeleteDataSet("missing"));
            Assert.Equal("DataSetNotFound", error.Code);
            error = await Assert.ThrowsAsync<RaceInformationServerException>(() => sdk.GetCustomObjectsAsync<Lap>("missing", 0, 10));
            Assert.Equal("DataSetNotFound", error.Code);
            error = Assert.Throws<RaceInformationServerException>(() => ((RisServerSdk)sdk).Ping("", PingQuery.Types.PingType.InternalErrorException));
            Assert.Equal("InternalError", error.Code);
        }

        [Fact]
        public async Task RepliesAreMatchedByConversationAndAMissingReplyTimesOut()
        {
            var service = new ResponseService();
            Assert.Throws<TimeoutException>(() => service.WaitForResponse<QueryResponse>("never", 50));
            await Assert.ThrowsAsync<TimeoutException>(() => service.WaitForResponseAsync<QueryResponse>("never", 50));

            var early = new QueryResponse { ConversationId = "early" };
            service.Handle("early", early);
            Assert.Same(early, service.WaitForResponse<QueryResponse>("early", 50));

            service.Handle("other", new CommandResponse { ConversationId = "other" });
            var error = Assert.Throws<RaceInformationServerException>(() => service.WaitForResponse<QueryResponse>("other", 50));
            Assert.Equal(ErrorCodes.ResponseException.ToString(), error.Code);
        }

        [Fact]
        public async Task ManyPendingAsyncRequestsAreAllAnswered()
        {
            using var sdk = _StandIn.Connect();
            var replies = await Task.WhenAll(Enumerable.Range(0, 48).Select(_ => sdk.GetServerInformationAsync()));
            Assert.All(replies, information => Assert.False(string.IsNullOrEmpty(information.Version)));
        }
    }
}
