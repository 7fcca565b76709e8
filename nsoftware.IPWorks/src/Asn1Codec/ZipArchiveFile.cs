/*
 * Reads a ZIP archive from a file, a byte array or a stream, decodes its central directory into
 * ZipEntryData records, hands out decrypting and decompressing streams for single entries, and
 * rewrites file-backed archives to remove or replace entries. The three data constructors run
 * ReadCentralDirectory, which finds the end-of-central-directory record, switches to the Zip64
 * records when fields are saturated, and fills Entries. GetInputStream checks an entry's local
 * header against its central record before it wraps the data. RemoveEntries and CommitUpdates
 * stream the old archive through Reader into a temporary file, rewrite the directory and end
 * records with new offsets, move the temp file over the original and reread the directory. The
 * Reader position, UseZip64 and the scratch buffer ExtraFieldData are shared by these methods, so
 * the order of calls matters.
 */
namespace Asn1Codec
{
	using System;
	using System.ComponentModel;
	using System.IO;
	using System.Timers;
	using Support;

	internal class ZipArchiveFile 
	{
		/// <summary>
		/// Shared cursor over the archive bytes. Every parsing and rewriting method seeks it
		/// explicitly, and helpers such as FindLocalHeader and SeekCentralHeader leave it moved, so
		/// callers reseek afterwards.
		/// </summary>
		internal ArchiveStream Reader;
		/// <summary>
		/// Password bytes for encrypted entries. GetInputStream throws code 105 when an encrypted
		/// entry is opened while this is still empty.
		/// </summary>
		protected internal byte[] Password = new byte[0];
		/// <summary>
		/// Charset name that ReadString and EncodeName use for names and comments without the UTF-8
		/// flag; an empty string selects UTF-8.
		/// </summary>
		internal string EncodingName = "";
		internal string Comment = "";
		/// <summary>
		/// Entries in central-directory order, rebuilt by ReadCentralDirectory and set to null by
		/// Close. In this class SetCompressedSize/GetCompressedSize carry the CRC-32 field,
		/// SetOffset/GetOffset carry the compressed size, SetDiskNumber/GetDiskNumber carry the
		/// general purpose bits, and SetRelativeOffset carries the local header position.
		/// </summary>
		internal ZipEntryData[] Entries;
		/// <summary>
		/// Absolute position of the first central record. The backward scan in ReadCentralDirectory
		/// may replace it, and the rewrite methods use it as the end of the last entry's data.
		/// </summary>
		internal long CentralDirectoryOffset;
		/// <summary>
		/// Created on the first AES entry and then handed to every AesDecryptStream this archive
		/// opens.
		/// </summary>
		internal AesExtraData AesState;
		/// <summary>
		/// Scratch buffer for FindExtraField. It is set to an extra-field block before
		/// ExtractZip64Field runs and is left holding that block without its Zip64 record.
		/// </summary>
		internal byte[] ExtraFieldData;
		/// <summary>
		/// Number of central records; -1 until a directory has been read.
		/// </summary>
		public int EntryCount = -1;
		private bool readOnOpen = true;
		private bool skipChecks = false;	
		private IMessageSink messageSink;
		/// <summary>
		/// Reused 2000-byte chunk buffer for CopyBytes, allocated on first use.
		/// </summary>
		private byte[] copyBuffer;
		/// <summary>
		/// File timestamp captured by BeginSuspend and compared by Resume and IsModified;
		/// EndSuspend resets it to 0.
		/// </summary>
		private long lastModified;
		/// <summary>
		/// Set by BeginSuspend and cleared by EndSuspend, or by Resume for file-backed archives. It
		/// tells Close that Reader is already closed.
		/// </summary>
		private bool suspended;

		public ZipArchiveFile(IMessageSink te)
		{
			messageSink = te;
		}

		internal string FilePath = "";

		/// <summary>
		/// The password argument is stored in EncodingName, the charset used for names and
		/// comments; decryption uses Password, which is set by SetPassword. A file longer than
		/// 4294967295 bytes turns on Zip64 before anything is parsed.
		/// </summary>
		public ZipArchiveFile(string s, string password, IMessageSink pc, bool omitExtraFields)  : this(pc)
		{
			this.omitExtraFields = omitExtraFields;
			EncodingName = password;
			FilePath = s;

			Support.FilePath localFile = new Support.FilePath(s);
			if (localFile.Length > Mask32) 
			{
				UseZip64 = true;
			}
			Reader = new ArchiveStream(localFile, "r");

			try 
			{
				if (readOnOpen) 
				{
					ReadCentralDirectory();
				}
			} 
			catch (Exception lve) 
			{
				// Closes Reader before rethrowing when the directory cannot be parsed.
				Reader.Close();
				throw lve;
			}
		}

		public ZipArchiveFile(byte[] b, string password, IMessageSink pc, bool omitExtraFields) : this(pc)
		{
			this.omitExtraFields = omitExtraFields;
			EncodingName = password;
			FilePath = "";

			Reader = new ArchiveStream(b);
			if (readOnOpen) 
			{
				ReadCentralDirectory();
			}
		}

		public ZipArchiveFile(StreamAdapter ma, string password, IMessageSink pc, bool omitExtraFields) : this(pc)
		{
			this.omitExtraFields = omitExtraFields;
			EncodingName = password;
			FilePath = "";

			Reader = new ArchiveStream(ma);

			if (readOnOpen) 
			{
				ReadCentralDirectory();
			}        
		}
		
		public virtual void SetPassword(byte[] b)
		{
			Password = b;
		}

		/// <summary>
		/// Largest unsigned 32-bit value. It is also the saturated marker a 32-bit ZIP field holds
		/// when the real value lives in a Zip64 record.
		/// </summary>
		internal const long Mask32 = 4294967295L; //0xffffffff;
		protected internal bool UseZip64 = false;
		private bool omitExtraFields = false;

		public void SetSkipChecks(bool b)
		{
			skipChecks = b;
		}

		/// <summary>
		/// Assembles j bytes starting at index i, walking from the highest index down so the byte
		/// at i ends up least significant. Example: bytes 0x34 0x12 at i give 0x1234.
		/// </summary>
		private static long ParseLittleEndian(byte[] abyte0, int i, int j)
		{
			if (i > abyte0.Length - (j - 1)) 
			{
				throw new IOException("Internal out of bounds error in ParseLeShort.");
			}
			long l = 0;
			for (int k = j - 1; k >= 0; k--) 
			{
				l = l << 8 | (abyte0[i + k] & 0xFF);
			}
			return l;
		}

		public static int ReadLeUInt16(byte[] abyte0, int i) 
		{
			return (int) ParseLittleEndian(abyte0, i, 2);
		}

		/// <summary>
		/// The cast keeps the low 32 bits, so values of 0x80000000 and above come back negative;
		/// callers mask with Mask32 when they need the unsigned value.
		/// </summary>
		public static int ReadLeUInt32(byte[] abyte0, int i) 
		{
			return (int) ParseLittleEndian(abyte0, i, 4);
		}

		public static long ReadLeUInt64(byte[] abyte0, int i) 
		{
			return ParseLittleEndian(abyte0, i, 8);
		}

		internal int ReadByteValue()
		{
			return Reader.ReadRequiredByte() & 0xff;
		}

		/// <summary>
		/// C# evaluates the left operand first, so the first byte read becomes the low byte, which
		/// matches ZIP's little-endian fields.
		/// </summary>
		internal int ReadUInt16() 
		{
			return ReadByteValue() | ReadByteValue() << 8;
		}

		internal int ReadUInt32() 
		{
			// Returns a signed int, so a field of 0xFFFFFFFF reads as -1; offsets and sizes are
			// masked with Mask32 before they are used.
			return ReadUInt16() | ReadUInt16() << 16;
		}

		internal long ReadUInt64() 
		{
			return ReadUInt32() & Mask32 | (ReadUInt32() & Mask32) << 32;
		}

