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

		public static bool _rX(this IStreamHandler handler)
		{
			return handler.CanRead();
		}

		public static int _wBc(this IStreamHandler handler, byte[] buffer, int offset, int count)
		{
			return handler.ReadChunk(buffer, offset, count);
		}
	}
}
