/*
 * Provides ASN.1 element classes that keep their tag number in typeTag and write themselves
 * through a BerCodec as tag, length and content. UtcTimeElement holds a time as text and switches
 * between tag 23 and tag 24 by the text's length; the string and bit string elements carry raw
 * contentBytes. ConstructedElement decodes a series of child elements from a buffer. If a child
 * was left unfinished by an earlier call, it carries on with that child, and it stops at the
 * counted length or at an end-of-contents marker. ByteMapping keeps two lookup tables of byte
 * arrays, and EntryRecord is a cloneable holder of nine fields.
 */
using System;
using System.Globalization;

namespace Asn1Codec
{
	internal class UtcTimeElement : Asn1Encoder
	{
		internal string timeText = ""; // Time Value
		internal string _SkA { get { return timeText; } set { timeText = value; } }
		/// <summary>
		/// Exposes typeTag, so 23 means the two-digit-year UTCTime form and 24 means the
		/// four-digit-year GeneralizedTime form.
		/// </summary>
		internal int TimeFormat { get { return typeTag; } set { typeTag = value; } }

		public UtcTimeElement() : base()
		{
			typeTag = 23; // UTCTime
			SetExplicit(false);
		}

		public UtcTimeElement(string t) : base()
		{
			typeTag = 23;
			timeText = t;
			SetExplicit(false);
		}

		/* Set the value to the current UTC time. */
		public void NormalizeFormat()
		{
			// Before 2050 the text is "yyMMddHHmmss" plus "Z", 13 characters, which keeps tag 23.
			// From 2050 on it is 15 characters, which selects tag 24.
			timeText = GetCurrentTimeString();

			if (timeText.Length == 13)
			{
				typeTag = 23; // UTCTime
			}
			else
			{
				typeTag = 24; // GeneralizedTime
			}
		}

		private static string GetCurrentTimeString()
		{
			string tmpStr1 = DateTime.UtcNow.ToString("yyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";
			string tmpStr2 = DateTime.UtcNow.ToString("yyyyMMddHHmmss", DateTimeFormatInfo.InvariantInfo) + "Z";

			// For example, in 2031 the result is like "310615120000Z", while in 2050 it is
			// "20500615120000Z".
			return (DateTime.UtcNow.Year < 2050) ? tmpStr1 : tmpStr2;
		}

		public string GetFullTimeString()
		{
			string tmpString = "";

			// For example, "491231235959Z" gives 49 < 50, so the result is "20491231235959";
			// "500101000000Z" gives "19500101000000". A GeneralizedTime is accepted only at
			// exactly 15 characters, and any other tag and length pair throws MailException.
			if (typeTag == 23 && timeText.Length == 13) // Year in YYMMDDHHMMSS is 19xx or 20xx
			{
				if (int.Parse(CodecUtilities.SubstringRange(timeText, 0, 2)) < 50)
				{
					tmpString = "20" + timeText;
				}
				else
				{
					tmpString = "19" + timeText;
				}
			}
			else if (typeTag == 24 && timeText.Length == 15)
			{
				tmpString = timeText;
			}
			else
			{
				throw new MailException("Could not parse the ASN.1 Date.");
			}

			// Strip off trailing "Z".
			return (tmpString.EndsWith("Z", StringComparison.Ordinal)) ? CodecUtilities.TrimChars(tmpString, new char[] {'Z'}) : tmpString;
		}

		public override void Encode(BerCodec codec)
		{
			// The text is written under the current typeTag, so the tag has to match the text's
			// year form.
			codec.WriteBytesWithLength(CodecUtilities.EncodeUtf8Bytes(timeText), typeTag);
		}

		protected internal override void Decode()
		{
			// The tag is taken from the input, so a decoded GeneralizedTime keeps tag 24 and
			// GetFullTimeString takes the four-digit branch.
			timeText = CodecUtilities.DecodeUtf8Bytes(contentBytes);
			typeTag = readTag;
		}
	}

	internal class OctetStringElement : Asn1Encoder
	{
		public OctetStringElement() : base()
		{
			typeTag = 4; // OCTET STRING
		}

		public OctetStringElement(byte[] t) : base()
		{
			typeTag = 4;
			contentBytes = t;
		}