		/// <summary>
		/// flag is the central record's UTF-8 bit. When it is set, the bytes are decoded as UTF-8
		/// with trailing NULs trimmed; otherwise EncodingName decides.
		/// </summary>
		internal string ReadString(int i, bool flag) 
		{
			byte[] abyte0 = new byte[i];
			Reader.ReadFully(abyte0, 0, abyte0.Length);
			if (flag)
				return CodecUtilities.DecodeUtf8TrimNull(abyte0);
			if (!EncodingName.Equals("")) 
			{
				return CodecUtilities.DecodeBytesCharsetChecked(abyte0, EncodingName);
			}
			return CodecUtilities.DecodeUtf8Bytes(abyte0);
		}

		/// <summary>
		/// l is the position of the end-of-central-directory record. The scan starts 20 bytes
		/// before it, where the Zip64 locator normally sits, and steps back one byte per try until
		/// the locator signature appears. It gives up once it is more than 65557 bytes from the end
		/// of the archive.
		/// </summary>
		internal void ReadZip64EndOfCentralDirectory(long l)
		{
			l = l - 20L + 1L;
			for (;;)
			{
				l--;

				if (l < 0L || Reader.Length - l > 65557L)
				{
					throw new MailException(101, "The central directory was not found.");
				}
				Reader.Seek(l);
				if (ReadUInt32() == 117853008) 
				{
					break; // found it
				}
			}

			// After the locator signature come the disk holding the Zip64 record, which must be 0,
			// the record's 8-byte position, and the total disk count, which must be 1 unless
			// omitExtraFields is set.
			int i = ReadUInt32();
			if (i != 0) 
			{
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			}
			long l1 = ReadUInt64();
			int j = ReadUInt32();
			if (omitExtraFields == false && j != 1) 
			{
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			}
			Reader.Seek(l1);
			i = ReadUInt32();
			if (i != 101075792) 
			{
				throw new MailException(101, "The Zip64 central directory was not found.");
			}
			// Skips the record size and the version made by; the check on the version needed above
			// 45 is also waived by omitExtraFields.
			ReadUInt64(); 
			ReadUInt16(); 
			int k = ReadUInt16();
			if (omitExtraFields == false && k > 45)
			{
				throw new MailException(101, "The archive was created using an unsupported version of Zip.");
			}
			// The two 4-byte disk numbers are read together as one 8-byte value, so either being
			// nonzero rejects the archive.
			if (ReadUInt64() != 0L) 
			{
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			}
			ReadUInt64(); 
			// Total entry count. For a 4600-byte archive, any count above 100 fails the check
			// below.
			long l2 = ReadUInt64();
			// every central directory record takes at least 46 bytes
			if (l2 < 0L || l2 > Reader.Length / 46L)
			{
				throw new MailException(101, "Invalid number of entries in the central directory.");
			}
			EntryCount = (int) l2;
			// Skips the central directory size; only the directory's position is kept.
			ReadUInt64();
			CentralDirectoryOffset = ReadUInt64();
		}

		/// <summary>
		/// Pulls the Zip64 extended information field (id 1) out of ExtraFieldData and leaves
		/// ExtraFieldData without it.
		/// </summary>
		private byte[] ExtractZip64Field()
		{
			return FindExtraField(ExtraFieldData, 1, true);
		}

		/// <summary>
		/// Walks the extra-field block as records made of a 2-byte id, a 2-byte length and the
		/// data. It returns the data of the first record whose id matches, or an empty array for an
		/// empty block or no match. It throws on a block shorter than 4 bytes or a truncated
		/// record. Example: a 12-byte block holding id 1 with 4 data bytes, then id 10 with none;
		/// searching for id 1 returns the 4 bytes, and with excludeFromData ExtraFieldData becomes
		/// the 4-byte id 10 record.
		/// </summary>
		private byte[] FindExtraField(byte[] ExtraData, int field, bool excludeFromData)
		{
			if (ExtraData.Length == 0)
			{
				return new byte[0];
			}

			if (ExtraData.Length < 4)
			{
				throw new MailException(101, "Invalid format for extra data.");
			}

			int i = 0;
			int j;
			for (;;)
			{
				// Reaching exactly the end means every record parsed cleanly without a match.
				if (i == ExtraData.Length)
				{
					return new byte[0];
				}
				if (ExtraData.Length < i + 4)
				{
					throw new MailException(101, "Invalid format for extra data.");
				}
				int id = ReadLeUInt16(ExtraData, i);
				j = ReadLeUInt16(ExtraData, i + 2);
				if (id == field)
				{
					break;
				}

				// Moves past this record's 4-byte header and its data.
				i += 4 + j;
			}

			byte[] bytes = new byte[j];
			if (i + 4 + j > ExtraData.Length)
			{
				throw new MailException(101, "Unexpected end to extra data.");
			}
			Support.ArrayUtil.Copy(ExtraData, i + 4, bytes, 0, bytes.Length);

			if (!excludeFromData) 
			{
				return bytes;
			}

			// save the new extra data with this field excluded
			ExtraFieldData = new byte[ExtraData.Length - (bytes.Length + 4)];
			Support.ArrayUtil.Copy(ExtraData, 0, ExtraFieldData, 0, i);
			Support.ArrayUtil.Copy(ExtraData, i + 4 + bytes.Length, ExtraFieldData, i, ExtraFieldData.Length - i);
			return bytes;
		}

		/// <summary>
		/// Moves the Zip64 field out of the entry's extra data, and the entry keeps the rest. Each
		/// central value saturated at 0xFFFFFFFF is then replaced by the next 8 bytes of that
		/// field, in the order uncompressed size, compressed size (held through SetOffset), local
		/// header offset. Example: when only the offset is saturated, the first 8 bytes become the
		/// relative offset.
		/// </summary>
		private void ApplyZip64Extra(ZipEntryData file)
		{
			// Modify the local extra data to add the Zip64 fields.
			byte[] bytes = file.GetExtraData();
			ExtraFieldData = bytes;
			byte[] localZip64 = ExtractZip64Field();

			// set the extra data field for local header
			bytes = ExtraFieldData;

			file.SetExtraData(bytes);
			if (localZip64.Length != 0)
			{
				file.SetZip64Enabled(true);
			}

			int ptr = 0;
			if (file.GetUncompressedSize() == Mask32)
			{
				file.SetUncompressedSize(ReadLeUInt64(localZip64, ptr));
				ptr += 8;
			}
			if (file.GetOffset() == Mask32)
			{
				file.SetOffset(ReadLeUInt64(localZip64, ptr));
				ptr += 8;
			}
			if (file.GetRelativeOffset() == Mask32)
			{
				file.SetRelativeOffset(ReadLeUInt64(localZip64, ptr));
			}
		}

		/// <summary>
		/// Reads the Zip64 field of a local header. It must hold exactly the uncompressed size and
		/// then the compressed size, 16 bytes in all; any other length throws. The two values come
		/// back in a throwaway entry through SetUncompressedSize and SetOffset, and ExtraFieldData
		/// is overwritten on the way.
		/// </summary>
		private ZipEntryData ParseLocalZip64Extra(byte[] localZip64)
		{
			ZipEntryData f = new ZipEntryData("dummy");
			ExtraFieldData = localZip64;
			byte[] data = ExtractZip64Field();
			int ptr = 0;
			f.SetUncompressedSize(ReadLeUInt64(data, ptr));
			ptr += 8;
			f.SetOffset(ReadLeUInt64(data, ptr));
			ptr += 8;
			if (ptr != data.Length) 
			{
				throw new MailException(101, "Invalid Zip64 Local Extra Data Header. [" + ptr + "]");
			}

			return f;
		}

