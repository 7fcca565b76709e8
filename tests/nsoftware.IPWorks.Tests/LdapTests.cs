using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using nsoftware.IPWorks;
using Xunit;

namespace nsoftware.IPWorks.Tests
{
	/// <summary>
	/// Ldap against Debian's slapd, with an mdb database for dc=example,dc=com in a temporary folder.
	/// The operations are synchronous; their outcome is in ResultCode and the Result event.
	/// </summary>
	public class LdapTests : IDisposable
	{
		private const string Base = "dc=example,dc=com";
		private const string Admin = "cn=admin," + Base;
		private const string Alice = "cn=alice," + Base;
		private readonly ServerProcess slapd = new ServerProcess("db");
		private readonly Ldap ldap = new Ldap();
		private readonly BlockingCollection<int> resultCodes = new BlockingCollection<int>();
		private readonly BlockingCollection<string> entries = new BlockingCollection<string>();

		public LdapTests()
		{
			string config = slapd.Write("slapd.conf",
				"include /etc/ldap/schema/core.schema\n" +
				"include /etc/ldap/schema/cosine.schema\n" +
				"include /etc/ldap/schema/inetorgperson.schema\n" +
				"attributetype ( 1.2.840.113556.1.4.90 NAME 'unicodePwd' SYNTAX 1.3.6.1.4.1.1466.115.121.1.40 )\n" +
				"pidfile <dir>/slapd.pid\n" +
				"argsfile <dir>/slapd.args\n" +
				"modulepath /usr/lib/ldap\n" +
				"moduleload back_mdb\n" +
				"database mdb\n" +
				"maxsize 104857600\n" +
				"suffix \"" + Base + "\"\n" +
				"rootdn \"" + Admin + "\"\n" +
				"rootpw secret\n" +
				"directory <dir>/db\n");
			slapd.Start("/usr/sbin/slapd", "-d 0 -f " + config + " -h ldap://127.0.0.1:" + slapd.Port + "/");
			ldap.ServerName = "127.0.0.1";
			ldap.ServerPort = slapd.Port;
			ldap.OnResult += (s, e) => resultCodes.Add(e.ResultCode);
			ldap.OnSearchComplete += (s, e) => resultCodes.Add(e.ResultCode);
			ldap.OnSearchResult += (s, e) => entries.Add(e.DN + ": " + string.Join(", ", ldap.Attributes.Select(a => a.AttributeType + "=" + a.Value)));
		}

		public void Dispose()
		{
			ldap.Dispose();
			slapd.Dispose();
		}

		private void Bind(string password)
		{
			ldap.DN = Admin;
			ldap.Password = password;
			ldap.Bind();
		}

		private void AssertResult(int code)
		{
			int e;
			Assert.True(resultCodes.TryTake(out e, 5000), "no Result or SearchComplete");
			Assert.Equal(code, e);
			Assert.Equal(code, ldap.ResultCode);
		}

		private void Send(string dn, Action operation, params LDAPAttribute[] attributes)
		{
			ldap.DN = dn;
			ldap.Attributes.Clear();
			foreach (LDAPAttribute attribute in attributes)
			{
				ldap.Attributes.Add(attribute);
			}
			operation();
			AssertResult(0);
		}

		/// <summary>
		/// The entries found for (cn=alice), each as its DN and attributes, taken once SearchComplete came.
		/// </summary>
		private string[] SearchAlice()
		{
			Send(Base, () => ldap.Search("(cn=alice)"));
			List<string> found = new List<string>();
			string entry;
			while (entries.TryTake(out entry))
			{
				found.Add(entry);
			}
			return found.ToArray();
		}

		[Fact]
		public void AddsSearchesModifiesAndDeletesAnEntry()
		{
			Bind("secret");
			AssertResult(0);
			Send(Base, ldap.Add, new LDAPAttribute("objectClass", "dcObject"), new LDAPAttribute("", "organization"),
				new LDAPAttribute("o", "Example"), new LDAPAttribute("dc", "example"));
			Send(Alice, ldap.Add, new LDAPAttribute("objectClass", "inetOrgPerson"), new LDAPAttribute("cn", "alice"),
				new LDAPAttribute("sn", "Liddell"), new LDAPAttribute("mail", "alice@example.com"));
			Assert.Equal(new[] { Alice + ": objectClass=inetOrgPerson, cn=alice, sn=Liddell, mail=alice@example.com" }, SearchAlice());
			// The server answers no abandon, so the call returns as soon as it is sent.
			ldap.Abandon(ldap.MessageId);

			Send(Alice, ldap.Modify, new LDAPAttribute("mail", "alice@example.org", LDAPAttributeModOps.amoReplace));
			Assert.Equal(new[] { Alice + ": objectClass=inetOrgPerson, cn=alice, sn=Liddell, mail=alice@example.org" }, SearchAlice());

			Send(Alice, ldap.Delete);
			Assert.Empty(SearchAlice());
		}

		[Fact]
		public void ChangePasswordReachesTheEntryOfAUserWhoseNameHoldsAComma()
		{
			ldap.Config("UsersDN=" + Base);
			Bind("secret");
			AssertResult(0);
			Send(Base, ldap.Add, new LDAPAttribute("objectClass", "dcObject"), new LDAPAttribute("", "organization"),
				new LDAPAttribute("o", "Example"), new LDAPAttribute("dc", "example"));
			Send("cn=Smith\\, John," + Base, ldap.Add, new LDAPAttribute("objectClass", "inetOrgPerson"),
				new LDAPAttribute("", "extensibleObject"), new LDAPAttribute("cn", "Smith, John"), new LDAPAttribute("sn", "Smith"));
			// The config declares unicodePwd and the entry is an extensibleObject, so the replace
			// succeeds only on an existing entry: a DN naming none gives 32, a malformed DN gives 34.
			ldap.ChangePassword("Smith, John", "", "new");
			AssertResult(0);
		}

		[Fact]
		public void ReportsAWrongPassword()
		{
			Bind("wrong");
			AssertResult(49);
		}
	}
}
