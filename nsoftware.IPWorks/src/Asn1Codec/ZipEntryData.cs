/*
 * Holds the metadata of one zip archive entry: its name, sizes, offsets, compression settings,
 * encryption state, attributes, timestamp and raw extra-field bytes. When an archive is read,
 * ReadAesExtraData and ReadLegacyExtraData fill the encryption type, strength and compression
 * method from extra-field payloads. When one is written, AppendAesExtraData adds an AES block to
 * the extra-field bytes. The timestamp is kept either as a packed DOS value or as ticks, and a
 * nonzero DOS value wins in both getters. ZipCodes is a table of numeric result and error codes
 * that nothing in this file reads.
 */
#pragma warning disable 1591

namespace Asn1Codec
{
	using System;
	using System.IO;

	using Support;

	/// <summary>
	/// Mostly a plain property bag, but several getters derive their result from more than one
	/// field. Sizes, offsets, the disk number and the external attributes start at -1, which stands
	/// for "not yet known".
	/// </summary>
	internal class ZipEntryData
	{
		public ZipEntryData() { }

		public ZipEntryData(string name)
		{
			entryName = name;
		}

		public bool IsZip64Enabled()
		{
			return zip64Enabled;
		}

		public void SetZip64Enabled(bool b)
		{
			zip64Enabled = b;
		}

		public string GetEntryName()
		{
			return entryName;
		}

		public void SetEntryName(string entryName)
		{
			this.entryName = entryName;
		}

		public int GetCompressionMethod()
		{
			return compressionMethod;
		}

		public void SetCompressionMethod(int compressionMethod)
		{
			this.compressionMethod = compressionMethod;
		}

		public int GetCompressionLevel()
		{
			return compressionLevel;
		}

		public void SetCompressionLevel(int compressionLevel)
		{
			this.compressionLevel = compressionLevel;
		}

		/// <summary>
		/// An AES-encrypted entry always reports 99 here, whatever the stored compressionMethod is.
		/// The real method is kept separately so that AppendAesExtraData can write it into the AES
		/// block.
		/// </summary>
		public int GetEffectiveCompressionMethod()
		{
			if(IsAesEncrypted())
				return CompressionStored;

			return compressionMethod;
		}

		public byte[] GetDefaultPayload()
		{
			return defaultPayload;
		}

		public void SetDefaultPayload(byte[] defaultPayload)
		{
			this.defaultPayload = defaultPayload;
		}

		public long GetCompressedSize()
		{
			return compressedSize;
		}

		public void SetCompressedSize(long compressedSize)
		{
			this.compressedSize = compressedSize;
		}

		public bool IsStreamed()
		{
			return streamed;
		}

		public void SetStreamed(bool streamed)
		{
			this.streamed = streamed;
		}

		public long GetUncompressedSize()
		{
			return uncompressedSize;
		}

		public void SetUncompressedSize(long uncompressedSize)
		{
			this.uncompressedSize = uncompressedSize;
		}

		public long GetOffset()
		{
			return offset;
		}

		public void SetOffset(long offset)
		{
			this.offset = offset;
		}

		public bool IsEncrypted()
		{
			return encrypted;
		}

		public void SetEncrypted(bool encrypted)
		{
			this.encrypted = encrypted;
		}

		/// <summary>
		/// Encryption type 2 is the only value this class treats as AES. SetEncryptionFlag and
		/// SetAesStrength are the only setters here that produce it.
		/// </summary>
		public bool IsAesEncrypted()
		{
			return encryptionType == 2;
		}

		public bool IsAesVersionTwo()
		{
			return (encryptionType == 2 && aesVersion == 2);
		}

		/// <summary>
		/// True when the entry is flagged as encrypted but no encryption type has been chosen yet,
		/// that is, type 0.
		/// </summary>
		public bool IsPendingEncryption()
		{
			return (encrypted && encryptionType == 0);
		}

		/// <summary>
		/// Passing true selects type 2. Passing false resets the type to 0, and the strength is
		/// left unchanged.
		/// </summary>
		public void SetEncryptionFlag(bool b)
		{
			encryptionType = b ? 2 : 0;
		}

		public bool IsEncryptionActive()
		{
			return (IsAesEncrypted() || IsStrengthKnown());
		}

