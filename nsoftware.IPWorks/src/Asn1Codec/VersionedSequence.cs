/*
 * Defines BER encoders and decoders for a set of ASN.1 structures: certificate extensions, subject
 * alternative names, RSA and EC key containers and related sequences, plus error-code constants
 * and a minimal IAsyncResult. Most Encode methods write their children in field order into a
 * scratch BerCodec, give it the outer tag, and write the built result into the caller's codec as
 * one element. DecodeContent passes an offset through each child's Decode in the same order. When
 * a child reports it was not decoded, the offset reached is returned at once and FinishDecode is
 * skipped. Optional fields are found by peeking the next tag once and caching the answer in a
 * per-instance flag, so a reused instance keeps its first answer. List types accept only their
 * element type when encoding and supply that type through CreateChild.
 */
using System;


namespace Asn1Codec
{
   /// <summary>
   /// Reads and writes a SEQUENCE of a version integer followed by an octet string. Both fields are
   /// required and are decoded in that order.
   /// </summary>
   internal class VersionedSequence : Asn1Encoder
{
internal VersionInteger Version = new VersionInteger();
internal OctetStringElement SerialNumber = new OctetStringElement();


public VersionedSequence()
{
	TypeTag = 0x30;
}


/// <summary>
/// Children go into a separate codec whose built result, tagged with TypeTag, becomes one element
/// in the caller's codec. Every Encode here follows this pattern except PublicKeyInfo and
/// SignaturePayload.
/// </summary>
public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	Version.Encode(cp);
	SerialNumber.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


/// <summary>
/// Each field's Decode returns the advanced offset. A field that fails ends decoding with that
/// offset, and FinishDecode is not reached.
/// </summary>
protected internal override int DecodeContent(byte[] e, int o)
{
	o = Version.Decode(e, o);
	if (!Version.IsDecoded)
		return o;
	
	o = SerialNumber.Decode(e, o);
	if (!SerialNumber.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}
}
/// <summary>
/// Adds nothing to its base. VersionInteger, BigIntegerValue, ByteStringValue and TaggedInteger
/// encode and decode exactly as their base types.
/// </summary>
internal class VersionInteger : AlgorithmIdentity
{
public VersionInteger()
{
}
}
internal class ExtensionEntry : Asn1Encoder
{
internal AlgorithmIdentifierAsn ObjectId = new AlgorithmIdentifierAsn();
internal Asn1Encoder Critical = new Asn1Encoder();
internal OctetStringElement Value = new OctetStringElement();
/// <summary>
/// Set once CheckCritical has peeked. Later decodes on the same instance reuse that presence answer
/// instead of peeking again.
/// </summary>
private bool criticalChecked;


public ExtensionEntry()
{
	TypeTag = 0x30;
	// Tag 1 is the universal BOOLEAN tag, which CheckCritical compares against.
	Critical.SetTag(1);
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	ObjectId.Encode(cp);
	
	// The BOOLEAN is written only when marked present, so an entry without it encodes as just the
	// identifier and the value.
	if (Critical.IsPresent())
		Critical.Encode(cp);
	
	Value.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = ObjectId.Decode(e, o);
	if (!ObjectId.IsDecoded)
		return o;
	
	// Check optional BOOLEAN type
	if (!criticalChecked)
	{
		// Double check we have room for an ASN type
		if (o >= e.Length)
			return o;
		
		// If input ended right after the identifier, the method returned above without setting
		// criticalChecked, so a later call with more bytes still peeks.
		CheckCritical(e, o);
	}
	
	if (Critical.IsPresent())
	{
		o = Critical.Decode(e, o);
	}
	
	o = Value.Decode(e, o);
	if (!Value.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}


/// <summary>
/// Only peeks: the offset is not advanced, so Critical.Decode still reads the BOOLEAN afterwards.
/// </summary>
private void CheckCritical(byte[] e, int o)
{
	if (PeekTag(e, o) == 0x1)
	{
		Critical.SetPresent(true);
	}
	else
	{
		Critical.SetPresent(false);
	}
	criticalChecked = true;
}
}
internal class ExtensionList : ConstructedElement
{
public ExtensionList()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	for (int i = 0; i < children.GetCount(); i++)
	{
		// A child that is not an ExtensionEntry aborts encoding with error 222, the same value as
		// Asn1ErrorCodes.TypeValidationError (0xde).
		if (!(children.GetItem(i) is ExtensionEntry))
			throw new MailException(222, "Type validation error in Extensions.");
		
		((ExtensionEntry)children.GetItem(i)).Encode(cp);
	}
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


/// <summary>
/// Supplies the element type for each child of this list.
/// </summary>
protected internal override Asn1Encoder CreateChild()
{
	return new ExtensionEntry();
}
}
internal class SubjectAltNameList : ConstructedElement
{
public SubjectAltNameList()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	for (int i = 0; i < children.GetCount(); i++)
	{
		// Same rule for this list: only GeneralName children are accepted.
		if (!(children.GetItem(i) is GeneralName))
			throw new MailException(222, "Type validation error in Extensions.");
		
		((GeneralName)children.GetItem(i)).Encode(cp);
	}
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override Asn1Encoder CreateChild()
{
	return new GeneralName();
}
}
internal class GeneralName : Asn1Encoder
{
/// <summary>
/// Holds the low four bits of the context tag, set on both encode and decode.
/// </summary>
internal int NameType;
internal string NameValue = "";


public GeneralName()
{
	TypeTag = 0xa0;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	// Only the low nibble of TypeTag picks the form. For example, a decoded dNSName has TypeTag
	// 0x82, which gives case 2.
	cp.SetOffset(TypeTag);
	
	NameType = TypeTag & 0xf;
	
	int tag = TypeTag & 0xf;
	switch (tag)
	{
		case 1:
		case 2:
		case 6:
			// Email, DNS name and URI are written as the UTF-8 bytes of NameValue without further
			// checks.
			cp.WriteRawBytes(CodecUtilities.EncodeUtf8Bytes(NameValue));
			break;
		
		case 7:
			// an IP address
			string[] s = CodecUtilities.SplitByChars(NameValue, ".");
			
			if (s.Length != 4)
			{
				throw new MailException(NameValue + " not supported");
			}
			
			// pack ip address
			byte[] addr = new byte[4];
			// Each part is parsed as a decimal int and masked to its low byte, so "300" packs as
			// 44 (300 & 0xff). A non-numeric part makes int.Parse throw.
			addr[0] = (byte)(int.Parse(s[0]) & 0xff);
			addr[1] = (byte)(int.Parse(s[1]) & 0xff);
			addr[2] = (byte)(int.Parse(s[2]) & 0xff);
			addr[3] = (byte)(int.Parse(s[3]) & 0xff);
			cp.WriteRawBytes(addr);
			break;
		
		// Tag 0, tag 8 and every form not listed above are not encoded and throw.
		case 0:
		case 8:
		
		default:
			// unsupported option
			throw new MailException("SubjectAltName:" + TypeTag + " not supported.");
		
	}
	e.WriteEncoded(cp.BuildEncoded());
}


/// <summary>
/// Overrides Decode rather than DecodeContent. The name form is read from the peeked tag, and a
/// child of the matching type then decodes the whole element from o, header included.
/// </summary>
public override int Decode(byte[] e, int o)
{
	// At end of input nothing is read and the offset comes back unchanged.
	if (o >= e.Length)
		return o;
	int start = o;
	Asn1Encoder t = null;
	
	// Only the low four bits of the context tag choose the name form; tags 3, 4, 5 and 8 to 15
	// are read as a generic element and their content bytes are kept as text.
	int tag = PeekTag(e, o) & 0xf;
	NameType = tag;
	
	switch (tag)
	{
		case 0:
			// OtherName
			t = new OtherName();
			break;
		
		case 1:
			// Email
			t = new Ia5StringElement();
			break;
		
		case 2:
			// DNSName
			t = new Ia5StringElement();
			break;
		
		case 6:
			// URI
			t = new Ia5StringElement();
			break;
		
		case 7:
			// iPAddress
			t = new OctetStringElement();
			break;
		
		default:
			t = new Asn1Encoder();
			break;
	}
	
	// Keeps the context class bit with the form number. A peeked 0xa0 (constructed [0]) becomes
	// 0x80, while a peeked 0x87 stays 0x87.
	TypeTag = tag | 0x80;
	
	// The child is given the tag actually present, so it matches the context-specific tag on the
	// wire.
	t.SetTag(PeekTag(e, o));
	o = t.Decode(e, o);
	
	if (!t.IsDecoded)
	{
		// On failure the starting offset is returned, so the caller sees no bytes consumed.
		return start;
	}
	
	// For this OtherName identifier, the text comes from the inner content bytes, cut at the first
	// zero byte; with no zero byte the whole buffer is used. Other OtherName identifiers fall to
	// the last branch and use the outer element's bytes.
	if ((tag == 0) && ((OtherName)t).TypeId.Oid.Equals("1.3.6.1.4.1.311.20.2.3") )
	{
		byte[] buf = ((OtherName)t).Content.Inner.Bytes;
		int i = 0;
		// Find end of string
		for (i = 0; i < buf.Length; i++)
		{
			if (buf[i] == 0)
				break;
		}
		NameValue = CodecUtilities.DecodeUtf8Range(buf, 0, i);
	}
	else if (tag == 7)
	{
		if (t.Bytes.Length != 4)
		{
			throw new MailException(446, "Error decoding.");
		}
		
		NameValue = (t.Bytes[0] & 0xff) + "." + (t.Bytes[1] & 0xff) + "." + (t.Bytes[2] & 0xff) + "." + (t.Bytes[3] & 0xff);
	}
	else
	{
		// Email, DNS, URI and the generic forms are read as UTF-8 text from the child's bytes.
		NameValue = CodecUtilities.DecodeUtf8Bytes(t.Bytes);
	}
	
	// The span is taken from the child, since the child consumed both header and content starting
	// at start.
	StartOffset = t.StartOffset;
	ContentLength = t.ContentLength;
	
	o = FinishDecode(e, o);
	return o;
}
}
internal class OtherName : Asn1Encoder
{
internal AlgorithmIdentifierAsn TypeId = new AlgorithmIdentifierAsn();
/// <summary>
/// Tagged 160 (0xa0, constructed [0]). It wraps an inner element whose type is chosen from TypeId
/// during decoding.
/// </summary>
internal Asn1Tagged Content = new Asn1Tagged(160);


public OtherName()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	TypeId.Encode(cp);
	Content.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = TypeId.Decode(e, o);
	if (!TypeId.IsDecoded)
		return o;
	
