namespace Asn1Codec
{
	/// <summary>
	/// The two integers of a DSA or ECDSA signature, as big-endian bytes; _TIB and _10 are the
	/// names the DER parser writes them under.
	/// </summary>
	internal class SignatureParts
	{
		public byte[] R;
		public byte[] S;

		public byte[] _TIB
		{
			get { return R; }
			set { R = value; }
		}

		public byte[] _10
		{
			get { return S; }
			set { S = value; }
		}
	}
}
