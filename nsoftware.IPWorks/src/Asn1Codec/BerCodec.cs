/*
 * Reads and writes ASN.1 BER tag-length-value elements. A decoding instance wraps a byte array and
 * walks it with Position, bounded by Length. SkipTo remembers how many top-level elements it has
 * already passed, so indexed reads don't re-scan from the start. Each Read method skips to its
 * element, parses the header with ReadTagAndLength and consumes the value; nested elements are
 * read through new instances built over their value bytes. An encoding instance appends elements
 * to output, either nesting another encoder through AppendReader or opening a constructed element
 * with BeginConstructed and patching its length in EndConstructed, and BuildEncoded wraps the
 * result in outerTag's header.
 */
using System;
using System.IO;
using System.Text;

using Support;

namespace Asn1Codec
{
	/* element tags and bit masks, sizes etc: */
	internal class BerCodec
	{
		/// <summary>
		/// Error codes carried by MailException: encode and decode failures, running out of bytes
		/// (which HasMoreData turns into false), and the multi-byte tag form that ReadTagAndLength
		/// refuses.
		/// </summary>
		public const int EncodeErrorCode = 445;
		public const int DecodeErrorCode = 446;
		public const int EndOfDataCode = 447;
		public const int UnsupportedVersionCode = 305;
		/// <summary>
		/// Universal tag numbers; a constructed SEQUENCE or SET header byte is the number OR'd with
		/// ConstructedFlag, e.g. 16 | 0x20 = 0x30.
		/// </summary>
		public const int BooleanTag = 1;
		public const int IntegerTag = 2;
		public const int BitStringTag = 3;
		public const int OctetStringTag = 4;
		public const int NullTag = 5;
		public const int ObjectIdentifierTag = 6;
		public const int EnumeratedTag = 10;
		public const int Utf8StringTag = 12;
		public const int SequenceTag = 16;
		public const int SetTag = 17;
		public const int PrintableStringTag = 19;
		public const int IA5StringTag = 22;
		public const int UtcTimeTag = 23;
		/// <summary>
		/// Shift that moves the top byte of a 32-bit value down to the low byte, used when integers
		/// are written most significant byte first.
		/// </summary>
		public const int HighByteShift = 24;
		/* bit masks */
		public const int EndOfContentsTag = 0x00;	//universal
		/// <summary>
		/// Class and form bits of the identifier byte; the readers and parsers also treat a zero
		/// tag followed by a zero length byte as end-of-contents.
		/// </summary>
		public const int ApplicationClass = 0x40;	//application
		public const int ContextClass = 0x80;	//context
		public const int PrivateClass = 0xC0;	//private
		public const int PrimitiveFlag = 0x00;	//primitive
		public const int ConstructedFlag = 0x20;	//constructed
		public const int LongFormFlag = 0x80;	//long form
		public const int HighTagNumber = 0x1E;
		/// <summary>
		/// Low five bits all set mark the multi-byte tag form, which ReadTagAndLength rejects.
		/// </summary>
		public const int TagNumberMask = 0x1F;	//long tag
		public const int LengthLongFormBit = 0x80;	//long length
		internal const int NoValue = -1;
		internal const int ByteMask = 0xFF;
		private const int Int32Size = 4;
		private const int IpAddressSize = 4;
		private const int Int64Size = 8;

		/// <summary>
		/// Next byte to read in Buffer; reads never pass Length, which for a child reader can end
		/// before Buffer does.
		/// </summary>
		protected internal int Position;	//read position
		/// <summary>
		/// Together with skippedLevels, records where SkipTo last stopped, so reads at rising
		/// levels only parse the headers they have not yet passed.
		/// </summary>
		private int savedPosition;	//position after skipped elements
		private int skippedLevels;	//skipped elements count
		/// <summary>
		/// Exclusive end of the readable bytes.
		/// </summary>
		protected internal int Length;		//byte bound
		/// <summary>
		/// Tag, ContentLength, IsIndefinite and IsEndMarker describe the header most recently
		/// parsed by ReadTagAndLength, and each parse overwrites them.
		/// </summary>
		protected internal int Tag;		//element tag
		protected internal int ContentLength;		//element length
		protected internal bool IsIndefinite;	//undefined length
		/// <summary>
		/// While true, HasMoreData answers true for any header that is not end-of-contents, and
		/// SkipEndOfContents steps over the two end-of-contents bytes.
		/// </summary>
		protected internal bool InheritsIndefinite;
		protected internal bool IsEndMarker;	//end-of-contents element
		protected internal byte[] Buffer = EmptyBytes.NoBytes;	//value
		/// <summary>
		/// When false and outerTag is set, BuildEncoded writes an indefinite-length header followed
		/// by trailing end-of-contents bytes.
		/// </summary>
		internal bool UseDefiniteLength = true;
		/// <summary>
		/// When encoding, the identifier byte that BuildEncoded or AppendReader wraps around
		/// output; when decoding, the tag of the element the reader was built from. Zero means no
		/// wrapper.
		/// </summary>
		private int outerTag;	//additional coding byte
		/// <summary>
		/// Bytes written so far; only the parameterless constructor and Reset create it, so the
		/// writing methods need an instance made by one of them.
		/// </summary>
		private MemoryBuffer output;

		protected internal BerCodec Parent;	//higher level
		/// <summary>
		/// Offset in output at which an embedded indefinite-length result's preamble ends;
		/// WriteEncoded sets it and BuildEncoded reports it.
		/// </summary>
		internal int LeadingLength;
		/// <summary>
		/// Sub-elements found by ParseChildren; null until then, and null for primitive elements.
		/// </summary>
		private ObjectList children;	//collection of childs
		/// <summary>
		/// Stack of output offsets where BeginConstructed placed a placeholder header;
		/// EndConstructedWith pops them last-in first-out.
		/// </summary>
		private ObjectList pendingOffsets = new ObjectList();

