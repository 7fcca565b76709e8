/*
 * Builds and parses HTTP/2 HEADERS frames (frame type 1) and implements the HPACK coding of their
 * header block. Serialize writes the optional pad length and priority fields, encodes the stream's
 * headers with the connection's encode table, and appends zero padding. Parse does the reverse and
 * decodes the block with the connection's decode table. EncodeHeaders and DecodeHeaderBlock change
 * those dynamic tables as they work, so blocks on one connection must be encoded and decoded in
 * the order they are sent and received. EncodeInteger, DecodeInteger and ReadString handle the
 * HPACK prefixed-integer and string-literal formats that both directions use.
 */
using System;
using System.IO.Compression;
using System.Globalization;
using Support;

namespace Asn1Codec
{
    internal class HeadersFrame : Http2Frame
    {
        /// <summary>
        /// HEADERS frame flag bits: END_STREAM 0x1, END_HEADERS 0x4, PADDED 0x8 and PRIORITY 0x20.
        /// </summary>
        public const int HeadersEndStreamFlag = 1;
        public const int HeadersEndHeadersFlag = 4;
        public const int HeadersPaddedFlag = 8;
        public const int HeadersPriorityFlag = 32;
        /// <summary>
        /// First-byte patterns of HPACK representations: 1xxxxxxx is an indexed field, 01xxxxxx a
        /// literal with incremental indexing, 001xxxxx a table size update, 0001xxxx a literal
        /// never indexed, and 0000xxxx a literal whose low four bits hold the name index. 128 is
        /// also the Huffman bit on a string length.
        /// </summary>
        public const int IndexedBitMask = 128;
        public const int HuffmanBitMask = 128;
        public const int LiteralIncrementalMask = 64;
        public const int TableSizeUpdateMask = 32;
        public const int LiteralNeverIndexMask = 16;
        public const int LiteralPrefixMask = 15;
        public const int NoFlags = 0;
        /// <summary>
        /// Connection-specific header names that HTTP/2 does not carry; IsConnectionHeader matches
        /// them case-insensitively.
        /// </summary>
        private static string[] connectionHeaders = new string[] {
            "connection",
            "keep-alive",
            "proxy-connection",
            "transfer-encoding",
            "upgrade"
        };

        private int padLength;
        public void SetPadLength(int value)
        {
            this.padLength = value;
        }

        private int weight;
        public void SetWeight(int value)
        {
            this.weight = value;
        }

        private int dependency;
        public void SetDependency(int value)
        {
            this.dependency = value;
        }

        /// <summary>
        /// Defaults to true. Serialize passes this value to EncodeHeaders as its huffman argument,
        /// so it decides whether names and values are Huffman-coded.
        /// </summary>
        private bool endStream = true;
        public void SetEndStream(bool value)
        {
            this.endStream = value;
        }

        /// <summary>
        /// Supplies the header list and, through its connection, the HPACK tables and the
        /// table-size setting.
        /// </summary>
        private Http2Stream stream;

        private ObjectList headers = new ObjectList();

        public HeadersFrame(Http2Stream stream)
        {
            this.stream = stream;
        }

        public bool IsEndStream()
        {
            return this.endStream;
        }

        public int GetPadLength()
        {
            return this.padLength;
        }

        public int GetWeight()
        {
            return this.weight;
        }

        public int GetDependency()
        {
            return this.dependency;
        }

        public ObjectList GetHeaders()
        {
            return headers;
        }

        public bool HasEndStreamFlag()
        {
            return (GetFlags() & 0x01) == 0x01;
        }

        public bool HasEndHeadersFlag()
        {
            return (GetFlags() & 0x04) == 0x04;
        }

        public bool HasPriorityFlag()
        {
            return (GetFlags() & 0x20) == 0x20;
        }

        public void SetEndStreamFlag()
        {
            this.SetFlags(this.GetFlags() | 0x01);
        }

        public void SetEndHeadersFlag()
        {
            this.SetFlags(this.GetFlags() | 0x04);
        }

        public void SetPriorityFlag()
        {
            this.SetFlags(this.GetFlags() | 0x20);
        }

