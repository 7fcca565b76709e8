namespace Asn1Codec
{
	/// <summary>
	/// Calls that the protocol sessions make on their transport, checksum and sink interfaces
	/// under other names than the interfaces declare.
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

		/// <summary>
		/// While on, a change of the delimiter, block size or byte limit re-reads what is
		/// buffered at once.
		/// </summary>
		public static void _TEc(this IConfigurationBag transport, bool enabled)
		{
			transport.Configure(enabled);
		}

		/// <summary>
		/// The number of bytes the next received block is limited to (0 for no limit).
		/// </summary>
		public static void _4JB(this IConfigurationBag transport, int count)
		{
			transport.SetSendLimit(count);
		}

		public static int _BeA(this IConfigurationBag transport)
		{
			return transport.Position();
		}

		/// <summary>
		/// The checksum the stream has computed so far.
		/// </summary>
		public static long _QDb(this IBufferedStream checksum)
		{
			return checksum.GetLength();
		}

		public static void _01b(this IConnectionBuffer sink, byte[] buffer, int offset, int count)
		{
			sink.WriteSegment(buffer, offset, count);
		}
	}
}
