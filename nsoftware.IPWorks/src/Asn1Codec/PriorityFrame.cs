/*
 * Builds and reads HTTP/2 PRIORITY frames. Their 5-byte payload is a 32-bit stream dependency
 * followed by a one-byte weight, and Http2Frame supplies the header.
 */
using System.IO.Compression;

namespace Asn1Codec
{
    internal class PriorityFrame : Http2Frame
    {
        private int streamDependency;
        public void SetStreamDependency(int value)
        {
            this.streamDependency = value;
        }

        public int GetStreamDependency()
        {
            return this.streamDependency;
        }

        private int weight;
        public void SetWeight(int value)
        {
            this.weight = value;
        }

        public int GetWeight()
        {
            return this.weight;
        }

        /// <summary>
        /// Sets the type to 2. The weight is cast to a byte, so only its low 8 bits are sent: 300
        /// goes out as 44, and Parse then returns 44.
        /// </summary>
        public override byte[] Serialize()
        {
            PacketBuffer packet = new PacketBuffer();
            packet.WriteInt32(this.streamDependency);
            packet.WriteByte((byte)this.weight);
            base.SetFrameType(2);
            base.SetPayload(packet.ToArray());
            return base.Serialize();
        }

        public override void Parse(byte[] frame)
        {
            base.Parse(frame);
            PacketBuffer packet = new PacketBuffer(base.GetPayload());
            this.streamDependency = packet.ReadInt32();
            this.weight = packet.ReadByte() & 0xFF;
        }
    }
}
