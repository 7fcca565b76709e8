/*
 * Holds one WebSocket frame, built either from outgoing data or byte by byte by parsing, together
 * with the continuation frames that follow it as child frames. In framed mode, Serialize writes
 * the FIN, RSV and opcode bits, the mask bit, a 7-bit or extended big-endian length and an
 * optional 4-byte mask. Mode 0 instead wraps the payload in a 0 start byte and a 255 end byte.
 * Parse is a resumable state machine: it returns the offset it reached, keeps its state when bytes
 * run out, and is called again until IsComplete. A non-final first frame gathers later fragments
 * as children, and ToBytes, GetPayloadText and ToLastFrameBytes join payloads across them.
 */
using System;

namespace Asn1Codec {
    internal class WebSocketFrame : CloneableBase {
        public const int PrivateStatusFirst = 4000; // Error Codes
        public const int PrivateStatusSecond = 4001;
        public const int PrivateStatusThird = 4002;
        public const int InvalidDataCode = 4003;

        public const int ModeUnframed = 0;
        public const int ModeSingle = 1;
        public const int ModeFragmented = 2;
        public const int ModeChunked = 3;

        public const int OpcodeContinuation = 0;
        public const int OpcodeReserved = 4;
        public const int DefaultVersion = 13;
        public const int FrameTypeNone = 0;
        public const int FrameTypeText = 1;
        public const int FrameTypeBinary = 2;
        public const int OpcodeClose = 8;
        public const int OpcodePing = 9;
        public const int OpcodePong = 10;

        public const int PayloadNone = 0;
        public const int PayloadSingle = 1;
        public const int PayloadMultiple = 2;

        public const int HandshakeSwitchingProtocols = 101;
        public const int HandshakeBadRequest = 400;
        public const int HandshakeMethodNotAllowed = 405;

        public const int UnknownLength = - 1;

        // Web Socket Close Status Codes
        public const int CloseNormal = 1000;
        public const int CloseGoingAway = 1001;
        public const int CloseProtocolError = 1002;
        public const int CloseUnsupportedData = 1003;
        public const int CloseNoStatus = 1005;
        public const int CloseAbnormal = 1006;
        public const int CloseInvalidPayload = 1007;
        public const int ClosePolicyViolation = 1008;
        public const int CloseMessageTooBig = 1009;
        public const int CloseMandatoryExtension = 1010;
        public const int CloseInternalError = 1011;
        public const int CloseTlsHandshake = 1015;

        public const string HandshakeGuid = "258EAFA5-E914-47DA-95CA-C5AB0DC85B11";

        public const int DefaultBufferSize = 131072; // byteBufferSize

        public const int OptionSplit = 1;
        public const int OptionReset = 2;
        public const int OptionFinal = 4;
        public const int OptionDefault = 5;

        private const int StateFinRsvOp = 0; // Looking for FinRsvOp
        private const int StateMaskLength = 1; // Looking for MaskPayLen
        private const int StateLengthBytes = 2; // Looking for data length bytes
        private const int StateMask = 3; // Looking for mask
        private const int StateData = 4; // Looking for data
        private const int StateNextFragment = 5; // Looking for next fragment
        private const int StateDone = 6; // Done

        /// <summary>
        /// Current step of Parse, from 0 (first header byte) to 6 (done). Reset puts it back to 0
        /// so the frame can be parsed again.
        /// </summary>
        private int state;
        private bool isFinal;
        private bool rsv1;
        private bool rsv2;
        private bool rsv3;
        private int opcode;

        private bool isMasked;
        private long payloadLength;
        private byte[] maskKey = PlatformInfo.EmptyByteArray;
        private byte[] payload = PlatformInfo.EmptyByteArray;

        /// <summary>
        /// Continuation frames after this one, in order. A built frame fills this list in the
        /// constructor; a parsed frame fills it while in state 5.
        /// </summary>
        private Support.ObjectList fragments = new Support.ObjectList();

        /// <summary>
        /// Any value other than 0 means framed. The initial 13 makes frames from the default
        /// constructor, including child frames created during parsing, parse as framed.
        /// </summary>
        private int mode = 13;

        public WebSocketFrame() {
        }