		/// <summary>
		/// Searches backwards one byte at a time from searchBeforeOffset for a central header
		/// signature. It returns the signature's position, or -1 when none exists down to offset 0.
		/// </summary>
		internal long SeekCentralHeader(long searchBeforeOffset)
		{
			Reader.GetPosition();

			for (long offset = searchBeforeOffset; offset >= 0; offset--) 
			{
				Reader.Seek(offset);
				if (ReadUInt32() == 33639248)
				{
					return offset;
				}
			}
			return -1;
		}

		/// <summary>
		/// Counts local header signatures from the start of the archive and returns the position of
		/// the one with zero-based index fileNumber, or -1. The scan stops at the reader's position
		/// when the method is called, not at the archive's end. After a hit it jumps ahead so the
		/// same signature bytes are not matched again.
		/// </summary>
		internal long FindLocalHeader(int fileNumber)
		{
			long filesize = Reader.GetPosition();
			int marker = -1;
			for (long offset = 0; offset < filesize - 4; offset++) 
			{
				Reader.Seek(offset);
				if (ReadUInt32() == 67324752) 
				{
					marker++;
					if (marker == fileNumber) 
					{
						return offset;
					}
					offset += 4;
				}
			}
			return -1;
		}

		/// <summary>
		/// Finds the end record, reads the entry count, the directory position and the archive
		/// comment, then parses each 46-byte central record with its name, extra field and comment
		/// into Entries. A missing signature at a record triggers one backward search for a central
		/// header. A zero local header offset, on anything but the first record of an unrepaired
		/// directory, triggers a forward search for local headers.
		/// </summary>
		internal void ReadCentralDirectory()
		{
			// 22 bytes is the size of an end record with no comment; the loop below walks back
			// from there.
			long targetSpot = Reader.Length - 22;

			// find the eocd header marker
			for (;;) 
			{
				// 65557 is 22 plus 65535, the longest comment an end record can carry, so a valid
				// end record never lies further back.
				if (targetSpot < 0 || Reader.Length - targetSpot > 65557L) 
				{
					throw new MailException(101, "The central directory was not found.");
				}
				// Post-decrement: after the break, targetSpot is one byte before the end record,
				// and it later bounds SeekCentralHeader's search.
				Reader.Seek(targetSpot--);
				if (ReadUInt32() == 101010256) 
				{
					break; // found it
				}
			}

			// l is the end record's start. Its fields sit at l+4 (disk number), l+10 (total
			// entries), l+16 (directory position) and l+20 (comment length).
			long l = Reader.GetPosition() - 4;
			if (ReadUInt16() != 0) 
			{
				throw new MailException(101, "Archives spanning multiple disks are not supported.");
			}
			Reader.Seek(l + 10);
			EntryCount = ReadUInt16();
			Reader.Seek(l + 16);
			CentralDirectoryOffset = ReadUInt32() & Mask32;

			// A saturated count or position means the real values live in the Zip64 records;
			// ReadZip64EndOfCentralDirectory then overwrites EntryCount and
			// CentralDirectoryOffset.
			if (CentralDirectoryOffset == 0xFFFFFFFF || EntryCount == 0xFFFF)
			{
				UseZip64 = true;
				ReadZip64EndOfCentralDirectory(l);
			}

			Reader.Seek(l + 20);
			int sz = ReadUInt16();
			if (sz > 0) 
			{
				Comment = ReadString(sz, false);
			}

			// read through the central directory
			Reader.Seek(CentralDirectoryOffset);
			Entries = new ZipEntryData[EntryCount];
			bool triedToFixCD = false;
			for (int i = 0; i < EntryCount; i++) 
			{
				// Start of this record; the fields below are read at fixed offsets from it.
				long nextHeaderOffset = Reader.GetPosition();
				if (ReadUInt32() != 33639248) 
				{
					// Only one repair is attempted, and a later bad signature throws. The repair
					// searches backwards from just before the end record for the nearest central
					// signature, and i-- makes the loop retry the same index there.
					if (!triedToFixCD) 
					{
						triedToFixCD = true;
						long pos2 = SeekCentralHeader(targetSpot);
						if (pos2 >= 0)
						{
							CentralDirectoryOffset = pos2;
							Reader.Seek(CentralDirectoryOffset);
							i--;
							continue;
						}
					}
					throw new MailException(101, "Wrong central directory signature.");
				}

				// Offset 6 holds the version needed to extract and offset 8 the general purpose
				// bits: bit 0 marks encryption and bit 11 marks UTF-8 names and comments.
				Reader.Seek(nextHeaderOffset + 6);
				int flag = ReadUInt16();
				Reader.Seek(nextHeaderOffset + 8);
				int flag2 = ReadUInt16();
				bool encrypted = ((flag2 & 1) == 1);
				bool utf8 = ((flag2 & 2048) == 2048); //bit 11
				// From here the reads are sequential: method, DOS time and date, CRC-32,
				// compressed size, uncompressed size and the three length fields; the two 2-byte
				// fields after them are skipped.
				int comp = ReadUInt16();
				int time = ReadUInt32();
				int crc32 = ReadUInt32();
				long compsize = ReadUInt32() & Mask32;
				long size = ReadUInt32() & Mask32;
				int strlen = ReadUInt16();
				int exlen = ReadUInt16();
				int comlen = ReadUInt16();
				ReadUInt16(); // disk num
				ReadUInt16(); // int atts
				int xatts = ReadUInt32();
				// Offset 42 holds the local header position. After this read Reader sits at byte
				// 46, where the file name begins.
				Reader.Seek(nextHeaderOffset + 42);
				long headerOffset = ReadUInt32() & Mask32;

				// Once set, UseZip64 stays true, so ApplyZip64Extra also runs for every later
				// entry that carries extra data.
				if (headerOffset == 0xFFFFFFFF || size == 0xFFFFFFFF || compsize == 0xFFFFFFFF)
				{
					UseZip64 = true;
				}
				// A zero offset is only taken as given for the first entry of an unrepaired
				// directory; otherwise the local header is found by scanning. Reader is put back
				// at pos1 so the name and extra field below are read from the right place.
				if (headerOffset == 0) 
				{
					if (triedToFixCD || i > 0) 
					{
						long pos1 = Reader.GetPosition();
						long pos2 = FindLocalHeader(i);
						if (pos2 >= 0) 
						{
							headerOffset = pos2;
						}
						Reader.Seek(pos1);
					}
				}

				ZipEntryData f = new ZipEntryData(ReadString(strlen, utf8));
				// Method 99 is not stored as a compression method; the entry is marked through
				// SetEncryptionFlag instead.
				if (comp != 99) 
				{
					f.SetCompressionMethod(comp);
				} 
				else 
				{
					f.SetEncryptionFlag(true);
				}
				// Masked so the CRC is kept as an unsigned 32-bit value; GetInputStream narrows it
				// back to int for the checksum streams.
				f.SetCompressedSize(crc32 & Mask32);
				f.SetUncompressedSize(size);
				f.SetOffset(compsize);
				f.SetDosTime(time);
				f.SetEncrypted(encrypted);
				// The general purpose bits stored here are written back unchanged by
				// GetGeneralPurposeBits when CommitUpdates rewrites the directory.
				f.SetDiskNumber(flag2);
				f.SetVersionBase(flag);
				f.SetAttributes(xatts);
				f.SetExternalAttributes(i);
				f.SetRelativeOffset(headerOffset);
				if (exlen > 0) 
				{
					byte[] bytes = new byte[exlen];
					Reader.ReadFully(bytes, 0, exlen);
					f.SetExtraData(bytes);
					if (UseZip64) 
					{
						ApplyZip64Extra(f);
					}

					// With general purpose bit 6 set, the data of the record with id 23 is handed
					// to ReadLegacyExtraData.
					if ((flag2 & 64) != 0)
					{
						byte[] bytes2 = FindExtraField(bytes, 23, false);
						if (bytes2 != null && bytes2.Length != 0)
						{
							f.ReadLegacyExtraData(bytes2);
						}
					}

					// The record with id 39169 goes to ReadAesExtraData, and one AesState is
					// created for the whole archive on the first such entry.
					if (f.IsAesEncrypted())
					{
						byte[] aesData = FindExtraField(bytes, 39169, false);
						f.ReadAesExtraData(aesData);
						if (AesState == null)
						{
							AesState = new AesExtraData();
						}
					}
				}
				if (comlen > 0) 
				{
					f.SetComment(ReadString(comlen, utf8));
				}

				Entries[i] = f;
			}
		}
		public ZipEntryData GetEntry(int i) 
		{
			return Entries[i];
		}

