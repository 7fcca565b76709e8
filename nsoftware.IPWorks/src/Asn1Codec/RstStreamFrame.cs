/*
 * Builds and reads HTTP/2 RST_STREAM frames. The payload is a single 32-bit error code, such as
 * the Error constants in Http2Frame, and Serialize sets the type to 3.
 */
using System.IO.Compression;

namespace Asn1Codec
{
    internal class RstStreamFrame : Http2Frame
    {
        private int errorCode;
        public void SetErrorCode(int value)
        {
            this.errorCode = value;
        }

        public int GetErrorCode()
        {
            return this.errorCode;
        }

        public override byte[] Serialize()
        {
            PacketBuffer packet = new PacketBuffer();
            packet.WriteInt32(this.errorCode);
            base.SetFrameType(3);
            base.SetPayload(packet.ToArray());
            return base.Serialize();
        }

        public override void Parse(byte[] frame)
        {
            base.Parse(frame);
            PacketBuffer packet = new PacketBuffer(base.GetPayload());
            // Reads only the first 4 payload bytes; anything after them is ignored.
            this.errorCode = packet.ReadInt32();
        }
    }
}