	// The identifier picks the inner type: one OID is read as a UTF8String, the other as an OCTET
	// STRING.
	if (TypeId.Oid.Equals("1.3.6.1.4.1.311.20.2.3"))
	{
		o = Content.DecodeWith(e, o, new Utf8StringElement());
		if (!Content.IsDecoded)
			return o;
	}
	else if (TypeId.Oid.Equals("1.3.6.1.4.1.311.25.1"))
	{
		o = Content.DecodeWith(e, o, new OctetStringElement());
		if (!Content.IsDecoded)
			return o;
	}
	else
	{
		new MailException(224, "Unrecognized Content-Type object identifier " + TypeId.Oid);
	}
	
	o = FinishDecode(e, o);
	return o;
}
}
internal class ExtendedKeyUsageList : ConstructedElement
{
public ExtendedKeyUsageList()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	for (int i = 0; i < children.GetCount(); i++)
	{
			// Only AlgorithmIdentifierAsn children are accepted; anything else raises error 222.
			if (!(children.GetItem(i) is AlgorithmIdentifierAsn ))
				throw new MailException(222, "Type validation error in ExtKeyUsage.");
		((AlgorithmIdentifierAsn)children.GetItem(i)).Encode(cp);
	}
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override Asn1Encoder CreateChild()
{
	return new AlgorithmIdentifierAsn();
}
}
internal class SignedInfoSequence : Asn1Encoder
{
/// <summary>
/// Holds the bytes left inside this SEQUENCE after the known fields. They are kept raw on decode
/// and written back after Flag on encode, so they survive a round trip.
/// </summary>
internal byte[] TrailingBytes = null;
internal CertVersion Algorithm = new CertVersion();
internal BigIntegerValue Name = new BigIntegerValue();
internal ByteStringValue Value = new ByteStringValue();
internal AttributeList Flag = new AttributeList();
private bool parametersChecked = false;


public SignedInfoSequence()
{
	TypeTag = 0x30;
	// Flag starts absent, and only CheckParameters turns it on.
	Flag.SetPresent(false);
	Flag.TypeTag = 0xa0;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	Algorithm.Encode(cp);
	Name.Encode(cp);
	Value.Encode(cp);
	
	if (Flag.IsPresent())
	{
		Flag.SetTag(0xa0);
		Flag.Encode(cp);
	}
	
	if (TrailingBytes != null)
	{
		cp.WriteRawBytes(TrailingBytes);
	}
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	// Marks the end of this element's content, taking o as its first content byte. It is used to
	// tell whether anything follows the three required fields.
	int lengthStop = o + ContentLength;
	
	o = Algorithm.Decode(e, o);
	if (!Algorithm.IsDecoded)
		return o;
	
	o = Name.Decode(e, o);
	if (!Name.IsDecoded)
		return o;
	
	o = Value.Decode(e, o);
	if (!Value.IsDecoded)
		return o;
	
	// When the three fields fill the content exactly, no optional part is looked for.
	if (o == lengthStop)
	{
		o = FinishDecode(e, o);
		return o;
	}
	
	// Check optional Parameters
	if (!parametersChecked)
	{
		// Double check we have room for an ASN type
		if (o >= e.Length)
			return o;
		
		CheckParameters(e, o);
	}
	
	if (Flag.IsPresent())
	{
		o = Flag.Decode(e, o);
	}
	
	// Copy the trailing bytes if the input buffer has room for them.
	if (o < lengthStop && lengthStop <= e.Length)
	{
		// Example: if the content ends at offset 60 and the fields end at 54, six bytes are kept
		// and o moves to 60. If lengthStop lies past the buffer end, nothing is copied.
		TrailingBytes = CodecUtilities.SliceBytes(e, o, lengthStop - o);
		o = lengthStop;
	}
	
	o = FinishDecode(e, o);
	return o;
}


private void CheckParameters(byte[] e, int o)
{
	// Only a constructed [0] tag (0xa0) marks Flag present; any other tag leaves it absent.
	if (PeekTag(e, o) == 0xa0)
	{
		Flag.SetPresent(true);
	}
	parametersChecked = true;
}
}
internal class ByteStringValue : 
OctetStringElement
{
public ByteStringValue()
{
}
}
internal class BigIntegerValue : AlgorithmIdentity
{
public BigIntegerValue()
{
}
}
internal class AttributeList2 : ConstructedElement
{
public AttributeList2()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	for (int i = 0; i < children.GetCount(); i++)
	{
		if (!(children.GetItem(i) is Asn1Attribute))
			throw new MailException(222, "Type validation error in PrivateKeyAttributes.");
		
		((Asn1Attribute)children.GetItem(i)).Encode(cp);
	}
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override Asn1Encoder CreateChild()
{
	return new Asn1Attribute();
}
}
/// <summary>
/// The fields follow the PKCS #1 RSAPrivateKey order: version, modulus, public and private
/// exponents, two primes, two CRT exponents and the coefficient, then optional other-prime infos.
/// </summary>
internal class RsaPrivateKeyInfo : Asn1Encoder
{
internal CertVersion Version = new CertVersion();
internal Asn1BigInteger Modulus = new Asn1BigInteger();
internal Asn1BigInteger PublicExponent = new Asn1BigInteger();
internal Asn1BigInteger PrivateExponent = new Asn1BigInteger();
internal Asn1BigInteger Prime1 = new Asn1BigInteger();
internal Asn1BigInteger Prime2 = new Asn1BigInteger();
internal Asn1BigInteger Exponent1 = new Asn1BigInteger();
internal Asn1BigInteger Exponent2 = new Asn1BigInteger();
internal Asn1BigInteger Coefficient = new Asn1BigInteger();
internal OtherPrimeInfoList OtherPrimes = new OtherPrimeInfoList();
private bool otherPrimesChecked = false;


public RsaPrivateKeyInfo()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	Version.Encode(cp);
	Modulus.Encode(cp);
	PublicExponent.Encode(cp);
	PrivateExponent.Encode(cp);
	Prime1.Encode(cp);
	Prime2.Encode(cp);
	Exponent1.Encode(cp);
	Exponent2.Encode(cp);
	Coefficient.Encode(cp);
	