		/// <summary>
		/// ValidateRequest receives a one-element array preset to advance and may change it. If it
		/// ends false the exception is thrown; otherwise the caller carries on. Only the DOS time
		/// mismatch defaults to carrying on.
		/// </summary>
		protected internal void ReportError(bool advance, MailException z, int iOptions)
		{
			bool[] returnvalue = new bool[1];
			returnvalue[0] = advance;
			messageSink.ValidateRequest(z.GetDescription(), 0, iOptions, FilePath, returnvalue);
			if (!returnvalue[0]) 
			{
				throw z;
			}
		}

		/// <summary>
		/// Compares the local header at the entry's stored offset with its central record and
		/// returns where the compressed data starts. Each mismatch goes through ReportError, so the
		/// message sink decides whether reading continues. Local layout: flags at 6, method at 8,
		/// time at 10, CRC at 14, sizes at 18 and 22, name and extra lengths at 26 and 28, name at
		/// 30.
		/// </summary>
		private long ValidateLocalHeader(ZipEntryData entry, int fileIndex)
		{
			long hoff = entry.GetRelativeOffset();
			Reader.Seek(hoff);
			if (ReadUInt32() != 67324752) 
			{
				ReportError(false, new MailException(101, "Wrong local header signature"), fileIndex);
			}
			Reader.Seek(hoff + 6);
			int locFlags = ReadUInt16();
			if (entry.IsEncrypted() != ((locFlags & 1) == 1)) 
			{
				//handled by callback
				ReportError(false, new MailException(101, "Encryption bit mismatch"), fileIndex);
			}
			int locMethod = ReadUInt16(); 
			if (entry.GetEffectiveCompressionMethod() != locMethod) 
			{
				//handled by callback
				ReportError(false, new MailException(101, "Compression method mismatch"), fileIndex);
			}
			long locTime = ReadUInt32();
			// A local time of zero is accepted without comparison.
			if (locTime != 0 && entry.GetDosTime() != locTime) 
			{
				//handled by callback
				ReportError(true, new MailException(101, "Dos time mismatch"), fileIndex);
			}

			Reader.Seek(hoff + 26);
			int locFileLen = ReadUInt16(); 
			int locExtraLen = ReadUInt16(); 

			// Example: a header at 100 with an 8-byte name and no extra data puts the data at 138.
			long dataOffset = hoff + 30 + locFileLen + locExtraLen;

			long locCrc = 0;
			long locCompSize = 0;
			long locSize = 0;


			// General purpose bit 3 means the CRC and sizes follow the data instead of sitting in
			// the header, so no further checks are made.
			if ((locFlags & 8) == 8) 
			{
				return dataOffset;
			} 

			Reader.Seek(hoff + 14);
			// GetCompressedSize holds the central CRC, which is compared here with the local CRC
			// field.
			if (entry.GetCompressedSize() != (ReadUInt32() & Mask32)) 
			{
				//handled by callback.
				ReportError(false, new MailException(101, "CRC mismatch"), fileIndex);
			}

			long locComp32 = ReadUInt32() & Mask32; 
			long locSize32 = ReadUInt32() & Mask32;

			if (locComp32 != Mask32) 
			{
				locCompSize = locComp32;
			}

			if (locSize32 != Mask32) 
			{
				locSize = locSize32;
			}

			// If either size is saturated, the local Zip64 field supplies both sizes; it is parsed
			// from the whole local extra block.
			if (locComp32 == Mask32 || locSize32 == Mask32) 
			{
				Reader.Seek(hoff + 30 + locFileLen);
				byte[] localZip64 = new byte[locExtraLen];
				for (int i = 0; i < locExtraLen; i++) 
				{
					localZip64[i] = Reader.ReadRequiredByte();
				}
				ZipEntryData f = ParseLocalZip64Extra(localZip64);
				locCompSize = f.GetOffset();
				locSize = f.GetUncompressedSize();
			}


			if (locSize != entry.GetUncompressedSize()) 
			{
				//handled by callback
				ReportError(false, new MailException(101, "Decompressed size mismatch in local header"), fileIndex);
			}
			if (locCompSize != entry.GetOffset()) 
			{
				//handled by callback
				ReportError(false, new MailException(101, "Compressed size mismatch in local header"), fileIndex);
			}

			return dataOffset;

		}

		/// <summary>
		/// Writes the low numBytes bytes of val, least significant first; -1 with 4 bytes yields
		/// the 0xFFFFFFFF Zip64 marker.
		/// </summary>
		private void WriteLittleEndian(Support.FileSource stream, long val, int numBytes)
		{
			for (int i = 0; i < numBytes; i++) 
			{
				stream.PutByte((byte) (val >> (8 * i)));
			}
		}
		
		/// <summary>
		/// Copies count bytes in chunks of up to 2000; example: 4500 bytes go as 2000, 2000 and
		/// 500. A negative count copies until the source returns a short read, which also ends a
		/// positive count early. With a progress callback it checks for abort before each chunk and
		/// returns silently, so callers test IsAborted.
		/// </summary>
		private void CopyBytes(ArchiveStream source, Support.FileSource destination, long count, ArchiveComponent progressCallback)
		{
			if (copyBuffer == null) 
			{
				copyBuffer = new byte[2000];
			}
			long eliminate = count;
			while (eliminate != 0) 
			{
				if (progressCallback != null) 
				{
					if (progressCallback.IsAborted()) 
					{
						return;
					}
					progressCallback.WaitFor(0);
				}
				int amount = ((eliminate > 2000) || (eliminate <= -1) ? 2000 : (int)eliminate);
				int size = source.ReadFully(copyBuffer, 0, amount);
				destination.WriteRange(copyBuffer, 0, size);
				eliminate = (size == amount)? eliminate - amount : 0;
			}
		}

