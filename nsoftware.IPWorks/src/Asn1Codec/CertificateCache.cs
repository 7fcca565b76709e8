/*
 * Holds several helpers for certificate handling: a session that forwards calls to a
 * CipherValidator, a certificate entry that expires with time, a size-bounded cache of such
 * entries keyed by a string built from their raw bytes, a list-backed stack, and a store that
 * reads PKCS #7 bundles. The store accepts a file path, PEM-armored text or raw DER and reduces it
 * to DER bytes. It decodes the signed-data structure, appends each certificate to Certificates and
 * reorders them into an issuer-to-subject chain. OpenWithData picks one certificate and copies its
 * fields into an EnvelopeOptions; GetRootCertificate returns the chain's subject-end certificate.
 */
using System;
using System.Collections.Generic;
using System.Runtime;
using System.Runtime.CompilerServices;
using Support;
using System.Collections;
using System.IO;
using System.Globalization;
using StrType = System.String;
using SizeType = System.Int32;

namespace Asn1Codec
{
	/// <summary>
	/// Every cipher operation forwards to the cipher field, so CreateCipher or Attach must run
	/// before Write, Transform, ReadBuffer, WriteInput or ComputeHash.
	/// </summary>
	internal class CipherSession
	{
		/// <summary>
		/// Read only when a cipher is made, so SetEnabled affects the next CreateCipher or Attach,
		/// not a cipher that already exists.
		/// </summary>
		private bool enabled = true;

		public CipherValidator cipher;

		private int mode;
		private bool initialized;
		private Int64 sequence;

		public void SetEnabled(bool value)
		{
			enabled = value;
		}

		public bool IsEnabled()
		{
			return enabled;
		}

		public void CreateCipher(int type)
		{
			cipher = CipherValidator.Create(type, enabled);
		}

		public void Attach(CipherValidator source)
		{
			cipher = source.Clone(enabled);
		}

		public int GetMode()
		{
			return mode;
		}

		public void SetMode(int value)
		{
			mode = value;
		}

		/// <summary>
		/// Marks the session initialized and restarts numbering, so the next NextSequence returns
		/// 0.
		/// </summary>
		public void Reset()
		{
			initialized = true;
			sequence = 0;
		}

		public bool IsInitialized()
		{
			return initialized;
		}

		/// <summary>
		/// Post-increment: returns the current value and then advances it, giving 0, 1, 2 after a
		/// Reset.
		/// </summary>
		public Int64 NextSequence()
		{
			return sequence++;
		}

		public void Write(byte[] data)
		{
			cipher.Update(data);
		}

		public void Transform(byte[] input, byte[] output)
		{
			cipher.Transform(input, output);
		}

		public byte[] ReadBuffer()
		{
			return cipher.GetKey();
		}

		public void WriteInput(byte[] data)
		{
			cipher.SetInput(data);
		}

		public byte[] ComputeHash()
		{
			return cipher.GetImplicitIv();
		}
	}

	internal class CachedCertificate
	{
		/// <summary>
		/// 36,000,000 ms is ten hours, measured from construction.
		/// </summary>
		public const Int64 ExpiryMilliseconds = 36000000;

		private byte[] rawData;

		private byte[] auxData;

		private Int64 createdAt;

		private StrType storeKey;

		public CachedCertificate(byte[] raw, byte[] aux)
		{
			rawData = raw;
			auxData = aux;
			createdAt = ArrayUtil.CurrentTimeMillis();
		}

		public byte[] GetRawData()
		{
			return rawData;
		}

		public byte[] GetAuxData()
		{
			return auxData;
		}

		public void SetStoreKey(StrType key)
		{
			storeKey = key;
		}

		/// <summary>
		/// A null key never matches, even when storeKey is also null.
		/// </summary>
		public Boolean MatchesStoreKey(StrType key)
		{
			return key != null && key.Equals(storeKey);
		}

		/// <summary>
		/// The cache keys entries by this string, so two entries with equal raw bytes share one
		/// slot.
		/// </summary>
		public StrType GetKey()
		{
			return ToKeyString(rawData);
		}

		/// <summary>
		/// An entry with null or empty raw data is invalid at any age.
		/// </summary>
		public Boolean IsValid()
		{
			if (rawData == null || rawData.Length == 0)
			{
				return false;
			}
			return ArrayUtil.CurrentTimeMillis() < createdAt + ExpiryMilliseconds;
		}

		/// <summary>
		/// Treating null as newer lets PurgeEntries seed its search with null and take the first
		/// entry it sees.
		/// </summary>
		public Boolean IsOlderThan(CachedCertificate other)
		{
			if (other == null)
			{
				return true;
			}
			return createdAt < other.createdAt;
		}

