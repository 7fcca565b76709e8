using System;

namespace Asn1Codec
{
	/// <summary>
	/// This class represents a packet that is to be sent or that has been
	/// received on a socket.
	/// It provides useful methods for getting at the values in the packet.  These
	/// include short signed and unsigned values, integer signed and unsigned values,
	/// bit/byte values, and string values.  All values in the packet are represented
	/// with the MSB byte first.
	/// </summary>
	internal class PacketBuffer
	{
		/// <summary>
		/// Length counts valid bytes and may be less than Data.Length when the array has spare
		/// room.
		/// </summary>
		protected internal int Length;
		protected internal ByteOrderConverter Converter;
		protected internal int Position;
		protected internal bool AutoExpand;
		protected internal byte[] Data = EmptyBytes.Empty;

		/// <summary>
		/// This constructs an empty data packet with 0 bytes of data and an index of
		/// array length 0.
		/// </summary>
		/// <example>
		/// <code>PacketBuffer packet = new PacketBuffer();</code>
		/// </example>
		///
		internal PacketBuffer()
		{
			// Virtual call from the constructor: a subclass override runs before its own
			// constructor body, so it must not rely on subclass fields.
			Converter = CreateConverter();
		}

		/// <summary>
		/// This constructs a <code>PacketBuffer</code> with a pre-filled data array.
		/// It sets the index to 0.
		/// </summary>
		/// <param name="data">the source <code>byte</code> array</param>
		/// <param name="offset">the start of the data in the source array</param>
		/// <param name="length">the number of bytes that make up the packet</param>
		/// <example>
		/// <code>
		/// byte[] myData = {value, value2, value3, ..., valueN};
		/// PacketBuffer packet = new PacketBuffer(myData, 0, myData.Length);
		/// </code>
		/// </example>
		///
		internal PacketBuffer(byte[] data, int offset, int length) : this()
		{
			// When offset is 0 and length covers the array, the caller's array is kept by
			// reference, not copied.
			AssignBytes(data, offset, length);
		}

		internal PacketBuffer(byte[] data) : this(data, 0, data.Length)
		{
		}

		/// <summary>
		/// This constructs a <code>PacketBuffer</code> of size <code>size</code>.
		/// It sets the index to 0.
		/// </summary>
		/// <param name="size">the size of the internal array</param>
		///
		internal PacketBuffer(int size) : this(new byte[size])
		{
			// The array is preallocated but counts as empty, so writes start filling from index 0.
			Length = 0;
		}

		internal PacketBuffer(int size, bool autoExpand) : this(size)
		{
			AutoExpand = autoExpand;
		}

		protected internal virtual ByteOrderConverter CreateConverter()
		{
			// Named little-endian but delegates to the big-endian helpers, so this default buffer
			// writes the most significant byte first, matching the class summary.
			return(new LittleEndianConverter());
		}

		/// <summary>
		/// This method deletes a range of bytes from the buffer.
		/// All the bytes following the specified range are moved toward the front.
		/// </summary>
		///
		public void RemoveRange(int start, int count)
		{
			// Position and Length are both set to the new array length, so a later write appends
			// after all remaining bytes.
			if (start + count > Length)
			{
				throw new MailException("");
			}

			// For example, Data of 10 bytes with start 2 and count 3 yields 7 bytes: 0-1 kept,
			// then 5-9 shifted to 2-6.
			byte[] result = new byte[Length - count];
			if (start > 0)
			{
				Support.ArrayUtil.Copy(Data, 0, result, 0, start);
			}
			Support.ArrayUtil.Copy(Data, start + count, result, start, result.Length - start);

			Data = result;

			Position = Data.Length;
			Length = Data.Length;
		}

		public void SetData(byte[] data)
		{
			Data = data;
			Length = data.Length;
		}