		/// <summary>
		/// Rewrites a file-backed archive without the entries whose markedfiles flag is true. The
		/// first pass copies each kept entry's span, from its local header to the next entry's
		/// header (or to the central directory for the last one), and records its new position. The
		/// second pass copies the kept central records with patched offsets and Zip64 fields. The
		/// end records then get new counts, size and position. Spans are computed from neighbouring
		/// offsets, so entries must lie back to back in directory order.
		/// </summary>
		public void RemoveEntries(bool[] markedfiles, ArchiveComponent progressCallback)
		{
			if (Reader.IsFile() == false) 
			{
				throw new IOException("Delete is not currently supported for in-memory archives.");
			}
			// create the output file
			Support.FilePath OutputFile = Support.FilePath.CreateTempFile("ipwz", "tmp");
			Support.FileSource _OutStream = new Support.FileSource(OutputFile);

			// Go through the markedfiles list. For each file that's false,
			// copy it over to the new file
			Reader.Seek(0);
			long[] offsets = new long[Entries.Length];
			long datasize = 0;
			int numremaining = 0;

			for (int i = 0; i < Entries.Length; i++) 
			{
				long size;

				if (i == Entries.Length - 1) 
				{
					size = CentralDirectoryOffset - Entries[i].GetRelativeOffset();
				} 
				else 
				{
					size = Entries[i + 1].GetRelativeOffset() - Entries[i].GetRelativeOffset();
				}
				
				// When delete events are enabled, RequestWarning may flip this entry's mark; the
				// final mark stays in markedfiles for the directory pass.
				if (progressCallback.GetEnableDeleteFileEvents()) 
				{
					bool[] modify = new bool[1];
					modify[0] = markedfiles[i];
					progressCallback.RequestWarning(i, modify);
					markedfiles[i] = modify[0];
				}

				if (!markedfiles[i]) 
				{
					numremaining++;
					CopyBytes(Reader, _OutStream, size, (ArchiveComponent) progressCallback);
					if (progressCallback.IsAborted()) 
					{
						// We just canceled the file operation, delete the temp file
						_OutStream.CloseAdapter();
						OutputFile.Delete();
						return;
					}
					// New local header position of this entry in the temp file, written into its
					// central record later.
					offsets[i] = datasize;
					datasize += size;
				} 
				else 
				{
					// Skip takes an int, so large spans are skipped in chunks of 1,000,000,000
					// bytes.
					long left = size;
					for (int biggebytes = 1000000000; left > biggebytes; left = left - biggebytes) 
					{
						Reader.Skip(biggebytes);
					}
					Reader.Skip((int)left);
				}

				if (progressCallback.GetEnableDeleteFileEvents()) 
				{
					progressCallback.NotifyStage(i);
				}
			}

			// After the first pass Reader sits at the old central directory, provided the spans
			// covered everything before it.
			int writtendata = 0;
			for (int i = 0; i < Entries.Length; i++) 
			{
				// Reads the name, extra and comment lengths at offsets 28, 30 and 32, then returns
				// to the record start before copying or skipping it.
				long recordStart = Reader.GetPosition();
				Reader.Seek(recordStart + 28);		// seek to file name length
				int fnlen = ReadUInt16();					// file name len
				Reader.Seek(recordStart + 32);		// seek to comment length
				int dnum = ReadUInt16();					// comment length
				Reader.Seek(recordStart + 30);		// seek to extra len
				int exlen = ReadUInt16();					// extra len

				Reader.Seek(recordStart);					// back up to start of record

				if (markedfiles[i]) 
				{
					// skip this file
					Reader.Skip(46);
					Reader.Skip(fnlen + dnum + exlen);
				} 
				else 
				{
					// Each value of 0xFFFFFFFF or more needs an 8-byte Zip64 slot, plus one 4-byte
					// id and length header for the record. Example: only the new offset above the
					// limit gives 12 bytes.
					int localExtraLen = 0;
					if (Entries[i].GetOffset() > 4294967294L) 
					{
						localExtraLen += 8;
					}
					if (Entries[i].GetUncompressedSize() > 4294967294L) 
					{
						localExtraLen += 8;
					}
					if (offsets[i] > 4294967294L) 
					{
						localExtraLen += 8;
					}
					if (localExtraLen > 0) 
					{
						localExtraLen += 4;			// account for extra id and field size.
					}

					CopyBytes(Reader, _OutStream, 30, null);	// copy local record header
					// The new extra length is the Zip64 record plus the entry's stored extra data.
					// ApplyZip64Extra already removed the old Zip64 record from that data when
					// UseZip64 was set during reading.
					WriteLittleEndian(_OutStream, ((localExtraLen + Entries[i].GetExtraData().Length)), 2);
					Reader.Skip(2);	// skip local extra length

					// These 10 bytes cover the comment length, disk number and internal and
					// external attributes, ending at the offset field.
					CopyBytes(Reader, _OutStream, 10, null);	// copy local 

					if (offsets[i] > 4294967294L) 
					{
						WriteLittleEndian(_OutStream, -1, 4);
					} 
					else 
					{
						WriteLittleEndian(_OutStream, offsets[i], 4);	// write the new offset
					}
					Reader.Skip(4);	// Skip old offset
					
					CopyBytes(Reader, _OutStream, fnlen, null);

					if (localExtraLen > 0) 
					{
						WriteLittleEndian(_OutStream, 1, 2);
						WriteLittleEndian(_OutStream, localExtraLen - 4, 2);
						// Zip64 values go in the order ApplyZip64Extra reads them: uncompressed
						// size, compressed size, offset.
						if (Entries[i].GetUncompressedSize() > 4294967294L) 
						{
							WriteLittleEndian(_OutStream, Entries[i].GetUncompressedSize(), 8);
						}
						if (Entries[i].GetOffset() > 4294967294L) 
						{
							WriteLittleEndian(_OutStream, Entries[i].GetOffset(), 8);
						}
						if (offsets[i] > 4294967294L) 
						{
							WriteLittleEndian(_OutStream, offsets[i], 8);
						}
					}
					_OutStream.WriteAll(Entries[i].GetExtraData());
					Reader.Skip(exlen);	// skip local extra
					
					CopyBytes(Reader, _OutStream, dnum, null);

					// writtendata accumulates the size of the new central directory.
					writtendata += 46 + fnlen + dnum + Entries[i].GetExtraData().Length + localExtraLen;
				}
			}

			// Reader is now past the last central record; the next signature shows whether a Zip64
			// end record follows.
			int directoryStart = ReadUInt32(); //0x06054b50 signature. mostly, to detect zip64

			if (directoryStart == 0x06064b50) 
			{
				UseZip64 = true;
			}

			if (UseZip64) 
			{
				WriteUInt32(directoryStart, _OutStream);

				// Copies the record size, versions and disk numbers, writes the new counts,
				// directory size and directory position, then skips the old 32 bytes.
				CopyBytes(Reader, _OutStream, 20, null);										// 4 + bytes remaining in zip64 header
				WriteLittleEndian(_OutStream, numremaining, 8);					// Total files on disk in this archive
				WriteLittleEndian(_OutStream, numremaining, 8);					// total files
				WriteLittleEndian(_OutStream, writtendata, 8);									// size of the central directory
				WriteLittleEndian(_OutStream, datasize, 8);											// offset of central directory
				Reader.Skip(32);											// skip old offset, size, and num_files

				// In the locator, the signature and disk are copied, then the Zip64 end record's
				// new position is written; that record directly follows the new directory.
				CopyBytes(Reader, _OutStream, 8, null);											// copy old signature and length
				WriteLittleEndian(_OutStream, datasize + writtendata, 8);	// write the new offset
				Reader.Skip(8);											// skip old offset

				CopyBytes(Reader, _OutStream, 4, null);										// copy whatever else there is up to the next signature

				directoryStart = ReadUInt32();
			}

			WriteUInt32(directoryStart, _OutStream);					// copy the signature 0x06054b50

			// Copies the two disk number fields, then writes both entry counts clamped to 65535,
			// the directory size, and the position or its Zip64 marker. The comment length and
			// comment are copied through to the end.
			CopyBytes(Reader, _OutStream, 4, null);														// copy rest of EOCD

			int short_numremaining = numremaining;
			if (short_numremaining > 65534) 
			{
				short_numremaining = 65535;
			}
			for (int i = 0; i < 2; i++) 
			{
				WriteLittleEndian(_OutStream, short_numremaining, 2);
			}
			WriteLittleEndian(_OutStream, writtendata, 4);
			if (UseZip64) 
			{
				WriteLittleEndian(_OutStream, -1, 4);
			} 
			else 
			{
				WriteLittleEndian(_OutStream, datasize, 4);
			}
			Reader.Skip(12);												// skip rest of old fields

			CopyBytes(Reader, _OutStream, -1, null);													// copy the comment and finish

			_OutStream.CloseAdapter();
			Reader.Close();
			// With GetInheritPermissions the temp file is copied over the original. Otherwise the
			// original is deleted and the temp file renamed, and a failed delete throws. Reopening
			// Reader and rereading the directory make Entries match the new file.
			bool moveOverwrite = progressCallback.GetInheritPermissions();
			Support.FilePath newfile = new Support.FilePath(FilePath);
			if (!moveOverwrite && !newfile.Delete()) 
			{
				throw new IOException("Unable to overwrite file " + FilePath + ".");
			}
			else
			{
				MoveFile(OutputFile, newfile, moveOverwrite);
				Reader = new ArchiveStream(newfile, "r");
				ReadCentralDirectory();
			}
		}