		/// <summary>
		/// Initializes a new instance of the <see cref="BerCodec"/> class.
		/// </summary>
		/// <param name="bytes">The byte array</param>
		/// <param name="tag">Value of additional coding byte</param>
		/// <param name="parent">Parent reference</param>
		internal BerCodec(byte[] bytes, int tag, BerCodec parent)
		{
			Buffer = bytes;
			outerTag = tag;
			// The child inherits whether its parent's last header had an indefinite length, which
			// decides how HasMoreData and SkipEndOfContents treat end-of-contents.
			InheritsIndefinite = parent.IsIndefinite;
			Length = bytes.Length;

			Parent = parent;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BerCodec"/> class.
		/// </summary>
		/// <param name="bytes">The byte array</param>
		/// <param name="tag">Value of additional coding byte</param>
		internal BerCodec(byte[] bytes, int tag)
		{
			Buffer = bytes;
			outerTag = tag;
			Length = bytes.Length;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BerCodec"/> class.
		/// </summary>
		/// <param name="bytes">The byte array</param>
		internal BerCodec(byte[] bytes)
		{
			Buffer = bytes;
			Length = bytes.Length;
		}

		/// <summary>
		/// Prepares the instance for reuse as an encoder, with an empty output, cleared decoding
		/// and skip state and no pending constructed offsets; UseDefiniteLength, LeadingLength and
		/// children keep their values.
		/// </summary>
		internal void Reset()
		{
			output = new MemoryBuffer();
			Buffer = EmptyBytes.NoBytes;
			outerTag = 0;
			Parent = null;
			Position = 0;
			savedPosition = 0;
			skippedLevels = 0;
			Length = 0; /* no validity */
			Tag = 0;
			ContentLength = 0;
			// reset the bytecollection
			pendingOffsets.Clear();
		}

		public int ReadContentLength()
		{
			return ContentLength;
		}

		internal int GetBaseOffset()
		{
			return outerTag;
		}

		internal int GetTag()
		{
			return Tag;
		}

		/* Decoding */
		internal byte[] GetBuffer()
		{
			return Buffer;
		}

		internal void AppendBytes(byte[] bytes)
		{
			// A null argument appends nothing, though the buffer is still reallocated.
			if (bytes == null)
			{
				bytes = new byte[0];
			}

			// Grows the readable range: the buffer is replaced by the old bytes followed by the
			// new ones, and Position is left unchanged so reading resumes where it stopped.
			byte[] existing = Buffer;
			Length += bytes.Length;
			Buffer = new byte[Length];

			ArrayUtil.Copy(existing, 0, Buffer, 0, existing.Length); // existing data
			ArrayUtil.Copy(bytes, 0, Buffer, existing.Length, bytes.Length); // new data
		}

		internal bool HasNoMoreData()
		{
			return !HasMoreData();
		}

		protected internal virtual bool HasMoreData()
		{
			// Peeks without consuming: the header is parsed, then Position, ContentLength and Tag
			// are restored whatever the outcome.
			int savedPos = Position;
			int savedLength = ContentLength;
			int savedTag = Tag;
			bool result;

			try
			{
				// An element counts as present only if its header parses and it is not
				// end-of-contents; for a definite length, its whole value must also be available.
				if (Position < Length)
				{
					ReadTagAndLength();
					if (IsEndMarker)
					{
						result = false; // EOC bytes as universal element
					}
					else if (InheritsIndefinite)
					{
						result = true;
					} // undefined length
					else
					{
						//definite length
						result = ContentLength <= Buffer.Length - Position;
					}
				}
				else
				{
					result = false;
				}
			}
			catch (MailException ex)
			{
				// Running out of bytes partway through a header means no more data; any other
				// decode error propagates.
				if (ex.ErrorCode() == EndOfDataCode)
				{
					result = false;
				}
				else
				{
					throw ex;
				}
			}

			Position = savedPos;
			ContentLength = savedLength;
			Tag = savedTag;

			return result;
		}

		/// <summary>
		/// Drops the bytes before the current position and sets the position to 0.
		/// </summary>
		internal void DiscardConsumed()
		{
			// With Length 10 and Position 4, the six unread bytes move into a new buffer of length
			// 6 and reading restarts at 0.
			Length -= Position;
			byte[] existing = Buffer;
			Buffer = new byte[Length];
			ArrayUtil.Copy(existing, Position, Buffer, 0, Length);
			Position = 0;
		}

		internal void TrimToContent()
		{
			// Replaces the buffer with the value bytes of the element at Position, so later reads
			// walk its contents. A value longer than the remaining bytes fails with EndOfDataCode
			// before anything is replaced.
			ReadTagAndLength();

			if (ContentLength > Buffer.Length - Position)
			{
				throw new MailException(EndOfDataCode, "No more data.");
			}

			byte[] content = new byte[ContentLength];
			ArrayUtil.Copy(Buffer, Position, content, 0, ContentLength);
			Buffer = content;
			Length = ContentLength;
			Position = savedPosition = skippedLevels = 0;
		}

		/// <summary>
		/// Joins the arcs with dots, printing each as an unsigned 32-bit number, so an arc of -1
		/// prints as 4294967295; an empty array gives an empty string.
		/// </summary>
		internal static string FormatOid(int[] values)
		{
			StringBuilder builder = new StringBuilder();
			for (int count = values.Length, i = 0; i < count; i++)
			{
				builder.Append(0xFFFFFFFFL & (long)values[i]);
				if (i < count - 1)
				{
					builder.Append('.');
				}
			}
			return builder.ToString();
		}

		internal byte[] ReadRawContent()
		{
			// Cuts the first element, header included, off the front of the buffer and returns it,
			// or null when no complete element is left.
			if (HasMoreData())
			{
				// SkipTo(1) leaves savedPosition at the end of the first element, so bytes 0 up to
				// it form that element, and DiscardConsumed drops exactly those bytes.
				SkipTo(1);
				byte[] result = new byte[savedPosition];
				ArrayUtil.Copy(Buffer, 0, result, 0, result.Length);
				DiscardConsumed();
				/* pops value, leaving rest */
				savedPosition = Position = 0;
				skippedLevels = 0;
				Tag = 0;
				ContentLength = 0;
				outerTag = 0;
				return result;
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Decodes the next element as a new reader.
		/// Returns null when no element is left.
		/// </summary>
		/// <returns></returns>
		internal BerCodec ReadSequenceReader()
		{
			if (!HasMoreData())
			{
				return null;
			}

			// The new reader gets a copy of the value bytes with this element's tag as its
			// outerTag, and this reader's Position moves past the element.
			return new BerCodec(ReadValueBytes(), Tag);
		}

		/// <summary>
		/// Same as ReadSequenceReader without the presence check, so an exhausted buffer fails with
		/// EndOfDataCode.
		/// </summary>
		internal BerCodec ReadChildReader()
		{
			return new BerCodec(ReadValueBytes(), Tag);
		}

		/// <summary>
		/// Decodes the element after the given number of skipped elements as a new reader.
		/// </summary>
		/// <param name="level">Number of elements to skip</param>
		/// <returns></returns>
		internal BerCodec ReadChildReaderAt(int level)
		{
			return new BerCodec(ReadBytesAt(level), Tag);
		}

		/// <summary>
		/// Decodes the element after the given number of skipped elements as a new reader.
		/// Returns null if it is missing or decoding fails with the given error code.
		/// </summary>
		/// <param name="level">Number of elements to skip</param>
		/// <param name="tolerated">Error code that yields null</param>
		/// <returns></returns>
		internal BerCodec TryReadChildReader(int level, int tolerated)
		{
			try
			{
				byte[] bytes = TryReadBytes(level, tolerated);
				if (bytes == null)
				{
					return null;
				}

				return new BerCodec(bytes, Tag);
			}
			catch (MailException ex)
			{
				if (ex.ErrorCode() != tolerated)
				{
					throw ex;
				}
			}

			return null;
		}

		/// <summary>
		/// Returns the element that follows the given number of skipped elements,
		/// or null when no element is left.
		/// </summary>
		/// <param name="level">Number of elements to skip</param>
		/// <returns>The next element</returns>
		internal BerCodec ReadOptionalReader(int level)
		{
			SkipTo(level);

			// When the skipped elements end exactly at the buffer end, there is nothing left to
			// read, so null is returned.
			if (Position >= Buffer.Length)
			{
				return null;
			}

			return new BerCodec(ReadValueBytes(), Tag);
		}

		internal int SkipAndReadInt(int level)
		{
			SkipTo(level);
			return ReadInt32();
		}

		/// <summary>
		/// Decodes a two's-complement integer under any tag. A value longer than four bytes is
		/// accepted only if its extra leading bytes are zero, and the sign comes from the first
		/// byte kept. Example: 02 02 00 80 starts from 0 and gives 128; 02 01 FF starts from -1 and
		/// gives -1.
		/// </summary>
		internal int ReadInt32()
		{
			ReadTagAndLength();
			//contents octets
			int value;

			if (ContentLength > 4)
			{ // check if int value is valid
				for (int i = 0; i < ContentLength - 4; i++)
				{
					if (ReadByte() != 0)
					{
						throw new MailException(DecodeErrorCode, "Error decoding.");
					}
				}
			}

			// test sign bit
			value = ((PeekByte() & 0x80) != 0 ? -1 : 0);

			// Each byte is shifted in from the right; presetting all ones extends the sign for
			// values shorter than four bytes.
			for (int i = 0; i < ContentLength && i < 4; i++)
			{
				value = (value << 8) | ReadByte();
			}

			return value;
		}

		/// <summary>
		/// Accepts at most four value bytes, or five when the first is zero padding, and masks the
		/// result to unsigned. Example: 00 FF FF FF FF shifts in to an int of -1, and masking gives
		/// 4294967295.
		/// </summary>
		internal long ReadUInt32(int level)
		{
			SkipTo(level);
			ReadTagAndLength();

			int first = PeekByte();
			if (ContentLength > 5 || (ContentLength == 5 && first != 0))
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}

			// test sign bit
			int value = ((first & 0x80) != 0 ? -1 : 0);

			for (int i = 0; i < ContentLength; i++)
			{
				value = (value << 8) | ReadByte();
			}

			return value & 0xFFFFFFFFL;
		}

		/// <summary>
		/// Like ReadUInt32 but with no limit on the value length; only the last four bytes shifted
		/// in remain in the int.
		/// </summary>
		internal long ReadUnsignedInt(int level)
		{
			SkipTo(level);
			ReadTagAndLength();

			// test sign bit
			int value = ((PeekByte() & 0x80) != 0 ? -1 : 0);

			for (int i = 0; i < ContentLength; i++)
			{
				value = (value << 8) | ReadByte();
			}

			return value & 0xFFFFFFFFL;
		}

		/// <summary>
		/// Same scheme on 64 bits: up to eight bytes, or nine when the first is a zero byte,
		/// sign-extended from the first byte.
		/// </summary>
		internal long ReadInt64(int level)
		{
			SkipTo(level);
			ReadTagAndLength();

			int first = PeekByte();
			if (ContentLength > 9 || (ContentLength == 9 && first != 0))
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}

			// test sign bit
			long value = ((first & 0x80) != 0 ? unchecked((long)0xFFFFFFFFFFFFFFFFL) : 0L);

			for (int i = 0; i < ContentLength; i++)
			{
				value = (value << 8) | (long)ReadByte();
			}

			return value;
		}

		/// <summary>
		/// Value bytes of the element at the given index. Position ends just after it, while the
		/// skip cache stays at its start, so reading the same index again returns the same element.
		/// </summary>
		internal byte[] ReadBytesAt(int level)
		{
			SkipTo(level);
			return ReadValueBytes();
		}

		/// <summary>
		/// Decodes the value bytes of the element after the given number of skipped elements.
		/// Returns null if it is missing or decoding fails with the given error code.
		/// </summary>
		/// <param name="level">Number of elements to skip</param>
		/// <param name="tolerated">Error code that yields null</param>
		/// <returns></returns>
		internal byte[] TryReadBytes(int level, int tolerated)
		{
			try
			{
				SkipTo(level);
				// An index that lands exactly at the end has no element and gives null.
				if (Position >= Length)
				{
					return null;
				}
				return ReadValueBytes();
			}
			catch (MailException ex)
			{
				if (ex.ErrorCode() != tolerated)
				{
					throw ex;
				}
			}

			return null;
		}

		internal bool ShouldUseDefiniteLength()
		{
			return UseDefiniteLength;
		}

		internal void SetUseDefiniteLength(bool value)
		{
			UseDefiniteLength = value;
		}

		/// <summary>
		/// Parses the next header and returns a reader that shares this buffer and starts at the
		/// element's value. For a definite length, the child's Length ends with the value. For an
		/// indefinite length, the child keeps this reader's bound and stops at end-of-contents.
		/// This reader's Position stays at the value start until SkipEndOfContents syncs it back.
		/// </summary>
		protected internal virtual BerCodec CreateChildReader()
		{
			ReadTagAndLength();
			BerCodec child = null;
			child = new BerCodec(Buffer, Tag, this);
			child.Position = Position;
			if (!IsIndefinite)
			{
				// defined length
				child.Length = Position + ContentLength;
			}
			return child;
		}

		/// <summary>
		/// Called once a child reader has consumed its contents. It fails with DecodeErrorCode if
		/// an element is still left, steps over the two end-of-contents bytes when the parent was
		/// indefinite-length, and copies the final Position back to the parent.
		/// </summary>
		protected internal virtual void SkipEndOfContents()
		{
			/* end of constructed element */
			if (!HasNoMoreData())
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}

			if (InheritsIndefinite)
			{
				// consume end-of-contents bytes
				Position += 2;
			}
			if (Parent != null)
			{
				Parent.Position = Position; // backsync
			}
		}

		/// <summary>
		/// Returns the value of the next element and advances past it. A definite length is copied
		/// directly. An indefinite length is read as a constructed string: the values of its inner
		/// elements are read recursively and concatenated, then the end-of-contents is consumed.
		/// </summary>
		internal byte[] ReadValueBytes()
		{
			ReadTagAndLength();
			byte[] value;
			if (!IsIndefinite)
			{
				if (ContentLength > Buffer.Length - Position)
				{
					throw new MailException(EndOfDataCode, "No more data.");
				}

				value = new byte[ContentLength]; // sure of length in defined length
				ArrayUtil.Copy(Buffer, Position, value, 0, ContentLength);
				Position += ContentLength;

				return value;
			}
			else if ((Tag | ConstructedFlag) == 0)
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}

			/*  Step back to the element header and collect the inner values  */
			Position -= 2;
			BerCodec child = CreateChildReader();
			ByteBuffer collected = new ByteBuffer();

			// The loop ends at the end-of-contents header, where the child's HasMoreData reports
			// false.
			while (!child.HasNoMoreData())
			{
				collected.Append(child.ReadValueBytes());
			}

			// Writes the child's position, now past the end-of-contents bytes, back into this
			// reader.
			child.SkipEndOfContents();

			return collected.ToArray();
		}