        /// <summary>
        /// Options 5 combine OptionSplit and OptionFinal.
        /// </summary>
        public WebSocketFrame(int mode, int opcode, bool masked, byte[] data,
                       int offset, int length, int fragmentSize) : this(mode, opcode, masked, data,
                                                       offset, length, fragmentSize, 5) {
        }

        /// <summary>
        /// Builds an outgoing frame from length bytes of data at offset. Example: with length 10,
        /// fragment size 4 and opcode 1, this frame holds bytes 0-3 and children hold 4-7 and 8-9
        /// with opcode 0; only the last child is final. A fragment size of 0 or less keeps all data
        /// in this frame.
        /// </summary>
        public WebSocketFrame(int mode, int opcode, bool masked,
                       byte[] data, int offset, int length, int fragmentSize,
                       int options) {
            this.mode = mode;
            this.opcode = opcode;

            // Mode 0 keeps the whole slice as payload and sets no length, mask or flags, since
            // unframed output uses only the payload.
            if (this.mode == 0)
            {
                payload = CodecUtilities.SliceBytes(data, offset, length);
                return;
            }

            int chunk = fragmentSize > 0 ? Math.Min(length, fragmentSize) : length;

            payload = CodecUtilities.SliceBytes(data, offset, chunk);
            payloadLength = chunk;

            offset += chunk;
            length -= chunk;

            isMasked = masked;
            // Each frame draws its own random 4-byte key; children are built through this
            // constructor, so they get keys of their own.
            if (isMasked)
                maskKey = CryptoHelper.GenerateRandomBytes(4);

            // With opcode 0, only the first chunk is kept and isFinal stays false. Children are
            // built this way, and the parent sets the last child's flag afterwards.
            if (this.opcode != 0) {
                isFinal = length <= 0;
                WebSocketFrame fragment = null;

                while (length > 0) {
                    chunk = fragmentSize > 0 ? Math.Min(length, fragmentSize) : length;

                    fragment = new WebSocketFrame(this.mode, 0, isMasked, data, offset, chunk, fragmentSize, options);
                    fragments.Add(fragment);

                    offset += chunk;
                    length -= chunk;
                }

                if (fragment != null)
                    fragment.isFinal = true;

                // Without OptionFinal the message is left open: neither this frame nor its last
                // child is final, so more frames must follow.
                if ((options & 4) != 4) {
                    if (fragment != null)
                        fragment.isFinal = false;

                    isFinal = false;
                }
            }

            // OptionReset turns this frame into a continuation frame after splitting, so it
            // carries on a message begun in an earlier frame.
            if ((options & 2) == 2)
                this.opcode = 0;
        }

        #region Functions

        public void Reset()
        {
            state = 0;
            isFinal = false;
            rsv1 = false;
            rsv2 = false;
            rsv3 = false;
            opcode = 0;
            isMasked = false;
            payloadLength = 0;
            maskKey = PlatformInfo.EmptyByteArray;
            payload = PlatformInfo.EmptyByteArray;

            fragments.Clear ();
        }

        /// <summary>
        /// Only the last child is cleared, and that recurses down its own last child.
        /// </summary>
        public void ClearPayload()
        {
            payload = PlatformInfo.EmptyByteArray;

            if (GetChildCount() > 0)
                GetChild(GetChildCount() - 1).ClearPayload();
        }

        /// <summary>
        /// When there are children, the flag goes on the last child, since that frame closes the
        /// message on the wire.
        /// </summary>
        public void SetFinal(bool final) {
            if (fragments.GetCount() > 0)
                ((WebSocketFrame)fragments.GetItem(fragments.GetCount() - 1)).isFinal = final;
            else
                isFinal = final;
        }

        public bool HasData()
        {
            // True when parsing has finished. It is also true while still waiting for fragments if
            // this frame, or its last child recursively, already holds data.
            if (IsComplete())
                return true;

            if (state == 5 /* LOOKING_FOR_NEXT_FRAG */) {
                if (payload != null && payload.Length != 0)
                    return true;

                if (GetChildCount() > 0)
                    return GetChild(GetChildCount() - 1).HasData();
            }

            return false;
        }

        public bool IsComplete()
        {
            return state == 6; /* DONE */
        }

        public string GetPayloadText()
        {
            return CodecUtilities.DecodeUtf8TrimNull(ToBytes());
        }

        public int GetOpcode()
        {
            return opcode;
        }