		/// <summary>
		/// This method stores the specified array of bytes into this packet.
		/// </summary>
		/// <param name="data">The array of bytes to be stored into this packet.</param>
		/// <param name="offset">The start of the bytes in the source array.</param>
		/// <param name="length">The number of bytes to store.</param>
		///
		public void AssignBytes(byte[] data, int offset, int length)
		{
			if (offset == 0 && length == data.Length)
			{
				SetData(data);
			}
			else
			{
				SetData(CodecUtilities.SliceBytes(data, offset, length));
			}
		}

		/// <summary>
		/// This method stores a byte (8 bit number) at the specified index.
		/// </summary>
		/// <param name="index">The location in the packet where the value is to be stored.</param>
		/// <param name="value">The value to be stored at the specified index.</param>
		///
		public void SetByteAt(int index, byte value)
		{
			Data[index] = value;
		}

		/// <summary>
		/// This methods retrieves a byte (8 bit signed number) at the specified
		/// index.  This is used for signed values or bit flags.
		/// </summary>
		/// <param name="index">The start of the byte in the packet to be retrieved.</param>
		/// <returns>A value of type <code>byte</code>.</returns>
		///
		public byte GetByteAt(int index)
		{
			return(Data[index]);
		}

		/// <summary>
		/// This method stores a <code>short</code> at the specified index.  It is
		/// stored as if it is an unsigned number.
		/// </summary>
		/// <param name="index">The index to start at storing the data into.</param>
		/// <param name="value">A long (cast from int) representing the value to be stored (unsigned).</param>
		///
		public void SetInt16At(int index, long value)
		{
			// The index form does not grow the array or change Length or Position; the caller must
			// keep index plus size within Data.
			Converter.WriteValue(value, Data, index, 2);
		}

		/// <summary>
		/// This methods retrieves a short (16 bit signed number) at the specified
		/// index.  This is used for signed values, or bit flags.
		/// </summary>
		/// <param name="index">The start of the short in the packet to be retrieved.</param>
		/// <returns>A value of type <code>short</code>.</returns>
		///
		public int GetInt16At(int index)
		{
			// The cast to short sign-extends, so bytes FF FF read as -1 here but as 65535 from
			// GetUInt16At.
			return((short)(Converter.ReadValue(Data, index, 2)));
		}

		/// <summary>
		/// This methods retrieves a short (16 bit unsigned number) at the specified
		/// index.  This is used for unsigned values, or bit flags.
		/// </summary>
		/// <param name="index">The start of the short in the packet to be retrieved.</param>
		/// <returns>A value of type <code>int</code>.</returns>
		///
		public int GetUInt16At(int index)
		{
			return((int)(Converter.ReadValue(Data, index, 2) & 65535L));
		}

		/// <summary>
		/// This method stores an <code>int</code> (32 bit number) at the
		/// specified index.  It is stored as if it is an unsigned integer.
		/// </summary>
		/// <param name="index">The start location of the data in the packet.</param>
		/// <param name="value">A <code>long</code> representing the data to store.</param>
		///
		public void SetInt32At(int index, long value)
		{
			Converter.WriteValue(value, Data, index, 4);
		}

		/// <summary>
		/// This method retrieves a 32 bit number at the specified index.
		/// It is returned as an int.
		/// </summary>
		/// <param name="index">The start of the int in the packet to be retrieved.</param>
		/// <returns>An <code>int</code> representing the data.</returns>
		///
		public int GetInt32At(int index)
		{
			return((int)(Converter.ReadValue(Data, index, 4)));
		}

		/// <summary>
		/// This method retrieves a 32 bit number at the specified index.
		/// It is stored as a long.
		/// </summary>
		/// <param name="index">The start of the 32 bit number in the packet to be retrieved.</param>
		/// <returns>A <code>long</code> representing the data.</returns>
		///
		public long GetUInt32At(int index)
		{
			return(Converter.ReadValue(Data, index, 4));
		}

		/// <summary>
		/// Stores a 24 bit number at the specified index.  It is stored as an int.
		/// </summary>
		/// <param name="index">The start location of the data in the packet.</param>
		/// <param name="value">An int containing the data to store.</param>
		///
		public void SetInt24At(int index, int value)
		{
			Converter.WriteValue(value, Data, index, 3);
		}