		public static StrType ToKeyString(byte[] data)
		{
			return CodecUtilities.DecodeLatin1Bytes(ByteStream.Encode(data, true));
		}

		/// <summary>
		/// Compares lengths first, then byte by byte, and stops at the first difference.
		/// </summary>
		public Boolean MatchesRawData(byte[] data)
		{
			if (data.Length != rawData.Length)
			{
				return false;
			}
			for (int i = 0; i < data.Length; i++)
			{
				if (data[i] != rawData[i])
				{
					return false;
				}
			}
			return true;
		}
	}

	internal class CertificateCache
	{
		public const int DefaultCapacity = 200;

		/// <summary>
		/// Maps the key string from CachedCertificate.GetKey to its entry; all access goes through
		/// syncRoot.
		/// </summary>
		private Hashtable entries = new Hashtable();

		private Object syncRoot = new Object();

		private SizeType maxEntries = DefaultCapacity;

		public SizeType GetMaxEntries()
		{
			return maxEntries;
		}

		public void SetMaxEntries(SizeType value)
		{
			maxEntries = value;
		}

		/// <summary>
		/// Adding an entry with the same raw bytes replaces the earlier one. Once the count passes
		/// maxEntries, a purge runs while the lock is still held.
		/// </summary>
		public void AddEntry(CachedCertificate entry)
		{
			lock (syncRoot)
			{
				SystemUtil.SetDictionaryValue(entries, entry.GetKey(), entry);
				if (SystemUtil.GetDictionaryCount(entries) > maxEntries)
				{
					PurgeEntries();
				}
			}
		}

		/// <summary>
		/// An expired hit has its slot set to null and is reported as not found, so callers see
		/// only entries that pass IsValid.
		/// </summary>
		public CachedCertificate FindEntry(byte[] data)
		{
			lock (syncRoot)
			{
				StrType text = CachedCertificate.ToKeyString(data);
				CachedCertificate obj = (CachedCertificate)SystemUtil.GetDictionaryValue(entries, text);
				if (obj != null && !obj.IsValid())
				{
					SystemUtil.SetDictionaryValue(entries, text, null);
					obj = null;
				}
				return obj;
			}
		}

		/// <summary>
		/// Called under AddEntry's lock. In one pass it records every expired key and the oldest
		/// entry by creation time. It then clears the oldest slot and each expired slot, so the
		/// oldest entry goes even when it is still valid.
		/// </summary>
		private void PurgeEntries()
		{
			CachedCertificate obj = null;
			IEnumerator enumerator = SystemUtil.GetDictionaryKeyEnumerator(entries);
			ObjectList expired = new ObjectList();
			while (enumerator.MoveNext())
			{
				StrType text = (StrType)enumerator.Current;
				CachedCertificate obj2 = (CachedCertificate)SystemUtil.GetDictionaryValue(entries, text);
				if (obj2 != null)
				{
					if (!obj2.IsValid())
					{
						expired.Add(text);
					}
					// Strict less-than keeps the first entry seen when several share the oldest
					// creation time.
					if (obj2.IsOlderThan(obj))
					{
						obj = obj2;
					}
				}
			}
			if (obj != null)
			{
				SystemUtil.SetDictionaryValue(entries, obj.GetKey(), null);
			}
			for (int i = 0; i < expired.Count(); i++)
			{
				SystemUtil.SetDictionaryValue(entries, (StrType)expired.GetItem(i), null);
			}
		}
	}

	internal class ObjectStack
	{
		public const int EmptyStackErrorCode = 3501;

		private ObjectList items = new ObjectList();

		public void Push(Object item)
		{
			items.Add(item);
		}

		/// <summary>
		/// The top of the stack is the last item of the list.
		/// </summary>
		public Object Pop()
		{
			if (IsEmpty())
			{
				throw new MailException(EmptyStackErrorCode, "Stack is empty.");
			}
			Object result = items.GetItem(GetCount() - 1);
			items.RemoveAt(GetCount() - 1);
			return result;
		}

		public Object Peek()
		{
			if (IsEmpty())
			{
				throw new MailException(EmptyStackErrorCode, "Stack is empty.");
			}
			return items.GetItem(GetCount() - 1);
		}

		public int GetCount()
		{
			return items.Count();
		}

		public Boolean IsEmpty()
		{
			return GetCount() == 0;
		}

		public void Clear()
		{
			items.Clear();
		}

