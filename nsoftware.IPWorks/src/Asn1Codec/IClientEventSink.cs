namespace Asn1Codec
{
	/// <summary>
	/// Receives the events of a TCP client connection.
	/// </summary>
	internal interface IClientEventSink
	{
		void FireConnected(int statusCode, string description);
		void FireConnectionStatus(string connectionEvent, int statusCode, string description);
		void FireDataIn(byte[] text, bool eol);
		void FireDisconnected(int statusCode, string description);
		void FireError(int errorCode, string description);
		void FireReadyToSend();
	}
}