        /// <summary>
        /// Also returns true for "te" with any value other than "trailers", the only TE value
        /// HTTP/2 allows.
        /// </summary>
        public static bool IsConnectionHeader(string name, string value)
        {
            for (int i = 0; i < connectionHeaders.Length; ++i)
            {
                if (CodecUtilities.EqualsIgnoreCase(name, connectionHeaders[i]))
                {
                    return true;
                }
                if (CodecUtilities.EqualsIgnoreCase(name, "te") && !CodecUtilities.EqualsIgnoreCase(value, "trailers"))
                {
                    return true;
                }
            }
            return false;
        }

        /// <summary>
        /// The PADDED flag is added here whenever padLength is positive. The priority fields are
        /// written only if SetPriorityFlag was already called, with the weight sent as a single
        /// byte. END_HEADERS and END_STREAM are left for the caller to set.
        /// </summary>
        public override byte[] Serialize()
        {
            PacketBuffer packet = new PacketBuffer();
            if (this.padLength > 0)
            {
                packet.WriteUInt8(this.padLength);
                base.SetFlags(base.GetFlags() | 0x08);
            }
            if (this.HasPriorityFlag())
            {
                packet.WriteInt32(this.dependency);
                packet.WriteUInt8(this.weight);
            }
            // Encoding adds entries to the connection's encode table, so each call to Serialize
            // changes that table.
            packet.WriteBytes(EncodeHeaders(this.endStream, stream.Headers, stream.GetConnection().GetEncodeHeaderTable(), stream.GetConnection().GetConnectionHeader()));
            if (this.padLength > 0)
            {
                packet.WriteBytes(new byte[this.padLength]);
            }
            base.SetFrameType(1);
            base.SetPayload(packet.ToArray());
            return base.Serialize();
        }

        public override void Parse(byte[] frame)
        {
            base.Parse(frame);
            PacketBuffer packet = new PacketBuffer(base.GetPayload());
            if ((base.GetFlags() & 0x08) == 0x08)
            {
                this.padLength = packet.ReadByte() & 0xFF;
                // The pad length must be smaller than the payload, because both the padding and
                // the length byte itself come out of it.
                if (this.padLength >= base.GetPayloadLength())
                {
                    throw new MailException(1, "PROTOCOL_ERROR: Received HeadersFrame has padLength greater than dataLength");
                }
            }
            if (this.HasPriorityFlag())
            {
                this.dependency = packet.ReadInt32();
                this.weight = packet.ReadByte() & 0xFF;
            }
            byte[] block = packet.ReadRemaining();
            // The trailing padLength bytes are left out of the block handed to the decoder.
            this.headers = DecodeHeaderBlock(block, 0, block.Length - this.padLength, this.stream);
        }

        /// <summary>
        /// HPACK integer with an N-bit prefix. Values below 2^N-1 fit in the prefix. Larger ones
        /// fill the prefix with ones and continue in 7-bit groups, low group first, with the high
        /// bit set on every group but the last. Example with a 5-bit prefix: 10 is the single byte
        /// 10, while 1337 gives 31, then 1306 % 128 = 26 written as 154, then 1306 / 128 = 10, so
        /// the bytes are 31, 154, 10. The flag bits above the prefix are left zero for the caller
        /// to OR in.
        /// </summary>
        public static byte[] EncodeInteger(int value, int prefixBits)
        {
            ByteWriter writer = new ByteWriter();
            int maxPrefix = (1 << prefixBits) - 1;
            if (value < maxPrefix)
            {
                writer.Write((byte)(value & 0xFF));
            }
            else
            {
                writer.Write((byte)(maxPrefix & 0xFF));
                value -= maxPrefix;
                for (; value >= 128; value /= 128)
                {
                    writer.Write((byte)((value % 128) + 128 & 0xFF));
                }
                writer.Write((byte)(value & 0xFF));
            }
            return writer.ToArray();
        }

