using System;
using System.Collections.Concurrent;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	public class WhoisTests
	{
		private readonly BlockingCollection<string> queries = new BlockingCollection<string>();

		/// <summary>
		/// A Whois aimed at a WHOIS responder on a free port, which for each answer in turn takes a
		/// connection, records the query line, writes the answer and closes.
		/// </summary>
		private Whois Responder(params string[] answers)
		{
			TcpListener listener = new TcpListener(IPAddress.Loopback, 0);
			listener.Start();
			new Thread(() =>
			{
				foreach (string answer in answers)
				{
					using (TcpClient client = listener.AcceptTcpClient())
					{
						queries.Add(new StreamReader(client.GetStream()).ReadLine());
						byte[] bytes = Encoding.ASCII.GetBytes(answer);
						client.GetStream().Write(bytes, 0, bytes.Length);
					}
				}
				listener.Stop();
			}) { IsBackground = true }.Start();
			Whois whois = new Whois();
			whois.ServerPort = ((IPEndPoint) listener.LocalEndpoint).Port;
			return whois;
		}

		private string Query()
		{
			string query;
			Assert.True(queries.TryTake(out query, 5000), "the responder got no query");
			return query;
		}

		[Fact]
		public void QueriesTheServer()
		{
			using (Whois whois = Responder("Domain Name: EXAMPLE.TEST\r\nRegistrar: Test\r\n"))
			{
				whois.Server = "127.0.0.1";
				whois.Query("example.test");
				Assert.Equal("example.test", Query());
				Assert.Equal("Domain Name: EXAMPLE.TEST\r\nRegistrar: Test\r\n", whois.DomainInfo);
			}
		}

		[Fact]
		public void FollowsTheReferralOfTheDefaultServer()
		{
			using (Whois whois = Responder("Domain Name: EXAMPLE.TEST\r\n   Whois Server: 127.0.0.1\r\n", "Registrant: Test\r\n"))
			{
				whois.DefaultServer = "127.0.0.1";
				whois.Query("example.test");
				Assert.Equal("domain example.test", Query());
				Assert.Equal("example.test", Query());
				Assert.Equal("Registrant: Test\r\n", whois.DomainInfo);
			}
		}

		[Fact]
		public void RefusesWithoutAReferral()
		{
			using (Whois whois = Responder("No match for \"EXAMPLE.TEST\".\r\n", "No match for \"EXAMPLE.TEST\".\r\n"))
			{
				whois.DefaultServer = "127.0.0.1";
				IPWorksWhoisException e = Assert.Throws<IPWorksWhoisException>(() => whois.Query("example.test"));
				Assert.Equal("domain example.test", Query());
				Assert.StartsWith("Can't find registrar server for domain.", e.Message);
				AggregateException failed = Assert.Throws<AggregateException>(() => whois.QueryAsync("example.test").Wait());
				Assert.IsType<IPWorksWhoisException>(failed.InnerException);
			}
		}
	}
}
