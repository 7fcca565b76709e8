namespace Asn1Codec
{
	/// <summary>
	/// The events the LDAP session raises on its component.
	/// </summary>
	public interface IIPWorksComponent
	{
		void FireComputerList(string name, string operatingSystem, string lastLogon, int logonCount, string dn);
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireExtendedResponse(int messageId, string DN, int resultCode, string resultDescription, string responseName, byte[] responseValue);
		void FireGroupList(string name, string description, string dn);
		void FirePITrail(int direction, string description, string message);
		void FireResult(int messageId, string DN, int resultCode, string resultDescription);
		void FireSearchComplete(int messageId, string DN, int resultCode, string resultDescription);
		void FireSearchPage(int messageId, string DN, int resultCode, string resultDescription, bool[] cancelSearch);
		void FireSearchResult(int messageId, string DN);
		void FireSearchResultReference(int messageId, string ldapUrl);
		void FireUserList(string name, string description, string lastLogon, string memberOf, string dn);
	}
}