	// Written only when marked present, either by an earlier decode or by the caller.
	if (OtherPrimes.IsPresent())
	{
		OtherPrimes.SetTag(0xa0);
		OtherPrimes.Encode(cp);
	}
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = Version.Decode(e, o);
	if (!Version.IsDecoded)
		return o;
	
	o = Modulus.Decode(e, o);
	if (!Modulus.IsDecoded)
		return o;
	
	o = PublicExponent.Decode(e, o);
	if (!PublicExponent.IsDecoded)
		return o;
	
	o = PrivateExponent.Decode(e, o);
	if (!PrivateExponent.IsDecoded)
		return o;
	
	o = Prime1.Decode(e, o);
	if (!Prime1.IsDecoded)
		return o;
	
	o = Prime2.Decode(e, o);
	if (!Prime2.IsDecoded)
		return o;
	
	o = Exponent1.Decode(e, o);
	if (!Exponent1.IsDecoded)
		return o;
	
	o = Exponent2.Decode(e, o);
	if (!Exponent2.IsDecoded)
		return o;
	
	o = Coefficient.Decode(e, o);
	if (!Coefficient.IsDecoded)
		return o;
	
	// Check optional OtherPrimeInfos type
	if (!otherPrimesChecked)
	{
		// Double check we have room for an ASN type
		if (o >= e.Length)
		{
			// Running out of input after the coefficient still completes the decode, because the
			// other-primes list is optional. otherPrimesChecked stays false in that case.
			return FinishDecode(e, o);
		}
		CheckOtherPrimes(e, o);
	}
	