		public override void Encode(BerCodec codec)
		{
			codec.WriteBytesWithLength(contentBytes, typeTag);
		}
	}

	internal class Ia5StringElement : OctetStringElement // only an OCTET STRING class that overrides the tag to be an IA5String
	{
		public Ia5StringElement() : base()
		{
			typeTag = 22;
		}
	}

	internal class Utf8StringElement : Asn1Encoder
	{
		public Utf8StringElement() : base()
		{
			typeTag = 12; // UTF8String
		}

		public Utf8StringElement(byte[] t) : base()
		{
			typeTag = 12;
			contentBytes = t;
		}

		public override void Encode(BerCodec codec)
		{
			codec.WriteBytesWithLength(contentBytes, typeTag);
		}
	}

	internal class BitStringElement : Asn1Encoder
	{
		public BitStringElement() : base()
		{
			typeTag = 3; // BIT STRING
		}

		public BitStringElement(byte[] t) : base()
		{
			typeTag = 3;
			contentBytes = t;
		}

		/// <summary>The bits without the leading unused-bits octet (written as 0).</summary>
		internal byte[] Bits
		{
			get { return contentBytes.Length > 0 ? CodecUtilities.SliceBytes(contentBytes, 1, contentBytes.Length - 1) : contentBytes; }
			// Index 0 of the new array stays 0, meaning no unused bits; for example, setting
			// {0xA5} stores {0x00, 0xA5}. The getter returns an empty content array as it is.
			set { contentBytes = new byte[value.Length + 1]; System.Array.Copy(value, 0, contentBytes, 1, value.Length); }
		}

		public override void Encode(BerCodec codec)
		{
			codec.WriteBitStringBytes(contentBytes, typeTag);
		}
	}

	/* ************************************************************************* */

	internal abstract class ConstructedElement : Asn1Encoder
	{
		/// <summary>
		/// Adds up the full sizes of finished children and is compared with contentLength when the
		/// length is definite.
		/// </summary>
		private int bytesRead; // Used to keep track of how much has been read.
		internal Support.ObjectList children = new Support.ObjectList(); // Used when this is a constructed tag
		public abstract override void Encode(BerCodec codec);
		protected internal abstract Asn1Encoder CreateChild();

		public ConstructedElement()
		{
			typeTag = 49; // SET
		}

		public void AddChild(Asn1Encoder t)
		{
			children.Add(t);
		}

		public int GetChildCount()
		{
			return children.GetCount();
		}

		// return n'th child TLV from the list
		public Asn1Encoder GetChild(int n)
		{
			return (Asn1Encoder)children.GetItem(n);
		}

		protected internal override int DecodeContents(byte[] data, int len)
		{
			while (isDecoded != true) // Loop while we have not read the specified length of data
			{
				Asn1Encoder tlv;

				int numChilds = children.GetCount();

				// A last child that is still undecoded came from an earlier call that ran out of
				// input, so decoding resumes in that child instead of starting a new one.
				if (numChilds > 0 && ! GetChild(numChilds - 1).isDecoded)
				{
					tlv = GetChild(numChilds - 1);
				}
				else
				{
					// An indefinite-length element may end before any further child, so look for
					// the end-of-contents marker (or wait for more input) before starting one.
					if (indefiniteLength)
					{
						len = CheckEndOfContents(0, data, len);
						// Returns either once the 00 00 marker is consumed or when fewer than two
						// bytes remain to test for it.
						if (isDecoded || len + 1 >= data.Length)
						{
							return len;
						}
					}
					tlv = CreateChild();
					children.Add(tlv);
				}

				tlv.SetExplicit(false);
				len = tlv.DecodeFrom(data, len);

				// The unfinished child stays in children, and the position is returned so a later
				// call can carry on.
				if (tlv.isDecoded != true)
				{
					return len;
				}

				tlv.DecodeContentsOnce();
				// Counts the child's header plus content toward bytesRead, and in indefinite mode
				// checks for the marker right after the child.
				len = CheckEndOfContents(tlv.headerLength + tlv.contentLength, data, len);
			} // end of while

			return len;
		}