        public int GetChildCount()
        {
            return fragments.GetCount();
        }

        public WebSocketFrame GetChild(int index)
        {
            return (WebSocketFrame)fragments.GetItem(index);
        }

        public void SetMode(int mode)
        {
            this.mode = mode;
        }

        /// <summary>
        /// Joins this payload with every child's bytes, recursively and in order.
        /// </summary>
        public byte[] ToBytes() {
            ByteBuffer buffer = new ByteBuffer();
            buffer.Append(payload);

            for (int i = 0; i < fragments.GetCount (); i++)
                buffer.Append(((WebSocketFrame)fragments.GetItem(i)).ToBytes());

            return buffer.ToArray ();
        }

        /// <summary>
        /// This payload followed only by the last child's bytes, including that child's own
        /// children.
        /// </summary>
        public byte[] ToLastFrameBytes() {
            ByteBuffer buffer = new ByteBuffer();
            buffer.Append(payload);

            if (GetChildCount() > 0)
                buffer.Append(GetChild(GetChildCount() - 1).ToBytes());

            return buffer.ToArray ();
        }

        private byte[] ToUnframedBytes() {
            // In unframed mode a close frame is the two bytes 255, 0; anything else is wrapped as
            // 0, payload, 255.
            if (opcode == 8 /* OPCODE_CLOSE */)
                return new byte[ ] { 255, 0 };

            ByteBuffer buffer = new ByteBuffer();

            buffer.AppendByte(0);
            buffer.Append(payload);
            buffer.AppendByte(255);

            return buffer.ToArray ();
        }

        /// <summary>
        /// Writes only this frame; children are not included and each has its own Serialize.
        /// </summary>
        public byte[] Serialize() {
            if (mode == 0)
                return ToUnframedBytes();

            ByteBuffer buffer = new ByteBuffer();

            byte header = 0;

            if (isFinal)
                header |= 128;

            if (rsv1)
                header |= 64;

            if (rsv2)
                header |= 32;

            if (rsv3)
                header |= 16;

            header |= (byte)(opcode & 0xf);

            buffer.AppendByte(header);

            header = 0;
            byte[] extendedLength = null;

            if (isMasked)
                header |= 128;

            // Length encoding examples: 100 fits in the 7 bits; 300 writes 126 then 0x01 0x2C;
            // 70000 writes 127 then eight big-endian bytes.
            if (payloadLength > 65535)
            {
                header |= 127;
                extendedLength = new byte[8];

                WriteUInt (payloadLength, extendedLength, 0, 8);
            }
            else if (payloadLength >= 126)
            {
                header |= 126;
                extendedLength = new byte[2];

                WriteUInt (payloadLength, extendedLength, 0, 2);
            }
            else
                header |= (byte)(payloadLength & 127);

            buffer.AppendByte(header);
            if (extendedLength != null)
                buffer.Append(extendedLength);

            // Masking XORs the payload field in place with key byte i mod 4, so after this call
            // the frame holds masked bytes.
            if (isMasked)
            {
                buffer.Append(maskKey);

                for (int i = 0; i < payload.Length; i++)
                    payload[i] ^= maskKey[i % 4];
            }

            buffer.Append(payload);
            return buffer.ToArray ();
        }