		/// <summary>
		/// Only type 1, which ReadLegacyExtraData sets, counts here, and only with a strength of 1,
		/// 2 or 3.
		/// </summary>
		public bool IsStrengthKnown()
		{
			return (encryptionType == 1 && (encryptionStrength == 1 || encryptionStrength == 2 || encryptionStrength == 3));
		}

		/// <summary>
		/// The type becomes 2 even when keysize is outside 1 to 3. In that case the previous
		/// strength stays in place.
		/// </summary>
		public void SetAesStrength(int keysize)
		{
			encryptionType = 2;
			if (keysize == 1) encryptionStrength = 1;
			else if (keysize == 2) encryptionStrength = 2;
			else if (keysize == 3) encryptionStrength = 3;
		}

		public int GetEncryptionStrength()
		{
			return encryptionStrength;
		}

		public void SetEncryptionStrength(int encryptionStrength)
		{
			this.encryptionStrength = encryptionStrength;
		}

		public bool IsDirectory()
		{
			return directory;
		}

		public void SetDirectory(bool directory)
		{
			this.directory = directory;
		}

		public byte[] GetPasswordVerifier()
		{
			return passwordVerifier;
		}

		public void SetPasswordVerifier(byte[] passwordVerifier)
		{
			this.passwordVerifier = passwordVerifier;
		}

		/// <summary>
		/// This setter stores the charset name, and SetEncodedPassword stores the password text.
		/// GetKeyMaterial combines the two.
		/// </summary>
		public void SetPassword(string passwordEncoding)
		{
			this.passwordEncoding = passwordEncoding;
		}

		public void SetEncodedPassword(string password)
		{
			this.password = password;
		}

		/// <summary>
		/// An empty password gives an empty key. An empty charset name falls back to the UTF-8
		/// helper, and any other charset name is passed to EncodeWithCharset.
		/// </summary>
		public byte[] GetKeyMaterial()
		{
			if(password.Equals(""))
			{
				return new byte[0];
			}

			if(passwordEncoding.Equals(""))
			{
				return CodecUtilities.EncodeUtf8Bytes(password);
			}

			return CodecUtilities.EncodeWithCharset(password, passwordEncoding);
		}

		public void SetDiskNumber(int diskNumber)
		{
			this.diskNumber = diskNumber;
		}

		public int GetDiskNumber()
		{
			return diskNumber;
		}

		public byte[] GetExtraData()
		{
			return extraData;
		}

		public void SetExtraData(byte[] extraData)
		{
			this.extraData = extraData;
		}

		public int GetExternalAttributes()
		{
			return externalAttributes;
		}

		public void SetExternalAttributes(int externalAttributes)
		{
			this.externalAttributes = externalAttributes;
		}

		public long GetRelativeOffset()
		{
			return relativeOffset;
		}
		
		/// <summary>
		/// An offset above 4294967294 turns Zip64 on, which raises GetVersionNeeded to 45. A
		/// smaller offset never turns Zip64 back off.
		/// </summary>
		public void SetRelativeOffset(long relativeOffset)
		{
			this.relativeOffset = relativeOffset;
			if(this.relativeOffset > 4294967294L)
			{
				SetZip64Enabled(true);
			}
		}

		public int GetAttributes()
		{
			return attributes;
		}

		public void SetAttributes(int attributes)
		{
			this.attributes = attributes;
		}

		/// <summary>
		/// ORs the new bits into the existing attributes, so repeated calls accumulate bits and
		/// never clear one.
		/// </summary>
		public void AddAttributes(int attributes)
		{
			this.attributes |= attributes;
		}

		public bool IsTextFile()
		{
			return textFile;
		}

		public void SetTextFile(bool textFile)
		{
			this.textFile = textFile;
		}

		public string GetComment()
		{
			return comment;
		}

		public void SetComment(string comment)
		{
			this.comment = comment;
		}

		/// <summary>
		/// Returns 45 whenever Zip64 is on, and otherwise versionBase, which defaults to 20.
		/// </summary>
		public int GetVersionNeeded()
		{
			if(zip64Enabled)
				return VersionZip64;
			else
				return versionBase;
		}

		public void SetVersionBase(int versionBase)
		{
			this.versionBase = versionBase;
		}

		public int GetInternalAttributes()
		{
			return internalAttributes;
		}

		public void SetInternalAttributes(int internalAttributes)
		{
			this.internalAttributes = internalAttributes;
		}