	if (OtherPrimes.IsPresent())
	{
		o = OtherPrimes.Decode(e, o);
	}
	
	o = FinishDecode(e, o);
	return o;
}


private void CheckOtherPrimes(byte[] e, int o)
{
	// A SEQUENCE tag (0x30) after the coefficient is taken as the start of the other-primes list.
	if (PeekTag(e, o) == 0x30)
	{
		OtherPrimes.SetPresent(true);
	}
	otherPrimesChecked = true;
}
}
internal class OtherPrimeInfoList : ConstructedElement
{
public OtherPrimeInfoList()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	for (int i = 0; i < children.GetCount(); i++)
	{
		if (!(
	children.GetItem(i) is OtherPrimeInfo ))
			throw new MailException(222, "Type validation error in OtherPrimeInfos.");
		((OtherPrimeInfo)children.GetItem(i)).Encode(cp);
	}
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override Asn1Encoder CreateChild()
{
	return new OtherPrimeInfo();
}
}
internal class OtherPrimeInfo : Asn1Encoder
{
/// <summary>
/// All three values are required and are decoded in field order.
/// </summary>
internal CertVersion2 Prime = new CertVersion2();
internal CertVersion2 Exponent = new CertVersion2();
internal CertVersion2 Coefficient = new CertVersion2();


public OtherPrimeInfo()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	Prime.Encode(cp);
	Exponent.Encode(cp);
	Coefficient.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = Prime.Decode(e, o);
	if (!Prime.IsDecoded)
		return o;
	