        /// <summary>
        /// In mode 0, a first byte with the high bit clear must be 0 and starts a text run that
        /// ends at a 255 byte. A first byte with the high bit set must be 255 and is followed by a
        /// length. Any other first byte throws InvalidDataCode.
        /// </summary>
        private int ParseUnframed(byte[] data, int offset)
        {
            byte current;

            if (state == 0 /* LOOKING_FOR_FIN_RSV_OP */) {
                if (data.Length - offset < 1)
                    return offset;

                current = data[offset++];

                isFinal = !IsBitSet(current, 7);

                if ((isFinal && current != 0) || (!isFinal && current != 255)) {
                    throw new MailException (InvalidDataCode,
                        "Invalid data packet.");
                }

                opcode = 1; // OPCODE_TEXT
                isMasked = false;

                state = isFinal ? 4 : 2;
            }

            if (state == 2 /* LOOKING_FOR_DATA_LENGTH_BYTES */) {
                if (data.Length - offset < 1)
                    return offset;

                current = data[offset++];
                payloadLength = 0;

                if (current != 0) {
                    int position = offset;

                    do {
                        // The length is base 128, with the high bit meaning more bytes follow:
                        // 0x81 then 0x05 gives 1*128+5 = 133. A first length byte of 0 means an
                        // empty payload.
                        payloadLength = (payloadLength * 128) + (current & 127);

                        if (payloadLength > int.MaxValue) {
                            throw new MailException (InvalidDataCode,
                                "Invalid data packet.");
                        }

                        if (!IsBitSet(current, 7))
                            break;

                        // If the length bytes run past the buffer, the offset goes back to its
                        // value before them and state stays 2, so they are read again next call.
                        if (position < data.Length)
                            current = data[position++];
                        else
                            return offset - 1;
                    } while (true);

                    offset = position;
                }

                state = 4; /* LOOKING_FOR_DATA */
            }

            if (state == 4 /* LOOKING_FOR_DATA */) {
                // The length-prefixed form waits until the whole payload is present.
                if (!isFinal) {
                    if (data.Length - offset < payloadLength)
                        return offset;

                    payload = CodecUtilities.SliceBytes(data, offset, (int)payloadLength);
                    offset += (int)payloadLength;

                    state = 6; /* DONE */
                }
                else {
                    // The marker form appends to payload already gathered, so it can resume across
                    // calls. The for loop's increment also steps past the 255 that ends the run.
                    ByteBuffer collected = new ByteBuffer();
                    collected.Append(payload);

                    for (; offset < data.Length && state == 4; offset++)
                        if ((data[offset] & 255) != 255)
                            collected.AppendByte(data[offset]);
                        else
                            state = 6; /* DONE */

                    payload = collected.ToArray ();
                    payloadLength = collected.GetLength ();
                }
            }

            return offset;
        }

        /// <summary>
        /// Returns 0, not offset, for null or empty data. Each state that lacks bytes returns the
        /// offset reached and leaves its state set, so the next call must pass data that still
        /// holds the unread bytes at the returned offset.
        /// </summary>
        public int Parse(byte[] data, int offset) {
            if (data == null || data.Length == 0)
                return 0;

            if (mode == 0)
                return ParseUnframed(data, offset);

            byte current;

            if (state == 0 /* LOOKING_FOR_FIN_RSV_OP */) {
                if (data.Length - offset < 1)
                    return offset;

                current = data[offset++];

                isFinal = IsBitSet(current, 7);
                rsv1 = IsBitSet(current, 6);
                rsv2 = IsBitSet(current, 5);
                rsv3 = IsBitSet(current, 4);
                opcode = current & 15;

                state = 1; /* LOOKING_FOR_MASK_LENGTH */
            }

            if (state == 1 /* LOOKING_FOR_MASK_LENGTH */) {
                if (data.Length - offset < 1)
                    return offset;

                current = data[offset++];

                isMasked = IsBitSet(current, 7);
                payloadLength = current & 127;

                state = 2; /* LOOKING_FOR_DATA_LENGTH_BYTES */
            }

            if (state == 2 /* LOOKING_FOR_DATA_LENGTH_BYTES */) {
                // 126 means a 2-byte length follows and 127 an 8-byte one, both big-endian. Values
                // below 0 or above int.MaxValue throw InvalidDataCode.
                if (payloadLength >= 126) {
                    int lengthBytes;

                    if (payloadLength >= 127)
                        lengthBytes = 8;
                    else
                        lengthBytes = 2;

                    if (data.Length - offset < lengthBytes)
                        return offset;

                    payloadLength = ReadUInt (data, offset, lengthBytes);

                    if (payloadLength < 0 || payloadLength > int.MaxValue) {
                        throw new MailException (InvalidDataCode,
                            "Invalid data packet.");
                    }

                    offset += lengthBytes;
                }

                if (isMasked)
                    state = 3; /* LOOKING_FOR_MASK */
                else
                    state = 4; /* LOOKING_FOR_DATA */
            }

            if (state == 3 /* LOOKING_FOR_MASK */) {
                if (data.Length - offset < 4)
                    return offset;

                maskKey = CodecUtilities.SliceBytes(data, offset, 4);
                offset += 4;

                state = 4; /* LOOKING_FOR_DATA */
            }

            if (state == 4 /* LOOKING_FOR_DATA */) {
                if (data.Length - offset < payloadLength)
                    return offset;

                payload = CodecUtilities.SliceBytes(data, offset, (int)payloadLength);
                offset += (int)payloadLength;

                // Masked payloads are unmasked in place with the key read in state 3.
                if (isMasked)
                    for (int i = 0; i < payload.Length; i++)
                        payload[i] ^= maskKey[i % 4];

                // A continuation frame is done after its own data even when not final. Only a
                // non-final frame with a nonzero opcode waits for fragments.
                if (isFinal || opcode == 0 /* OPCODE_CONTINUATION */)
                    state = 6; /* DONE */
                else
                    state = 5; /* LOOKING_FOR_NEXT_FRAG */
            }

            if (state == 5 /* LOOKING_FOR_NEXT_FRAG */) {
                WebSocketFrame fragment = null;

                // A new child is started when none exists or the last one is complete, so a partly
                // parsed child resumes on the next call.
                if (fragments.GetCount () <= 0) {
                    fragment = new WebSocketFrame ();
                    fragments.Add (fragment);
                }
                else {
                    fragment =
                        (WebSocketFrame)fragments.GetItem(fragments.GetCount () - 1);

                    if (fragment.IsComplete())
                    {
                        fragment = new WebSocketFrame ();
                        fragments.Add (fragment);
                    }
                }

                offset = fragment.Parse(data, offset);
                // The whole message is done only when a child completes with its final flag. A
                // complete non-final child returns here, and the next call starts another child.
                if (fragment.IsComplete() && fragment.isFinal)
                    state = 6; /* DONE */
                else
                    return offset;
            }

            return offset;
        }

