using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Windows.Forms;
using quateVia;
using RisStandInServer;
using VALRAVIA.RIS.Networking;
using VALRAVIA.RIS.Sdk;
using Xunit;
using Xunit.Abstractions;
using Xunit.Sdk;

namespace quateVia.Tests
{
    /// <summary>
    /// Starts the form as Program.Main does (visible, on an STA thread with its own message loop)
    /// with the bridge on a free port, and a stand-in RIS server holding one data set.
    /// </summary>
    public sealed class BridgeFixture : IDisposable
    {
        public readonly int BridgePort = FreePort();
        public readonly StandInServer Ris = new StandInServer();
        readonly Thread _ui;

        public BridgeFixture()
        {
            Ris.Start(0, "admin", "secret");
            var sdk = RisServerSdkFactory.Create();
            sdk.Connect("127.0.0.1:" + Ris.Port, "admin", "secret", EncryptionMethod.None, new ClientInformation());
            sdk.Management.CreateDataSet("T1", "T1", "test set");
            sdk.Disconnect();

            var shown = new ManualResetEventSlim();
            _ui = new Thread(() =>
            {
                var form = new frmquateVia("127.0.0.1", true, true);
                form.ipRISBridge.LocalPort = BridgePort;
                form.Shown += (s, e) => shown.Set();
                form.Show();
                Application.Run();
            }) { IsBackground = true };
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            Assert.True(shown.Wait(30000), "the form did not show");
        }

        /// <summary>Connects a bridge client and reads lines until the greeting's last line.</summary>
        public (TcpClient Client, StreamReader Reader, StreamWriter Writer, List<string> Greeting) Connect()
        {
            var client = new TcpClient();
            for (var deadline = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(200))
            {
                try { client.Connect(IPAddress.Loopback, BridgePort); break; }
                catch (SocketException) when (DateTime.UtcNow < deadline) { }
            }
            client.ReceiveTimeout = 20000;
            var reader = new StreamReader(client.GetStream());
            var writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            var greeting = new List<string>();
            do greeting.Add(reader.ReadLine()); while (!greeting[greeting.Count - 1].StartsWith("*TimingDataSet"));
            return (client, reader, writer, greeting);
        }

        static int FreePort()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            var port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            return port;
        }

        public void Dispose()
        {
            if (_ui.IsAlive) Quit();
            Ris.Stop();
        }

        /// <summary>Sends $QUIT as a client does; true when the form's message loop has ended.</summary>
        public bool Quit()
        {
            var (client, _, writer, _) = Connect();
            using (client) writer.WriteLine("$QUIT");
            return _ui.Join(30000);
        }
    }

    /// <summary>
    /// Runs the $QUIT test last: a Mono process has one Windows Forms synchronization context, so
    /// the fixture's form is the only one and must stay open for the other tests.
    /// </summary>
    public class QuitLastOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name == nameof(BridgeTests.QuitClosesTheFormAndEndsItsMessageLoop));
    }

    [TestCaseOrderer("quateVia.Tests.QuitLastOrderer", "quateVia.Tests")]
    public class BridgeTests : IClassFixture<BridgeFixture>
    {
        readonly BridgeFixture _fixture;

        public BridgeTests(BridgeFixture fixture) => _fixture = fixture;

        [Fact]
        public void BridgeListensAndGreetsAClient()
        {
            var (client, _, _, greeting) = _fixture.Connect();
            using (client)
            {
                Assert.Equal("*RISSERVER=127.0.0.1", greeting[0]);
                Assert.StartsWith("*RISPORT=", greeting[1]);
                Assert.Equal("*TimingDataSet Not Set", greeting[greeting.Count - 1]);
            }
        }

        [Fact]
        public void RisServerCommandsAreParsedByTheirRules()
        {
            var (client, reader, writer, _) = _fixture.Connect();
            using (client)
            {
                string Ask(string line)
                {
                    writer.WriteLine(line);
                    return reader.ReadLine();
                }

                Assert.Equal("*PORT=4711", Ask("$RISSERVER PORT  4711 "));
                Assert.Equal("*AUTOSUBSCRIBE=False", Ask("$RISSERVER AUTOSUBSCRIBE False"));
                Assert.Equal("*AUTOSUBSCRIBE=True", Ask("$RISSERVER AUTOSUBSCRIBE false"));
                Assert.Equal("*AUTOSERIES=True", Ask("$RISSERVER AUTOSERIES"));
                Assert.Equal("*activeRunId=0", Ask("$RISSERVER RUNID abc"));
                Assert.Equal("*activeRunId=7", Ask("$RISSERVER RUNID 7"));
                Assert.Equal("*SUBSCRIBE lap", Ask("$RISSERVER SUBSCRIBE lap"));
                Assert.Equal("*SUBSCRIBE NOSUCH convert to -> ALL", Ask("$RISSERVER SUBSCRIBE NOSUCH"));
                Assert.Equal("*UNKNOWN RISSERVER command: server x", Ask("$RISSERVER server x"));
                Assert.Equal("Command: $risserver PORT 1 not found.", Ask("$risserver PORT 1"));
            }
        }

        [Fact]
        public void ConnectOverTheBridgeRelaysTheDataSets()
        {
            var (client, reader, writer, _) = _fixture.Connect();
            using (client)
            {
                writer.WriteLine("$RISSERVER PORT " + _fixture.Ris.Port);
                writer.WriteLine("$RISSERVER PASSWORD secret");
                writer.WriteLine("$RISSERVER CONNECT");
                var lines = new List<string>();
                do lines.Add(reader.ReadLine()); while (!lines[lines.Count - 1].StartsWith("*TIMINGSETS="));
                var dataSets = lines.Find(l => l.StartsWith("*DATASETS="));
                Assert.StartsWith("*DATASETS=VALRAVIA.RIS.Sdk.Types.DataSet[]:[{", dataSets);
                Assert.Contains("\"Code\":\"T1\"", dataSets);
            }
        }

        [Fact]
        public void QuitClosesTheFormAndEndsItsMessageLoop()
        {
            Assert.True(_fixture.Quit());
        }
    }
}