		// Determine if this TLV is finished
		protected internal int CheckEndOfContents(int cbRead, byte[] data, int ipSi)
		{
			// The check done before a child passes 0, so only finished children add to the count.
			bytesRead += cbRead;

			if (indefiniteLength)
			{
				if (data.Length > ipSi + 1)
				{
					// For example, with ipSi = 10 and bytes 10 and 11 both zero, the element is
					// marked decoded and 12 is returned.
					if (ByteAt(data, ipSi) == 0 && ByteAt(data, ipSi + 1) == 0)
					{
						isDecoded = true;
						ipSi += 2;
					}
				}
			}
			else
			{
				// Uses >= so that children overrunning the stated length still end the element.
				if (bytesRead >= contentLength)
				{
					isDecoded = true;
				}
			}

			return ipSi;
		}
	}

	/* ************************************************************************* */

	internal class ByteMapping
	{
		private Support.ObjectList encodingKeys = new Support.ObjectList();
		private Support.ObjectList encodingValues = new Support.ObjectList();

		private Support.ObjectList decodingKeys = new Support.ObjectList();
		private Support.ObjectList decodingValues = new Support.ObjectList();

		/// <summary>
		/// A linear scan in which the first equal key wins, so a later duplicate key is never
		/// reached; returns null when no key matches.
		/// </summary>
		private static byte[] Lookup(byte[] value, Support.ObjectList keys, Support.ObjectList values)
		{
			for (int i = 0; i < keys.GetCount(); i++)
			{
				if (ByteBuffer.AreEqual(value, (byte[])keys.GetItem(i)) == true)
				{
					return (byte[])values.GetItem(i);
				}
			}

			// Didn't find it
			return null;
		}

		internal void AddEncodingMapping(byte[] t, byte[] id)
		{
			// Keys and values are added in pairs, so the same index links each key to its value.
			encodingKeys.Add(t);
			encodingValues.Add(id);
		}

		internal byte[] MapEncoding(byte[] t)
		{
			return Lookup(t, encodingKeys, encodingValues);
		}

		internal void AddDecodingMapping(byte[] t, byte[] id)
		{
			decodingKeys.Add(t);
			decodingValues.Add(id);
		}

		internal byte[] MapDecoding(byte[] t)
		{
			return Lookup(t, decodingKeys, decodingValues);
		}
	}

	/* ************************************************************************* */

	internal class EntryRecord : CloneableBase
	{
		private long firstNumber;
		private string firstText;
		private string secondText;
		private string thirdText;
		private string fourthText;
		private string fifthText;
		private long secondNumber;
		private long thirdNumber;
		private string lastText;

		public EntryRecord(long nounceIn, string nameIn, string businessCategoryIn, string serialNumberIn, string surNameIn, string givenNameIn, long cacIdIn, long signerCacIdIn, string nameSuffixIn) : base()
		{
			// The nine arguments are stored in parameter order; go by the field names here, not
			// the parameter names.
			firstNumber = nounceIn;
			firstText = nameIn;
			secondText = businessCategoryIn;
			thirdText = serialNumberIn;
			fourthText = surNameIn;
			fifthText = givenNameIn;
			secondNumber = cacIdIn;
			thirdNumber = signerCacIdIn;
			lastText = nameSuffixIn;
		}

		public EntryRecord() : base()
		{
			// With no arguments, every text field starts empty and every number starts at zero.
			firstNumber = 0;
			firstText = "";
			secondText = "";
			thirdText = "";
			fourthText = "";
			fifthText = "";
			secondNumber = 0;
			thirdNumber = 0;
			lastText = "";
		}

		public long GetFirstNumber()
		{
			return firstNumber;
		}

		public string GetFirstText()
		{
			return firstText;
		}

		public string GetSecondText()
		{
			return secondText;
		}

		public string GetThirdText()
		{
			return thirdText;
		}

		public string GetFourthText()
		{
			return fourthText;
		}

		public string GetFifthText()
		{
			return fifthText;
		}

		public long GetSecondNumber()
		{
			return secondNumber;
		}

		public long GetThirdNumber()
		{
			return thirdNumber;
		}

		public string GetLastText()
		{
			return lastText;
		}

		public override System.Object Clone()
		{
			// The copy is shallow, but the fields are only strings and longs, so the clone and the
			// original share no mutable state.
			return this.MemberwiseClone();
		}
	}
}