		/// <summary>
		/// Rewrites a file-backed archive, replacing the entries whose markedfiles flag is true
		/// with the matching items of entries and copying unmarked spans unchanged. A marked entry
		/// whose source path equals its current name keeps its old compressed bytes with new
		/// metadata; any other marked entry is compressed afresh by CreateEntryWriter. Central
		/// records are then written from Entries while Reader steps over the old ones, so the
		/// trailing end records can be copied and patched.
		/// </summary>
		public void CommitUpdates(bool[] markedfiles, ObjectList entries, ArchiveComponent progressCallback)
		{
			if (Reader.IsFile() == false) 
			{
				throw new IOException("Delete is not currently supported for in-memory archives.");
			}
			// create the output file
			Support.FilePath OutputFile = Support.FilePath.CreateTempFile("ipwz", "tmp");

			Support.FileSource _OutStream = new Support.FileSource(OutputFile);

			// seek to data start
			Reader.Seek(0);

			// Go through the markedfiles list. For each file that's false,
			// copy it over to the new file
			long[] oldDataOffsets = new long[Entries.Length];
			long dataSize = 0;
			// Every entry stays, so totalFiles counts both kept and replaced ones.
			int totalFiles = 0;
			for (int i = 0; i < Entries.Length; i++) 
			{
				long size;

				if (i == Entries.Length - 1) 
				{
					size = CentralDirectoryOffset - Entries[i].GetRelativeOffset();
				} 
				else 
				{
					size = Entries[i + 1].GetRelativeOffset() - Entries[i].GetRelativeOffset();
				}

				if (!markedfiles[i]) 
				{
					totalFiles++;
					CopyBytes(Reader, _OutStream, size, (ArchiveComponent) progressCallback);
					if (progressCallback.IsAborted()) 
					{
						// We just canceled the file operation, delete the temp file
						_OutStream.CloseAdapter();
						OutputFile.Delete();
						return;
					}
					oldDataOffsets[i] = dataSize;
					dataSize += size;
				} 
				else 
				{
					totalFiles++;
					long left = size;
					int biggebytes;
					// Chunks of 100,000,000 bytes keep each Skip within int range.
					for (biggebytes = 100000000; left > biggebytes; left = left - biggebytes) 
					{
						Reader.Skip(biggebytes);
					}
					Reader.Skip((int)left);

					ZipOutputAdapter zf = new ZipOutputAdapter(_OutStream, progressCallback.CreateCompressor(), EncodingName);

					zf.SetEnabled(false);

					// WriteFlag(true) is called when the total size exceeds 4,200,000,000 bytes or
					// there are 65534 or more entries.
					if (progressCallback.GetTotalSize() > 4200000000L) 
					{
						zf.WriteFlag(true);
					}
					if (progressCallback.GetEntries2().GetCount() >= 65534) 
					{
						zf.WriteFlag(true);
					}

					bool newFileAdded = false;
					if (!((TarEntry)entries.GetItem(i)).GetSourcePath().Equals(Entries[i].GetEntryName())) 
					{
						newFileAdded = true;
					}

					ZipEntryData outputFile = null;
					if (!newFileAdded) 
					{
						// Do a raw copy to the new file
						ArchiveEntry zn = (ArchiveEntry) entries.GetItem(i);
						outputFile = (ZipEntryData)Entries[i].Clone();
						CopyEntryInfo(zn, outputFile);
	
						long offset = Entries[i].GetRelativeOffset();
						long compSize = Entries[i].GetOffset();
						// The compressed data is taken to end where the span ends. Example: a
						// header at 1000, a span of 560 and a compressed size of 500 put the data
						// at 1060. Copying it leaves Reader back at the end of the span, where the
						// skip had put it.
						long newOffset = offset + size - compSize;
	
						zf.Register(outputFile);
	
						Reader.Seek(newOffset);
	
						CopyBytes(Reader, _OutStream, compSize, (ArchiveComponent) progressCallback);
	
						zf.WriteDataDescriptor();
					}
					else 
					{
						// Build and compress a new entry.
	
						TarEntry packEntry = (TarEntry) entries.GetItem(i);

						// CreateEntryWriter writes the new entry through zf and returns it; its
						// GetCompressedSize value is then stored as the matching item's Uid, which
						// CopyEntryInfo reads back through GetUid.
						outputFile = progressCallback.CreateEntryWriter(
							packEntry.GetEntryName(), 
							packEntry.GetSourcePath(), 
							packEntry.GetFileMode(), 
							packEntry.GetUserName(), 
							packEntry.GetContentStream(), 
							DateTimeConverter.FromDateTimeTicks(packEntry.GetModifiedTime()),
							zf, 
							packEntry.GetEntryKind(),
							packEntry.GetLinkTarget(),
							packEntry.IsDirectoryEntry(),
							packEntry.GetChecksum(),
							packEntry.IsEnabled(),
							packEntry.GetExtraBytes());

						((TarEntry)progressCallback.GetEntries2().GetItem(i)).SetUid(outputFile.GetCompressedSize());
					}
					// On abort, Entries[i] and dataSize are left unchanged. Otherwise dataSize
					// advances by the local header (30 bytes plus name, extra data, and 20 Zip64
					// bytes when enabled), the compressed data and the two padding amounts.
					if (!progressCallback.IsAborted()) 
					{
						Entries[i] = outputFile;
						oldDataOffsets[i] = dataSize;
						dataSize += outputFile.GetOffset();
						dataSize += 30 + EncodeName(Entries[i].GetEntryName()).Length + Entries[i].GetExtraData().Length + (Entries[i].IsZip64Enabled() ? 20 : 0);
						dataSize += outputFile.GetRelativeOffset();				// padding from alignment
						dataSize += outputFile.GetInternalAttributes();				// padding from encryption
					}
				}

			}

			// Copy over the directory entries.

			int numRecords = 0;
			// Each central record is written fresh from Entries, and oldDataOffsets holds the
			// entry's position in the new file.
			for (int i = 0; i < Entries.Length; i++) 
			{
				ZipEntryData entry = Entries[i];

				int saveExtraLen = 0;

				int comp = entry.GetEffectiveCompressionMethod();

				WriteUInt32(33639248, _OutStream);  // start cen
				WriteUInt16(entry.GetVersionNeeded(), _OutStream);	// verMade
				WriteUInt16(entry.GetVersionNeeded(), _OutStream);	// verExtract
				WriteUInt16(GetGeneralPurposeBits(entry), _OutStream);	// gpBits
				WriteUInt16((short)comp, _OutStream);	// compression	
				WriteUInt32((int)entry.GetDosTime(), _OutStream);	// time 
				WriteUInt32((int)entry.GetCompressedSize(), _OutStream);	// crc
				// Sizes of 0xFFFFFFFF or more are written as the marker, and their full value goes
				// into the Zip64 record.
				long csize = entry.GetOffset();
				if (csize > 4294967294L) 
				{
					WriteUInt32(-1, _OutStream);
					saveExtraLen += 8;	// write zip64
				} 
				else 
				{
					WriteUInt32((int)csize, _OutStream);
				}
				long size = entry.GetUncompressedSize();
				if (size > 4294967294L) 
				{
					WriteUInt32(-1, _OutStream);
					saveExtraLen += 8;	// write zip64
				} 
				else 
				{
					WriteUInt32((int)size, _OutStream);
				}

				if (oldDataOffsets[i] > 4294967294L) 
				{
					saveExtraLen += 8; // write zip64
				}

				if (saveExtraLen > 0) 
				{
					saveExtraLen += 4;	// account for header ID
				} 
				byte[] fenc = EncodeName(entry.GetEntryName());
				WriteUInt16(fenc.Length, _OutStream);	// fnsize
				byte[] extra = entry.GetExtraData();
				WriteUInt16(extra.Length + saveExtraLen, _OutStream);	// extra size
				byte[] comment = EncodeName(entry.GetComment());
				WriteUInt16(comment.Length, _OutStream);	// comment
				WriteUInt16(0, _OutStream);	// disk number
				WriteUInt16((entry.IsTextFile() ? 1 : 0), _OutStream);	// int attrs
				// A name ending in '/' must carry attribute bit 16, or the rewrite stops with an
				// IOException.
				if (entry.GetEntryName().EndsWith("/", System.StringComparison.Ordinal) && (entry.GetAttributes() & 16) == 0) 
				{
					throw new IOException("Mismatch in directory attribute.");
				}
				WriteUInt32(entry.GetAttributes(), _OutStream);	// ext attrs
				if (oldDataOffsets[i] > 4294967294L) 
				{
					WriteUInt32(-1, _OutStream);
				}
				else
				{
					WriteUInt32((int)oldDataOffsets[i], _OutStream);
				}
				
				_OutStream.WriteRange(fenc, 0, fenc.Length);

				// -- update the local record and save to output file.
				long oldpos = Reader.GetPosition();
				Reader.Seek(oldpos + 28);
				int fnlen = ReadUInt16(); //fnlen for copy
				Reader.Seek(oldpos + 32);
				int oldComLen = ReadUInt16(); //comment length for skip
				Reader.Seek(oldpos + 30);
				int exlen = ReadUInt16(); //ex for copy
				Reader.Seek(oldpos + 42);
				Reader.Skip(4);
				Reader.Skip(fnlen);
				if (saveExtraLen > 0) 
				{
					WriteLittleEndian(_OutStream, 1, 2);
					WriteLittleEndian(_OutStream, saveExtraLen - 4, 2);
					if (Entries[i].GetUncompressedSize() > 4294967294L) 
					{
						WriteLittleEndian(_OutStream, Entries[i].GetUncompressedSize(), 8);
					}
					if (Entries[i].GetOffset() > 4294967294L) 
					{
						WriteLittleEndian(_OutStream, Entries[i].GetOffset(), 8);
					}
					if (oldDataOffsets[i] > 4294967294L) 
					{
						WriteLittleEndian(_OutStream, oldDataOffsets[i], 8);
					}
				}
				_OutStream.WriteAll(Entries[i].GetExtraData());
				Reader.Skip(exlen);
				Reader.Skip(oldComLen);
				
				_OutStream.WriteAll(comment);
				numRecords += 46 + fenc.Length + comment.Length + Entries[i].GetExtraData().Length + saveExtraLen;
			}

			// The Zip64 end record's signature is copied along with its first 20 bytes here
			// instead of being read first; the patched fields and the locator handling match
			// RemoveEntries.
			if (UseZip64) 
			{
				CopyBytes(Reader, _OutStream, 24, null);									// sizecen64 and signature (4)
				WriteLittleEndian(_OutStream, totalFiles, 8);						// total files
				WriteLittleEndian(_OutStream, totalFiles, 8);						// files on disk
				WriteLittleEndian(_OutStream, numRecords, 8);						// size of cen directory
				WriteLittleEndian(_OutStream, dataSize, 8);							// offset of cen directory
				Reader.Skip(32);											// skip totalFiles, total, tablesize, offset
				CopyBytes(Reader, _OutStream, 8, null);											// copy signature and zip64 length
				WriteLittleEndian(_OutStream, dataSize + numRecords, 8);				// 64 bit offset
				Reader.Skip(8);											// skip old 64 bit offset
				CopyBytes(Reader, _OutStream, 4, null);										// copy to end of cen record.
			}

			// End record: the signature and disk numbers are copied, then come the clamped counts,
			// the directory size and the position; the old 12 bytes are skipped and the comment is
			// copied to the end.
			CopyBytes(Reader, _OutStream, 8, null);												// copy cen signature and dsknum
			int short_totalFiles = totalFiles;
			if (short_totalFiles > 65534) 
			{
				short_totalFiles = 65535;
			}
			for (int i = 0; i < 2; i++)  // copy totalFiles
			{
				WriteLittleEndian(_OutStream, short_totalFiles, 2);	
			}
			WriteLittleEndian(_OutStream, numRecords, 4);

			if (UseZip64) 
			{
				WriteLittleEndian(_OutStream, -1, 4);
			} 
			else 
			{
				WriteLittleEndian(_OutStream, dataSize, 4);
			}

			Reader.Skip(12);												// skip rest of old fields

			CopyBytes(Reader, _OutStream, -1, null);													// copy the comment and finish

			_OutStream.CloseAdapter();
			// close the file
			Reader.Close();

			Support.FilePath oldFileName = new Support.FilePath(FilePath);
			bool moveOverwrite = progressCallback.GetInheritPermissions();
			if (!moveOverwrite && !oldFileName.Delete()) 
			{
				throw new IOException("Unable to overwrite file " + FilePath + ".");
			} 
			else 
			{
				MoveFile(OutputFile, oldFileName, moveOverwrite);
				Reader = new ArchiveStream(oldFileName, "r");
				ReadCentralDirectory();
			}
		}