	o = Exponent.Decode(e, o);
	if (!Exponent.IsDecoded)
		return o;
	
	o = Coefficient.Decode(e, o);
	if (!Coefficient.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}
}
internal class TaggedInteger : 
Asn1BigInteger
{
public TaggedInteger()
{
}
}
internal class IntegerPair : Asn1Encoder
{
internal Asn1BigInteger Modulus = new Asn1BigInteger();
internal Asn1BigInteger Exponent = new Asn1BigInteger();


public IntegerPair()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	Modulus.Encode(cp);
	Exponent.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = Modulus.Decode(e, o);
	if (!Modulus.IsDecoded)
		return o;
	
	o = Exponent.Decode(e, o);
	if (!Exponent.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}
}
/// <summary>
/// Three required integers, encoded and decoded in field order.
/// </summary>
internal class IntegerTriple : Asn1Encoder
{
internal Asn1BigInteger First = new Asn1BigInteger();
internal Asn1BigInteger Second = new Asn1BigInteger();
internal Asn1BigInteger Third = new Asn1BigInteger();


public IntegerTriple()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	First.Encode(cp);
	Second.Encode(cp);
	Third.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = First.Decode(e, o);
	if (!First.IsDecoded)
		return o;
	
	o = Second.Decode(e, o);
	if (!Second.IsDecoded)
		return o;
	