		/// <summary>
		/// Returns a 24 bit number at the specified index in the packet.
		/// It is returned as an int.
		/// </summary>
		/// <param name="index">The start of the 24 bit number in the packet to be retrieved.</param>
		/// <returns>An <code>int</code> representing the data.</returns>
		///
		public int GetInt24At(int index)
		{
			return((int)(Converter.ReadValue(Data, index, 3)));
		}

		/// <summary>
		/// Stores a 64 bit number at the specified index.  It is stored as a long.
		/// </summary>
		/// <param name="index">The start location of the data in the packet.</param>
		/// <param name="value">A long holding the 64 bit data to store.</param>
		///
		public void SetInt64At(int index, long value)
		{
			Converter.WriteValue(value, Data, index, 8);
		}

		/// <summary>
		/// This method retrieves a 64 bit number at the specified index.
		/// It is stored as a long.
		/// </summary>
		/// <param name="index">The start of the 64 bit number in the packet to be retrieved.</param>
		/// <returns>A <code>long</code> representing the data.</returns>
		///
		public long GetInt64At(int index)
		{
			return(Converter.ReadValue(Data, index, 8));
		}

		public void SetBytesAt(int index, byte[] bytes)
		{
			CopyBytesAt(index, bytes, 0, bytes.Length);
		}

		public void CopyBytesAt(int index, byte[] source, int offset, int count)
		{
			Support.ArrayUtil.Copy(source, offset, Data, index, count);
		}

		public byte[] GetBytesAt(int index, int count)
		{
			return(CodecUtilities.SliceBytes(Data, index, count));
		}

		/// <summary>
		/// Returns the size of the entire packet.  This may not be the length of
		/// the array, if the packet is buffered and grows as data is added.
		/// </summary>
		/// <returns>An <code>int</code> representing the size of the packet.</returns>
		///
		public virtual int GetLength()
		{
			return(Length);
		}

		/// <summary>
		/// This method copies a packet into another array.
		/// </summary>
		/// <param name="start">The start location in this packet to copy.</param>
		/// <param name="count">The number of bytes to copy.</param>
		/// <param name="buffer">The destination for the bytes.</param>
		/// <param name="index">The start location in the destination array to copy to.</param>
		///
		public virtual void CopyTo(int start, int count, byte[] buffer, int index)
		{
			// Clamps count to both the valid bytes past start and the room in the destination; it
			// never throws for an oversized count.
			count = System.Math.Min(Length - start, count);
			count = System.Math.Min(buffer.Length - index, count);
			Support.ArrayUtil.Copy(Data, start, buffer, index, count);
		}

		/// <summary>
		/// This method returns the current position in the buffer.
		/// </summary>
		/// <returns>An index into the buffer.</returns>
		///
		public int GetPosition()
		{
			return(Position);
		}

		/// <summary>
		/// This method sets the current position in the buffer.
		/// </summary>
		/// <param name="position">The index into the buffer.</param>
		///
		public void SetPosition(int position)
		{
			Position = position;
		}

		/// <summary>
		/// Increases the current position in the buffer.
		/// </summary>
		/// <param name="increment">how much to increase the position by.</param>
		///
		public void Advance(int increment)
		{
			Position += increment;
		}

		/// <summary>
		/// This method clears the packet for reuse.
		/// </summary>
		///
		public void Clear()
		{
			Data = EmptyBytes.Empty;
			Position = Length = 0;
		}

		/// <summary>
		/// This method resets the position to the start of the packet.
		/// </summary>
		///
		public void Rewind()
		{
			Position = 0;
		}

		public int GetRemaining()
		{
			return(GetLength() - GetPosition());
		}

		/// <summary>
		/// Returns the internal array itself when it is exactly full, so a caller changing the
		/// result changes the packet.
		/// </summary>
		public virtual byte[] ToArray()
		{
			if (Length == Data.Length)
			{
				return(Data);
			}

			return(CodecUtilities.SliceBytes(Data, 0, Length));
		}

