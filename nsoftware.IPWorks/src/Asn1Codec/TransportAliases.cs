namespace Asn1Codec
{
	/// <summary>
	/// The names under which the server and the connection classes reach the transport and its
	/// stream handler.
	/// </summary>
	internal static class TransportAliases
	{
		public static IStreamHandler GetStreamHandler(this IConfigurationBag transport)
		{
			return transport.Current();
		}

		public static void SetNoDelay(this IConfigurationBag transport, bool noDelay)
		{
			transport.SetDebug(noDelay);
		}
	}
}