        /*
         * Static functions
         */

        public static string GetCloseStatusText(int statusCode)
        {
            switch (statusCode) {
                case 1000:
                    return "Normal Closure";
                case 1001:
                    return "Going Away";
                case 1002:
                    return "Protocol Error";
                case 1003:
                    return "Unsupported Data";
                case 1005:
                    return "No Status Received";
                case 1006:
                    return "Abnormal Closure";
                case 1007:
                    return "Invalid Frame Payload Data";
                case 1008:
                    return "Policy Violation";
                case 1009:
                    return "Message Too Big";
                case 1010:
                    return "Mandatory Extension Missing";
                case 1011:
                    return "Internal Server Error";
                case 1015:
                    return "TLS Handshake Error";
                // Codes without a text, such as 1004, give an empty string.
                default:
                    return "";
            }
        }

        /// <summary>
        /// The payload is the status as 2 big-endian bytes followed by the UTF-8 reason: 1000 gives
        /// 0x03 0xE8. A fragment size of -1 keeps it in one frame, and the default options make it
        /// final.
        /// </summary>
        public static WebSocketFrame CreateCloseFrame(int mode, int statusCode,
                                    string reason, bool masked) {
            ByteBuffer buffer = new ByteBuffer ();

            byte[] status = new byte[2];

            WriteUInt (statusCode, status, 0, status.Length);

            buffer.Append (status);
            buffer.Append (CodecUtilities.EncodeUtf8Direct (reason));

            return new WebSocketFrame (mode, 8 /* OPCODE_CLOSE */, masked,
                    buffer.ToArray (), 0, buffer.GetLength (), - 1);
        }

        public static void WriteUInt(long value, byte[] target, int offset, int length) {
            CodecUtilities.WriteBigEndian(value, target, offset, length);
        }

        public static long ReadUInt(byte[] data, int offset, int length) {
            return CodecUtilities.ReadBigEndianValue(data, offset, length);
        }

        private static bool IsBitSet(byte value, int bit) {
            // Bit 7 is the high bit, 0x80.
            return (value & (1 << bit)) != 0;
        }

        /// <summary>
        /// True when decoding the region as UTF-8 and encoding it again gives back the same first
        /// length bytes, so bytes that change in that round trip compare unequal.
        /// </summary>
        public static bool VerifyAccept(byte[] data, int offset, int length) {
            byte[] encoded = CodecUtilities.EncodeUtf8Direct(CodecUtilities.DecodeUtf8Segment(data, offset, length));

            return ByteBuffer.RegionEquals(data, offset, encoded, 0, length);
        }

        #endregion
    }
}
