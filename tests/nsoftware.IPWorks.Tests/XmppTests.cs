using System;
using System.Collections.Concurrent;
using nsoftware.BribeNex;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	public class XmppTests : IDisposable
	{
		private const string Config = @"daemonize = false
run_as_root = true
pidfile = ""<dir>/prosody.pid""
data_path = ""<dir>/data""
plugin_paths = {}
admins = {}
modules_enabled = { ""roster""; ""saslauth""; ""disco""; ""presence""; ""message""; ""ping""; ""posix""; ""dialback""; }
modules_disabled = { ""s2s""; }
c2s_ports = { <port> }
c2s_interfaces = { ""127.0.0.1"" }
s2s_ports = {}
component_ports = {}
http_ports = {}
https_ports = {}
c2s_direct_tls_ports = {}
c2s_require_encryption = false
s2s_require_encryption = false
allow_unencrypted_plain_auth = true
authentication = ""internal_plain""
storage = ""internal""
log = { info = ""<dir>/prosody.log""; }
VirtualHost ""localhost""
";

		private readonly ServerProcess prosody = new ServerProcess("data");

		public XmppTests()
		{
			string config = prosody.Write("prosody.cfg.lua", Config);
			foreach (string user in new[] { "alice", "bob" })
			{
				prosody.Run("prosodyctl", "--config " + config + " register " + user + " localhost secret");
			}
			prosody.Start("prosody", "--config " + config);
		}

		public void Dispose()
		{
			prosody.Dispose();
		}

		private Xmpp NewXmpp()
		{
			Xmpp xmpp = new Xmpp();
			xmpp.IMServer = "127.0.0.1";
			xmpp.IMPort = prosody.Port;
			xmpp.ServerDomain = "localhost";
			return xmpp;
		}

		[Fact]
		public void AliceSendsBobAMessage()
		{
			BlockingCollection<XmppMessageInEventArgs> bobsMessages = new BlockingCollection<XmppMessageInEventArgs>();
			BlockingCollection<string> alicesStanzas = new BlockingCollection<string>();
			using (Xmpp alice = NewXmpp())
			using (Xmpp bob = NewXmpp())
			{
				bob.OnMessageIn += (s, e) => bobsMessages.Add(e);
				alice.OnPITrail += (s, e) => alicesStanzas.Add(e.Pi);
				alice.Connect("alice@localhost", "secret");
				bob.Connect("bob@localhost", "secret");
				Assert.True(alice.Connected && bob.Connected);

				alice.MessageText = "hello bob";
				alice.SendMessage("bob@localhost");
				XmppMessageInEventArgs message;
				Assert.True(bobsMessages.TryTake(out message, 5000), "bob's OnMessageIn did not fire");
				Assert.Equal("hello bob", message.MessageText);
				Assert.Equal("alice", message.From);

				alice.ChangePresence((int) XmppPresences.pcAway, "out");
				string stanza;
				do
				{
					Assert.True(alicesStanzas.TryTake(out stanza, 5000), "ChangePresence sent no presence");
				}
				while (!stanza.Contains("<status>out</status>"));

				alice.Disconnect();
				Assert.False(alice.Connected);
			}
		}

		[Fact]
		public void RefusesAWrongPassword()
		{
			using (Xmpp alice = NewXmpp())
			{
				IPWorksException e = Assert.ThrowsAny<IPWorksException>(() => alice.Connect("alice@localhost", "wrong"));
				Assert.Equal(607, e.Code);
			}
		}
	}
}
