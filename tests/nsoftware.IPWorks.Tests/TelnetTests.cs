using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	public class TelnetTests
	{
		[Fact]
		public void NegotiatesAnOptionAndFiltersItFromTheData()
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			BlockingCollection<int> connected = new BlockingCollection<int>();
			BlockingCollection<int> doOption = new BlockingCollection<int>();
			BlockingCollection<byte[]> dataIn = new BlockingCollection<byte[]>();
			BlockingCollection<byte[]> subOption = new BlockingCollection<byte[]>();
			using (Telnet telnet = new Telnet())
			{
				telnet.OnConnected += (s, e) => connected.Add(e.StatusCode);
				telnet.OnDo += (s, e) => doOption.Add(e.OptionCode);
				telnet.OnDataIn += (s, e) => dataIn.Add(e.TextB);
				telnet.OnSubOption += (s, e) => subOption.Add(e.SubOptionB);
				telnet.RemotePort = ((IPEndPoint) listener.LocalEndpoint).Port;
				telnet.Connect("127.0.0.1");
				using (TcpClient server = listener.AcceptTcpClient())
				{
					server.ReceiveTimeout = 5000;
					BinaryReader fromClient = new BinaryReader(server.GetStream());
					int status;
					Assert.True(connected.TryTake(out status, 5000), "OnConnected did not fire");
					Assert.Equal(0, status);

					byte[] greeting = { 255, 253, 24, (byte) 'l', (byte) 'o', (byte) 'g', (byte) 'i', (byte) 'n', (byte) ':', (byte) ' ' };
					server.GetStream().Write(greeting, 0, greeting.Length);
					int option;
					Assert.True(doOption.TryTake(out option, 5000), "OnDo did not fire");
					Assert.Equal(24, option);
					byte[] text;
					Assert.True(dataIn.TryTake(out text, 5000), "OnDataIn did not fire");
					Assert.Equal("login: ", Encoding.ASCII.GetString(text));

					// A subnegotiation split over two reads is held until its IAC SE, not given as data.
					byte[] subOptionStart = { (byte) 'a', 255, 250, 24, 1 };
					server.GetStream().Write(subOptionStart, 0, subOptionStart.Length);
					Assert.True(dataIn.TryTake(out text, 5000), "OnDataIn did not fire");
					Assert.Equal("a", Encoding.ASCII.GetString(text));
					byte[] subOptionEnd = { 255, 240, (byte) 'b' };
					server.GetStream().Write(subOptionEnd, 0, subOptionEnd.Length);
					byte[] sub;
					Assert.True(subOption.TryTake(out sub, 5000), "OnSubOption did not fire");
					Assert.Equal(new byte[] { 24, 1 }, sub);
					Assert.True(dataIn.TryTake(out text, 5000), "OnDataIn did not fire");
					Assert.Equal("b", Encoding.ASCII.GetString(text));

					telnet.WontOption = 24;
					Assert.Equal(new byte[] { 255, 252, 24 }, fromClient.ReadBytes(3));
					telnet.DataToSend = "alice\r\n";
					Assert.Equal("alice\r\n", Encoding.ASCII.GetString(fromClient.ReadBytes(7)));
				}
			}
			listener.Stop();
		}

		[Fact]
		public void ConnectAsyncFaultsWhenNothingListens()
		{
			using (Socket refusing = IpdaemonTests.RefusingSocket())
			using (Telnet telnet = new Telnet())
			{
				int port = ((IPEndPoint) refusing.LocalEndPoint).Port;
				telnet.Timeout = 10;
				telnet.RemotePort = port;
				AggregateException failed = Assert.Throws<AggregateException>(() => telnet.ConnectAsync("127.0.0.1").Wait(20000));
				Assert.IsType<IPWorksTelnetException>(failed.InnerException);
			}
		}
	}
}
