using System;
using System.Collections.Concurrent;
using System.ComponentModel;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using nsoftware.IPWorks;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	/// <summary>
	/// Runs the licence check once, before any test of the collection.
	/// </summary>
	public class LicenceCheck
	{
		public Exception Refusal;

		public LicenceCheck()
		{
			try
			{
				new Ipdaemon().Config("LicenseInfo");
			}
			catch (Exception e)
			{
				Refusal = e;
			}
		}
	}

	[CollectionDefinition("Ipdaemon")]
	public class IpdaemonCollection : ICollectionFixture<LicenceCheck>
	{
	}

	[Collection("Ipdaemon")]
	public class IpdaemonTests : IDisposable
	{
		private readonly LicenceCheck licence;
		private readonly Ipdaemon daemon;
		private readonly BlockingCollection<string> connected = new BlockingCollection<string>();
		private readonly BlockingCollection<IpdaemonDataInEventArgs> dataIn = new BlockingCollection<IpdaemonDataInEventArgs>();
		private readonly BlockingCollection<IpdaemonAsyncCompletedEventArgs> sendLineCompleted = new BlockingCollection<IpdaemonAsyncCompletedEventArgs>();

		public IpdaemonTests(LicenceCheck licence)
		{
			this.licence = licence;
			daemon = NewDaemon(FreePort());
			daemon.OnConnected += (s, e) => connected.Add(e.ConnectionId);
			daemon.OnDataIn += (s, e) => dataIn.Add(e);
			daemon.SendLineCompleted += (s, e) => sendLineCompleted.Add(e);
		}

		public void Dispose()
		{
			daemon.Dispose();
		}

		/// <summary>
		/// Set up as the program's Designer and Load do it: line mode, a runtime licence string,
		/// a SyncRoot read from a resource that holds none, and CRLF as the line end.
		/// </summary>
		private static Ipdaemon NewDaemon(int port)
		{
			object syncRootResource = null;
			Ipdaemon d = new Ipdaemon();
			d.ConnectionBacklog = 0;
			d.DefaultMaxLineLength = 4096;
			d.DefaultSingleLineMode = true;
			d.LocalHost = "127.0.0.1";
			d.LocalPort = port;
			d.RuntimeLicense = "YOUR_IPWORKS_RUNTIME_LICENSE";
			d.SyncRoot = (ISynchronizeInvoke) syncRootResource;
			d.DefaultEOL = "\r\n";
			return d;
		}

		internal static int FreePort()
		{
			TcpListener probe = new TcpListener(IPAddress.Loopback, 0);
			probe.Start();
			int port = ((IPEndPoint) probe.LocalEndpoint).Port;
			probe.Stop();
			return port;
		}

		// A port bound without listening: connects to it are refused, and no other socket can take it
		// while this one stays open.
		internal static Socket RefusingSocket()
		{
			Socket bound = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
			bound.Bind(new IPEndPoint(IPAddress.Loopback, 0));
			return bound;
		}

		private TcpClient Connect(out string connectionId)
		{
			TcpClient client = new TcpClient();
			client.Connect(IPAddress.Loopback, daemon.LocalPort);
			client.ReceiveTimeout = 5000;
			Assert.True(connected.TryTake(out connectionId, 5000), "OnConnected did not fire");
			return client;
		}

		private static void Send(TcpClient client, string text)
		{
			byte[] bytes = Encoding.ASCII.GetBytes(text);
			client.GetStream().Write(bytes, 0, bytes.Length);
		}

		private IpdaemonDataInEventArgs NextLine()
		{
			IpdaemonDataInEventArgs e;
			Assert.True(dataIn.TryTake(out e, 5000), "OnDataIn did not fire");
			return e;
		}

		internal static string ReadLine(TcpClient client)
		{
			StringBuilder line = new StringBuilder();
			NetworkStream stream = client.GetStream();
			while (!line.ToString().EndsWith("\r\n", StringComparison.Ordinal))
			{
				int b = stream.ReadByte();
				if (b < 0)
				{
					break;
				}
				line.Append((char) b);
			}
			return line.ToString();
		}

		[Fact]
		public void LicenceCheckRefuses()
		{
			Assert.NotNull(licence.Refusal);
			Assert.Equal("LicenseException", licence.Refusal.GetType().Name);
		}

		[Fact]
		public void ServesTwoClientsLineByLine()
		{
			daemon.Listening = true;
			Assert.True(daemon.Listening);
			string id1, id2;
			using (TcpClient first = Connect(out id1))
			using (TcpClient second = Connect(out id2))
			{
				Assert.Equal(2, daemon.Connections.Count);
				Assert.All(daemon.Connections.Values, c => Assert.Equal("127.0.0.1", c.RemoteHost));
				Assert.Equal(new[] { id1, id2 }.OrderBy(i => i), daemon.Connections.ToArray().Select(p => p.Value.ConnectionId).OrderBy(i => i));

				Send(first, "one\r\ntwo\r\n");
				IpdaemonDataInEventArgs a = NextLine(), b = NextLine();
				Assert.Equal(new[] { "one", "two" }, new[] { a.Text, b.Text });
				Assert.True(a.EOL && b.EOL);
				Assert.Equal(id1, a.ConnectionId);

				Send(second, "spl");
				Thread.Sleep(200);
				Send(second, "it\r\n");
				IpdaemonDataInEventArgs c2 = NextLine();
				Assert.Equal("split", c2.Text);
				Assert.Equal(id2, c2.ConnectionId);

				daemon.SendLine(id2, "to second");
				Assert.Equal("to second\r\n", ReadLine(second));
				daemon.SendLineAsync(id2, "again").Wait(5000);
				Assert.Equal("again\r\n", ReadLine(second));
				IpdaemonAsyncCompletedEventArgs done;
				Assert.True(sendLineCompleted.TryTake(out done, 5000), "SendLineCompleted did not fire");
				Assert.Equal(0, done.ErrorCode);
				Thread.Sleep(200);
				Assert.Equal(0, first.Available);

				daemon.Disconnect(id1);
				Assert.Equal(0, first.GetStream().Read(new byte[1], 0, 1));
				SpinWait.SpinUntil(() => daemon.Connections.Count == 1, 5000);
				Assert.Equal(id2, daemon.Connections.Values.Single().ConnectionId);
			}
		}

		[Fact]
		public void SplitsALineLongerThanTheMaximum()
		{
			daemon.DefaultMaxLineLength = 10;
			daemon.Listening = true;
			string id;
			using (TcpClient client = Connect(out id))
			{
				string line = new string('x', 25);
				Send(client, line + "\r\n");
				StringBuilder received = new StringBuilder();
				IpdaemonDataInEventArgs part = NextLine();
				Assert.False(part.EOL);
				while (true)
				{
					received.Append(part.Text);
					if (part.EOL)
					{
						break;
					}
					Assert.True(part.Text.Length <= 10);
					part = NextLine();
				}
				Assert.Equal(line, received.ToString());
			}
		}

		[Fact]
		public void ReportsAPortInUse()
		{
			daemon.Listening = true;
			using (Ipdaemon other = NewDaemon(daemon.LocalPort))
			{
				Assert.Throws<IPWorksIpdaemonException>(() => other.Listening = true);
				Assert.False(other.Listening);
			}
		}
	}
}