		public byte[] GetData()
		{
			return(Data);
		}

		public byte[] GetDataFrom(int start)
		{
			return(CodecUtilities.SliceBytes(Data, start, Length - start));
		}

		protected internal void EnsureCapacity(int count)
		{
			// Growth is measured from Position, not Length, and only bytes before Position are
			// copied to the new array.
			int shortfall = Position + count - Data.Length;
			if (shortfall > 0)
			{
				byte[] grown;
				if (AutoExpand)
				{
					// Adds half again as headroom: 10 bytes needing 4 more past a Position of 10
					// grows to 14 + 7 = 21.
					grown = new byte[Data.Length + shortfall + (Data.Length + shortfall) / 2];
					Support.ArrayUtil.Copy(Data, 0, grown, 0, Position);
					Data = grown;
				}
				else
				{
					// Without AutoExpand the array grows to the exact size needed, so repeated
					// small appends each reallocate.
					byte[] resized = new byte[Data.Length + shortfall];
					Support.ArrayUtil.Copy(Data, 0, resized, 0, Position);
					Data = resized;
				}
			}
		}

		/// <summary>
		/// This method appends a byte array to the end of this packet.
		/// It starts at the end of this packet.
		/// </summary>
		/// <param name="buffer">The buffer to append to this packet.</param>
		///
		public void WriteBytes(byte[] buffer)
		{
			WriteBytesRange(buffer, 0, buffer.Length);
		}

		public void WriteBytesRange(byte[] buffer, int offset, int count)
		{
			EnsureCapacity(count);
			Support.ArrayUtil.Copy(buffer, offset, Data, Position, count);
			Position += count;
			Length += count;
		}

		/// <summary>
		/// This method appends the <code>String</code> to the packet as a
		/// null-terminated string.  The bytes are written up to the first zero
		/// byte; a zero byte is appended if the string does not contain one.
		/// </summary>
		/// <param name="value">The string to write.</param>
		///
		public void WriteCString(String value)
		{
			byte[] bytes = CodecUtilities.EncodeUtf8Bytes(value);

			// The string is cut at the first zero byte, which acts as the terminator, so an
			// embedded zero ends it early.
			int length = 0;
			for (; length < bytes.Length && bytes[length] != (byte)0; length++)
			{
			}

			WriteBytesRange(bytes, 0, length);
			// A zero is appended only when none was found; if one was found it is not written, as
			// only bytes before it are copied.
			if (length == bytes.Length)
			{
				WriteUInt8(0);
			}
		}

		/// <summary>
		/// This method stores a boolean into this packet.
		/// </summary>
		/// <param name="value">The <code>boolean</code> value to store.</param>
		///
		public void WriteBool(bool value)
		{
			WriteByte((byte)(value ? 1 : 0));
		}

		/// <summary>
		/// This method appends a byte (8 bit signed number) to this packet.
		/// </summary>
		/// <param name="value">The value to store into this packet.</param>
		///
		public void WriteUInt8(int value)
		{
			WriteByte((byte)value);
		}

		public void WriteByte(byte value)
		{
			EnsureCapacity(1);

			Data[Position++] = value;
			Length++;
		}

		/// <summary>
		/// This method appends a 16 bit number to the end of this packet.
		/// It is stored here as an integer.
		/// </summary>
		/// <param name="value">The int to store at the end of this packet.</param>
		///
		public void WriteUInt16(int value)
		{
			AppendValue(value, 2);
		}

		/// <summary>
		/// This method appends a 16 bit number to the end of this packet.
		/// </summary>
		/// <param name="value">The int to store at the end of this packet.</param>
		///
		public void WriteInt16(short value)
		{
			AppendValue(value, 2);
		}

		public void WriteLongAs16(long value)
		{
			AppendValue(value, 2);
		}

