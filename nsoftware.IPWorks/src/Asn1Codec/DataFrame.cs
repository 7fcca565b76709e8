/*
 * Builds and reads HTTP/2 DATA frames on top of Http2Frame. Serialize lays out an optional
 * pad-length byte, the data and zero padding, then passes that payload to the base class to add
 * the header. Parse lets the base class split off the header first, then strips the padding.
 */
using System.IO.Compression;
using Support;

namespace Asn1Codec
{
    internal class DataFrame : Http2Frame
    {
        public const int EndStreamFlag = 1;
        public const int PaddedFlag = 8;

        private int padLength;
        public void SetPadLength(int value)
        {
            this.padLength = value;
        }

        public int GetPadLength()
        {
            return this.padLength;
        }

        private byte[] data;
        public void SetData(byte[] value)
        {
            this.data = value;
        }

        /// <summary>
        /// Copies count bytes starting at offset into a new array, so later changes to buffer do
        /// not reach the frame; a count of 0 leaves an empty array.
        /// </summary>
        public void SetDataSegment(byte[] buffer, int offset, int count)
        {
            this.data = new byte[count];
            if (count > 0)
            {
                ArrayUtil.Copy(buffer, offset, this.data, 0, count);
            }
        }

        public byte[] GetData()
        {
            return this.data;
        }

        public bool IsEndStream()
        {
            return (this.GetFlags() & 0x01) == 1;
        }

        public void SetEndStream()
        {
            this.SetFlags(this.GetFlags() | 0x01);
        }

        /// <summary>
        /// With padLength 3 and 10 data bytes, the payload is 1 + 10 + 3 = 14 bytes. The PADDED
        /// flag is added to the stored flags and the type is set to 0, so this call changes the
        /// frame's state as well as encoding it.
        /// </summary>
        public override byte[] Serialize()
        {
            PacketBuffer packet = new PacketBuffer();
            if (this.padLength > 0)
            {
                packet.WriteByte((byte)this.padLength);
                base.SetFlags(base.GetFlags() | 0x08);
            }
            packet.WriteBytes(this.data);
            if (this.padLength > 0)
            {
                packet.WriteBytes(new byte[this.padLength]);
            }
            base.SetFrameType(0);
            base.SetPayload(packet.ToArray());
            return base.Serialize();
        }

        public override void Parse(byte[] frame)
        {
            base.Parse(frame);
            PacketBuffer packet = new PacketBuffer(base.GetPayload());
            int dataLength = base.GetPayloadLength();
            if ((base.GetFlags() & 0x08) == 0x08)
            {
                this.padLength = packet.ReadByte() & 0xFF;
                // For example, a payload length of 14 with a pad byte of 3 leaves 14 - 1 - 3 = 10
                // data bytes; the padding after them is never read.
                dataLength = dataLength - 1 - this.padLength;
                if (this.GetPadLength() >= base.GetPayloadLength())
                {
                    throw new MailException(1, "PROTOCOL_ERROR: Receive Data Frame with PadLength " + this.GetPadLength() + " more than dataLen " + dataLength + ".");
                }
            }
            this.data = packet.ReadBytes(dataLength);
        }
    }
}
