using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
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
    /// with the bridge on a free port, and a stand-in RIS server fed by the libraries' example.
    /// </summary>
    public sealed class BridgeFixture : IDisposable
    {
        public readonly int BridgePort = FreePort();
        public readonly StandInServer Ris = new StandInServer();
        public frmquateVia Form;
        SynchronizationContext _context;
        readonly Thread _ui;

        public BridgeFixture()
        {
            Ris.Start(0, "admin", "secret");
            Feed();

            var shown = new ManualResetEventSlim();
            _ui = new Thread(() =>
            {
                Form = new frmquateVia("127.0.0.1", true, true);
                _context = SynchronizationContext.Current;
                Form.ipRISBridge.LocalPort = BridgePort;
                Form.Shown += (s, e) => shown.Set();
                Form.Show();
                Application.Run();
            }) { IsBackground = true };
            _ui.SetApartmentState(ApartmentState.STA);
            _ui.Start();
            Assert.True(shown.Wait(30000), "the form did not show");
        }

        /// <summary>Runs the libraries' example against the stand-in, as the README does.</summary>
        public void Feed() =>
            Assembly.Load("FeedStandIn").EntryPoint.Invoke(null, new object[] { new[] { "127.0.0.1:" + Ris.Port, "admin", "secret" } });

        /// <summary>Connects a bridge client and reads lines until the greeting's last line.</summary>
        public BridgeClient Connect()
        {
            var client = new TcpClient();
            for (var deadline = DateTime.UtcNow.AddSeconds(20); ; Thread.Sleep(200))
            {
                try { client.Connect(IPAddress.Loopback, BridgePort); break; }
                catch (SocketException) when (DateTime.UtcNow < deadline) { }
            }
            var bridge = new BridgeClient(client);
            // With a timing set, the greeting goes on with its Events and Runs; they are read and left out.
            if (bridge.Greeting.Last() != "*TimingDataSet Not Set")
                for (var n = OnUi(() => Form.TimingClientDataSet.All<RentaVex.Types.Event>().Count() + Form.TimingClientDataSet.All<RentaVex.Types.Run>().Count()); n > 0; n--)
                    bridge.ReadLine();
            return bridge;
        }

        /// <summary>Connects RIS server 1 over the bridge unless it is connected.</summary>
        public void EnsureConnected()
        {
            if (OnUi(() => Field<Button>("btnConnectRIS").Text) == "Disconnect") return;
            using (var client = Connect())
            {
                client.Send("$RISSERVER PORT " + Ris.Port);
                client.Send("$RISSERVER PASSWORD secret");
                client.Send("$RISSERVER CONNECT");
                client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
            }
        }

        /// <summary>A second client of the stand-in, to change and check objects on the server.</summary>
        public IRisServerSdk Sdk()
        {
            var sdk = RisServerSdkFactory.Create();
            sdk.Connect("127.0.0.1:" + Ris.Port, "admin", "secret");
            return sdk;
        }

        /// <summary>
        /// Runs on the form's thread, as its own handlers do, through the thread's context: the form's
        /// own handle is made anew while it hides or shows (ShowInTaskbar), and can't be invoked then.
        /// </summary>
        public T OnUi<T>(Func<T> function)
        {
            var result = default(T);
            _context.Send(_ => result = function(), null);
            return result;
        }

        /// <summary>One of the form's controls or fields, by its name in the form.</summary>
        public T Field<T>(string name) =>
            (T)typeof(frmquateVia).GetField(name, BindingFlags.Instance | BindingFlags.NonPublic | BindingFlags.Public).GetValue(Form);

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
            using (var client = Connect()) client.Send("$QUIT");
            return _ui.Join(30000);
        }

        /// <summary>Closes the window as its close box does; true when the form's message loop has ended.</summary>
        public bool CloseWindow()
        {
            _context.Post(_ => Form.Close(), null);
            return _ui.Join(30000);
        }
    }

    /// <summary>A TCP client of the bridge: CRLF lines, the greeting read on connect.</summary>
    public sealed class BridgeClient : IDisposable
    {
        readonly TcpClient _client;
        readonly StreamReader _reader;
        readonly StreamWriter _writer;
        public readonly List<string> Greeting;

        public BridgeClient(TcpClient client)
        {
            _client = client;
            client.ReceiveTimeout = 20000;
            _reader = new StreamReader(client.GetStream());
            _writer = new StreamWriter(client.GetStream()) { NewLine = "\r\n", AutoFlush = true };
            Greeting = ReadUntil(l => l.StartsWith("*TimingDataSet"));
        }

        public void Send(string line) => _writer.WriteLine(line);

        public string ReadLine() => _reader.ReadLine();

        /// <summary>Sends a line and returns the first line of the reply that starts so, past lines broadcast meanwhile.</summary>
        public string Reply(string line, string start)
        {
            Send(line);
            return ReadUntil(l => l.StartsWith(start)).Last();
        }

        /// <summary>Reads lines up to and including the first that matches.</summary>
        public List<string> ReadUntil(Predicate<string> last)
        {
            var lines = new List<string>();
            var deadline = DateTime.UtcNow.AddSeconds(60);
            do
            {
                Assert.True(DateTime.UtcNow < deadline, "no matching line in 60 s; read: " + string.Join(" | ", lines));
                lines.Add(ReadLine());
            }
            while (!last(lines[lines.Count - 1]));
            return lines;
        }

        public void Dispose() => _client.Dispose();
    }

    /// <summary>
    /// Runs the test that closes the window last: a Mono process has one Windows Forms
    /// synchronization context, so the fixture's form is the only one and must stay open for the
    /// other tests ($QUIT is sent to a program of its own, in ProgramProcessTests).
    /// </summary>
    public class CloseLastOrderer : ITestCaseOrderer
    {
        public IEnumerable<TTestCase> OrderTestCases<TTestCase>(IEnumerable<TTestCase> testCases) where TTestCase : ITestCase =>
            testCases.OrderBy(t => t.TestMethod.Method.Name == nameof(BridgeTests.ClosingTheWindowSavesTheSettingsAndEndsTheProgram));
    }

    /// <summary>
    /// The jobs of the program, through the form as Program creates it and TCP clients of its
    /// bridge. The class is split over several files, one a group of jobs; all share the fixture's
    /// one form, so a test that changes the connection puts it back.
    /// </summary>
    [TestCaseOrderer("quateVia.Tests.CloseLastOrderer", "quateVia.Tests")]
    public partial class BridgeTests : IClassFixture<BridgeFixture>
    {
        readonly BridgeFixture _fixture;

        public BridgeTests(BridgeFixture fixture) => _fixture = fixture;

        /// <summary>Subscribes the timing set, once it is bound, until $HEARTBEAT lists its run.</summary>
        static void TimingSetListsItsRun(BridgeClient client) =>
            Until(() =>
            {
                client.Send("$RISSERVER SUBSCRIBE ALL");
                client.Send("$HEARTBEAT");
                return client.ReadUntil(l => l.StartsWith("*liveRunId=")).Any(l => l.StartsWith("*RentaVex.Types.Run:"));
            });

        /// <summary>Waits up to 20 s for the condition.</summary>
        static void Until(Func<bool> condition)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(20); !condition(); Thread.Sleep(100))
                Assert.True(DateTime.UtcNow < deadline, "timed out");
        }

        [Fact]
        public void BridgeListensAndGreetsAClient()
        {
            using (var client = _fixture.Connect())
            {
                Assert.Equal("*RISSERVER=127.0.0.1", client.Greeting[0]);
                Assert.StartsWith("*RISPORT=", client.Greeting[1]);
                Assert.StartsWith("*TimingDataSet", client.Greeting[client.Greeting.Count - 1]);
            }
        }
    }
}