		/// <summary>
		/// This method appends a 24 bit number to the end of this packet.
		/// It is stored here as an integer.
		/// </summary>
		/// <param name="value">The int to store at the end of this packet.</param>
		///
		public void WriteInt24(int value)
		{
			AppendValue(value, 3);
		}

		/// <summary>
		/// This method appends a 32 bit number to the end of this packet.
		/// It is stored here as an integer.
		/// </summary>
		/// <param name="value">The int to store at the end of this packet.</param>
		///
		public void WriteInt32(int value)
		{
			AppendValue(value, 4);
		}

		/// <summary>
		/// This method appends a 32 bit number to the end of this packet.
		/// </summary>
		/// <param name="value">The long to store at the end of this packet.</param>
		///
		public void WriteLongAs32(long value)
		{
			AppendValue(value, 4);
		}

		/// <summary>
		/// Appends a 64 bit number (long) to the end of this packet.
		/// </summary>
		/// <param name="value">The long to store at the end of this packet.</param>
		///
		public void WriteInt64(long value)
		{
			AppendValue(value, 8);
		}

		private void AppendValue(long value, int size)
		{
			EnsureCapacity(size);

			Converter.WriteValue(value, Data, Position, size);

			Position += size;
			Length += size;
		}

		public void WriteStringRange(String value, int start, int length)
		{
			WriteBuffer(CodecUtilities.EncodeUtf8Bytes(CodecUtilities.SubstringRange(value, start, length)));
		}

		public void WriteStringEncoded(String value, String charset)
		{
			WriteBuffer(CodecUtilities.EncodeWithCharset(value, charset));
		}

		/// <summary>
		/// This method appends a length-coded string to the end of this packet.
		/// </summary>
		/// <param name="value">The string to store at the end of this packet.</param>
		///
		public void WriteString(String value)
		{
			WriteBuffer(CodecUtilities.EncodeUtf8Bytes(value));
		}

		/// <summary>
		/// This method stores a length-coded byte array.  This is a 4 byte
		/// uint containing the length of the data, followed by the data itself.
		/// </summary>
		/// <param name="value">The byte[] to store in this packet as length coded.</param>
		///
		public virtual void WriteBuffer(byte[] value)
		{
			WriteLengthPrefixedBytes(value, 0, value.Length);
		}

		public void WriteLengthPrefixedBytes(byte[] buffer, int offset, int count)
		{
			// Reserves the 4-byte prefix plus data at once so the two writes below need at most
			// one growth.
			EnsureCapacity(count + 4);

			WriteInt32(count);
			WriteBytesRange(buffer, offset, count);
		}

		public void WriteZeros(int count)
		{
			EnsureCapacity(count);
			// Despite the name, the bytes are filled by FillRandomRange, not set to zero.
			CryptoHelper.FillRandomRange(Data, Position, count);
			Position += count;
			Length += count;
		}

		public void WriteAsnInteger(byte[] buffer, int offset, int count)
		{
			// A leading byte of 0x80 or more gets an extra zero byte in front, with the length
			// prefix counting it; for example 3 bytes starting with 0x9A are written as length 4,
			// then 00, 9A and the rest.
			if ((buffer[offset] & 0xFF) < 0x80)
			{
				WriteLengthPrefixedBytes(buffer, offset, count);
			}
			else
			{
				EnsureCapacity(count + 1);

				WriteInt32(count + 1);
				WriteUInt8(0);
				WriteBytesRange(buffer, offset, count);
			}
		}

		protected internal void CheckAvailable(int count)
		{
			// Checked against Length, the valid byte count, rather than the array size.
			if (Position + count > Length)
			{
				String message = "Packet too short.";
				throw new MailException(0, message);
			}
		}

		public int ReadBytesInto(byte[] buffer, int offset, int count)
		{
			// Unlike ReadBytes, this does not throw when short; it copies what remains and returns
			// that count.
			count = System.Math.Min(Length - Position, count);
			Support.ArrayUtil.Copy(Data, Position, buffer, offset, count);
			Position += count;
			return(count);
		}