		/// <summary>
		/// A nonzero dosTime is returned as stored. Zero means the value is computed from
		/// lastModifiedTicks, and any year before 1980 yields 0.
		/// </summary>
		public int GetDosTime()
		{
			if(dosTime != 0)
			{
				return dosTime;
			}	

			DateTime dateModified = new DateTime(DateTimeConverter.ToDateTimeTicks(lastModifiedTicks));
			if(dateModified.Year < 1980)
			{
				return 0;
			}

			// The result packs the fields as year minus 1980 at bit 25, month at 21, day at 16,
			// hour at 11, minute at 5 and seconds halved in the low bits. For example, 45 seconds
			// is stored as 22, which reads back as 44.
			return 
				(dateModified.Year - 1980 & 0x7f) << 25 | 
				(dateModified.Month << 21) |
				(dateModified.Day << DosDayShift) |
				(dateModified.Hour << 11) |
				(dateModified.Minute << 5) |
				(dateModified.Second >> 1);
		}

		/// <summary>
		/// dosTime must be cleared first, or GetDosTime and GetLastModifiedTicks would keep
		/// returning the old packed value.
		/// </summary>
		public void SetTimeToNow()
		{
			dosTime = 0;
			lastModifiedTicks = DateTimeConverter.FromDateTimeTicks(DateTime.Now.Ticks);
		}

		public void SetLastModifiedTicks(long lastModifiedTicks)
		{
			dosTime = 0;
			this.lastModifiedTicks = lastModifiedTicks;
		}

		public void SetDosTime(int dosTime)
		{
			this.dosTime = dosTime;
		}

		/// <summary>
		/// dosTime takes precedence over lastModifiedTicks, so a timestamp set with SetDosTime wins
		/// until SetLastModifiedTicks or SetTimeToNow clears it.
		/// </summary>
		public long GetLastModifiedTicks()
		{
			if(dosTime != 0)
			{
				return DosTimeToTicks(dosTime);
			}
			else
			{
				return lastModifiedTicks;
			}
		}
		
		/// <summary>
		/// Unpacks the fields in the same layout that GetDosTime uses. The five-bit seconds field,
		/// doubled, can reach 62.
		/// </summary>
		public long DosTimeToTicks(int value)
		{
			int seconds = (value & 0x1f) * 2;
			int minutes = (value >> 5) & 0x3f;
			int hours = (value >> 11) & 0x1f;
			int days = ((value >> DosDayShift) & 0x1f);
			int months = ((value >> 21) & 0xf);
			int years = ((value >> 25) & 0x7f)+1980;

			try
			{
				// Folds 60 and 62 seconds into 0 and 2, so DateTime does not reject them.
				seconds %= 60;

				// A month or day of 0, or any other impossible field, makes the DateTime
				// constructor throw. The catch below then returns lastModifiedTicks instead.
				DateTime date = new DateTime(years, months, days, hours, minutes, seconds);
				return DateTimeConverter.FromDateTimeTicks(date.Ticks);	
			}
			catch
			{
				return lastModifiedTicks;
			}		
		}

		// Functions for handling the WinZip/AES Extra Data Header
		public void ReadAesExtraData(byte[] data)
		{
			//It's supposed to be 7 bytes, no more and no less
			//2 bytes for the Vendor Version 0x0001 for AE-1 and 0x0002 for AE-2, 2 bytes for the Vendor ID
			//'A','E' (two chars), 1 byte for the Encryption Strength 0x01 (128bit), 0x02 (192bit), or 0x03 (256bit)
			//2 bytes that reflect the actual compression, not the compression method in the local header
			if(data.Length != 7)
			{
				//Something is wrong. 
				throw new IOException("AES: Unrecognized format for extra data.");
			}

			aesVersion = (int)ZipArchiveFile.ReadLeUInt16(data, 0); //Vendor Version

			if(aesVersion != 1 && aesVersion != 2) //1 is AE-1, 2 is AE-2, everything else is some other version
			{
				throw new IOException("AES: Unknown specification. [" + aesVersion + "]");
			}

			ZipArchiveFile.ReadLeUInt16(data, 2);

			// The strength byte is taken as it is read. It is not range-checked and it does not
			// set the encryption type.
			encryptionStrength = data[4];
			
			// Overwrites the entry's compression method with the real method carried in the AES
			// block.
			SetCompressionMethod((int)ZipArchiveFile.ReadLeUInt16(data, 5));
		}