		/// <summary>
		/// Copies metadata from the caller's entry onto a cloned ZipEntryData. GetUid feeds
		/// SetCompressedSize, which is written as the CRC field, and GetExplicitSize feeds
		/// SetOffset, the compressed size used to copy the old data.
		/// </summary>
		private void CopyEntryInfo(ArchiveEntry source, ZipEntryData dest)
		{
			dest.SetCompressedSize(source.GetUid());
			dest.SetUncompressedSize(source.GetSize());
			dest.SetOffset(source.GetExplicitSize());
			dest.SetLastModifiedTicks(DateTimeConverter.FromDateTimeTicks(source.GetModifiedTime()));
			dest.SetEntryName(source.GetEntryName());
			dest.SetAttributes(source.GetFileMode());
			dest.SetComment(source.GetUserName());
			dest.SetCompressionLevel(source.GetChecksum());
			dest.SetEncryptionStrength(source.GetEntryKind());
		}
		
		/// <summary>
		/// With moveOverwrite the copy overwrites newFile and the temp file is deleted; otherwise
		/// the temp file is renamed onto newFile, which the caller has just deleted.
		/// </summary>
		private void MoveFile(Support.FilePath tempfile, Support.FilePath newFile, bool moveOverwrite)
		{
			if (moveOverwrite) 
			{
				System.IO.File.Copy(tempfile.GetAbsolutePath(), newFile.GetAbsolutePath(), true);
				System.IO.File.Delete(tempfile.GetAbsolutePath());
			} 
			else 
			{
				tempfile.RenameTo(newFile);
			}
		}

		/// <summary>
		/// When GetDiskNumber returns -1, only bit 0 is built, from IsEncrypted. Any other value,
		/// such as the bits stored by ReadCentralDirectory, is returned as is.
		/// </summary>
		private int GetGeneralPurposeBits(ZipEntryData ze)
		{
			if (ze.GetDiskNumber() != -1) 
			{
				return ze.GetDiskNumber();
			}
			int cb = 0;
			if (ze.IsEncrypted()) 
			{
				cb |= 1;
			}
			return cb;
		}
		
		/// <summary>
		/// Writes the low 16 bits, low byte first; higher bits are dropped.
		/// </summary>
		protected internal void WriteUInt16( int i, Support.FileSource stream)
		{
			stream.PutByte((byte) i);
			stream.PutByte((byte) (i >> 8));
		}

		protected internal void WriteUInt32(int i, Support.FileSource stream)
		{
			WriteUInt16(i, stream);
			WriteUInt16(i >> 16, stream);
		}

		protected internal void WriteUInt64(long l, Support.FileSource stream)
		{
			WriteUInt32((int)l, stream);
			WriteUInt32((int)(l >> 32), stream);
		}