		public byte[] ReadBytes(int count)
		{
			CheckAvailable(count);

			byte[] result = new byte[count];

			ReadBytesInto(result, 0, count);
			return(result);
		}

		public byte[] ReadRemaining()
		{
			return(ReadBytes(Length-Position));
		}

		/// <summary>
		/// This method retrieves a string at the current position.  The string
		/// ends when a null byte is found.  The bytes are decoded as UTF-8.
		/// </summary>
		/// <returns>A <code>String</code> representing the data in this packet.</returns>
		///
		public String ReadString()
		{
			int end = 0;
			end = Position;

			// The scan stops at Length; if no zero is found, end equals Length and the check below
			// throws.
			for (; end < Length && Data[end] != (byte)0; end++)
			{
			}

			if (end >= Length)
			{
				String message = "Could not find null terminator for string.";
				throw new MailException(0, message);
			}

			String result = CodecUtilities.DecodeUtf8Range(Data, Position, end - Position);

			Position = end + 1;
			return(result);
		}

		/// <summary>
		/// This method reads a boolean in this packet.
		/// </summary>
		/// <returns>A boolean value read from this packet.</returns>
		///
		public bool ReadBool()
		{
			return(ReadByte() != 0);
		}

		/// <summary>
		/// This method returns a byte (8 bit) number at the current position.  This
		/// method increments the index by 1. This is usually used for bit flags or
		/// signed values.
		/// </summary>
		/// <returns>A <code>byte</code> holding the data.</returns>
		///
		public byte ReadByte()
		{
			CheckAvailable(1);

			return(Data[Position++]);
		}

		public long ReadSized(int size)
		{
			CheckAvailable(size);

			long value = Converter.ReadValue(Data, Position, size);

			Position += size;
			return(value);
		}

		/// <summary>
		/// This method returns a 16 bit number at the current position in the packet.
		/// It returns it as a short.
		/// It advances the index 2.
		/// </summary>
		/// <returns>A short representing the 16 bit entity at the position.</returns>
		///
		public short ReadInt16()
		{
			return((short)ReadSized(2));
		}

		/// <summary>
		/// This method retrieves a 24 bit number at the current position in the packet.
		/// It returns the value stored at that position as an int.
		/// It advances the index 3 bytes.
		/// </summary>
		/// <returns>An <code>int</code> representing the 24 bit entity at the position.</returns>
		///
		public int ReadInt24()
		{
			return((int)ReadSized(3));
		}

		/// <summary>
		/// This method retrieves a 32 bit number at the current position in the packet.
		/// It returns the value stored at that position as an int.
		/// It advances the index 4 bytes.
		/// </summary>
		/// <returns>An int representing the 32 bit entity at the position.</returns>
		///
		public int ReadInt32()
		{
			return((int)ReadSized(4));
		}

		/// <summary>
		/// This method retrieves a 64 bit number at the current position in the packet.
		/// It returns the value stored at that position as a long.
		/// </summary>
		/// <returns>An <code>long</code> representing the 64 bit entity at the position.</returns>
		///
		public long ReadInt64()
		{
			return(ReadSized(8));
		}

		public String ReadEncodedString(String charset)
		{
			return(CodecUtilities.DecodeBytesCharsetChecked(ReadLengthPrefixedBytes(), charset));
		}

		public String ReadDefaultString()
		{
			return(CodecUtilities.DecodeUtf8Bytes(ReadLengthPrefixedBytes()));
		}

		public virtual byte[] ReadLengthPrefixedBytes()
		{
			// A negative length read from the buffer reaches ReadBytes unchecked.
			return(ReadBytes(ReadInt32()));
		}

		public virtual byte[] ReadBitmaskBytes()
		{
			// The prefix counts bits, rounded up to whole bytes: 9 bits read 2 bytes, 0 bits read
			// none.
			return(ReadBytes((ReadInt32() + 7) / 8));
		}
	}
}