		/// <summary>
		/// Reads four 16-bit values, so the array needs at least 8 bytes. A header ID of 2 sets
		/// type 1, and each of the three listed algorithm codes maps to a strength of 1 to 3.
		/// </summary>
		public void ReadLegacyExtraData(byte[] data)
		{
			int HdrID = (int)ZipArchiveFile.ReadLeUInt16(data, 0);
			int algorithm = (int)ZipArchiveFile.ReadLeUInt16(data, 2);
			ZipArchiveFile.ReadLeUInt16(data, 4);
			ZipArchiveFile.ReadLeUInt16(data, 6);

			if(HdrID == 2)
			{
				encryptionType = 1;
				// Any other algorithm code leaves encryptionStrength at its previous value.
				// IsStrengthKnown then depends on that earlier value.
				if(algorithm == 0x660E)
				{
					encryptionStrength = 1;
				}
				else if(algorithm == 0x660F)
				{
					encryptionStrength = 2;
				}
				else if(algorithm == 0x6610)
				{
					encryptionStrength = 3;
				}
			}
		}
		
		/// <summary>
		/// Builds an 11-byte block whose last three bytes are the strength and the compression
		/// method, low byte first. It then appends the block after the existing extra data in a new
		/// array.
		/// </summary>
		public void AppendAesExtraData()
		{
			// Only the low byte of encryptionStrength is written, and compressionMethod is split
			// into its two low bytes.
			byte[] temp = new byte[11] {0x01, (byte)0x99, 0x07, 0x00, 0x02, 0x00, (byte)'A', (byte)'E', (byte)encryptionStrength, (byte)(compressionMethod & 0xff), (byte)((compressionMethod >> 8) & 0xff)};

			byte[] newdata = new byte[extraData.Length+11];
			ArrayUtil.Copy(extraData, 0, newdata, 0, extraData.Length);
			ArrayUtil.Copy(temp, 0, newdata, extraData.Length, 11);
			extraData = newdata;
		}

		/// <summary>
		/// Activator.CreateInstance creates the object with the runtime type, so a subclass is
		/// cloned as that subclass. This needs a parameterless constructor, and any failure is
		/// rethrown wrapped in a MailException.
		/// </summary>
		public object Clone()
		{
			try
			{
				ZipEntryData clone = (ZipEntryData)Activator.CreateInstance(this.GetType());

				clone.passwordEncoding = passwordEncoding;
				clone.entryName = entryName;

				clone.password = password;
				clone.encryptionStrength = encryptionStrength;
				clone.attributes = attributes;
				clone.encryptionType = encryptionType;
				clone.compressionMethod = compressionMethod;
				clone.compressionLevel = compressionLevel;
				clone.internalAttributes = internalAttributes;
				clone.compressedSize = compressedSize;
				clone.uncompressedSize = uncompressedSize;
				clone.offset = offset;
				clone.directory = directory;
				clone.encrypted = encrypted;
				clone.textFile = textFile;
				clone.streamed = streamed;
				clone.lastModifiedTicks = lastModifiedTicks;
				clone.dosTime = dosTime;
				clone.diskNumber = diskNumber;
				clone.versionBase = versionBase;
				clone.zip64Enabled = zip64Enabled;
				// The arrays are assigned by reference, so the clone and the original share the
				// same extra data, verifier and payload arrays. AppendAesExtraData on one replaces
				// only that object's reference.
				clone.extraData = extraData;
				clone.passwordVerifier = passwordVerifier;
				clone.comment = comment;
				clone.relativeOffset = relativeOffset;
				clone.externalAttributes = externalAttributes;
				clone.aesVersion = aesVersion;
				clone.defaultPayload = defaultPayload;

				return clone;
			}
			catch (Exception ex)
			{
				throw new MailException(ex);
			}
		}