		/// <summary>
		/// A depth of 0 is the top. With three items, depth 1 reads list index 1. The depth must be
		/// below GetCount().
		/// </summary>
		public Object PeekAt(int depth)
		{
			return items.GetItem(GetCount() - depth - 1);
		}
	}

	internal class Pkcs7CertificateStore : CertificateStore, IProtocolSession, IDisposable
	{
		protected internal Pkcs7CertificateStore()
		{
		}

		/// <summary>
		/// When type is 11, data holds a UTF-8 file path, padded with nulls, that is replaced by
		/// the file's bytes. The bytes are then checked for the BEGIN PKCS7 marker at offset 0 and
		/// then for a SIGNED DATA block anywhere in the text. Any other input is passed on as DER.
		/// </summary>
		public override void SendFrame(int type, byte[] data, StrType name)
		{
			if (type == 11)
			{
				StrType text = CodecUtilities.DecodeUtf8TrimNull(data);
				FilePath obj = new FilePath(text);
				if (!obj.Exists())
				{
					throw new MailException(ErrorOpenFile, "Could not open file (" + obj.GetName() + ").");
				}
				try
				{
					data = KeyFormatter.ReadFileBytes(text);
				}
				catch (Exception)
				{
					throw new MailException(ErrorReadFile, "Could not read file (" + obj.GetName() + ").");
				}
			}
			byte[] array = CodecUtilities.EncodeLatin1Bytes("-----BEGIN PKCS7-----");
			byte[] b = CodecUtilities.EncodeLatin1Bytes("-----END PKCS7-----");
			if (ByteBuffer.RegionMatches(array, 0, data, 0, array.Length))
			{
				int num = array.Length;
				// Skips the CR and LF bytes after the begin marker so that base64 starts at the
				// first payload byte.
				while (num < data.Length && (data[num] == 13 || data[num] == 10))
				{
					num++;
				}
				int num2 = ByteBuffer.IndexOf(data, b);
				if (num2 < 0)
				{
					throw new MailException(0, "Cannot find '-----END PKCS7-----' in the P7B file.");
				}
				// Steps back before the end marker and then over trailing CR/LF. For "-----BEGIN
				// PKCS7-----\r\nQUJD\r\n-----END PKCS7-----", num is 23 and num2 ends at 26, so
				// the four bytes QUJD are decoded.
				num2--;
				while (num2 >= 0 && (data[num2] == 13 || data[num2] == 10))
				{
					num2--;
				}
				data = CodecUtilities.DecodeBase64FromBytes(CodecUtilities.SliceBytes(data, num, num2 - num + 1));
			}
			else if (CodecUtilities.IsValidUtf8(data))
			{
				StrType text2 = CodecUtilities.DecodeUtf8TrimNull(data);
				// Only reached when the bytes do not start with the BEGIN PKCS7 marker and form
				// valid UTF-8.
				int num3 = text2.IndexOf("-----BEGIN PKCS #7 SIGNED DATA-----", StringComparison.Ordinal);
				if (num3 >= 0)
				{
					int num4 = text2.IndexOf("-----END PKCS #7 SIGNED DATA-----", num3, StringComparison.Ordinal);
					if (num4 > num3)
					{
						num3 += "-----BEGIN PKCS #7 SIGNED DATA-----".Length;
						text2 = CodecUtilities.SubstringRange(text2, num3, num4);
						text2 = text2.Replace("\r", "").Replace("\n", "").Replace("\t", "")
							.Replace(" ", "");
						// If the base64 does not decode, data keeps the original bytes and
						// LoadCertificates attempts to decode them as they are.
						try
						{
							data = CodecUtilities.Base64ToBytes(text2);
						}
						catch (Exception)
						{
						}
					}
				}
			}
			LoadCertificates(data);
		}

		/// <summary>
		/// Throws 271 unless the content is signed data. Each certificate's subject name becomes
		/// its LocalKeyId, and the new entries are appended to any already in Certificates before
		/// the whole list is reordered.
		/// </summary>
		private void LoadCertificates(byte[] data)
		{
			PkcsCollection obj = new PkcsCollection();
			obj.Decode(data);
			if (!(obj.Content.Value is SignedDataContent))
			{
				throw new MailException(271, "Blob is not a correct PKCS7 structure.");
			}
			SignedDataContent signedData = (SignedDataContent)obj.Content.Value;
			for (int i = 0; i < signedData.Certificates.Count(); i++)
			{
				CertificateEntry entry = new CertificateEntry();
				entry.Certificate = (CertificateBlob)signedData.Certificates.GetItem(i);
				entry.LocalKeyId = GetSubjectName(entry.Certificate);
				Certificates.Add(entry);
			}
			SortChain(Certificates);
		}

