namespace Asn1Codec
{
	/// <summary>
	/// The two integers of a DSA or ECDSA signature, as big-endian bytes; RValue and SValue are the
	/// names the DER parser writes them under.
	/// </summary>
	internal class SignatureParts
	{
		public byte[] R;
		public byte[] S;

		public byte[] RValue
		{
			get { return R; }
			set { R = value; }
		}

		public byte[] SValue
		{
			get { return S; }
			set { S = value; }
		}
	}
}
