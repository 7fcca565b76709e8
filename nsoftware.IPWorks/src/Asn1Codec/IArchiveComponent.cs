namespace Asn1Codec
{
	/// <summary>
	/// Receives a block of bytes that an archive writer or encoder has produced: the compressed
	/// output of a chained encoder, or the bytes a streaming archive hands to its owner.
	/// </summary>
	internal interface IArchiveComponent
	{
		void OnData(byte[] buffer, int offset, int count);
	}
}
