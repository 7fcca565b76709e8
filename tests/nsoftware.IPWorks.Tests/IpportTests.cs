using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	public class IpportTests
	{
		[Fact]
		public void TalksLineByLineUntilTheServerCloses()
		{
			BlockingCollection<IpportDataInEventArgs> dataIn = new BlockingCollection<IpportDataInEventArgs>();
			BlockingCollection<IpportDisconnectedEventArgs> disconnected = new BlockingCollection<IpportDisconnectedEventArgs>();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			using (Ipport port = new Ipport())
			{
				port.EOL = "\r\n";
				port.OnDataIn += (s, e) => dataIn.Add(e);
				port.OnDisconnected += (s, e) => disconnected.Add(e);
				port.Connect("127.0.0.1", ((IPEndPoint) listener.LocalEndpoint).Port);
				Assert.True(port.Connected);
				using (TcpClient server = listener.AcceptTcpClient())
				{
					server.ReceiveTimeout = 5000;
					port.SendLine("hello");
					Assert.Equal("hello\r\n", IpdaemonTests.ReadLine(server));

					byte[] line = Encoding.ASCII.GetBytes("welcome\r\n");
					server.GetStream().Write(line, 0, line.Length);
					IpportDataInEventArgs e;
					Assert.True(dataIn.TryTake(out e, 5000), "OnDataIn did not fire");
					Assert.Equal("welcome", e.Text);
					Assert.True(e.EOL);
				}
				listener.Stop();
				IpportDisconnectedEventArgs closed;
				Assert.True(disconnected.TryTake(out closed, 5000), "OnDisconnected did not fire");
				Assert.False(port.Connected);
			}
		}

		[Fact]
		public void ReportsATunnelProxyThatRefusesTheConnect()
		{
			BlockingCollection<IpportConnectedEventArgs> connected = new BlockingCollection<IpportConnectedEventArgs>();
			TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
			proxy.Start();
			using (Ipport port = new Ipport())
			{
				port.Timeout = 0;
				port.Firewall = new Firewall { FirewallType = FirewallTypes.fwTunnel, Host = "127.0.0.1", Port = ((IPEndPoint) proxy.LocalEndpoint).Port };
				port.OnConnected += (s, e) => connected.Add(e);
				port.Connect("127.0.0.1", 9);
				using (TcpClient client = proxy.AcceptTcpClient())
				{
					client.ReceiveTimeout = 5000;
					Assert.StartsWith("CONNECT 127.0.0.1:9 ", IpdaemonTests.ReadLine(client));
					while (IpdaemonTests.ReadLine(client) != "\r\n")
					{
					}
					byte[] reply = Encoding.ASCII.GetBytes("HTTP/1.1 503 Service Unavailable\r\n\r\n");
					client.GetStream().Write(reply, 0, reply.Length);
					IpportConnectedEventArgs e;
					Assert.True(connected.TryTake(out e, 5000), "OnConnected did not fire");
					Assert.Equal(118, e.StatusCode);
				}
				proxy.Stop();
			}
		}

		[Fact]
		public void ReportsARecordFileThatCannotBeOpenedAsAFailedConnect()
		{
			BlockingCollection<IpportConnectedEventArgs> connected = new BlockingCollection<IpportConnectedEventArgs>();
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			string path = Path.GetTempFileName();
			try
			{
				using (new FileStream(path, FileMode.Open, FileAccess.ReadWrite, FileShare.None))
				using (Ipport port = new Ipport())
				{
					port.Timeout = 0;
					port.Config("RecordToFile=" + path);
					port.OnConnected += (s, e) => connected.Add(e);
					port.Connect("127.0.0.1", ((IPEndPoint) listener.LocalEndpoint).Port);
					IpportConnectedEventArgs e;
					Assert.True(connected.TryTake(out e, 20000), "OnConnected did not fire");
					Assert.Equal(4, e.StatusCode);
					Assert.False(port.Connected);
				}
			}
			finally
			{
				listener.Stop();
				File.Delete(path);
			}
		}

		[Fact]
		public void ConnectAsyncFaultsWhenNothingListens()
		{
			using (Socket refusing = IpdaemonTests.RefusingSocket())
			using (Ipport port = new Ipport())
			{
				int free = ((IPEndPoint) refusing.LocalEndPoint).Port;
				AggregateException failed = Assert.Throws<AggregateException>(() => port.ConnectAsync("127.0.0.1", free).Wait(20000));
				Assert.IsType<IPWorksIpportException>(failed.InnerException);
			}
		}
	}
}