		/// <summary>
		/// Mirrors the non-UTF-8 path of ReadString: UTF-8 when EncodingName is empty, otherwise
		/// that charset. An encoding failure becomes an IOException.
		/// </summary>
		private byte[] EncodeName(string s)
		{
			try 
			{
				if (EncodingName.Equals("")) 
				{
					return CodecUtilities.EncodeUtf8Bytes(s);
				} 
				else 
				{
					return CodecUtilities.EncodeWithCharset(s, EncodingName);
				}
			} 
			catch (MailException) 
			{
				throw new IOException("Invalid encoding " + EncodingName + ".");
			}
		}

		/// <summary>
		/// Returns a stream of entry i's decoded content. The local header is validated to find the
		/// data start, GetOffset bytes are sliced out, decrypted if needed, and wrapped by the
		/// decoder for the compression method. Throws code 199 after Close.
		/// </summary>
		public StreamAdapter GetInputStream(int i)
		{
			if (Entries == null) 
			{
				throw new MailException(199, "Zip file has closed");
			}

			ZipEntryData entry = GetEntry(i);

			long dataPos = ValidateLocalHeader(entry, i);
			
			int compressionMethod = entry.GetCompressionMethod();

			StreamAdapter stream = new SliceStream(Reader, dataPos, entry.GetOffset());
			if (entry.IsEncrypted()) 
			{
				if (Password.Length == 0) 
				{
					throw new MailException(105, "A password is required, but was not supplied.");
				}
				// AES entries use the shared AesState and entries with IsStrengthKnown use
				// EncryptedStream. Others fall back to ZipCryptoStream, which checks the password
				// against the CRC and the DOS time.
				if (entry.IsAesEncrypted())
				{
					stream = new AesDecryptStream(stream, Password, entry.GetEncryptionStrength(), entry.GetOffset(), AesState);
				}
				else if (entry.IsStrengthKnown()) 
				{
					stream = new EncryptedStream(stream, Password, entry.GetOffset());
				}
				else
				{
					stream = new ZipCryptoStream(stream, Password, entry.GetCompressedSize(), entry.GetDosTime());
				}
			}

			// For IsAesVersionTwo entries the checksum streams are told not to throw on a CRC
			// mismatch.
			bool _throwChecksumError = (!entry.IsAesVersionTwo());

			// Method 0 is only CRC-checked; methods 8, 9, 98 and 12 go through their matching
			// decoder with a 4096-byte buffer.
			switch (compressionMethod) 
			{
				case 0:
					return new CrcCheckingStream(stream, (int)(entry.GetCompressedSize() & Mask32), _throwChecksumError);
				case 8:
					return new DecoderStream(stream, new DecoderBase(), 4096, (int)(entry.GetCompressedSize() & Mask32), _throwChecksumError);
				case 9:
					return new DecoderStream(stream, new Deflate64Decoder(), 4096, (int)(entry.GetCompressedSize() & Mask32), _throwChecksumError);
				case 98:
					return new DecoderStream(stream, new PpmdDecoder(entry.GetOffset()), 4096, (int)(entry.GetCompressedSize() & Mask32), _throwChecksumError);
				case 12:
					return new PrimedDecoderStream(stream, new Bzip2Decoder(), 4096, (int)(entry.GetCompressedSize() & Mask32), _throwChecksumError);
				default:
					throw new MailException(199, "Unsupported compression method");
			}
		}

		/// <summary>
		/// Closing is skipped when suspended because BeginSuspend already closed Reader. Clearing
		/// Entries makes GetInputStream fail afterwards.
		/// </summary>
		public virtual void Close()
		{
			if (!suspended)
			{
				Reader.Close();
			}
			Entries = null;
		}

		/// <summary>
		/// Releases the archive and, for a file, records its timestamp so Resume can tell whether
		/// it changed meanwhile.
		/// </summary>
		public void BeginSuspend()
		{
			Reader.Close();
			suspended = true;
			if (Reader.IsFile() == false) 
			{
				return;
			}
			Support.FilePath temp1 = new Support.FilePath(FilePath);
			lastModified = temp1.LastModified();
		}

		/// <summary>
		/// Ends a suspension without reopening; if not suspended, it closes Reader instead.
		/// lastModified is reset either way.
		/// </summary>
		public void EndSuspend()
		{
			if (suspended)
			{
				suspended = false;
			}
			else
			{
				Reader.Close();
			}
			lastModified = 0;
		}

		/// <summary>
		/// Reopens the file after BeginSuspend and rereads the directory only when the timestamp
		/// differs; a failed reread closes the new Reader before rethrowing. In-memory archives
		/// return at once.
		/// </summary>
		public void Resume()
		{
			if (Reader.IsFile() == false) 
			{
				return;
			}
			suspended = false;
			Support.FilePath temp1 = new Support.FilePath(FilePath);
			Reader = new ArchiveStream(temp1, "r");
			if (lastModified != (new Support.FilePath(FilePath)).LastModified()) 
			{
				Entries = null;
				try 
				{
					ReadCentralDirectory();
				} 
				catch (IOException io) 
				{
					Reader.Close();
					throw io;
				}
			}
		}

		/// <summary>
		/// Always false for in-memory archives.
		/// </summary>
		public bool IsModified()
		{
			if (Reader.IsFile() == false) 
			{
				return false;
			}
			return (lastModified != (new Support.FilePath(FilePath)).LastModified());
		}
	}

	/// <summary>
	/// Traditional ZIP decryption over another stream. The constructor consumes a 12-byte header to
	/// prime the keys and check the password. After that, each byte is XORed with the key stream
	/// and the keys are advanced with the decrypted byte.
	/// </summary>
	internal class ZipCryptoStream : StreamAdapter 
	{
		internal StreamAdapter InnerStream;
		internal CryptoKeys Keys;
		internal long CrcValue;
		internal long TimeValue;

		public ZipCryptoStream(StreamAdapter source, byte[] password, long crcCP, long timeCP)
		{
			InnerStream = source;

			Keys = new CryptoKeys(password);

			CrcValue = crcCP;
			TimeValue = timeCP;
			ReadEncryptionHeader();
		}

		/// <summary>
		/// Only the last header byte is checked: after decryption it must equal the top byte of the
		/// CRC or bits 8 to 15 of the DOS time, or code 105 is thrown. Every header byte, checked
		/// or not, updates the keys.
		/// </summary>
		private void ReadEncryptionHeader()
		{
			for (int i = 0; i < 12; i++)
			{
				int k = InnerStream.ReadByte();
				if (i == 11)
				{
					byte b1 = (byte) (k ^ Keys.NextKeyByte());
					byte b2 = (byte) (CrcValue >> 24);
					byte b3 = (byte) (TimeValue >> 8);
	
					if (b1 != b2 && b1 != b3) 
					{
						throw new MailException(105, "The password supplied is incorrect.");
					}
				}
				Keys.UpdateKeys((byte)(k ^ Keys.NextKeyByte()));
			}
		}

		/// <summary>
		/// Returns -1 at the end without touching the keys, so the key stream stays in step with
		/// the data.
		/// </summary>
		public override int ReadByte()
		{
			int k = InnerStream.ReadByte();
			if (k == -1) 
			{
				return -1;
			}
			int i = ((k & 0xff) ^ Keys.NextKeyByte());
			Keys.UpdateKeys((byte) i);
			return i & 0xff;
		}
	
		/// <summary>
		/// Decrypts in place only the count bytes actually read, updating the keys with each
		/// plaintext byte after its XOR.
		/// </summary>
		public override int Read(byte[] data, int offset, int length)
		{
			int count = InnerStream.Read(data, offset, length);
			for (int i = 0; i < count; i++) 
			{
				data[offset + i] = (byte) ((data[offset + i] & 0xff) ^ Keys.NextKeyByte());
				Keys.UpdateKeys(data[offset + i]);
			}
			return count;
		}
	}
}
