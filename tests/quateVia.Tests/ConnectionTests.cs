using System;
using System.Collections.Generic;
using System.Configuration;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using Xunit;

namespace quateVia.Tests
{
    /// <summary>The RIS connections (servers 1 and 2) and closing the window.</summary>
    public partial class BridgeTests
    {
        /// <summary>A Connect button's caption and its status label, as "caption|status".</summary>
        string State(string button = "btnConnectRIS", string label = "labConnectionStatus") =>
            _fixture.OnUi(() => _fixture.Field<Button>(button).Text + "|" + _fixture.Field<Label>(label).Text);

        void Click(string button) => _fixture.OnUi(() => { _fixture.Field<Button>(button).PerformClick(); return 0; });

        [Fact]
        public void ConnectButtonAndCommandsConnectAndDisconnectServer1()
        {
            _fixture.EnsureConnected();
            using (var client = _fixture.Connect())
            {
                Click("btnConnectRIS");
                Until(() => State() == "Connect|Disconnected");
                Click("btnConnectRIS");
                client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
                Until(() => State() == "Disconnect|Connected");
                TimingSetListsItsRun(client);

                client.Send("$DISCONNECT");
                Until(() => State() == "Connect|Stopped receiving streaming data");
                client.Send("$CONNECT");
                client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
                Until(() => State() == "Disconnect|Connected");

                client.Reply("$RISSERVER DISCONNECT", "*DISCONNECT");
                Until(() => State() == "Connect|Disconnected");
                client.Reply("$RISSERVER CONNECT", "*CONNECT");
                client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
                Until(() => State() == "Disconnect|Connected");
            }
        }

        [Fact]
        public void EmptyOrWrongPasswordIsRefused()
        {
            _fixture.EnsureConnected();
            using (var client = _fixture.Connect())
            {
                client.Reply("$RISSERVER DISCONNECT", "*DISCONNECT");
                Until(() => State() == "Connect|Disconnected");

                _fixture.OnUi(() => _fixture.Field<TextBox>("edtPassword").Text = "");
                Click("btnConnectRIS");
                Assert.Equal("Connect|Disconnected", State());

                client.Reply("$RISSERVER SERVER 127.0.0.1", "*SERVER=127.0.0.1");
                client.Reply("$RISSERVER USER admin", "*USER=admin");
                client.Reply("$RISSERVER PASSWORD wrong", "*PASSWORD=wrong");
                client.Reply("$RISSERVER CONNECT", "*CONNECT");
                Until(() => State().Contains("Login as 'admin' refused: Authentication failed for user 'admin'."));
                Assert.StartsWith("Connect|", State());

                client.Reply("$RISSERVER PASSWORD secret", "*PASSWORD=secret");
                client.Send("$RISSERVER CONNECT");
                client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
            }
        }

        [Fact]
        public void Server1ReconnectsWhenTheServerComesBack()
        {
            _fixture.EnsureConnected();
            var port = _fixture.Ris.Port;
            using (var client = _fixture.Connect())
            {
                // Lost while subscribed: the SDK logs in again and the data sets are bound anew.
                TimingSetListsItsRun(client);
                _fixture.Ris.Stop();
                Until(() => State() == "CONNECT|Trying to reconnect...");
                _fixture.Ris.Start(port, "admin", "secret");
                client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
                Until(() => State() == "Disconnect|Receiving streaming data");
                TimingSetListsItsRun(client);

                // Away when connecting: the status timer retries with its backoff.
                client.Reply("$RISSERVER DISCONNECT", "*DISCONNECT");
                Until(() => State() == "Connect|Disconnected");
                _fixture.Ris.Stop();
                client.Send("$RISSERVER CONNECT");
                Until(() => State().StartsWith("RETRY|VALRAVIA.RIS.Networking.NetworkingException"));
                _fixture.Ris.Start(port, "admin", "secret");
                client.ReadUntil(l => l.StartsWith("*TIMINGSETS="));
                Until(() => State() == "Disconnect|Connected");
            }
        }

        [Fact]
        public void Server2LoadsTheTelemetrySets()
        {
            _fixture.EnsureConnected();
            var port2 = _fixture.OnUi(() => _fixture.Field<TextBox>("edtRISPort2").Text);
            using (var client = _fixture.Connect())
            {
                client.Reply("$RISSERVER2 SERVER 127.0.0.1", "*SERVER2=127.0.0.1");
                client.Reply("$RISSERVER2 PORT " + _fixture.Ris.Port, "*PORT2=" + _fixture.Ris.Port);
                client.Reply("$RISSERVER2 CONNECT", "*CONNECT2");
                Assert.Contains("\"Code\":\"Telemetry-TV\"", client.ReadUntil(l => l.StartsWith("*DATASETS2=")).Last());
                Until(() => State("btnConnectRIS2", "labConnectionStatus2") == "Disconnect|Connected");
                Assert.True(_fixture.OnUi(() => _fixture.Form.TelevisionTelemetryClientDataSet != null));

                Click("btnConnectRIS2");
                Until(() => State("btnConnectRIS2", "labConnectionStatus2") == "Connect|Disconnected");
                Assert.True(_fixture.OnUi(() => _fixture.Form.TelevisionTelemetryClientDataSet == null));
                Click("btnConnectRIS2");
                client.ReadUntil(l => l.StartsWith("*DATASETS2="));

                client.Reply("$RISSERVER2 DISCONNECT", "*DISCONNECT2");
                Until(() => State("btnConnectRIS2", "labConnectionStatus2") == "Connect|Disconnected");
                client.Reply("$RISSERVER2 PORT " + port2, "*PORT2=" + port2);
            }
        }