		/// <summary>
		/// Starting from the first entry, it prepends issuers and then appends subjects, giving top
		/// issuer first and last subject at the end. For B (issued by A), A (self-issued) and C
		/// (issued by B) the order is A, B, C. The list is rebuilt from the chain only, so entries
		/// not linked to it are dropped.
		/// </summary>
		private void SortChain(ObjectList list)
		{
			if (list.Count() <= 1)
			{
				return;
			}
			ObjectList chain = new ObjectList();
			CertificateEntry current = (CertificateEntry)list.GetItem(0);
			list.RemoveAt(0);
			chain.Add(current);
			// Each match is removed from list by FindLinked, so a self-issued certificate or a
			// cycle cannot be found again and the loop ends.
			while (true)
			{
				CertificateEntry issuer = FindLinked(current, list, true);
				if (issuer == null)
				{
					break;
				}
				current = issuer;
				chain.Insert(current, 0);
			}
			// The walk down to subjects continues from the tail of the chain, after all issuers
			// have been added in front.
			current = (CertificateEntry)chain.GetItem(chain.Count() - 1);
			while (true)
			{
				CertificateEntry subject = FindLinked(current, list, false);
				if (subject == null)
				{
					break;
				}
				current = subject;
				chain.Add(current);
			}
			list.Clear();
			for (int i = 0; i < chain.Count(); i++)
			{
				list.Add(chain.GetItem(i));
			}
		}

		/// <summary>
		/// With findIssuer set, it returns the first entry whose subject equals this entry's
		/// issuer; otherwise, the first whose issuer equals this entry's subject. Names are
		/// compared exactly, and the match is removed from list.
		/// </summary>
		private CertificateEntry FindLinked(CertificateEntry entry, ObjectList list, Boolean findIssuer)
		{
			StrType text = GetSubjectName(entry.Certificate);
			StrType text2 = GetIssuerName(entry.Certificate);
			if (findIssuer)
			{
				for (int i = 0; i < list.Count(); i++)
				{
					CertificateEntry obj = (CertificateEntry)list.GetItem(i);
					StrType text3 = GetSubjectName(obj.Certificate);
					if (text2.Equals(text3))
					{
						list.RemoveAt(i);
						return obj;
					}
				}
			}
			else
			{
				for (int j = 0; j < list.Count(); j++)
				{
					CertificateEntry obj2 = (CertificateEntry)list.GetItem(j);
					StrType text4 = GetIssuerName(obj2.Certificate);
					if (text.Equals(text4))
					{
						list.RemoveAt(j);
						return obj2;
					}
				}
			}
			return null;
		}

		/// <summary>
		/// subject must be non-null. "*" selects every entry in turn, so the last one wins. An
		/// exact match, ignoring case or after DN normalization, replaces any earlier choice. A
		/// substring match counts only while nothing is chosen. An encoding equal to encoded always
		/// overrides.
		/// </summary>
		public override EnvelopeOptions OpenWithData(StrType subject, byte[] encoded)
		{
			CertificateEntry found = null;
			for (int i = 0; i < Certificates.Count(); i++)
			{
				CertificateEntry candidate = (CertificateEntry)Certificates.GetItem(i);
				StrType text = GetSubjectName(candidate.Certificate);
				if (subject.Equals("*"))
				{
					found = candidate;
				}
				else if (CodecUtilities.EqualsIgnoreCase(text, subject) || CodecUtilities.EqualsIgnoreCase(KeyFormatter.NormalizeDistinguishedName(text), KeyFormatter.NormalizeDistinguishedName(subject)))
				{
					found = candidate;
				}
				else if (found == null && (text.ToLower(CultureInfo.InvariantCulture).IndexOf(subject.ToLower(CultureInfo.InvariantCulture), StringComparison.Ordinal) > -1 || KeyFormatter.NormalizeDistinguishedName(text).ToLower(CultureInfo.InvariantCulture).IndexOf(KeyFormatter.NormalizeDistinguishedName(subject.ToLower(CultureInfo.InvariantCulture)), StringComparison.Ordinal) > -1))
				{
					found = candidate;
				}
				if (CodecUtilities.BytesEqual(encoded, GetEncodedCertificate(candidate.Certificate)))
				{
					found = candidate;
				}
			}
			// Besides returning the options, a match sets SubjectName and LastResult as side
			// effects.
			EnvelopeOptions options = new EnvelopeOptions();
			if (found != null)
			{
				SubjectName = GetSubjectName(found.Certificate);
				byte[] bytes = GetEncodedCertificate(found.Certificate);
				options.SetData(bytes);
				options.SetSubject(GetValidFrom(found.Certificate));
				options.SetIssuer(GetValidTo(found.Certificate));
				options.SetParameters(GetExtensionData(found.Certificate));
				options.SetRecipient(GetIssuerName(found.Certificate));
				options.SetToken(GetIssuerHexSerial(found.Certificate));
				options.SetSender(found.LocalKeyId);
				options.SetPassword(GetPublicKeyAlgorithm(found.Certificate));
				options.SetIterations(GetPublicKeySize(found.Certificate));
				options.SetAlgorithm(GetSerialNumber(found.Certificate));
				options.SetMode(GetSignatureAlgorithm(found.Certificate));
				options.SetPadding(SubjectName);
				options.SetIdentifier(GetSubjectKeyId(found.Certificate));
				// The three digests are hex strings over the same encoded certificate bytes.
				options.SetLocation(KeyFormatter.ComputeHashHex("MD5", bytes));
				options.SetHost(KeyFormatter.ComputeHashHex("SHA1", bytes));
				options.SetResource(KeyFormatter.ComputeHashHex("SHA256", bytes));
				options.SetSignature(GetVersionName(found.Certificate));
				options.SetComment(found.FriendlyName);
			}
			else
			{
				throw new MailException(272, "Cannot find specified certificate.");
			}
			LastResult = options.GetData();
			return options;
		}