	o = Third.Decode(e, o);
	if (!Third.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}
}
internal class PublicKeyInfo : Asn1Encoder
{
internal EcKeyData Key = null;


public PublicKeyInfo()
{
	TypeTag = 0x30;
}


/// <summary>
/// Builds an EC private key nested inside a PKCS #8-style wrapper, using three codecs: cp holds the
/// algorithm sequence, cp2 the inner key sequence, and cp3 the outer sequence that joins them.
/// </summary>
public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	cp.MarkAsSequence();
	cp.WriteOid("1.2.840.10045.2.1");
	// Key must be set before encoding, because GetCurveOid is called on it directly.
	cp.WriteOid(Key.GetCurveOid());
	
	BerCodec cp2 = new BerCodec();
	cp2.MarkAsSequence();
	cp2.WriteIntegerValue(1);
	// After INTEGER 1, the private key is written as an OCTET STRING (tag 4).
	cp2.WriteOctetBytes(Key.PrivateKey, 4);
	
	BerCodec cp3;
	
	// The public point is added only when both coordinates are non-null and non-empty. It is
	// written as a BIT STRING (tag 3) inside context tag [1] (0xa1).
	if (Key.X != null && Key.Y != null && Key.X.Length != 0 && Key.Y.Length != 0)
	{
		byte[] b = Key.EncodePoint(false);
		BerCodec cp4 = new BerCodec();
		cp4.BeginConstructed(0xa1);
		cp4.WriteUnsignedBytes(b, 3);
		cp4.EndConstructed();
		cp2.AppendReader(cp4);
	}
	
	cp3 = new BerCodec();
	cp3.MarkAsSequence();
	// Outer layout: INTEGER 0, the algorithm sequence, then the whole inner sequence as the
	// contents of an OCTET STRING.
	cp3.WriteIntegerValue(0);
	cp3.WriteEncoded(cp.BuildEncoded());
	cp3.WriteOctetBytes(cp2.GetEncodedBytes(), 4);
	
	e.WriteEncoded(cp3.BuildEncoded());
}
}
internal class RsaPublicKey : Asn1Encoder
{
internal Asn1BigInteger Modulus = new Asn1BigInteger();
internal Asn1BigInteger Exponent = new Asn1BigInteger();


public RsaPublicKey()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	Modulus.Encode(cp);
	Exponent.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = Modulus.Decode(e, o);
	if (!Modulus.IsDecoded)
		return o;
	
	o = Exponent.Decode(e, o);
	if (!Exponent.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}
}
internal class SignaturePayload : Asn1Encoder
{
internal string Description = null;
internal byte[] Payload = null;
internal byte[] Extra = null;


public SignaturePayload()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	// A non-empty Extra switches the leading integer from 0 to 1 and appends Extra with tag 129
	// (0x81, primitive context [1]).
	bool isExplicit = Extra != null && Extra.Length != 0;
	
	int baseTag = isExplicit ? 1 : 0;
	BerCodec cp = new BerCodec();
	
	cp.BeginSequence();
	cp.WriteIntegerValue(baseTag);
	cp.BeginSequence();
	cp.WriteOid(Description);
	cp.BeginSetOf();
	// Payload is written as an OCTET STRING inside a constructed element opened with tag 4.
	cp.BeginConstructed(4);
	cp.WriteOctetBytes(Payload, 4);
	cp.EndConstructed();
	
	if (isExplicit)
	{
		cp.WriteOctetBytes(Extra, 129);
	}
	
