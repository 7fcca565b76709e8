/*
 * Holds the fields every HTTP/2 frame shares and converts them to and from the wire form: a 9-byte
 * header made of a 24-bit payload length, a type byte, a flags byte and a 32-bit stream id,
 * followed by the payload. Subclasses build their payload, set the type and call base Serialize.
 * On input they call base Parse first, then read their own fields out of GetPayload.
 */
using System.IO.Compression;

namespace Asn1Codec
{
    internal class Http2Frame
    {
        public const int DataType = 0;
        public const int HeadersType = 1;
        public const int PriorityType = 2;
        public const int RstStreamType = 3;
        public const int SettingsType = 4;
        public const int PushPromiseType = 5;
        public const int PingType = 6;
        public const int GoAwayType = 7;
        public const int WindowUpdateType = 8;
        public const int ContinuationType = 9;
        /// <summary>
        /// Highest defined type value, equal to ContinuationType.
        /// </summary>
        public const int LastFrameType = 9;
        public const int ByteSizeBits = 8;
        public const int WordSizeBytes = 4;
        /// <summary>
        /// Error codes carried by RST_STREAM and GOAWAY frames.
        /// </summary>
        public const int ErrorNoError = 0;
        public const int ErrorProtocol = 1;
        public const int ErrorInternal = 2;
        public const int ErrorFlowControl = 3;
        public const int ErrorSettingsTimeout = 4;
        public const int ErrorStreamClosed = 5;
        public const int ErrorFrameSize = 6;
        public const int ErrorRefusedStream = 7;
        public const int ErrorCancel = 8;
        public const int ErrorCompression = 9;
        public const int ErrorConnect = 10;
        public const int ErrorEnhanceYourCalm = 11;
        public const int ErrorInadequateSecurity = 12;
        public const int ErrorHttp11Required = 13;
        public const string ConnectionPreface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n";

        /// <summary>
        /// Set only by Parse. Serialize takes the length from payload instead, so this stays 0 on a
        /// frame that was only built.
        /// </summary>
        private int payloadLength;
        public int GetPayloadLength()
        {
            return payloadLength;
        }

        private int frameType;
        public int GetFrameType()
        {
            return frameType;
        }

        private int flags;
        public int GetFlags()
        {
            return flags;
        }

        private int streamId;
        public int GetStreamId()
        {
            return streamId;
        }

        private byte[] payload;
        public byte[] GetPayload()
        {
            return payload;
        }

        public void SetFrameType(int value)
        {
            this.frameType = value;
        }

        public void SetFlags(int value)
        {
            this.flags = value;
        }

        public void SetStreamId(int value)
        {
            this.streamId = value;
        }

        public void SetPayload(byte[] value)
        {
            this.payload = value;
        }

        public virtual byte[] Serialize()
        {
            PacketBuffer packet = new PacketBuffer();
            // Zero placeholder for the length, patched by SetInt24At once the payload is written.
            // A null payload gives length 0 and a bare 9-byte frame; a 4-byte payload makes a
            // 13-byte frame that starts 00 00 04.
            packet.WriteInt24(0);
            packet.WriteByte((byte)this.frameType);
            packet.WriteByte((byte)this.flags);
            packet.WriteInt32(this.streamId);
            if (this.payload != null)
            {
                packet.WriteBytes(this.payload);
            }
            packet.SetInt24At(0, this.payload == null ? 0 : this.payload.Length);
            return packet.ToArray();
        }

        public virtual void Parse(byte[] data)
        {
            PacketBuffer packet = new PacketBuffer(data);
            this.payloadLength = packet.ReadInt24();
            // The mask keeps only the low 8 bits, so type and flags fall in the range 0 to 255.
            this.frameType = packet.ReadByte() & 0xFF;
            this.flags = packet.ReadByte() & 0xFF;
            this.streamId = packet.ReadInt32();
            // Reads exactly the length given in the header, so any bytes in data after this frame
            // are ignored.
            this.payload = packet.ReadBytes(this.payloadLength);
        }
    }
}