		/// <summary>
		/// Builds a signed-data collection with no certificates and no encapsulated content, ready
		/// for AddContent.
		/// </summary>
		public static PkcsCollection CreateEmptySignedData()
		{
			PkcsCollection obj = new PkcsCollection
			{
				Content = new Asn1Tagged()
			};
			SignedDataContent signedData = new SignedDataContent();
			obj.Content.Value = signedData;
			signedData.EncapsulatedContent.ContentType.Oid = "1.2.840.113549.1.7.1";
			signedData.EncapsulatedContent.ContentType.SetPresent(false);
			signedData.EncapsulatedContent.Content.SetPresent(false);
			obj.ContentType.Oid = "1.2.840.113549.1.7.2";
			return obj;
		}

		/// <summary>
		/// Creates the same empty signed-data shape when Content or its value is missing. A value
		/// of another type makes the cast throw InvalidCastException. Each call decodes one DER
		/// certificate and appends it.
		/// </summary>
		public static void AddContent(PkcsCollection collection, byte[] data)
		{
			if (collection.Content == null)
			{
				collection.Content = new Asn1Tagged();
			}
			SignedDataContent obj = (SignedDataContent)collection.Content.Value;
			if (obj == null)
			{
				obj = new SignedDataContent();
				collection.Content.Value = obj;
				obj.EncapsulatedContent.ContentType.Oid = "1.2.840.113549.1.7.1";
				obj.EncapsulatedContent.ContentType.SetPresent(false);
				obj.EncapsulatedContent.Content.SetPresent(false);
			}
			CertificateBlob certificate = new CertificateBlob();
			CertificateStructure structure = new CertificateStructure();
			structure.Decode(data);
			certificate.Certificate = structure;
			obj.Certificates.Add(certificate);
		}

		/// <summary>
		/// Returns null for an empty store, when no entry qualifies, or when any name lookup
		/// throws.
		/// </summary>
		public byte[] GetRootCertificate()
		{
			if (Certificates.Count() == 0)
			{
				return null;
			}
			try
			{
				string[] array = new string[Certificates.Count()];
				string[] array2 = new string[Certificates.Count()];
				for (int i = 0; i < Certificates.Count(); i++)
				{
					array[i] = GetIssuerName(((CertificateEntry)Certificates.GetItem(i)).Certificate);
					array2[i] = GetSubjectName(((CertificateEntry)Certificates.GetItem(i)).Certificate);
				}
				// Picks the first entry whose issuer is some other entry's subject and whose
				// subject is no other entry's issuer. For the chain A, B, C this is C, the entry
				// at the subject end.
				for (int j = 0; j < Certificates.Count(); j++)
				{
					bool flag = false;
					bool flag2 = false;
					for (int k = 0; k < Certificates.Count(); k++)
					{
						if (k != j)
						{
							if (!flag && array[j].Equals(array2[k]))
							{
								flag = true;
							}
							if (!flag2 && array2[j].Equals(array[k]))
							{
								flag2 = true;
							}
						}
					}
					if (flag && !flag2)
					{
						return GetEncodedCertificate(((CertificateEntry)Certificates.GetItem(j)).Certificate);
					}
				}
				return null;
			}
			catch (Exception)
			{
				return null;
			}
		}
	}
}