        /// <summary>
        /// Masks the first byte to the prefix. If every prefix bit is set, it adds 7-bit groups
        /// shifted by 0, 7, 14 and so on while each byte's high bit is set. The check before each
        /// add rejects any value that would pass int.MaxValue or need more than five continuation
        /// groups.
        /// </summary>
        public static int DecodeInteger(PacketBuffer packet, int prefixBits)
        {
            int maxPrefix = (1 << prefixBits) - 1;
            int value = packet.ReadByte() & 0xFF & maxPrefix;
            if (value < maxPrefix)
            {
                return value;
            }
            int shift = 0;
            int next;
            do
            {
                next = packet.ReadByte() & 0xFF;
                int part = next & 127;
                if (shift > 28 || part > ((int.MaxValue - value) >> shift))
                {
                    throw new MailException(1, "COMPRESSION_ERROR: Received HPACK integer exceeds the supported range.");
                }
                value += part << shift;
                shift += 7;
            }
            while ((next & 128) == 128);
            return value;
        }

        /// <summary>
        /// Chooses each header's representation by table lookups. A matching name and value become
        /// a 7-bit index reference. A matching name alone becomes a name index followed by a
        /// literal value. Otherwise both name and value are sent as literals. Names are lower-cased
        /// with the invariant culture first. Names listed in the comma-separated connectionHeader
        /// use the 0000xxxx form and are not added to the table. All others use incremental
        /// indexing and are added, after which the table is cut back to 4096.
        /// </summary>
        public static byte[] EncodeHeaders(bool huffman, ObjectList headerList, HeaderTable table, string connectionHeader)
        {
            string[] neverIndexed = connectionHeader.Length > 0 ? CodecUtilities.SplitByCharsTrimmed(connectionHeader, ",", true) : new string[0];
            PacketBuffer packet = new PacketBuffer();
            for (int i = 0; i < headerList.GetCount(); ++i)
            {
                bool sensitive = false;
                string name = (((HeaderField)headerList.GetItem(i)).GetName()).ToLower(System.Globalization.CultureInfo.InvariantCulture);
                string value = ((HeaderField)headerList.GetItem(i)).GetValue();
                for (int j = 0; j < neverIndexed.Length; ++j)
                {
                    if (CodecUtilities.EqualsIgnoreCase(name, neverIndexed[j]))
                    {
                        sensitive = true;
                        break;
                    }
                }
                int index;
                index = table.IndexOf(new HeaderField(name, value));
                if (index != -1)
                {
                    byte[] indexed = EncodeInteger(index, 7);
                    // OR-ing the flag bit after encoding keeps the prefix bits intact. The same
                    // pattern gives the 01 prefix for indexed names and the Huffman bit on
                    // lengths.
                    indexed[0] |= 128;
                    packet.WriteBytes(indexed);
                    continue;
                }
                index = table.IndexOfName(name);
                if (index != -1)
                {
                    byte[] prefix = null;
                    if (sensitive)
                    {
                        prefix = EncodeInteger(index, 4);
                        // Masking to the low four bits leaves the top four bits zero.
                        prefix[0] &= LiteralPrefixMask;
                    }
                    else
                    {
                        prefix = EncodeInteger(index, 6);
                        prefix[0] |= LiteralIncrementalMask;
                    }
                    packet.WriteBytes(prefix);
                }
                else
                {
                    if (sensitive)
                    {
                        // A zero name index means the name follows as a string literal.
                        packet.WriteByte(0);
                    }
                    else
                    {
                        packet.WriteByte(LiteralIncrementalMask);
                    }
                    if (huffman)
                    {
                        byte[] encodedName = HuffmanCodec.Encode(name);
                        int nameLength = encodedName.Length;
                        // With huffman set, the length is the count of Huffman-encoded bytes, and
                        // the top bit of the length byte marks the coding.
                        byte[] nameLengthBytes = EncodeInteger(nameLength, 7);
                        nameLengthBytes[0] |= 128;
                        packet.WriteBytes(nameLengthBytes);
                        packet.WriteBytesRange(encodedName, 0, nameLength);
                    }
                    else
                    {
                        byte[] plainNameLength = EncodeInteger(name.Length, 7);
                        packet.WriteBytes(plainNameLength);
                        packet.WriteBytes(CodecUtilities.EncodeUtf8Direct(name));
                    }
                }
                if (huffman)
                {
                    byte[] encodedValue = HuffmanCodec.Encode(value);
                    int valueLength = encodedValue.Length;
                    byte[] valueLengthBytes = EncodeInteger(valueLength, 7);
                    valueLengthBytes[0] |= 128;
                    packet.WriteBytes(valueLengthBytes);
                    packet.WriteBytesRange(encodedValue, 0, valueLength);
                }
                else
                {
                    byte[] plainValueLength = EncodeInteger(value.Length, 7);
                    packet.WriteBytes(plainValueLength);
                    packet.WriteBytes(CodecUtilities.EncodeUtf8Direct(value));
                }
                if (!sensitive)
                {
                    table.Add(name, value);
                    table.Resize(4096);
                }
            }
            return packet.ToArray();
        }