	cp.BeginSetOf();
	e.WriteEncoded(cp.BuildEncoded());
}
}
/// <summary>
/// Three required parts in order: a SubjectKeyStructure, an AlgorithmIdentity and a BIT STRING.
/// </summary>
internal class ValidityDetails : Asn1Encoder
{
internal SubjectKeyStructure Algorithm = new SubjectKeyStructure();
internal AlgorithmIdentity Parameters = new AlgorithmIdentity();
internal BitStringElement Details = new BitStringElement();


public ValidityDetails()
{
	TypeTag = 0x30;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	
	Algorithm.Encode(cp);
	Parameters.Encode(cp);
	Details.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = Algorithm.Decode(e, o);
	if (!Algorithm.IsDecoded)
		return o;
	
	o = Parameters.Decode(e, o);
	if (!Parameters.IsDecoded)
		return o;
	
	o = Details.Decode(e, o);
	if (!Details.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}
}
internal class SubjectKeyStructure : Asn1Encoder
{
internal CertVersion Version = new CertVersion();
internal Asn1AlgorithmParameters Name = new Asn1AlgorithmParameters();
internal PublicKeyInfo2 Reserved = new PublicKeyInfo2();
internal AttributeList Tag = new AttributeList();
/// <summary>
/// These properties alias the fields, so Subject and Name read the same object, and assigning
/// either replaces both.
/// </summary>
internal Asn1AlgorithmParameters Subject { get { return Name; } set { Name = value; } }
internal PublicKeyInfo2 PublicKeyInfo { get { return Reserved; } set { Reserved = value; } }
internal AttributeList Attributes { get { return Tag; } set { Tag = value; } }


public SubjectKeyStructure()
{
	TypeTag = 0x30;
	// Tag is required here: it is always encoded, and its decode must succeed under the
	// constructed [0] tag 0xa0.
	Tag.TypeTag = 0xa0;
}


public override void Encode(BerCodec e)
{
	BerCodec cp = new BerCodec();
	Version.Encode(cp);
	Name.Encode(cp);
	Reserved.Encode(cp);
	Tag.Encode(cp);
	
	cp.SetOffset(TypeTag);
	e.WriteEncoded(cp.BuildEncoded());
}


protected internal override int DecodeContent(byte[] e, int o)
{
	o = Version.Decode(e, o);
	if (!Version.IsDecoded)
		return o;
	
	o = Name.Decode(e, o);
	if (!Name.IsDecoded)
		return o;
	
	o = Reserved.Decode(e, o);
	if (!Reserved.IsDecoded)
		return o;
	
	o = Tag.Decode(e, o);
	if (!Tag.IsDecoded)
		return o;
	
	o = FinishDecode(e, o);
	return o;
}
}
/// <summary>
/// InvalidTagError (280) equals UnknownTagError (0x118), and InvalidLengthError (283) equals
/// InvalidOidError (0x11b), so code comparing values cannot tell these pairs apart.
/// </summary>
internal class Asn1ErrorCodes
{
public const int TagMismatchError = 0x8f;
public const int LengthError = 0x90;
public const int OverflowError = 0xdd;
public const int TypeValidationError = 0xde;
public const int NotSupportedError = 0x10e;
public const int ParseError = 0x10f;
public const int EncodeError = 0x110;
public const int ChecksumError = 0x111;
public const int EmptyValueError = 0x112;
public const int DuplicateError = 0x113;
public const int RangeError = 0x114;
public const int MissingFieldError = 0x117;
public const int UnknownTagError = 0x118;
public const int InvalidTagError = 280;
public const int NegativeLengthError = 0x119;
public const int IndefiniteLengthError = 0x11a;
public const int InvalidOidError = 0x11b;
public const int InvalidLengthError = 283;
public const int BadPaddingError = 0x11c;
public const int UnexpectedEndError = 0x11d;
public const int UnsupportedAlgorithmError = 0x11e;
public const int KeyTooLargeError = 0x11f;
public const int ExtensionError = 0x120;
public const int StringEncodingError = 0x121;
public const int TimeFormatError = 0x122;
public const int BooleanValueError = 0x123;
public const int NullValueError = 0x124;
public const int InternalError = 0x1f4;
}
/// <summary>
/// An IAsyncResult whose state and flags are set through chained constructors. Any flag a
/// constructor does not take stays false.
/// </summary>
internal class AsyncResult : System.IAsyncResult
{
internal object StateObject;
internal bool SyncCompleted = false;
internal bool Completed = false;


internal AsyncResult(object e)
{
	StateObject = e;
}


internal AsyncResult(object e, bool o) : this(e)
{
	SyncCompleted = o;
}


internal AsyncResult(object e, bool o, bool @as) : this(e, o)
{
	Completed = @as;
}
public object AsyncState
{
	get
	{
		return StateObject;
	}
}


public bool CompletedSynchronously
{
	get
	{
		return SyncCompleted;
	}
}


public bool IsCompleted
{
	get
	{
		return Completed;
	}
}


public System.Threading.WaitHandle AsyncWaitHandle
{
	get {
		return null;
	}
}
}
}
