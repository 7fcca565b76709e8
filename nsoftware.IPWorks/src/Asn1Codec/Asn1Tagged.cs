using System;

namespace Asn1Codec
{
	/// <summary>
	/// An explicitly tagged element ([n] EXPLICIT): the tag wraps one inner element. Without an inner
	/// element given to DecodeWith, the inner element is decoded as plain bytes of any tag.
	/// </summary>
	internal class Asn1Tagged : Asn1Encoder
	{
		internal Asn1Encoder Inner;
		private bool innerChosen;

		public Asn1Tagged() : this(0xA0)
		{
		}

		public Asn1Tagged(int tag)
		{
			typeTag = tag;
		}

		internal new Asn1Encoder Value { get { return Inner; } set { Inner = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			if (Inner != null)
			{
				Inner.Encode(content);
			}
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		/// <summary>Decodes with the given element as the inner one (kept when decoding resumes).</summary>
		public int DecodeWith(byte[] data, int offset, Asn1Encoder inner)
		{
			if (!innerChosen)
			{
				Inner = inner;
				innerChosen = true;
			}
			return Decode(data, offset);
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			if (!innerChosen)
			{
				Inner = new Asn1Encoder();
				Inner.SetExplicit(false);
				innerChosen = true;
			}
			offset = Inner.Decode(data, offset);
			if (!Inner.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}

	/// <summary>The [0] EXPLICIT version of a TBSCertificate.</summary>
	internal class VersionHolder : Asn1Encoder
	{
		internal CertVersion inner = new CertVersion();

		public VersionHolder()
		{
			typeTag = 0xA0;
		}

		internal CertVersion Inner { get { return inner; } set { inner = value; } }

		public override void Encode(BerCodec codec)
		{
			BerCodec content = new BerCodec();
			inner.Encode(content);
			content.SetOffset(typeTag);
			codec.WriteEncoded(content.BuildEncoded());
		}

		protected internal override int DecodeContent(byte[] data, int offset)
		{
			offset = inner.Decode(data, offset);
			if (!inner.IsDecoded)
			{
				return offset;
			}
			return FinishDecode(data, offset);
		}
	}
}