		public const	int FlagTwo = 2;
		public const	int VersionTwenty = 20;
		public const	int StateFailed = 3;
		public const	int FlagThirtyTwo = 32;
		private	string entryName;
		public const	int StateDone = 2;
		public const	int CompressionStored = 99;
		public const	int NoValue = -1;
		public const	int FlagFour = 4;
		public const	int DosDayShift = 16;
		public const	int VersionOne = 1;
		public const	int VersionTwo = 2;
		public const	int FlagThirtyTwoAlt = 32;
		public const	int StateIdle = 0;
		private	int encryptionStrength;
		public const	int PasswordSet = 1;
		public const	int FlagNone = 0;
		private	int attributes;
		private	int encryptionType;
		private	int internalAttributes;
		public const	int PasswordChecked = 2;
		private	bool directory;
		private	bool encrypted;
		private	bool textFile;
		private	bool streamed;
		private	long lastModifiedTicks;
		private	int dosTime;
		public const	int AesStrengthOne = 1;
		public const	int AesStrengthTwo = 2;
		public const	int AesStrengthThree = 3;
		public const	int PasswordNone = 0;
		public const	int VersionTen = 10;
		public const	int StateBusy = 1;
		private	string passwordEncoding = "";
		private	String password = "";
		private	int compressionMethod = 8;
		private	int compressionLevel = 4;
		private	bool zip64Enabled;
		private	byte[] passwordVerifier;
		private	long compressedSize = -1;
		private	long uncompressedSize = -1;
		private	long offset = -1;
		private	int diskNumber = -1;
		private	int versionBase = 20;
		private	byte[] extraData = new byte[0];
		private	string comment = "";
		public const	int ModeDeflateBest = 12;
		public const	int SaltLengthSmall = 8;
		public const	int VersionZip64 = 45;
		public const	int SaltLengthMedium = 9;
		public const	int ModeDeflateFast = 98;
		public const	int FlagOne = 1;
		/// <summary>
		/// This field is public, so assigning it directly bypasses SetRelativeOffset and its Zip64
		/// switch.
		/// </summary>
		public long relativeOffset = -1;
		private	int externalAttributes = -1;
		private	int aesVersion;
		/// <summary>
		/// Each new entry starts with the payload supplied by PlatformInfo.DefaultPayload until
		/// SetDefaultPayload replaces it.
		/// </summary>
		private	byte[] defaultPayload = PlatformInfo.DefaultPayload;
	}

	/// <summary>
	/// Only constants are defined here. The codes fall in ranges: errors from 100 to 135, results
	/// from 150 to 199, then 250 and warnings at 300 and 301.
	/// </summary>
	internal class ZipCodes
	{
		public ZipCodes() { }
		
		internal const	int ErrorGeneric = 100;
		internal const	int ErrorArgument = 101;
		internal const	int ErrorFormat = 102;
		internal const	int ErrorState = 103;
		internal const	int ErrorPassword = 104;
		internal const	int ErrorChecksum = 105;
		internal const	int ErrorVersion = 106;
		internal const	int ErrorIo = 111;
		internal const	int ErrorTruncated = 112;
		internal const	int ErrorUnsupported = 113;
		internal const	int ErrorEncrypted = 114;
		internal const	int ErrorDecrypt = 115;
		internal const	int ErrorLimit = 116;
		internal const	int ErrorTimeout = 117;
		internal const	int ErrorCancelled = 118;
		internal const	int ErrorDuplicate = 119;
		internal const	int ErrorMissing = 120;
		internal const	int ErrorMismatch = 121;
		internal const	int ErrorInvalid = 122;
		internal const	int ErrorReserved124 = 124;
		internal const	int ErrorReserved125 = 125;
		internal const	int ErrorReserved126 = 126;
		internal const	int ErrorReserved127 = 127;
		internal const	int ErrorReserved128 = 128;
		internal const	int ErrorReserved129 = 129;
		internal const	int ErrorReserved130 = 130;
		internal const	int ErrorReserved131 = 131;
		internal const	int ErrorReserved132 = 132;
		internal const	int ErrorReserved133 = 133;
		internal const	int ErrorReserved134 = 134;
		internal const	int ErrorReserved135 = 135;
		internal const	int ResultOk150 = 150;
		internal const	int ResultOk151 = 151;
		internal const	int ResultOk152 = 152;
		internal const	int ResultOk153 = 153;
		internal const	int ResultOk154 = 154;
		internal const	int ResultOk155 = 155;
		internal const	int ResultOk156 = 156;
		internal const	int ResultLast199 = 199;
		internal const	int ResultLimit250 = 250;
		internal const	int ResultWarn300 = 300;
		internal const	int ResultWarn301 = 301;
	}
}
