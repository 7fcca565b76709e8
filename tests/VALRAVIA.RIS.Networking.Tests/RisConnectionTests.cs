using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using Google.Protobuf;
using RisStandInServer;
using VALRAVIA.RIS.Protocol.v1;
using Xunit;

namespace VALRAVIA.RIS.Networking.Tests
{
    public class RisConnectionTests : IDisposable
    {
        const string User = "admin";
        const string Password = "secret";

        readonly StandInServer _Server = new StandInServer();
        readonly RisConnection _Connection = new RisConnection(null);
        readonly BlockingCollection<RisConnectionState> _States = new BlockingCollection<RisConnectionState>();
        readonly int _Port;

        public RisConnectionTests()
        {
            _Port = _Server.Start(0, User, Password);
            _Connection.StateChanged += (sender, e) => _States.Add(e.State);
        }

        public void Dispose()
        {
            _Connection.Dispose();
            _Server.Stop();
        }

        void Connect(string password = Password, int port = 0)
        {
            _Connection.Connect($"127.0.0.1:{(port == 0 ? _Port : port)}", User, password, EncryptionMethod.None, new ClientInformation { Name = "tests" }, 5000);
        }

        RisConnectionState[] StatesUntil(params RisConnectionState[] last)
        {
            var states = _States.GetConsumingEnumerable(new System.Threading.CancellationTokenSource(10000).Token);
            var seen = new System.Collections.Generic.List<RisConnectionState>();
            foreach (var state in states)
            {
                seen.Add(state);
                if (seen.Skip(Math.Max(0, seen.Count - last.Length)).SequenceEqual(last))
                {
                    break;
                }
            }

            return seen.ToArray();
        }

        string[] LoggedRequestTypes() => File.ReadAllLines(_Server.RequestLogPath).Select(line => line.Split(' ').Last()).ToArray();

        [Fact]
        public void Connect_LogsIn_AndReportsItsStatesInOrder()
        {
            Connect();

            Assert.Equal(new[] { RisConnectionState.Connecting, RisConnectionState.Authenticating, RisConnectionState.Streaming }, _States.ToArray());
            Assert.Equal(RisConnectionState.Streaming, _Connection.ConnectionState);
            Assert.Equal("VALRAVIA.RIS.Protocol.v1.LoginCommand", LoggedRequestTypes().First());
        }

        [Fact]
        public void Connect_Refused_FailsWithTheMatchingCode()
        {
            var wrongPassword = Assert.Throws<NetworkingException>(() => Connect("wrong"));
            Assert.Same(ErrorCodes.AuthenticationFailed, wrongPassword.Code);
            Assert.Equal(RisConnectionState.AuthenticationFailed, _Connection.ConnectionState);

            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var closedPort = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var nobodyListening = Assert.Throws<NetworkingException>(() => Connect(port: closedPort));
            Assert.Same(ErrorCodes.ConnectFailed, nobodyListening.Code);
            Assert.Equal(RisConnectionState.ConnectionFailed, _Connection.ConnectionState);
        }

        [Fact]
        public void SendMsg_ReachesThePeerAsRisRequest_AndItsReplyIsRaised()
        {
            var received = new BlockingCollection<IMessage>();
            _Connection.MessageReceived += (sender, message) => received.Add(message);
            Connect();

            var conversationId = _Connection.SendMsg(new PingQuery { Message = "hello" });

            Assert.True(received.TryTake(out var reply, 5000));
            var response = Assert.IsType<QueryResponse>(reply);
            Assert.Equal(conversationId, response.ConversationId);
            Assert.Equal("\"hello\"", response.DataJson);
            Assert.Contains(File.ReadAllLines(_Server.RequestLogPath), line => line.EndsWith($" {conversationId} VALRAVIA.RIS.Protocol.v1.PingQuery"));
        }

        [Fact]
        public void DroppedConnection_IsReconnected_AndResynchronized()
        {
            Connect();
            StatesUntil(RisConnectionState.Streaming);

            _Server.Stop();
            _Server.Start(_Port, User, Password);

            var states = StatesUntil(RisConnectionState.Streaming, RisConnectionState.Resynchronizing, RisConnectionState.Streaming);
            Assert.Equal(new[] { RisConnectionState.ConnectionLost, RisConnectionState.Reconnecting }, states.Take(2).ToArray());
            Assert.Equal(RisConnectionState.Streaming, _Connection.ConnectionState);
            _Connection.SendMsg(new PingQuery());
        }

        [Fact]
        public void Disconnect_SendsLogoutCommand_AndCloses()
        {
            Connect();
            StatesUntil(RisConnectionState.Streaming);

            _Connection.Disconnect();

            Assert.Equal(new[] { RisConnectionState.Disconnecting, RisConnectionState.Disconnected }, _States.ToArray());
            Assert.Equal("VALRAVIA.RIS.Protocol.v1.LogoutCommand", LoggedRequestTypes().Last());
            Assert.Throws<NetworkingException>(() => _Connection.SendMsg(new PingQuery()));
        }

        [Theory]
        [InlineData("server", "server", 0)]
        [InlineData("server:8080", "server", 8080)]
        [InlineData("ris.example.com:8080", "ris.example.com", 8080)]
        [InlineData("10.0.0.5", "10.0.0.5", 0)]
        [InlineData("10.0.0.5:4000", "10.0.0.5", 4000)]
        [InlineData("127.0.0.1:23232", "localhost", 23232)]
        public void NetworkAddressParser_SplitsHostAndPort(string address, string host, int port)
        {
            var parsed = new NetworkAddressParser(address);

            Assert.Equal(host, parsed.Address);
            Assert.Equal(port, parsed.Port);
        }
    }
}
