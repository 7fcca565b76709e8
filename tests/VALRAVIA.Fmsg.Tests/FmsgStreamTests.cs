using System;
using System.Collections.Concurrent;
using System.Net;
using System.Net.Sockets;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;
using VALRAVIA.Fmsg.Networking;
using VALRAVIA.Fmsg.Protocol;
using Xunit;

namespace VALRAVIA.Fmsg.Tests
{
    public class FmsgStreamTests
    {
        static T Within<T>(Func<T> func)
        {
            var task = Task.Run(func);
            Assert.True(task.Wait(5000), "timed out");
            return task.Result;
        }

        static void WaitFor(BlockingCollection<FmsgStreamState> states, FmsgStreamState expected)
        {
            while (states.TryTake(out var state, 5000))
            {
                if (state == expected)
                {
                    return;
                }
            }

            Assert.Fail($"state {expected} not reached");
        }

        [Fact]
        public void ClientAndServerExchangeMessagesAndSeeTheDisconnect()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            using (var client = new FmsgStream())
            using (var server = new FmsgStream())
            {
                var clientStates = new BlockingCollection<FmsgStreamState>();
                var serverStates = new BlockingCollection<FmsgStreamState>();
                client.StateChanged += (s, e) => clientStates.Add(e.State);
                server.StateChanged += (s, e) => serverStates.Add(e.State);

                client.Connect("127.0.0.1", ((IPEndPoint) listener.LocalEndpoint).Port);
                server.Connect(listener.AcceptSocket(), new ConnectionInformation(), null);
                listener.Stop();
                WaitFor(clientStates, FmsgStreamState.Connected);
                Assert.True(server.IsServer);

                client.Send(new FmsgMessage("Test.Request", new byte[] {1, 2, 3}));
                var request = Within(server.Receive);
                Assert.Equal("Test.Request", request.MessageType);
                Assert.Equal(new byte[] {1, 2, 3}, request.Data);

                server.Send(new FmsgMessage("Test.Response", new byte[] {4}));
                var response = Within(client.Receive);
                Assert.Equal("Test.Response", response.MessageType);
                Assert.Equal(new byte[] {4}, response.Data);

                client.Disconnect();
                WaitFor(clientStates, FmsgStreamState.Disconnected);
                WaitFor(serverStates, FmsgStreamState.DisconnectedEndPoint);
                Assert.False(server.Connected);
            }
        }

        [Fact]
        public void AnEncryptedClientRefusesAServerCertificateThatNoAuthorityIssued()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            // Loaded before the client's connect callback creates its SslStream: Mono deadlocks when both
            // first set up its certificate provider at once.
            var certificate = new X509Certificate2("localhost.pfx", "");
            using (var client = new FmsgStream())
            using (var server = new FmsgStream())
            {
                var clientStates = new BlockingCollection<FmsgStreamState>();
                client.StateChanged += (s, e) => clientStates.Add(e.State);

                client.Connect("localhost", ((IPEndPoint) listener.LocalEndpoint).Port, true);
                server.Connect(listener.AcceptSocket(), new ConnectionInformation(), certificate);
                listener.Stop();
                WaitFor(clientStates, FmsgStreamState.Error);
                Assert.False(client.Connected);
            }
        }
    }
}
