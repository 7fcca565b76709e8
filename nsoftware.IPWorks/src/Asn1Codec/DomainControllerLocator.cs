using System;
using System.Runtime.InteropServices;

namespace Asn1Codec
{
	/// <summary>
	/// DomainLocator.FindDomainController: the host name of a domain controller of the given
	/// domain (null for the computer's own domain), from the Windows locator (DsGetDcName).
	/// Windows only.
	/// </summary>
	internal static class DomainControllerLocator
	{
		private const int DsDirectoryServiceRequired = 0x10;
		private const int DsReturnDnsName = 0x40000000;

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		private struct DomainControllerInfo
		{
			public string DomainControllerName;
			public string DomainControllerAddress;
			public uint DomainControllerAddressType;
			public Guid DomainGuid;
			public string DomainName;
			public string DnsForestName;
			public uint Flags;
			public string DcSiteName;
			public string ClientSiteName;
		}

		[DllImport("netapi32.dll", CharSet = CharSet.Unicode)]
		private static extern int DsGetDcName(string computerName, string domainName, IntPtr domainGuid, string siteName, int flags, out IntPtr domainControllerInfo);

		[DllImport("netapi32.dll")]
		private static extern int NetApiBufferFree(IntPtr buffer);

		extension(DomainLocator)
		{
			public static string FindDomainController(string domain)
			{
				IntPtr info;
				int status = DsGetDcName(null, domain, IntPtr.Zero, null, DsDirectoryServiceRequired | DsReturnDnsName, out info);
				if (status != 0)
				{
					throw new MailException(status, "No domain controller was found (error " + status + ").");
				}
				try
				{
					DomainControllerInfo dc = (DomainControllerInfo) Marshal.PtrToStructure(info, typeof(DomainControllerInfo));
					return (dc.DomainControllerName ?? "").TrimStart('\\');
				}
				finally
				{
					NetApiBufferFree(info);
				}
			}
		}
	}
}