        /// <summary>Runs last (CloseLastOrderer): the form ends with it.</summary>
        [Fact]
        public void ClosingTheWindowSavesTheSettingsAndEndsTheProgram()
        {
            var password = Guid.NewGuid().ToString("N");
            using (var client = _fixture.Connect())
                client.Reply("$RISSERVER PASSWORD " + password, "*PASSWORD=" + password);

            Assert.True(_fixture.CloseWindow());
            var settings = (ApplicationSettingsBase)typeof(frmquateVia).Assembly
                .GetType("quateVia.Properties.Settings").GetProperty("Default").GetValue(null);
            settings.Reload();
            var saved = (string)settings["RISPassword"];
            Assert.NotEqual(password, saved);
            Assert.Equal(password, new SimpleAES().Decrypt(saved));
        }
    }

    /// <summary>The program as the README starts it, in a process of its own with its own HOME.</summary>
    public class ProgramProcessTests : IDisposable
    {
        readonly string _home = Directory.CreateDirectory(Path.Combine(Path.GetTempPath(), "quateVia-home-" + Guid.NewGuid().ToString("N"))).FullName;

        public void Dispose() => Directory.Delete(_home, true);

        Process Start(string arguments)
        {
            var exe = Path.Combine(Path.GetDirectoryName(typeof(frmquateVia).Assembly.Location), "quateVia.exe");
            var info = new ProcessStartInfo("mono", "\"" + exe + "\" " + arguments) { UseShellExecute = false };
            info.EnvironmentVariables["HOME"] = _home;
            return Process.Start(info);
        }

        /// <summary>
        /// Sends a line to the bridge of the program started with --ris-server=server, found by its
        /// greeting on the ports the program tries.
        /// </summary>
        static void Send(string server, string line)
        {
            for (var deadline = DateTime.UtcNow.AddSeconds(30); DateTime.UtcNow < deadline; Thread.Sleep(500))
                for (var port = 23230; port <= 23240; port++)
                    try
                    {
                        using (var client = new TcpClient("127.0.0.1", port) { ReceiveTimeout = 2000 })
                        {
                            if (new StreamReader(client.GetStream()).ReadLine() != "*RISSERVER=" + server) continue;
                            var bytes = Encoding.UTF8.GetBytes(line + "\r\n");
                            client.GetStream().Write(bytes, 0, bytes.Length);
                            return;
                        }
                    }
                    catch (SocketException) { }
                    catch (IOException) { }
            Assert.Fail("the program's bridge was not found");
        }

        [Fact]
        public void HiddenProgramWithNoClientEndsByItself()
        {
            var watch = Stopwatch.StartNew();
            using (var program = Start(""))
                try
                {
                    Assert.True(program.WaitForExit(90000), "the hidden program did not end");
                    Assert.Equal(0, program.ExitCode);
                    Assert.True(watch.Elapsed.TotalSeconds > 30, "ended after " + watch.Elapsed);
                }
                finally { if (!program.HasExited) program.Kill(); }
        }

        [Fact]
        public void QuitEndsTheProgram()
        {
            var server = "quit-" + Guid.NewGuid().ToString("N");
            using (var program = Start("--visible --ris-server=" + server))
                try
                {
                    Send(server, "$QUIT");
                    Assert.True(program.WaitForExit(20000), "the program did not end");
                    Assert.Equal(0, program.ExitCode);
                }
                finally { if (!program.HasExited) program.Kill(); }
        }

        [Fact]
        public void ATireTypeStatusPostWithALapThatIsNoNumberLeavesTheProgramRunning()
        {
            var server = "post-" + Guid.NewGuid().ToString("N");
            using (var program = Start("--visible --ris-server=" + server))
                try
                {
                    Send(server, "$POST TireTypeStatus 98\uFFFDx\uFFFDUsed\uFFFDAlternate\uFFFD7");
                    Send(server, "$QUIT");
                    Assert.True(program.WaitForExit(20000), "the program did not end");
                    Assert.Equal(0, program.ExitCode);
                }
                finally { if (!program.HasExited) program.Kill(); }
        }
    }
}
