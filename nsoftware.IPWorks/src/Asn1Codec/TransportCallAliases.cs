namespace Asn1Codec
{
	/// <summary>
	/// A call that the protocol sessions make on their transport under a name that the interface
	/// does not declare.
	/// </summary>
	internal static class TransportCallAliases
	{
		/// <summary>
		/// Runs the receive processing on what the transport has buffered.
		/// </summary>
		public static void TryProcess(this IConfigurationBag transport)
		{
			BufferedSocketBase socket = transport as BufferedSocketBase;
			if (socket != null)
			{
				socket.TryProcess();
			}
		}
	}
}