		internal string ReadIpAddress(int level)
		{
			byte[] bytes = ReadBytesAt(level);

			if (bytes.Length != 4)
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}

			return (bytes[0] & ByteMask) + "." + (bytes[1] & ByteMask) + "." + (bytes[2] & ByteMask) + "." + (bytes[3] & ByteMask);
		}

		/// <summary>
		/// The first value byte is the number of unused bits in the last byte and must be 0 to 7.
		/// It is dropped, so 03 A0 gives the single byte A0, and a lone count byte gives an empty
		/// array.
		/// </summary>
		internal byte[] ReadBitStringBytes()
		{
			byte[] value = ReadValueBytes();
			if (ContentLength == 0 || value[0] > 7)
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}

			if (value.Length == 1)
			{
				return new byte[0];
			}

			byte[] bits = new byte[value.Length - 1];
			ArrayUtil.Copy(value, 1, bits, 0, bits.Length);
			return bits;
		}

		internal int[] ReadOidArray(int level)
		{
			SkipTo(level);
			return DecodeOidArray();
		}

		internal string ReadOidString()
		{
			return FormatOid(DecodeOidArray());
		}

		/// <summary>
		/// Each subidentifier is base 128, with the high bit marking continuation. Slot 0 stays
		/// free while reading because the first subidentifier packs two arcs as 40 * X + Y and is
		/// split into slots 0 and 1 at the end. Example: 2A 86 48 reads 42 and (6 &lt;&lt; 7) +
		/// 0x48 = 840, giving 1, 2, 840.
		/// </summary>
		internal int[] DecodeOidArray()
		{
			int value;
			int count = 1;
			int[] values = new int[255];

			ReadTagAndLength();

			// An empty value gives the single arc 0.
			if (ContentLength == 0)
			{
				return new int[1];
			}

			int remaining = ContentLength;
			int[] result;

			while (remaining > 0)
			{
				value = 0;
				int current;
				do
				{
					current = ReadByte();
					// Once any of the top seven bits is set, another 7-bit shift would lose them,
					// so the subidentifier is rejected as longer than 32 bits.
					if ((value & 0xFE000000L) != 0)
					{
						throw new MailException(DecodeErrorCode, "Error decoding: subidentifier too long.");
					}
					value = (value << 7) + (current & 0x7F);
					remaining--;
				} while ((current & 0x80) != 0);

				// At most 254 subidentifiers fit, since slot 0 is reserved for the split first
				// arc.
				if (count == 255)
				{
					throw new MailException(DecodeErrorCode, "Error decoding: MaxObjID value (" + ((int)255) + ") has been reached.");
				}

				values[count++] = value;
			}

			result = new int[count];
			ArrayUtil.Copy(values, 0, result, 0, count);
			value = result[1];
			result[0] = value / 40;
			result[1] = value % 40;

			return result;
		}

		internal string ReadOidStringAt(int level)
		{
			return FormatOid(ReadOidArray(level));
		}

		/// <summary>
		/// Accepts any tag and requires only a zero length.
		/// </summary>
		internal void ReadNull()
		{
			ReadTagAndLength();
			if (ContentLength != 0)
			{
				throw new MailException(DecodeErrorCode, "Error decoding: malformed NULL.");
			}
		}

		internal int ReadEnumAt(int level)
		{
			SkipTo(level);
			return PeekByte();
		}

		/// <summary>
		/// Peeks at the identifier byte at Position without consuming it; -1 means no byte is left.
		/// </summary>
		internal int TryReadTag()
		{
			try
			{
				return PeekByte();
			}
			catch (MailException)
			{
				return -1;
			}
		}

		/// <summary>
		/// Reads the tag and length of the current element.
		/// </summary>
		internal void ReadTagAndLength()
		{
			Tag = ReadByte();
			// Only single-byte tags are handled: a tag number of 31 signals the multi-byte form
			// and is refused before the length is read.
			if ((Tag & TagNumberMask) == TagNumberMask)
			{
				throw new MailException(UnsupportedVersionCode, "Unsupported version.");
			}
			else
			{
				ReadLength();
			}
		}

		/// <summary>
		/// Parses the length octets after the tag. Example: 82 01 2C is the long form with two
		/// length bytes, giving (0x01 &lt;&lt; 8) | 0x2C = 300. A lone 80 marks an indefinite
		/// length and leaves ContentLength unchanged.
		/// </summary>
		internal void ReadLength()
		{
			int lengthByte = ReadByte();
			// End-of-contents is a zero tag with a zero length; the mask ignores bit 0x20 in both
			// bytes.
			IsEndMarker = ((Tag & 0xDF) | (lengthByte & 0xDF)) == 0;

			if (IsEndMarker)
			{
				return;
			}

			if ((lengthByte & 0x80) > 0)
			{
				//undefined or long form
				lengthByte = (byte)(lengthByte & 0x7F);
				IsIndefinite = lengthByte == 0;
				if (IsIndefinite)
				{
					return; // undefined length
				}
				// More than four length bytes cannot fit in an int.
				if (lengthByte > 4)
				{
					throw new MailException(DecodeErrorCode, "Error decoding.");
				}
				ContentLength = 0;
				for (int i = 0; i < lengthByte; i++)
				{
					ContentLength = (ContentLength << 8) | ReadByte();
				}
			}
			else
			{
				IsIndefinite = false;
				ContentLength = lengthByte;
			}

			// A four-byte length with its top bit set overflows to a negative int and is rejected.
			if (ContentLength < 0)
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}
		}

		protected internal virtual int PeekByte()
		{
			if (Position < Length)
			{
				return Buffer[Position] & ByteMask;
			}
			else
			{
				throw new MailException(EndOfDataCode, "No more data.");
			}
		}

		internal int GetPosition()
		{
			return Position;
		}

		/// <summary>
		/// Returns byte at current position and increments position.
		/// </summary>
		internal int ReadByte()
		{
			if (Position < Length)
			{
				return Buffer[Position++] & ByteMask;
			}
			else
			{
				throw new MailException(EndOfDataCode, "No more data.");
			}
		}

		/// <summary>
		/// Moves past the given number of elements, continuing from an earlier skip when possible.
		/// </summary>
		/// <param name="level">Number of elements to skip</param>
		internal void SkipTo(int level)
		{
			if (level < skippedLevels)
			{ // new parsing
				skippedLevels = savedPosition = 0;
			}

			Position = savedPosition;
			while (skippedLevels < level)
			{
				ReadTagAndLength();
				Position += ContentLength;
				skippedLevels++;
			}
			savedPosition = Position;
		}

		/// <summary>
		/// Encoder constructor: the writing methods append to output, and MarkAsSequence or
		/// MarkAsSet sets the header that BuildEncoded wraps around it.
		/// </summary>
		internal BerCodec()
		{
			output = new MemoryBuffer();
		}

		/// <summary>
		/// Collects every run of digits as an arc and treats any other characters as separators, so
		/// "1.2.840" and "1 2 840" both give 1, 2, 840.
		/// </summary>
		internal static int[] ParseOidDotted(string text)
		{
			int[] values = new int[255];
			int count = 0;
			int start = 0;
			int end = 0;
			int length = text.Length;

			while (end < length)
			{
				start = end;
				for (; start < length && !char.IsDigit(text[start]); start++)
				{
					;
				}

				end = start;
				for (; end < length && char.IsDigit(text[end]); end++)
				{
					;
				}

				if (start != end)
				{
					values[count++] = (int)long.Parse(CodecUtilities.SubstringRange(text, start, end));
				}
			}

			int[] result = new int[count];
			ArrayUtil.Copy(values, 0, result, 0, count);

			return result;
		}

		internal void SetOffset(int value)
		{
			outerTag = value;
		}

		/// <summary>
		/// Appends another encoding. If it carries a preamble, LeadingLength becomes that
		/// preamble's end as measured in this output, so it is computed before the bytes are added.
		/// Example: with 10 bytes already written and PreambleSize 4, LeadingLength becomes 14.
		/// </summary>
		internal void WriteEncoded(EncodedResult encoded)
		{
			if (encoded.PreambleSize > 0)
			{
				LeadingLength = encoded.PreambleSize + (int)output.Size();
			}

			try
			{
				output.AddAll(encoded.EncodedBytes);
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		internal void WriteRawBytes(byte[] bytes)
		{
			try
			{
				output.AddAll(bytes);
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		internal void WriteOctetStringValue(byte[] bytes)
		{
			WriteBytesWithLength(bytes, 4);
		}

		/**
		* Encodes an int value as an ASN.1 INTEGER element.
		*/
		internal void WriteIntegerValue(int value)
		{
			WriteIntegerCore(value, 2);
		}

		/// <summary>
		/// Wraps an INTEGER in a constructed element with the given tag, whose length
		/// EndConstructed patches in.
		/// </summary>
		internal void WriteTaggedInteger(int tag, int value)
		{
			BeginConstructed(tag);
			WriteIntegerValue(value);
			EndConstructed();
		}

		/// <summary>
		/// Uses WriteSignedIntCore under the INTEGER tag 2, whereas WriteEnumerated uses tag 10.
		/// </summary>
		internal void WriteEnumValue(int value)
		{
			WriteSignedIntCore(value, 2);
		}

		internal void WriteLong(long value)
		{
			WriteLongCore(value, 2);
		}

		/// <summary>
		/// Writes a one-byte value: 0xFF for true, 0 for false.
		/// </summary>
		internal void WriteBoolWithTag(bool value, int tag)
		{
			try
			{
				WriteHeader(output, tag, 1);
				output.AddByte(value ? ByteMask : 0);
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		/**
		* Encodes a boolean value, BOOLEAN.
		*/
		internal void WriteBool(bool value)
		{
			WriteBoolWithTag(value, 1);
		}

		/// <summary>
		/// Wraps a BOOLEAN in a constructed element with the given tag, as WriteTaggedInteger does
		/// for integers.
		/// </summary>
		internal void WriteTaggedBool(int tag, bool value)
		{
			BeginConstructed(tag);
			WriteBool(value);
			EndConstructed();
		}

		internal void WriteIntegerWithTag(int value, int tag)
		{
			WriteIntegerCore(value, tag);
		}

		internal void WriteEnumerated(int value)
		{
			WriteSignedIntCore(value, EnumeratedTag);
		}

		internal void WriteOctetBytes(byte[] bytes, int tag)
		{
			WriteBytesWithLength(bytes, tag);
		}

		internal void WriteOctetStringBytes(byte[] bytes)
		{
			WriteBytesWithLength(bytes, OctetStringTag);
		}

		internal void WriteIpAddressString(string text)
		{
			WriteIpAddressText(text, OctetStringTag);
		}

		internal void WriteNull()
		{
			WriteTagOnly(NullTag);
		}

		internal void WriteOidWithTag(string text, int tag)
		{
			WriteOidCore(ParseOidDotted(text), tag);
		}

		internal void WriteOid(string text)
		{
			WriteOidCore(ParseOidDotted(text), ObjectIdentifierTag);
		}

		internal void MarkAsSequence()
		{
			outerTag = SequenceTag | ConstructedFlag;
		}

		internal void MarkAsSet()
		{
			outerTag = SetTag | ConstructedFlag;
		}

		/// <summary>
		/// Writes the shortest two's-complement form: while the top nine bits are all zero or all
		/// one, the leading byte is redundant and is shifted out. Example: 127 shrinks to the
		/// single byte 7F; 128 stops at two bytes 00 80, because bit 7 would otherwise read as a
		/// sign; -1 becomes FF.
		/// </summary>
		internal void WriteIntegerCore(int value, int tag)
		{
			unchecked
			{
				uint mask = 0xFF800000;

				int size = 4;
				// drop redundant leading bytes
				for (; ((value & mask) == 0 || (value & mask) == mask) && size > 1; size--, value <<= 8)
				{
					;
				}
				try
				{
					WriteHeader(output, tag, size);
				}
				catch (IOException ex)
				{
					throw new MailException(ex);
				}
				// Emits the remaining size bytes, top byte first, shifting each one into the top
				// position in turn.
				mask = 0xFF000000;
				for (; size > 0; size--)
				{
					output.AddByte((byte)((value & mask) >> HighByteShift));
					value <<= 8;
				}
			}
		}

		/// <summary>
		/// Treats the value as unsigned 32-bit. If the top bit is set, a zero byte is prepended, so
		/// -1 is written as 00 FF FF FF FF. Otherwise leading zero bytes are trimmed as in
		/// WriteIntegerCore, so 128 gives 00 80 and 0 gives 00.
		/// </summary>
		internal void WriteSignedIntCore(int value, int tag)
		{
			bool padded = false;
			int size = 4;

			unchecked
			{
				uint mask = 0xFF000000;
				if ((((value & mask) >> HighByteShift) & 0x80) != 0)
				{
					padded = true;
					size++;
				}

				mask = 0xFF800000;
				for (; (value & mask) == 0 && size > 1; size--, value <<= 8)
				{
					;
				}
				try
				{
					WriteHeader(output, tag, size);
				}
				catch (IOException ex)
				{
					throw new MailException(ex);
				}
				if (padded)
				{
					output.AddByte(0);
					size--;
				}

				mask = 0xFF000000;
				for (; size > 0; size--)
				{
					output.AddByte((byte)((value & mask) >> HighByteShift));
					value <<= 8;
				}
			}
		}

		/// <summary>
		/// Always writes all eight bytes without trimming, plus a leading zero when the top bit is
		/// set, so 1 becomes 00 00 00 00 00 00 00 01 and a negative value takes nine bytes. Each
		/// step emits high's top byte and shifts low's top byte into high.
		/// </summary>
		internal void WriteLongCore(long value, int tag)
		{
			bool padded = false;
			int size = 8;

			unchecked
			{
				uint low = (uint)(value);
				uint high = (uint)(value >> 32);

				uint mask = 0xFF000000;
				if ((((high & mask) >> HighByteShift) & 0x80) > 0)
				{
					padded = true;
					size++;
				}

				try
				{
					WriteHeader(output, tag, size);
				}
				catch (IOException ex)
				{
					throw new MailException(ex);
				}
				if (padded)
				{
					output.AddByte(0);
					size--;
				}

				for (; size > 0; size--)
				{
					output.AddByte((byte)((high & mask) >> HighByteShift));
					high = (high << 8) | ((low & mask) >> HighByteShift);
					low <<= 8;
				}
			}
		}

		/// <summary>
		/// Writes a definite header followed by the bytes unchanged; null fails with
		/// EncodeErrorCode, and an empty array gives a zero length.
		/// </summary>
		internal void WriteBytesWithLength(byte[] bytes, int tag)
		{
			if (bytes == null)
			{
				throw new MailException(EncodeErrorCode, "Error encoding.");
			}

			try
			{
				WriteHeader(output, tag, bytes.Length);
				output.AddAll(bytes);
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		internal void WriteBigIntegerBytes(byte[] bytes)
		{
			WriteIntegerBytes(bytes, IntegerTag);
		}

		/// <summary>
		/// Treats the bytes as a big-endian magnitude: when the first byte has its top bit set, a
		/// zero byte is prepended so the value does not read as negative, e.g. 80 becomes 00 80.
		/// </summary>
		internal void WriteIntegerBytes(byte[] bytes, int tag)
		{
			if (bytes == null)
			{
				throw new MailException(EncodeErrorCode, "Error encoding.");
			}

			bool padded = bytes.Length > 0 && !(((bytes[0] & ByteMask) < 0x80));

			try
			{
				WriteHeader(output, tag, bytes.Length + (padded ? 1 : 0));
				if (padded)
				{
					output.AddByte(0);
				}

				output.AddAll(bytes);
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		/// <summary>
		/// Always prepends a zero byte, even when the first byte is below 0x80; null or empty input
		/// fails.
		/// </summary>
		internal void WriteUnsignedBytes(byte[] bytes, int tag)
		{
			if (bytes == null || bytes.Length == 0)
			{
				throw new MailException(EncodeErrorCode, "Error encoding.");
			}

			byte[] padded = new byte[bytes.Length + 1];
			padded[0] = 0;
			ArrayUtil.Copy(bytes, 0, padded, 1, bytes.Length);
			WriteBytesWithLength(padded, tag);
		}

		/// <summary>
		/// The caller supplies the unused-bit count as the first byte, which must be 0 to 7, the
		/// same layout ReadBitStringBytes expects.
		/// </summary>
		internal void WriteBitStringBytes(byte[] bytes, int tag)
		{
			if (bytes == null || bytes.Length == 0 || bytes[0] > 7)
			{
				throw new MailException(EncodeErrorCode, "Error encoding.");
			}

			WriteBytesWithLength(bytes, tag);
		}

		/// <summary>
		/// Converts the text through IpAddressCodec and writes the result under the tag; an
		/// IpAddressException becomes an EncodeErrorCode error.
		/// </summary>
		internal void WriteIpAddressText(string text, int tag)
		{
			try
			{
				WriteBytesWithLength(IpAddressCodec._M5(IpAddressCodec._WFb(text)), tag);
			}
			catch (IpAddressException)
			{
				throw new MailException(EncodeErrorCode, "Error encoding: IPAddress not known.");
			}
		}

		internal void WriteTagOnly(int tag)
		{
			try
			{
				WriteHeader(output, tag, 0);
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		/// <summary>
		/// Packs the first two arcs into one byte as 40 * X + Y and writes every other arc in base
		/// 128, highest group first, with the continuation bit set on all groups but the last.
		/// Example: 1.2.840 gives 2A; 840 has nonzero 7-bit groups at shifts 0 and 7, so it writes
		/// (840 &gt;&gt; 7) | 0x80 = 86, then 840 &amp; 0x7F = 48.
		/// </summary>
		private void WriteOidCore(int[] values, int tag)
		{
			int count = values.Length;
			int index = 0;
			uint value, mask, probe;
			int shift, probeShift;

			MemoryBuffer encoded = new MemoryBuffer();

			// Fewer than two arcs write a single zero byte.
			if (count < 2)
			{
				encoded.AddByte(0);
				index++;
			}
			else
			{
				encoded.AddByte(40 * values[0] + values[1]);
				index += 2;
			}

			while (index < count)
			{
				value = (uint)values[index++];
				if (0 <= value && value < 0x7F)
				{
					encoded.AddLowByte(value);
				}
				else
				{
					mask = 0x7F; //mask
					shift = 0;
					probe = 0x7F;
					probeShift = 0;
					// Finds the highest 7-bit group that holds a set bit, leaving mask and shift
					// pointing at it.
					while (probe != 0)
					{ //calc length of byte sequence
						if ((value & probe) != 0)
						{
							mask = probe;
							shift = probeShift;
						}
						probe = probe << 7;
						probeShift += 7; //mark shift value
					}
					// Emits groups from the highest down with 0x80 set, until only the lowest
					// group remains; it is written without the flag, which ends the subidentifier.
					while (mask != 0x7F)
					{
						if (mask == 0x01E00000)
						{//overflow bits
							mask = 0x0FE00000;
						}
						encoded.AddLowByte(((value & mask) >> shift) | 0x80); // unpack
						mask = mask >> 7;
						shift -= 7;
					}
					encoded.AddLowByte(value & mask);
				}
			}

			byte[] bytes = encoded.ToArray();

			try
			{
				WriteHeader(output, tag, bytes.Length);
				output.AddAll(bytes);
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		/// <summary>
		/// Embeds another encoder's output: under a definite-length header carrying its outerTag
		/// when it has one, otherwise as raw bytes.
		/// </summary>
		internal void AppendReader(BerCodec other)
		{
			try
			{
				if (other.outerTag != 0)
				{
					WriteHeader(output, other.outerTag, (int)other.output.Size());
				}

				output.AddAll(other.output.ToArray());
			}
			catch (IOException ex)
			{
				throw new MailException(ex);
			}
		}

		/// <summary>
		/// A single identifier byte, then the length in its shortest form.
		/// </summary>
		private static void WriteHeader(MemoryBuffer stream, int tag, int length)
		{
			stream.AddByte(tag);
			WriteLength(stream, length);
		}

		/// <summary>
		/// Tag followed by 0x80; the two zero end-of-contents bytes must follow the contents, as
		/// BuildEncoded appends them.
		/// </summary>
		private static void WriteIndefiniteHeader(MemoryBuffer stream, int tag)
		{
			stream.AddByte(tag);
			stream.AddByte(0x80);
		}

		/// <summary>
		/// Short form below 128; otherwise 0x80 OR'd with the count of significant bytes, then
		/// those bytes high first. Example: 200 gives 81 C8, and 300 gives 82 01 2C.
		/// </summary>
		private static void WriteLength(MemoryBuffer stream, int length)
		{
			if (length < 0x80)
			{
				stream.AddByte(length);
				return;
			}

			int size = 0;
			for (int i = 0; i < 4; i++)
			{
				if ((length >> (8 * i)) != 0)
				{
					size = i + 1;
				}
			}

			stream.AddByte(size | 0x80);
			for (int i = size; i > 0; i--)
			{
				unchecked
				{
					stream.AddLowByte((uint)((length >> (8 * i - 8)) & ByteMask));
				}
			}
		}

		internal byte[] GetEncodedBytes()
		{
			return BuildEncoded().EncodedBytes;
		}

		/// <summary>
		/// Wraps output in outerTag's header when one is set. An embedded preamble, or
		/// UseDefiniteLength set to false, forces the indefinite form with two zero bytes appended,
		/// and PreambleSize then counts LeadingLength plus the two header bytes. Without outerTag,
		/// output is returned as is, with LeadingLength as the PreambleSize.
		/// </summary>
		internal EncodedResult BuildEncoded()
		{
			EncodedResult result = new EncodedResult();

			if (outerTag != 0)
			{
				MemoryBuffer stream = new MemoryBuffer();
				try
				{
					if (LeadingLength > 0 || !UseDefiniteLength)
					{
						WriteIndefiniteHeader(stream, outerTag);
						result.PreambleSize = LeadingLength + 2;
					}
					else
					{
						WriteHeader(stream, outerTag, (int)output.Size());
					}

					stream.AddAll(output.ToArray());
					if (result.PreambleSize != 0)
					{
						stream.AddAll(new byte[2]);
					}
					result.EncodedBytes = stream.ToArray();
				}
				catch (IOException ex)
				{
					throw new MailException(ex);
				}
			}
			else
			{
				result.EncodedBytes = output.ToArray();
				result.PreambleSize = LeadingLength;
			}

			return result;
		}

		// === TLV validation methods ===
		public static bool IsValidEncoding(byte[] data)
		{
			return IsValidEncodingStrict(data, false);
		}

		/// <summary>
		/// With allowTrailing, bytes after the first element are accepted; the first element must
		/// still parse from offset 0.
		/// </summary>
		public static bool IsValidEncodingStrict(byte[] data, bool allowTrailing)
		{
			int start = 0;
			int end = data.Length;
			int[] tag = new int[1];
			int[] valueStart = new int[1];
			int[] valueEnd = new int[1];
			int[] elementStart = new int[1];
			int[] elementEnd = new int[1];
			if (!TryParseElement(data, start, end, tag, valueStart, valueEnd, elementStart, elementEnd))
			{
				return false;
			}
			if (allowTrailing)
			{
				return elementStart[0] == start && !(elementEnd[0] > end);
			}
			else
			{
				return elementStart[0] == start && elementEnd[0] == end;
			}
		}

		/// <summary>
		/// Locates one element in data between start and end without throwing, reporting the tag,
		/// the value range and the whole-element range through one-slot arrays. An end-of-contents
		/// pair 00 00 is reported as a two-byte element with an empty value.
		/// </summary>
		private static bool TryParseElement(byte[] data, int start, int end, int[] tagOut, int[] valueStart, int[] valueEnd, int[] elementStart, int[] elementEnd)
		{
			int pos = start;
			int length = 0;
			bool indefinite = false;
			// Fewer than two bytes cannot hold a tag and a length.
			if (pos + 2 > end)
			{
				return false;
			}
			// Check tag
			elementStart[0] = pos;
			tagOut[0] = data[pos++] & ByteMask;
			// Length
			int lengthByte = data[pos++] & ByteMask;
			if (tagOut[0] == 0 && lengthByte == 0)
			{
				// EOC
				valueStart[0] = pos;
				valueEnd[0] = pos;
				elementEnd[0] = pos;
				return true;
			}
			if ((lengthByte & 0x80) > 0)
			{
				lengthByte = unchecked((ushort)(lengthByte & 0x7F));
				if (lengthByte > 4)
				{
					return false;
				}
				if (lengthByte == 0)
				{
					indefinite = true;
				}
				else
				{
					// The length bytes themselves must fit before end.
					if (pos + lengthByte > end)
					{
						return false;
					}
					for (int i = 0; i < lengthByte; i++)
					{
						length = (length << 8) | (data[pos++] & ByteMask);
					}
				}
			}
			else
			{
				length = (int)lengthByte;
			}
			if (length < 0)
			{
				return false;
			}
			valueStart[0] = pos;
			if (indefinite)
			{
				// undefined value length
				if ((tagOut[0] & ConstructedFlag) == ConstructedFlag)
				{
					// constructed - can look for EOC
					int[] childTag = new int[1];
					int[] childValueStart = new int[1];
					int[] childValueEnd = new int[1];
					int[] childStart = new int[1];
					int[] childEnd = new int[1];

					// Walks the children until one is a bare end-of-contents pair; the value then
					// ends just before that pair and the element just after it. A child that fails
					// to parse, or running out of bytes, makes the whole element invalid.
					for (int next = pos, limit = end; next < limit && TryParseElement(data, next, limit, childTag, childValueStart, childValueEnd, childStart, childEnd); next = childEnd[0])
					{
						if (childTag[0] == 0 && childEnd[0] - childStart[0] == 2)
						{
							valueEnd[0] = childEnd[0] - 2;
							elementEnd[0] = childEnd[0];
							return true;
						}
					}
					return false;
				}
				else
				{
					// primitive - look for 0x00 0x00
					for (int i = pos; i < end - 1; i++)
					{
						// A primitive indefinite element has no children, so its value ends at the
						// first pair of bytes that are each 0 or 0x20.
						byte first = data[i];
						byte second = data[i + 1];
						if ((first & ~ConstructedFlag) == 0 && (second & ~ConstructedFlag) == 0)
						{
							valueEnd[0] = i;
							elementEnd[0] = i + 2;
							return true;
						}
					}
					return false;
				}
			}
			else
			{
				// definite value length
				if (length <= end - pos)
				{
					// For a definite length, the value and the element end at the same place.
					valueEnd[0] = pos + length;
					elementEnd[0] = pos + length;
					return true;
				}
				return false;
			}
		}
		// === TLV validation methods ===

		// DOCUMENT PROCESSING
		public void ParseChildren()
		{
			int[] tag = new int[1];
			int[] valueStart = new int[1];
			int[] valueEnd = new int[1];
			int[] elementStart = new int[1];
			int[] elementEnd = new int[1];
			if (!ParseElement(Position, Length, tag, valueStart, valueEnd, elementStart, elementEnd))
			{
				throw new MailException(DecodeErrorCode, "No more data.");
			}
			// Trailing bytes are an error, so each child slice holds exactly one element, which
			// ParseRecursive relies on when it parses the slice again.
			if (elementEnd[0] != Length)
			{
				throw new MailException(DecodeErrorCode, "Too much data.");
			}
			Tag = tag[0];
			if ((Tag & ConstructedFlag) == ConstructedFlag)
			{
				children = new ObjectList();
				int next = valueStart[0];
				int end = valueEnd[0];
				// For an indefinite-length parent, valueEnd stops before the end-of-contents pair,
				// so the pair never becomes a child.
				while (next < end)
				{
					if (!ParseElement(next, end, tag, valueStart, valueEnd, elementStart, elementEnd))
					{
						throw new MailException(DecodeErrorCode, "No more data.");
					}
					BerCodec child = new BerCodec(CodecUtilities.SliceBytes(Buffer, elementStart[0], elementEnd[0] - elementStart[0]));
					child.Tag = tag[0];
					children.Add(child);
					next = elementEnd[0];
				}
			}
		}

		/// <summary>
		/// Builds the whole tree depth first; each child parses its own slice starting from
		/// Position 0.
		/// </summary>
		public void ParseRecursive()
		{
			// also unravel everything else
			ParseChildren();
			for (int i = 0; i < GetChildCount(); i++)
			{
				GetChild(i).ParseRecursive();
			}
		}

		public int GetChildCount()
		{
			if (children != null)
			{
				return children.GetCount();
			}
			return 0;
		}

		public BerCodec GetChild(int index)
		{
			return (BerCodec)children.GetItem(index);
		}

		/// <summary>
		/// Compares the whole identifier byte, class and constructed bits included, and returns the
		/// first match or null; before ParseChildren has run, the child count is zero.
		/// </summary>
		public BerCodec FindChildByTag(int tag)
		{
			for (int i = 0; i < GetChildCount(); i++)
			{
				if (GetChild(i).GetTag() == tag)
				{
					return GetChild(i);
				}
			}
			return null;
		}

		/// <summary>
		/// Same logic as TryParseElement but over Buffer, and throwing DecodeErrorCode instead of
		/// returning false for more than four length bytes or a negative length.
		/// </summary>
		private bool ParseElement(int start, int end, int[] tagOut, int[] valueStart, int[] valueEnd, int[] elementStart, int[] elementEnd)
		{
			int pos = start;
			int length = 0;
			bool indefinite = false;
			if (pos + 2 > end)
			{
				return false;
			}
			// Check tag
			elementStart[0] = pos;
			tagOut[0] = Buffer[pos++] & ByteMask;
			// Length
			int lengthByte = Buffer[pos++] & ByteMask;
			if (tagOut[0] == 0 && lengthByte == 0)
			{
				// EOC
				valueStart[0] = pos;
				valueEnd[0] = pos;
				elementEnd[0] = pos;
				return true;
			}
			if ((lengthByte & 0x80) > 0)
			{
				lengthByte = unchecked((byte)(lengthByte & ~0x80));
				if (lengthByte > 4)
				{
					throw new MailException(DecodeErrorCode, "Error decoding.");
				}
				if (lengthByte == 0)
				{
					indefinite = true;
				}
				else
				{
					if (pos + lengthByte > end)
					{
						return false;
					}
					for (int i = 0; i < lengthByte; i++)
					{
						length = (length << 8) | (Buffer[pos++] & ByteMask);
					}
				}
			}
			else
			{
				length = (int)lengthByte;
			}
			if (length < 0)
			{
				throw new MailException(DecodeErrorCode, "Error decoding.");
			}
			valueStart[0] = pos;
			if (indefinite)
			{
				// undefined value length
				if ((tagOut[0] & ConstructedFlag) == ConstructedFlag)
				{
					// constructed - can look for EOC
					int[] childTag = new int[1];
					int[] childValueStart = new int[1];
					int[] childValueEnd = new int[1];
					int[] childStart = new int[1];
					int[] childEnd = new int[1];
					for (int next = pos, limit = end; next < limit && ParseElement(next, limit, childTag, childValueStart, childValueEnd, childStart, childEnd); next = childEnd[0])
					{
						if (childTag[0] == 0 && childEnd[0] - childStart[0] == 2)
						{
							valueEnd[0] = childEnd[0] - 2;
							elementEnd[0] = childEnd[0];
							return true;
						}
					}
					return false;
				}
				else
				{
					// primitive - look for 0x00 0x00
					for (int i = pos; i < end - 1; i++)
					{
						byte first = Buffer[i];
						byte second = Buffer[i + 1];
						if ((first & ~ConstructedFlag) == 0 && (second & ~ConstructedFlag) == 0)
						{
							valueEnd[0] = i;
							elementEnd[0] = i + 2;
							return true;
						}
					}
					return false;
				}
			}
			else
			{
				// definite value length
				if (length <= end - pos)
				{
					valueEnd[0] = pos + length;
					elementEnd[0] = pos + length;
					return true;
				}
				return false;
			}
		}

		/// <summary>
		/// Starts a constructed element; its length is filled in when the element is ended.
		/// </summary>
		/// <param name="tag">Element tag</param>
		public void BeginConstructed(int tag)
		{
			PushOffset((int)output.Size());
			try
			{
				// Writes the tag and a one-byte placeholder length of 0x80; the offset pushed
				// above lets EndConstructedWith find this header.
				output.AddAll(new byte[] { (byte)tag, (byte)0x80 });
			}
			catch (Exception ex)
			{
				throw new MailException(ex);
			}
		}
		public void EndConstructed()
		{
			EndConstructedWith(false);
		}
		/// <summary>
		/// Pops the most recent BeginConstructed offset. If indefinite, the 0x80 placeholder stays
		/// and two zero end-of-contents bytes are appended; otherwise the real length is patched
		/// into the header.
		/// </summary>
		public void EndConstructedWith(bool indefinite)
		{
			int start = PopOffset();
			if (indefinite)
			{
				try
				{
					output.AddAll(new byte[2]);
				}
				catch (Exception ex)
				{
					throw new MailException(ex);
				}
				return;
			}
			int contentStart = start + 2;
			int contentLength = (int)output.Size() - contentStart;
			byte[] bytes = output.ToArray();
			// The short form fits in the placeholder byte.
			if (contentLength < 0x80)
			{
				bytes[start + 1] = (byte)contentLength;
			}
			else
			{
				// The long form needs extra bytes: the significant length bytes are gathered
				// big-endian at the end of a four-byte array and inserted after the placeholder,
				// which becomes 0x80 OR'd with their count. Example: 300 gives 82 01 2C and moves
				// the contents two bytes right. Inner elements are ended before outer ones, so
				// this insertion never moves an offset still on the stack.
				byte[] lengthBytes = new byte[4];
				int lengthSize = 0;
				int remaining = contentLength;
				while (remaining > 0)
				{
					lengthBytes[3 - lengthSize] = (byte)(remaining & ByteMask);
					remaining >>= 8;
					lengthSize++;
				}
				bytes[start + 1] = (byte)(lengthSize | 0x80);
				byte[] expanded = new byte[bytes.Length + lengthSize];
				ArrayUtil.Copy(bytes, 0, expanded, 0, start + 2);
				ArrayUtil.Copy(lengthBytes, 4 - lengthSize, expanded, start + 2, lengthSize);
				ArrayUtil.Copy(bytes, start + 2, expanded, start + 2 + lengthSize, bytes.Length - start - 2);
				bytes = expanded;
			}
			// The patched copy replaces the contents of output.
			output.Discard();
			try
			{
				output.AddAll(bytes);
			}
			catch (Exception ex)
			{
				throw new MailException(ex);
			}
		}

		/// <summary>
		/// Opens a SEQUENCE (0x30) that a matching EndConstructed closes.
		/// </summary>
		public void BeginSequence()
		{
			BeginConstructed(SequenceTag | ConstructedFlag);
		}
		public void BeginSetOf()
		{
			BeginSetCore(false);
		}
		public void BeginSetCore(bool indefinite)
		{
			EndConstructedWith(indefinite);
		}
		/// <summary>
		/// Opens a constructed OCTET STRING (0x24) that a matching EndConstructed closes.
		/// </summary>
		public void BeginOctetString()
		{
			BeginConstructed(OctetStringTag | ConstructedFlag);
		}
		public void BeginExplicit()
		{
			BeginExplicitCore(false);
		}
		public void BeginExplicitCore(bool indefinite)
		{
			EndConstructedWith(indefinite);
		}
		/// <summary>
		/// Opens a SET (0x31) that a matching EndConstructed closes.
		/// </summary>
		public void BeginSetTag()
		{
			BeginConstructed(SetTag | ConstructedFlag);
		}
		public void BeginContext()
		{
			BeginContextCore(false);
		}
		public void BeginContextCore(bool indefinite)
		{
			EndConstructedWith(indefinite);
		}
		private void PushOffset(int offset)
		{
			pendingOffsets.Add(offset);
		}
		/// <summary>
		/// An End call without a matching Begin fails with EncodeErrorCode.
		/// </summary>
		private int PopOffset()
		{
			if (pendingOffsets.GetCount() <= 0)
			{
				throw new MailException(EncodeErrorCode, "Asn encoding error.");
			}
			int offset = (int)pendingOffsets.Last();
			pendingOffsets.RemoveAt(pendingOffsets.GetCount() - 1);
			return offset;
		}
	}
}