        /// <summary>
        /// The Huffman bit is peeked before DecodeInteger consumes the byte that holds it. In both
        /// cases the length counts raw bytes on the wire.
        /// </summary>
        private static string ReadString(PacketBuffer packet)
        {
            bool huffman = (packet.GetByteAt(packet.GetPosition()) & 128) == 128;
            int length = DecodeInteger(packet, 7);
            return huffman ? HuffmanCodec.Decode(packet.ReadBytes(length)) : CodecUtilities.DecodeUtf8TrimNull(packet.ReadBytes(length));
        }

        /// <summary>
        /// Walks the block one representation at a time, branching on the high bits of the first
        /// byte, and returns the fields in order. Table size updates produce no field. Literals
        /// with incremental indexing are added to the decode table, which is then trimmed to the
        /// connection's header table size.
        /// </summary>
        public static ObjectList DecodeHeaderBlock(byte[] block, int offset, int length, Http2Stream stream)
        {
            HeaderTable table = stream.GetConnection().GetDecodeHeaderTable();
            ObjectList result = new ObjectList();
            PacketBuffer packet = new PacketBuffer(block);
            // offset is added to the position rather than used as a start index, so callers pass 0
            // and a length that already excludes padding, as Parse does.
            while (packet.GetPosition() + offset < length)
            {
                int index = 0;
                string name = "";
                string value = "";
                int first = packet.GetByteAt(packet.GetPosition());
                if ((first & 128) == 128)
                {
                    index = DecodeInteger(packet, 7);
                    name = table.GetEntry(index).GetName();
                    value = table.GetEntry(index).GetValue();
                }
                else if ((first & 64) == 64)
                {
                    // Exactly 64 means name index 0, so the name follows as a literal and the lone
                    // prefix byte is skipped before reading it. The same holds for 16 and 0 in the
                    // branches below.
                    if (first != 64)
                    {
                        index = DecodeInteger(packet, 6);
                        name = table.GetEntry(index).GetName();
                    }
                    else
                    {
                        packet.ReadByte();
                        name = ReadString(packet);
                    }
                    value = ReadString(packet);
                    table.Add(name, value);
                    table.Resize(stream.GetConnection().GetHeaderTableSize());
                }
                else if ((first & 0xF0) == 16)
                {
                    if (first != 16)
                    {
                        index = DecodeInteger(packet, 4);
                        name = table.GetEntry(index).GetName();
                    }
                    else
                    {
                        packet.ReadByte();
                        name = ReadString(packet);
                    }
                    value = ReadString(packet);
                }
                else if ((first & 15) == first)
                {
                    if (first != 0)
                    {
                        index = DecodeInteger(packet, 4);
                        name = table.GetEntry(index).GetName();
                    }
                    else
                    {
                        packet.ReadByte();
                        name = ReadString(packet);
                    }
                    value = ReadString(packet);
                }
                else if ((first & 32) == 32)
                {
                    // Sizes above 4096 are rejected. An accepted size also becomes the
                    // connection's header table size, which later incremental entries use when the
                    // table is trimmed.
                    int newSize = DecodeInteger(packet, 5);
                    if (newSize > Http2Connection.DefaultTableSize)
                    {
                        throw new MailException(1, "COMPRESSION_ERROR: Received dynamic table size update " + newSize + " exceeds the allowed maximum.");
                    }
                    stream.GetConnection().SetHeaderTableSize(newSize);
                    table.Resize(newSize);
                    stream.GetConnection().LogInfo("HTTP/2 Headers frame received. SETTINGS_HEADER_TABLE_SIZE : " + newSize + ".", "Info");
                    continue;
                }
                result.Add(new HeaderField(name, value));
            }
            return result;
        }
    }
}
