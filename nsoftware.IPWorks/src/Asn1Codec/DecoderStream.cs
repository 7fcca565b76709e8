using Support;
using System;
using System.IO;

namespace Asn1Codec
{
    /// <summary>
    /// Adapts a DecoderBase to the StreamAdapter read interface. Raw bytes flow from
    /// UnderlyingStream through InputBuffer into Buffer, and decoded bytes flow out of Buffer into
    /// the caller's array. Header, footer and integer readers below bypass the decoder and read the
    /// underlying stream directly.
    /// </summary>
    internal class DecoderStream : Support.StreamAdapter, ILengthProvider
    {
        /// <summary>
        /// Set only by Close; once true, Read and Available throw IOException.
        /// </summary>
        protected internal bool Closed;

        /// <summary>
        /// Holds both the pending compressed input and the decoded output; Read pulls from it and
        /// FillBuffer pushes into it.
        /// </summary>
        protected internal DecoderBase Buffer;

        /// <summary>
        /// Staging array for raw reads; its length is the most that one FillBuffer call asks the
        /// underlying stream for.
        /// </summary>
        protected internal byte[] InputBuffer;

        /// <summary>
        /// Result of the last underlying Read, kept as returned, so it can be negative at the end
        /// of the stream.
        /// </summary>
        protected internal int BytesRead;

        /// <summary>
        /// Reused by ReadByte so a single-byte read does not allocate an array.
        /// </summary>
        private byte[] singleByte = new byte[1];

        /// <summary>
        /// Running total that FillBuffer increases by each underlying read result, and that the
        /// direct readers increase by one per byte; GetPosition returns it.
        /// </summary>
        protected internal long BytesConsumed = 0;

        /// <summary>
        /// Created only when verifyCrc is true; Read writes every decoded chunk into it, and Close
        /// compares against it.
        /// </summary>
        protected internal IBufferedStream Checksum;

        /// <summary>
        /// Zero turns off the comparison in Close.
        /// </summary>
        internal int ExpectedCrc;

        /// <summary>
        /// Close closes UnderlyingStream only while this is true.
        /// </summary>
        protected internal bool CloseUnderlying = false;

        protected internal Support.StreamAdapter UnderlyingStream;

        /// <summary>
        /// When true, Read returns 0 after a refill that yields nothing, instead of looping for
        /// more input.
        /// </summary>
        private bool allowEmptyRead = false;

        /// <summary>
        /// Once set, FillBuffer returns 0 on an empty or end-of-stream read without passing
        /// anything to the decoder.
        /// </summary>
        private bool endOfInput = false;

        public void SetCloseUnderlying(bool value)
        {
            CloseUnderlying = value;
        }

        /// <summary>
        /// Uses a plain DecoderBase with a 4096-byte read chunk and no checksum.
        /// </summary>
        public DecoderStream(Support.StreamAdapter stream) : base()
        {
            UnderlyingStream = stream;
            Buffer = new DecoderBase();
            BytesRead = 0;
            InputBuffer = new byte[4096];
            Closed = false;
        }

        /// <summary>
        /// The caller picks the decoder and the read chunk size; with Checksum left null the check
        /// in Close never runs.
        /// </summary>
        public DecoderStream(Support.StreamAdapter stream, DecoderBase decoder, int bufferSize) : base()
        {
            UnderlyingStream = stream;
            Buffer = decoder;
            BytesRead = 0;
            InputBuffer = new byte[bufferSize];
            ExpectedCrc = 0;
            Closed = false;
        }

        /// <summary>
        /// With verifyCrc false, Checksum stays null and ExpectedCrc keeps its default of zero, so
        /// expectedCrc has no effect.
        /// </summary>
        public DecoderStream(Support.StreamAdapter stream, DecoderBase decoder, int bufferSize, int expectedCrc, bool verifyCrc) : base()
        {
            UnderlyingStream = stream;
            Buffer = decoder;
            BytesRead = 0;
            InputBuffer = new byte[bufferSize];
            if (verifyCrc)
            {
                Checksum = new ByteBuffer2();
                ExpectedCrc = expectedCrc;
            }

            Closed = false;
        }

        public bool IsClosed()
        {
            return Closed;
        }

        /// <summary>
        /// Reports only whether more output may come: 0 once the decoder is finished, otherwise 1,
        /// never an actual byte count.
        /// </summary>
        public override int Available()
        {
            if (Closed)
            {
                throw new IOException("Input stream was already closed.");
            }

            if (Buffer.IsFinished())
            {
                return 0;
            }

            return 1;
        }

        /// <summary>
        /// A second call returns at once. The checksum test comes first, so a mismatch throws
        /// before Closed is set and before the underlying stream is closed; a later Close repeats
        /// the test. OnEndOfStream runs only if the decoder has finished.
        /// </summary>
        public override void Close()
        {
            if (Closed)
            {
                return;
            }

            // Runs only when a non-zero expected value was given and verifyCrc created the
            // checksum buffer; the expected value is compared as unsigned with what that buffer
            // reports.
            if (ExpectedCrc != 0 && Checksum != null && (uint)ExpectedCrc != Checksum.GetLength())
            {
                throw new MailException(127, "The CRC checksum is incorrect.");
            }

            if (Buffer.IsFinished())
            {
                OnEndOfStream();
            }

            if (CloseUnderlying)
            {
                UnderlyingStream.Close();
            }

            Closed = true;
        }

        public void SetEndOfInput(bool value)
        {
            endOfInput = true;
        }

        /// <summary>
        /// Reads one chunk of up to InputBuffer.Length bytes. A negative result (end of the
        /// underlying stream) switches the decoder into its resume state, which PpmdDecoder maps to
        /// StateResume; any other result, zero included, is handed to the decoder as new input. The
        /// raw count is returned to Read.
        /// </summary>
        protected internal int FillBuffer()
        {
            BytesRead = UnderlyingStream.Read(InputBuffer, 0, InputBuffer.Length);
            BytesConsumed += BytesRead;
            // Checked before the decoder is touched, so after end of input an empty read neither
            // resumes nor feeds the decoder.
            if (endOfInput && BytesRead <= 0)
            {
                return 0;
            }

            if (BytesRead < 0)
            {
                Buffer.SetResumeState();
            }
            else
            {
                if (BytesRead > -1)
                {
                    Buffer.SetInput(InputBuffer, 0, BytesRead);
                }
            }

            return BytesRead;
        }

        /// <summary>
        /// Masks with 255 so a byte value of 0xFF returns 255 and cannot be confused with the -1
        /// end marker.
        /// </summary>
        public override int ReadByte()
        {
            if (Read(singleByte, 0, 1) > 0)
            {
                return singleByte[0] & 255;
            }

            return -1;
        }

        /// <summary>
        /// Loops until it can return something: decoded bytes first, -1 once the decoder is
        /// finished, otherwise a refill from the underlying stream followed by another try. End of
        /// data is signalled by -1, not 0; 0 comes back only through the allowEmptyRead path.
        /// </summary>
        public override int Read(byte[] buffer, int offset, int count)
        {
            if (Closed)
            {
                throw new IOException("Input stream was already closed.");
            }

            // Rejects ranges that run past the end of the array; for example offset 10 with count
            // 10 on a 16-byte buffer gives 20 > 16 and throws.
            if (offset < 0 || offset + count > buffer.Length)
            {
                throw new Exception("Array index out of bounds.");
            }

            int read;
            while (true)
            {
                read = Buffer.ReadOutput(buffer, offset, count);
                // Every call feeds the checksum, including zero-length results, so it sees the
                // decoded bytes in the order they are returned.
                if (Checksum != null)
                {
                    Checksum.Write(buffer, offset, read);
                }

                if (read > 0)
                {
                    return read;
                }

                if (Buffer.IsFinished())
                {
                    return -1;
                }

                // No output, not finished and no need for input means the decoder cannot make
                // progress; the loop exits to the internal-error throw rather than spinning.
                if (!Buffer.NeedsInput())
                {
                    break;
                }

                try
                {
                    // Without allowEmptyRead an empty refill just repeats the loop, so the call
                    // waits until the underlying stream delivers data or ends.
                    if (FillBuffer() == 0 && allowEmptyRead)
                    {
                        return 0;
                    }
                }
                 catch (MailException ex)
                {
                    if (read > 0)
                    {
                        return read;
                    }

                    throw ex;
                }
            }

            // Reached only through the break above, when the decoder is stuck.
            throw new MailException(199, "Internal error.");
        }

        /// <summary>
        /// Reads and discards in pieces of at most 1000 bytes and returns how many were skipped.
        /// For example, count 2500 reads 1000, 1000 and 500 and returns 2500; if the stream ends
        /// after 1200 bytes, Read returns -1 and the result is 1200.
        /// </summary>
        public override long Skip(long count)
        {
            byte[] scratch = new byte[1000];
            int read = 0;
            long requested = count;
            while ((read = Read(scratch, 0, (int)(count > 1000 ? 1000 : count))) > 0)
            {
                count -= read;

                if (count == 0)
                {
                    return requested;
                }
            }

            return requested - count;
        }

        /// <summary>
        /// Counts raw bytes taken from the underlying stream, not decoded bytes handed to callers.
        /// </summary>
        public long GetPosition()
        {
            return BytesConsumed;
        }

        public void SetAllowEmptyRead(bool value)
        {
            allowEmptyRead = value;
        }

        /// <summary>
        /// Takes four raw bytes straight from the underlying stream, so they never pass through the
        /// decoder or InputBuffer. The counter goes up before the end-of-stream test, so a failed
        /// read is still counted.
        /// </summary>
        protected internal int ReadLittleEndianInt32()
        {
            byte[] bytes = new byte[4];
            for (int index = 0; index < 4; index ++)
            {
                int value = UnderlyingStream.ReadByte();
                BytesConsumed ++;
                if (value == -1)
                {
                    throw new IOException("Could not read from underlying input stream.");
                }

                bytes[index] = (byte)value;
            }

            return ConvertLittleEndian(bytes, 0, 4);
        }

        /// <summary>
        /// Walks from the last byte to the first, shifting the result left by 8 each time, so
        /// data[offset] ends up lowest. For example bytes 01 02 03 04 give 0x04030201. For a length
        /// above 4, only the first four bytes survive in the int.
        /// </summary>
        protected internal int ConvertLittleEndian(byte[] data, int offset, int length)
        {
            int result = 0;
            for (int index = length - 1; index >= 0; index--)
            {
                result = (result << 8) + (data[offset + index] & 255);
            }

            return result;
        }

        /// <summary>
        /// Hook that Close calls once the decoder has finished; subclasses override it to act at
        /// the end of the data.
        /// </summary>
        protected internal virtual void OnEndOfStream()
        {
            return;
        }

        /// <summary>
        /// Consumes one raw byte and discards its value; only the end of the stream counts as an
        /// error.
        /// </summary>
        protected internal void ReadHeaderMarker()
        {
            if (UnderlyingStream.ReadByte() == -1)
            {
                throw new MailException(102, "The header is invalid.");
            }

            BytesConsumed++;
        }

        /// <summary>
        /// Builds a footer of the given length from two sources: first the bytes the decoder
        /// already holds but has not consumed, since FillBuffer reads whole chunks and can pull
        /// footer bytes into the decoder, then the rest read one at a time from the underlying
        /// stream. For example, length 8 with 3 leftover bytes reads 5 more. Both a short stream
        /// and an IOException become error 127.
        /// </summary>
        protected internal byte[] ReadFooter(int length)
        {
            byte[] footer = new byte[length];
            byte[] remaining = Buffer.TakeRemainingInput(length);
            ArrayUtil.Copy(remaining, 0, footer, 0, remaining.Length);
            if (remaining.Length < length)
            {
                try
                {
                    for (int index = remaining.Length; index < length; index++)
                    {
                        int value = UnderlyingStream.ReadByte();
                        BytesConsumed ++;
                        if (value == -1)
                        {
                            throw new MailException(127, "The footer is truncated or absent.");
                        }

                        footer[index] = (byte)value;
                    }
                }
                 catch (IOException)
                {
                    throw new MailException(127, "The footer is truncated or absent.");
                }
            }

            return footer;
        }
    }

    /// <summary>
    /// Ties a Bzip2Decoder to this stream through AttachStream, and lets the caller load the first
    /// chunk before any Read.
    /// </summary>
    internal class PrimedDecoderStream : DecoderStream
    {
        public PrimedDecoderStream(Support.StreamAdapter stream, Bzip2Decoder decoder, int bufferSize, int expectedCrc, bool verifyCrc) : base(stream, decoder, bufferSize, expectedCrc, verifyCrc)
        {
            decoder.AttachStream(this);
        }

        /// <summary>
        /// An IOException while priming is swallowed; the stream is simply left unprimed, and the
        /// first Read refills as usual.
        /// </summary>
        public void PrimeBuffer()
        {
            try
            {
                FillBuffer();
            }
            catch (IOException)
            {
            }
        }
    }

    /// <summary>
    /// Circular byte history. writePos is the next slot to write and filled counts bytes written
    /// but not yet taken by CopyOut, so the oldest pending byte sits at writePos - filled, wrapped.
    /// </summary>
    internal class SlidingWindow
    {
        private int windowSize;

        private int windowMask;

        private byte[] window;

        private int filled;

        private int writePos;

        /// <summary>
        /// The size must be a power of two because every position wraps by masking with size - 1;
        /// for example size 32768 gives the mask 0x7FFF.
        /// </summary>
        public SlidingWindow(int size)
        {
            windowSize = size;
            windowMask = size - 1;
            window = new byte[size];
        }

        /// <summary>
        /// Appends one byte and wraps writePos back to 0 after the last slot.
        /// </summary>
        public void PutByte(int value)
        {
            filled++;
            window[writePos++] = (byte)value;
            writePos &= windowMask;
        }

        /// <summary>
        /// Copies one byte at a time with both indices wrapping, which handles copies that cross
        /// the end of the array; byte-by-byte copying also lets an overlapping source repeat bytes
        /// written earlier in the same copy.
        /// </summary>
        private void CopyWrapped(int source, int length, int distance)
        {
            for (var index = 0; index < length; index++)
            {
                window[writePos++] = window[source++];
                writePos &= windowMask;
                source &= windowMask;
            }
        }

        /// <summary>
        /// Appends length bytes starting distance bytes back; the subtraction binds before the
        /// mask, so the source wraps correctly. If either the source or the destination would run
        /// past the end of the array, the wrapping copy is used.
        /// </summary>
        public void CopyMatch(int length, int distance)
        {
            filled += length;
            int source = writePos - distance & windowMask;
            int limit = windowSize - length;
            if (source > limit || writePos >= limit)
            {
                CopyWrapped(source, length, distance);
                return;
            }

            // With length no greater than distance the source and destination ranges do not
            // overlap, so one block copy is enough.
            if (length <= distance)
            {
                ArrayUtil.Copy(window, source, window, writePos, length);
                writePos += length;
                return;
            }

            // Overlapping copy: going forward byte by byte re-reads bytes just written, so
            // distance 1 with length 4 repeats the previous byte four times. writePos cannot reach
            // windowSize here because the check above required writePos < windowSize - length.
            for (var index = 0; index < length; index++)
            {
                window[writePos++] = window[source + index];
            }
        }

        /// <summary>
        /// Copies stored bytes from the input, limited both by free space and by bytes the input
        /// has. A copy that crosses the array end is split, and the second part is tried only if
        /// the first part was copied in full. For example, size 16, writePos 12 and count 6 copy 4
        /// bytes at 12 and 2 at 0, leaving writePos at 18 &amp; 15 = 2.
        /// </summary>
        public int ReadFrom(BitInput input, int count)
        {
            if (windowSize - filled < count)
            {
                count = windowSize - filled;
            }

            if (input.GetAvailableBytes() < count)
            {
                count = input.GetAvailableBytes();
            }

            int copied;
            int tail = windowSize - writePos;
            if (count > tail)
            {
                copied = input.CopyBytes(window, writePos, tail);
                if (copied == tail)
                {
                    copied += input.CopyBytes(window, 0, count - tail);
                }
            }
            else
            {
                copied = input.CopyBytes(window, writePos, count);
            }

            writePos = writePos + copied & windowMask;
            filled += copied;
            return copied;
        }

        public int GetFreeSpace()
        {
            return windowSize - filled;
        }

        public int GetFilledBytes()
        {
            return filled;
        }

        /// <summary>
        /// Hands out the oldest pending bytes in order. start is one past the last byte to copy; if
        /// the range begins before index 0, the part at the array end is copied first and then the
        /// part from 0. For example, size 8, writePos 2, filled 5 and count 5 give start 2 and
        /// wrapped 3, so slots 5 to 7 are copied, then slots 0 and 1.
        /// </summary>
        public int CopyOut(byte[] output, int offset, int count)
        {
            int start = writePos;
            if (count > filled)
            {
                count = filled;
            }
            else
            {
                start = writePos - filled + count & windowMask;
            }

            int copied = count;
            int wrapped = count - start;
            if (wrapped > 0)
            {
                ArrayUtil.Copy(window, windowSize - wrapped, output, offset, wrapped);
                offset += wrapped;
                count = start;
            }

            ArrayUtil.Copy(window, start - count, output, offset, count);
            filled -= copied;
            // A negative fill level means the bookkeeping is broken, so this throws instead of
            // returning bad data.
            if (filled < 0)
            {
                throw new MailException(199, "window not filled");
            }

            return copied;
        }
    }

    /// <summary>
    /// Decodes a PPMd stream as a state machine over State. The header is read once and the model
    /// allocated, decoding continues across calls, and state 7 is terminal: every later call
    /// returns false.
    /// </summary>
    internal class PpmdDecoder : DecoderBase
    {
        protected internal const int StateInitial = 0;

        protected internal const int StateDecoding = 1;

        protected internal const int StateSuspended = 2;

        protected internal const int MaxModelOrder = 16;

        protected internal const int MinAllocationSize = 1;

        protected internal const int MaxAllocationSize = 256;

        /// <summary>
        /// Set by SetResumeState when the underlying stream reports its end, so the next call runs
        /// one last decode pass.
        /// </summary>
        protected internal const int StateResume = 14;

        private long memoryLimit;

        private PpmdModel model;

        public PpmdDecoder(long memoryLimit) : base()
        {
            this.memoryLimit = memoryLimit;
        }

        /// <summary>
        /// Returns true only on the call that completes the data, either through a decode result of
        /// 1 or through the resume pass. An out-of-input error (code 130) becomes false so the
        /// caller can supply more bytes and call again; any other non-mail exception becomes error
        /// 101.
        /// </summary>
        protected internal override bool DecodeBlock()
        {
            try
            {
                switch (State)
                {
                    case StateInitial:
                        // Reads 16 header bits; MaxModelOrder also serves as the bit count. If the
                        // bits are missing, the 130 error is caught below and State stays at
                        // StateInitial, so the header is read again on the next call.
                        int header = Input.ReadBits(MaxModelOrder);
                        if (header == -1)
                        {
                            throw new MailException(130, "Out of input.");
                        }

                        // The low 4 bits give order - 1 and the next 8 bits give allocation size -
                        // 1; for example header 0x0235 gives order 6 and allocation size 36. The
                        // top 4 bits are not used.
                        int order = (header & 15) + 1;
                        int allocationSize = (header >> 4 & 255) + 1;
                        // A low nibble of 0 gives order 1, which is rejected.
                        if (order < 2 || order > MaxModelOrder)
                        {
                            throw new MailException(101, "Bad model order.");
                        }

                        if (allocationSize < MinAllocationSize || allocationSize > MaxAllocationSize)
                        {
                            throw new MailException(101, "Bad allocation size.");
                        }

                        model = new PpmdModel(order, allocationSize);
                        // The model receives the memory limit minus 2 bytes; if allocation fails,
                        // error 153 is thrown.
                        if (!model.Allocate(memoryLimit - 2L))
                        {
                            throw new MailException(153, "Memory allocation for PPMd failed!");
                        }

                        State = StateDecoding;
                        // Leaves the switch so the same call goes on to decode right after the
                        // header.
                        break;
                    case StateDecoding:
                        break;
                    case StateResume:
                        // Restarts the model and decodes once more from whatever input remains,
                        // then marks the data complete.
                        model.Restart(StateInitial);
                        model.Decode(Input, Output);
                        State = 7;
                        return true;
                    case 7:
                        return false;
                    default:
                        throw new MailException(199, "End of case statement!");
                }

                switch (model.Decode(Input, Output))
                {
                    case 2:
                        return false;
                    case StateInitial:
                        return false;
                    case 1:
                        State = 7;
                        return true;
                    default:
                        return false;
                }
            }
             catch (MailException ex)
            {
                if (ex.ErrorCode() == 130)
                {
                    return false;
                }

                throw ex;
            }
             catch (Exception)
            {
                throw new MailException(101, "Error decoding compressed data.");
            }
        }

        public override void SetResumeState()
        {
            State = StateResume;
        }
    }

    /// <summary>
    /// Holds one int, given directly or parsed from text.
    /// </summary>
    internal class IntegerValue
    {
        internal int Value;

        public IntegerValue(int value)
        {
            Value = value;
        }

        public IntegerValue(string text)
        {
            Value = ParseInt(text);
        }

        public int GetValue()
        {
            return Value;
        }

        /// <summary>
        /// int.Parse throws on null, non-numeric or out-of-range text, so the string constructor
        /// can throw.
        /// </summary>
        public static int ParseInt(string text)
        {
            return int.Parse(text);
        }
    }

    /// <summary>
    /// LZ77 compressor for deflate blocks. outputBuffer holds the loaded input, primaryIndex is the
    /// next position to encode and secondaryIndex is the end of the loaded data. HashHead and
    /// HashChain form linked lists of earlier positions whose next three bytes hash alike, and
    /// matches go to Encoder, which decides when a block is full.
    /// </summary>
    internal class LzCompressor : EncoderBase
    {
        internal DeflateEncoder Encoder;

        internal int MaxMatchLength;

        /// <summary>
        /// Indexed by 14-bit hash; holds the newest position with that hash, stored as short and
        /// read back masked with SixteenBitMask.
        /// </summary>
        internal short[] HashHead;

        /// <summary>
        /// Indexed by position; holds the previous position with the same hash, so following it
        /// walks from newer to older candidates.
        /// </summary>
        internal short[] HashChain;

        /// <summary>
        /// Output of FindLongestMatch, together with BestMatchPosition; callers reset it to 0
        /// before a fresh search.
        /// </summary>
        internal int BestMatchLength;

        internal int BestMatchPosition;

        /// <summary>
        /// Chain-walk budgets for levels 1 to 6, filled in by the constructor.
        /// </summary>
        private int[] chainLengths = new int[6];

        /// <summary>
        /// How many chain candidates one search may examine; 80 is the level-4 budget.
        /// </summary>
        internal int MaxChainLength = 80;

        /// <summary>
        /// Clamps the level to 1..6 and picks its chain budget; for example level 3 gives 45, and
        /// level 0 or 9 are treated as 1 or 6.
        /// </summary>
        public void SetCompressionLevel(int level)
        {
            if (level < 1)
            {
                level = 1;
            }

            if (level > 6)
            {
                level = 6;
            }

            MaxChainLength = chainLengths[level - 1];
        }

        /// <summary>
        /// Mixes three bytes into 14 bits, 0 to 16383, matching HashSize. For example 'a', 'b', 'c'
        /// (97, 98, 99) give 6208 ^ 784 ^ 99 = 6963.
        /// </summary>
        private int Hash(int first, int second, int third)
        {
            return (first << 6 ^ second << 3 ^ third) & 16383;
        }

        /// <summary>
        /// Pushes position onto the front of its hash list: the old head becomes this position's
        /// chain link.
        /// </summary>
        private void InsertHash(int first, int second, int third, int position)
        {
            var hash = (first << 6 ^ second << 3 ^ third) & 16383;
            var previous = HashHead[hash];
            HashHead[hash] = (short)position;
            HashChain[position] = previous;
        }

        /// <summary>
        /// Rebases stored positions after the buffer slides down by shift. Positions older than
        /// shift no longer exist and become empty, and chain entries move from index to index -
        /// shift. It must run before primaryIndex is reduced, since it still uses the old
        /// primaryIndex as the upper bound.
        /// </summary>
        private void ShiftHashTables(int shift)
        {
            for (int index = 0; index < HashSize; index++)
            {
                // After masking, a value equal to SixteenBitMask marks an empty slot.
                int position = HashHead[index] & SixteenBitMask;
                if (position != SixteenBitMask)
                {
                    if (position < shift)
                    {
                        HashHead[index] = EmptySentinel;
                    }
                    else
                    {
                        HashHead[index] -= (short)shift;
                    }
                }
            }

            for (int index = shift; index < primaryIndex; index++)
            {
                int position = HashChain[index] & SixteenBitMask;
                if (position == SixteenBitMask || position < shift)
                {
                    HashChain[index - shift] = EmptySentinel;
                }
                else
                {
                    HashChain[index - shift] = (short)(position - shift);
                }
            }
        }

        /// <summary>
        /// Sets the level budgets, the encoder and the bit buffer, and sizes both the history
        /// buffer and HashChain at SixteenBitMask entries, so every position in the buffer has a
        /// chain slot.
        /// </summary>
        public LzCompressor() : base()
        {
            chainLengths[0] = 6;
            chainLengths[1] = 20;
            chainLengths[2] = 45;
            chainLengths[3] = 80;
            chainLengths[4] = 200;
            chainLengths[5] = ProcessChunkLimit;
            Encoder = new DeflateEncoder();
            bitWriter = new BitOutputBuffer();
            mode = 0;
            totalBytes = 0L;
            outputBuffer = new byte[SixteenBitMask];
            primaryIndex = 0;
            secondaryIndex = 0;
            HashHead = new short[HashSize];
            for (int index = 0; index < HashSize; index++)
            {
                HashHead[index] = EmptySentinel;
            }

            HashChain = new short[SixteenBitMask];
            for (int index = 0; index < SixteenBitMask; index++)
            {
                HashChain[index] = EmptySentinel;
            }

            ResetEncoder();
        }

        /// <summary>
        /// Clears every hash list as well as the base and block state, so no match can point into
        /// data from before the reset.
        /// </summary>
        public override void ResetEncoder()
        {
            base.ResetEncoder();
            Encoder.Reset();
            for (int index = 0; index < HashSize; index++)
            {
                HashHead[index] = EmptySentinel;
            }

            for (int index = 0; index < SixteenBitMask; index++)
            {
                HashChain[index] = EmptySentinel;
            }
        }

        /// <summary>
        /// Walks the hash chain from the newest candidate, stopping at an empty link, at a
        /// candidate more than 32768 bytes behind the current position, or when the budget runs
        /// out. current is primaryIndex + lookahead, so lookahead 1 searches for a match that
        /// starts one byte later.
        /// </summary>
        private void FindLongestMatch(int hash, int lookahead)
        {
            int chainRemaining = MaxChainLength;
            var candidate = HashHead[hash] & SixteenBitMask;
            int current = primaryIndex + lookahead;
            while (candidate != SixteenBitMask && candidate >= current - 32768 && chainRemaining-- > 0)
            {
                // Quick reject: a candidate can only beat the best so far if it also matches at
                // offset BestMatchLength, so that single byte is checked before the full
                // comparison.
                if (outputBuffer[candidate + BestMatchLength] == outputBuffer[current + BestMatchLength])
                {
                    int length = 0;
                    for (; length < MaxMatchLength && outputBuffer[candidate + length] == outputBuffer[current + length]; length++)
                    {
                    }

                    if (length > BestMatchLength)
                    {
                        BestMatchLength = length;
                        BestMatchPosition = candidate;
                        if (length == MaxMatchLength)
                        {
                            break;
                        }
                    }
                }

                // The budget is reduced again here; on reaching zero, the chain link of this
                // candidate is set to empty and the walk ends.
                if ((chainRemaining = chainRemaining - 1) == 0)
                {
                    HashChain[candidate] = EmptySentinel;
                    break;
                }

                candidate = HashChain[candidate] & SixteenBitMask;
            }
        }

        /// <summary>
        /// Encodes from primaryIndex with one step of lazy matching. It returns true when the
        /// encoder reports a full block or after the final flush, and false when partial is true
        /// and the loop runs out of lookahead.
        /// </summary>
        private bool CompressBlock(bool partial)
        {
            int hash;
            int previous;
            bool blockFull = false;
            int hashIndex;
            // Stops EndMarker + 2 bytes short of the loaded end, keeping room for the three- and
            // four-byte lookahead reads below.
            int limit = secondaryIndex - EndMarker - 2;
            MaxMatchLength = 258;
            while (primaryIndex < limit)
            {
                hashIndex = Hash(outputBuffer[primaryIndex], outputBuffer[primaryIndex + 1], outputBuffer[primaryIndex + 2]);
                BestMatchLength = 0;
                if (HashHead[hashIndex] != EmptySentinel)
                {
                    FindLongestMatch(hashIndex, 0);
                }

                // Matches shorter than 3 bytes are emitted as literals.
                if (BestMatchLength > 2)
                {
                    int currentLength = BestMatchLength;
                    // Lazy step: BestMatchLength is not reset, so the search one byte ahead
                    // replaces the result only if it finds something longer. For example, a 4-byte
                    // match at 100 and a 7-byte match at 101 from position 80 emit byte 100 as a
                    // literal, then a match of length 7 at distance 21.
                    hashIndex = Hash(outputBuffer[primaryIndex + 1], outputBuffer[primaryIndex + 2], outputBuffer[primaryIndex + 3]);
                    if (HashHead[hashIndex] != EmptySentinel)
                    {
                        FindLongestMatch(hashIndex, 1);
                        if (currentLength < BestMatchLength)
                        {
                            InsertHash(outputBuffer[primaryIndex], outputBuffer[primaryIndex + 1], outputBuffer[primaryIndex + 2], primaryIndex);
                            blockFull = Encoder.AddLiteral(outputBuffer[primaryIndex++] & 255);
                            if (blockFull)
                            {
                                return true;
                            }
                        }
                    }

                    InsertHash(outputBuffer[primaryIndex], outputBuffer[primaryIndex + 1], outputBuffer[primaryIndex + 2], primaryIndex);
                    // The distance is the gap from the current position back to the match start.
                    blockFull = Encoder.AddMatch(BestMatchLength, primaryIndex - BestMatchPosition);
                    int matchEnd = primaryIndex + BestMatchLength;
                    primaryIndex++;
                    if (blockFull)
                    {
                        // When the block fills, the cursor jumps past the match without adding the
                        // covered positions to the hash lists.
                        primaryIndex = matchEnd;
                        return true;
                    }

                    // Adds every position inside the match to the hash lists so later searches can
                    // find them.
                    while (primaryIndex < matchEnd)
                    {
                        hash = (outputBuffer[primaryIndex] << 6 ^ outputBuffer[primaryIndex + 1] << 3 ^ outputBuffer[primaryIndex + 2]) & 16383;
                        previous = HashHead[hash];
                        HashHead[hash] = (short)primaryIndex;
                        HashChain[primaryIndex] = (short)previous;
                        primaryIndex++;
                    }
                }
                else
                {
                    hash = (outputBuffer[primaryIndex] << 6 ^ outputBuffer[primaryIndex + 1] << 3 ^ outputBuffer[primaryIndex + 2]) & 16383;
                    previous = HashHead[hash];
                    HashHead[hash] = (short)primaryIndex;
                    HashChain[primaryIndex] = (short)previous;
                    blockFull = Encoder.AddLiteral(outputBuffer[primaryIndex++] & 255);
                }

                if (blockFull)
                {
                    return true;
                }
            }

            if (partial)
            {
                return false;
            }

            FlushRemaining();
            return true;
        }

        /// <summary>
        /// Encodes the tail with no lookahead reserve. The match length is capped at the bytes
        /// left, positions are hashed only while three bytes remain, and the last two bytes always
        /// go out as literals. A full block stops the flush early, leaving the rest for the next
        /// call.
        /// </summary>
        private void FlushRemaining()
        {
            bool blockFull = true;
            while (primaryIndex < secondaryIndex - 2)
            {
                int hash = Hash(outputBuffer[primaryIndex], outputBuffer[primaryIndex + 1], outputBuffer[primaryIndex + 2]);
                BestMatchLength = 0;
                if (HashHead[hash] != EmptySentinel)
                {
                    MaxMatchLength = secondaryIndex - primaryIndex < 258 ? secondaryIndex - primaryIndex : 258;
                    FindLongestMatch(hash, 0);
                }

                InsertHash(outputBuffer[primaryIndex], outputBuffer[primaryIndex + 1], outputBuffer[primaryIndex + 2], primaryIndex);
                if (BestMatchLength >= 3)
                {
                    blockFull = Encoder.AddMatch(BestMatchLength, primaryIndex - BestMatchPosition);
                    int matchEnd = primaryIndex + BestMatchLength;
                    primaryIndex++;
                    while (primaryIndex < matchEnd)
                    {
                        if (primaryIndex < secondaryIndex - 2)
                        {
                            InsertHash(outputBuffer[primaryIndex], outputBuffer[primaryIndex + 1], outputBuffer[primaryIndex + 2], primaryIndex);
                        }

                        primaryIndex++;
                    }
                }
                else
                {
                    blockFull = Encoder.AddLiteral(outputBuffer[primaryIndex++] & 255);
                }

                if (blockFull)
                {
                    return;
                }
            }

            while (primaryIndex < secondaryIndex)
            {
                blockFull = Encoder.AddLiteral(outputBuffer[primaryIndex++] & 255);
                if (blockFull)
                {
                    return;
                }
            }
        }

        /// <summary>
        /// When the new input will not fit, slides the buffer so that primaryIndex - 32768 becomes
        /// index 0, keeping 32768 bytes of history, the farthest distance FindLongestMatch accepts.
        /// For example, with primaryIndex 40000 the shift is 7232 and primaryIndex becomes 32768.
        /// It then copies as much input as fits.
        /// </summary>
        private void FillWindow()
        {
            int count;
            if (secondaryIndex + inputEnd - inputPos >= SixteenBitMask)
            {
                int shift = primaryIndex - 32768;
                ArrayUtil.Copy(outputBuffer, shift, outputBuffer, 0, secondaryIndex - shift);
                ShiftHashTables(shift);
                primaryIndex -= shift;
                secondaryIndex -= shift;
            }

            count = System.Math.Min(SixteenBitMask - secondaryIndex, inputEnd - inputPos);
            ArrayUtil.Copy(inputData, inputPos, outputBuffer, secondaryIndex, count);
            secondaryIndex += count;
            inputPos += count;
        }

        /// <summary>
        /// Produces at most one block's output per call. Pending bits are drained first, then the
        /// window is topped up, and a block is written once the lookahead allows and the encoder
        /// reports it full. In mode 1 or 3 everything left is compressed: leftover data gives a
        /// non-final block and another pass, otherwise the last block is written with true only in
        /// mode 1.
        /// </summary>
        public override int Encode(byte[] output, int offset, int count)
        {
            if (!bitWriter.IsEmpty())
            {
                return DrainOutput(output, offset, count);
            }

            if (inputPos < inputEnd)
            {
                FillWindow();
            }

            if (primaryIndex + EndMarker <= secondaryIndex && CompressBlock(true))
            {
                Encoder.WriteBlock(bitWriter, false);
                Encoder.Reset();
                return DrainOutput(output, offset, count);
            }

            if (mode == 1 || mode == 3)
            {
                CompressBlock(false);
                if (primaryIndex != secondaryIndex)
                {
                    Encoder.WriteBlock(bitWriter, false);
                    Encoder.Reset();
                    return DrainOutput(output, offset, count);
                }

                Encoder.WriteBlock(bitWriter, mode == 1);
                Encoder.Reset();
                if (mode == 1)
                {
                    // In mode 1, the output is padded to a byte boundary after the last block.
                    bitWriter.AlignToByte();
                }

                // Mode 1 moves to 2, where further calls only drain output; mode 3 returns to 0.
                mode = mode == 1 ? 2 : 0;
                return DrainOutput(output, offset, count);
            }

            if (mode == 2)
            {
                return DrainOutput(output, offset, count);
            }

            return 0;
        }

        /// <summary>
        /// Size of HashHead, one slot per 14-bit hash value.
        /// </summary>
        public static int HashSize = 16384;
    }

    /// <summary>
    /// Huffman tree node: a leaf carries a symbol and its frequency, while an internal node has
    /// Symbol -1 and the sum of its children's frequencies.
    /// </summary>
    internal class HuffmanNode
    {
        public int Frequency;

        public int Symbol;

        public HuffmanNode Left;

        public HuffmanNode Right;

        public HuffmanNode(int frequency, int symbol)
        {
            Frequency = frequency;
            Symbol = symbol;
            Left = null;
            Right = null;
        }

        public HuffmanNode(HuffmanNode left, HuffmanNode right)
        {
            Left = left;
            Right = right;
            Frequency = left.Frequency + right.Frequency;
            Symbol = -1;
        }

        /// <summary>
        /// Records each leaf's depth as its code length. A node with no Left child is a leaf, since
        /// internal nodes always get both children. Depths can exceed the allowed maximum;
        /// LimitLengths corrects that afterwards.
        /// </summary>
        public void AssignDepths(byte[] depths, int depth)
        {
            if (Left == null)
            {
                depths[Symbol] = (byte)depth;
                return;
            }

            Left.AssignDepths(depths, depth + 1);
            Right.AssignDepths(depths, depth + 1);
        }
    }

    /// <summary>
    /// Binary min-heap on Frequency stored in an array, with the children of slot i at 2i+1 and
    /// 2i+2. Equal frequencies come out in no fixed order.
    /// </summary>
    internal class NodeHeap
    {
        internal HuffmanNode[] Nodes;

        public int Count;

        /// <summary>
        /// Frequency used for missing children; it is larger than any short frequency, so a missing
        /// child is never chosen.
        /// </summary>
        public static int Sentinel = 50000000;

        private void SiftDown(int index)
        {
            int leftFrequency = 2 * index + 1 < Count ? Nodes[2 * index + 1].Frequency : Sentinel;
            int rightFrequency = 2 * index + 2 < Count ? Nodes[2 * index + 2].Frequency : Sentinel;
            int smallest = index;
            if (leftFrequency < Nodes[index].Frequency)
            {
                smallest = 2 * index + 1;
            }

            if (rightFrequency < Nodes[smallest].Frequency)
            {
                smallest = 2 * index + 2;
            }

            if (smallest != index)
            {
                HuffmanNode swap = Nodes[index];
                Nodes[index] = Nodes[smallest];
                Nodes[smallest] = swap;
                SiftDown(smallest);
            }
        }

        /// <summary>
        /// Makes a leaf for every symbol with a non-zero frequency, then heapifies bottom-up from
        /// the last parent. Fewer than two leaves throws error 132, which callers treat as the
        /// trivial-code case.
        /// </summary>
        public NodeHeap(short[] frequencies, int capacity)
        {
            Nodes = new HuffmanNode[capacity];
            Count = 0;
            for (int symbol = 0; symbol < frequencies.Length; symbol++)
            {
                if (frequencies[symbol] != 0)
                {
                    Nodes[Count++] = new HuffmanNode(frequencies[symbol], symbol);
                }
            }

            if (Count < 2)
            {
                throw new MailException(132, "Trivial heap exception.");
            }

            for (int index = Count / 2 - 1; index >= 0; index--)
            {
                SiftDown(index);
            }
        }

        /// <summary>
        /// Moves the last node to the root and sifts it down to restore heap order.
        /// </summary>
        public HuffmanNode ExtractMin()
        {
            if (Count < 1)
            {
                throw new MailException(199, "extract attempted of empty heap");
            }

            HuffmanNode min = Nodes[0];
            Nodes[0] = Nodes[Count - 1];
            Count--;
            SiftDown(0);
            return min;
        }

        /// <summary>
        /// Sifts up by shifting larger parents down into the gap and then placing the node once,
        /// avoiding repeated swaps.
        /// </summary>
        public void Insert(HuffmanNode node)
        {
            if (Count == Nodes.Length)
            {
                throw new MailException(199, "heap too large");
            }

            Count++;
            int index;
            for (index = Count - 1; index > 0 && Nodes[(index - 1) / 2].Frequency > node.Frequency; index = (index - 1) / 2)
            {
                Nodes[index] = Nodes[(index - 1) / 2];
            }

            Nodes[index] = node;
        }
    }

    internal class HuffmanTree
    {
        /// <summary>
        /// Extra depth levels beyond MaxBits that overflow counting can track.
        /// </summary>
        private const int OverflowDepth = 100;

        public short[] Frequencies;

        public short[] Codes;

        public byte[] CodeLengths;

        public byte MaxBits = 15;

        private BitOutputBuffer bitWriter;

        /// <summary>
        /// Bit-reversal of every 4-bit value, built from the first four entries; for example index
        /// 1 (0001) maps to 8 (1000).
        /// </summary>
        private static byte[] reversedNibbles;

        static HuffmanTree()
        {
            reversedNibbles = new byte[16];
            reversedNibbles[0] = 0;
            reversedNibbles[1] = 8;
            reversedNibbles[2] = 4;
            reversedNibbles[3] = 12;
            for (int index = 0; index < 4; index++)
            {
                reversedNibbles[4 + index] = (byte)(reversedNibbles[index] + 2 & 15);
                reversedNibbles[8 + index] = (byte)(reversedNibbles[index] + 1 & 15);
                reversedNibbles[12 + index] = (byte)(reversedNibbles[index] + 3 & 15);
            }
        }

        /// <summary>
        /// Reverses 16 bits by reversing each nibble and swapping the nibble order; for example
        /// 0x0003 gives 0xC000.
        /// </summary>
        public static short ReverseBits16(int value)
        {
            return (short)(reversedNibbles[value & 15] << 12 | reversedNibbles[value >> 4 & 15] << 8 | reversedNibbles[value >> 8 & 15] << 4 | reversedNibbles[value >> 12] & 15);
        }

        public HuffmanTree(int symbolCount, int maxBits)
        {
            MaxBits = (byte)maxBits;
            Frequencies = new short[symbolCount];
            Codes = new short[symbolCount];
            CodeLengths = new byte[symbolCount];
            for (int index = 0; index < symbolCount; index++)
            {
                Frequencies[index] = 0;
                Codes[index] = 0;
                CodeLengths[index] = 0;
            }
        }

        /// <summary>
        /// Pipeline: tree depths become code lengths, lengths over MaxBits are limited, and
        /// canonical codes are assigned. With fewer than two used symbols the heap throws 132 and
        /// BuildTrivial sets a single 1-bit length instead; only CodeLengths changes in that case.
        /// </summary>
        public void Build()
        {
            try
            {
                BuildTree(Frequencies).AssignDepths(CodeLengths, 0);
                short[] lengthCounts = LimitLengths(CodeLengths);
                AssignCodes(CodeLengths, lengthCounts);
            }
            catch (MailException ex)
            {
                if (ex.ErrorCode() == 132)
                {
                    BuildTrivial();
                }
                else
                {
                    throw ex;
                }
            }
        }

        public void SetBitWriter(BitOutputBuffer writer)
        {
            bitWriter = writer;
        }

        /// <summary>
        /// Requires SetBitWriter first. It writes the stored, bit-reversed code, so the first bit
        /// of the canonical code is the lowest bit passed.
        /// </summary>
        public void WriteSymbol(int symbol)
        {
            bitWriter.WriteBits(Codes[symbol], CodeLengths[symbol]);
        }

        /// <summary>
        /// Number of entries up to and including the last non-zero length, at least 1; for example
        /// lengths 3, 0, 2, 0, 0 give 3.
        /// </summary>
        public int CountCodeLengths()
        {
            int last = CodeLengths.Length - 1;
            for (; CodeLengths[last] == 0 && last > 0; last--)
            {
            }

            return last + 1;
        }

        /// <summary>
        /// Repeatedly merges the two least frequent nodes until one root remains.
        /// </summary>
        private HuffmanNode BuildTree(short[] frequencies)
        {
            NodeHeap heap = new NodeHeap(frequencies, frequencies.Length);
            while (heap.Count > 1)
            {
                HuffmanNode first = heap.ExtractMin();
                HuffmanNode second = heap.ExtractMin();
                heap.Insert(new HuffmanNode(first, second));
            }

            return heap.ExtractMin();
        }

        /// <summary>
        /// Moves codes from shorter lengths to the next longer length, charging 1 &lt;&lt; (MaxBits
        /// - bits) against overflow each time, until overflow is used up. A negative remainder is
        /// handed back by moving overflow / 2 codes from MaxBits to MaxBits - 1. Lengths are then
        /// reassigned from the longest down, and the heap yields the least frequent symbols first,
        /// so they get the longest codes.
        /// </summary>
        private void RebalanceLengths(byte[] lengths, short[] lengthCounts, int overflow)
        {
            int bits = MaxBits;
            while (true)
            {
                if (lengthCounts[bits = bits - 1] != 0)
                {
                    do
                    {
                        lengthCounts[bits]--;
                        lengthCounts[bits + 1]++;
                        overflow -= 1 << MaxBits - bits;
                        bits++;
                    } while (overflow > 0 && bits < MaxBits);

                    if (overflow <= 0)
                    {
                        break;
                    }
                }
            }

            if (overflow < 0)
            {
                lengthCounts[MaxBits] += (short)(overflow / 2);
                lengthCounts[MaxBits - 1] -= (short)(overflow / 2);
            }

            try
            {
                NodeHeap heap = new NodeHeap(Frequencies, Frequencies.Length);
                for (int length = MaxBits; length >= 1; length--)
                {
                    // Only lengths 1..MaxBits are handed out; index 0 counts symbols with no code,
                    // which the heap never yields.
                    for (int index = 0; index < lengthCounts[length]; index++)
                    {
                        lengths[heap.ExtractMin().Symbol] = (byte)length;
                    }
                }
            }
             catch (MailException ex)
            {
                // Symbols reach this point only after some depth exceeded MaxBits, which needs
                // many used symbols, so a trivial heap is an internal error.
                if (ex.ErrorCode() == 132)
                {
                    throw new MailException(199, "Unexpected trivial heap.");
                }

                throw ex;
            }
        }

        /// <summary>
        /// Walks from the deepest tracked level up to MaxBits + 1, halving the carry at each level
        /// so nodes deeper down count in the shallower levels that hold them. An odd carry means
        /// the depth counts cannot come from a full binary tree, so it throws.
        /// </summary>
        private int CountOverflow(byte[] overflowCounts)
        {
            int overflow = 0;
            int carry = 0;
            for (int length = MaxBits + OverflowDepth - 1; length >= MaxBits + 1; length--)
            {
                if (carry % 2 != 0)
                {
                    throw new MailException(199, "Uneven overflow.");
                }

                carry /= 2;
                overflow += overflowCounts[length] + carry;
                carry += overflowCounts[length];
            }

            return overflow;
        }

        /// <summary>
        /// Counts codes per length after clamping every length above MaxBits to MaxBits, recording
        /// the original depths in overflowCounts; for example a symbol at depth 17 with MaxBits 15
        /// increments overflowCounts[17]. Rebalancing runs only if something was clamped, and the
        /// returned counts include index 0 for unused symbols.
        /// </summary>
        private short[] LimitLengths(byte[] lengths)
        {
            byte[] overflowCounts = new byte[MaxBits + OverflowDepth];
            for (int index = 0; index < MaxBits + OverflowDepth; index++)
            {
                overflowCounts[index] = 0;
            }

            var overflowed = false;
            short[] lengthCounts = new short[MaxBits + 1];
            for (int index = 0; index <= MaxBits; index++)
            {
                lengthCounts[index] = 0;
            }

            for (int symbol = 0; symbol < lengths.Length; symbol++)
            {
                if (lengths[symbol] > MaxBits)
                {
                    overflowCounts[lengths[symbol]]++;
                    lengths[symbol] = MaxBits;
                    overflowed = true;
                }

                lengthCounts[lengths[symbol]]++;
            }

            if (overflowed)
            {
                RebalanceLengths(lengths, lengthCounts, CountOverflow(overflowCounts));
            }

            return lengthCounts;
        }

        /// <summary>
        /// Assigns canonical codes in a 16-bit space aligned to the left, where a code of length L
        /// takes 2^(16-L) values. The total must be exactly 65536 or the lengths do not form a
        /// complete prefix code. Within one length, codes go up in symbol order.
        /// </summary>
        private void AssignCodes(byte[] lengths, short[] lengthCounts)
        {
            int total = 0;
            lengthCounts[0] = 0;
            int[] nextCode = new int[MaxBits + 1];
            for (int length = 1; length <= MaxBits; length++)
            {
                nextCode[length] = total;
                total += lengthCounts[length] << 16 - length;
            }

            // For example, lengths A=1, B=2, C=2 give totals of 32768 and then 65536, with start
            // values 0 for A and 0x8000, 0xC000 for B and C; stored reversed, they become 0x0000,
            // 0x0001 and 0x0003.
            if (total != 65536)
            {
                throw new MailException(199, "Codes do not add up");
            }

            for (int symbol = 0; symbol < lengths.Length; symbol++)
            {
                if (lengths[symbol] != 0)
                {
                    Codes[symbol] = ReverseBits16(nextCode[lengths[symbol]]);
                    nextCode[lengths[symbol]] += 1 << 16 - lengths[symbol];
                }
            }
        }

        /// <summary>
        /// Gives length 1 to the first symbol with a non-zero frequency, or to symbol 0 when none
        /// has one.
        /// </summary>
        private void BuildTrivial()
        {
            int symbol = 0;
            for (; symbol < Frequencies.Length && Frequencies[symbol] == 0; symbol++)
            {
            }

            if (symbol != Frequencies.Length)
            {
                CodeLengths[symbol] = 1;
                return;
            }

            CodeLengths[0] = 1;
        }
    }

    /// <summary>
    /// Run-length encodes CodeLengths with the deflate code-length alphabet: 16 repeats the
    /// previous length 3 to 6 times with 2 extra bits, 17 covers 3 to 10 zeros with 3 extra bits,
    /// and 18 covers 11 to 138 zeros with 7 extra bits. The order needed is EncodeLengths,
    /// CountSymbols on the code-length tree, that tree's Build, then WriteTo.
    /// </summary>
    internal class CodeLengthEncoder : HuffmanTree
    {
        internal byte[] Symbols;

        internal int[] ExtraBits;

        internal int[] ExtraBitLengths;

        internal int SymbolCount;

        public CodeLengthEncoder(int symbolCount, int maxBits) : base(symbolCount, maxBits)
        {
            SymbolCount = 0;
        }

        /// <summary>
        /// Counts how many entries from start equal value, up to limit, stopping at the end of the
        /// table.
        /// </summary>
        private int CountRun(int value, int start, int limit)
        {
            int run = 0;
            while (start < CodeLengths.Length && run < limit && CodeLengths[start++] == value)
            {
                run++;
            }

            return run;
        }

        /// <summary>
        /// Fills Symbols with matching extra-bit values and widths; each symbol covers at least one
        /// entry, so arrays the size of the table are enough.
        /// </summary>
        public void EncodeLengths()
        {
            int position = 0;
            Symbols = new byte[CodeLengths.Length];
            ExtraBits = new int[CodeLengths.Length];
            ExtraBitLengths = new int[CodeLengths.Length];
            while (position < CodeLengths.Length)
            {
                if (CodeLengths[position] == 0)
                {
                    // The first zero plus up to 137 more gives at most 138, the largest run one 18
                    // can carry.
                    int zeros = 1 + CountRun(0, position + 1, 137);
                    // Trailing zeros are dropped, since CountCodeLengths leaves them out of the
                    // count; an all-zero table still emits a single 0 so that at least one symbol
                    // exists.
                    if (position + zeros == CodeLengths.Length)
                    {
                        if (SymbolCount == 0)
                        {
                            Symbols[SymbolCount++] = 0;
                        }

                        break;
                    }

                    // For example, a run of 20 zeros becomes 18 with extra value 9 (20 - 11).
                    if (zeros >= 11)
                    {
                        ExtraBitLengths[SymbolCount] = 7;
                        ExtraBits[SymbolCount] = zeros - 11;
                        Symbols[SymbolCount++] = 18;
                        position += zeros;
                    }
                    else if (zeros >= 3)
                    {
                        ExtraBitLengths[SymbolCount] = 3;
                        ExtraBits[SymbolCount] = zeros - 3;
                        Symbols[SymbolCount++] = 17;
                        position += zeros;
                    }
                    else
                    {
                        Symbols[SymbolCount++] = 0;
                        position++;
                    }
                }
                else
                {
                    // For example, five 5s emit a literal 5 and then 16 with extra value 1,
                    // meaning four copies; runs shorter than four emit only the literal, and the
                    // next pass looks again.
                    int repeats = 1 + CountRun(CodeLengths[position], position + 1, 6);
                    Symbols[SymbolCount++] = CodeLengths[position];
                    position++;
                    if (repeats >= 4)
                    {
                        ExtraBits[SymbolCount] = (byte)(repeats - 4);
                        ExtraBitLengths[SymbolCount] = 2;
                        Symbols[SymbolCount++] = 16;
                        position += repeats - 1;
                    }
                }
            }
        }

        /// <summary>
        /// Writes each symbol with the code tree's codes, and for 16, 17 and 18, the only symbols
        /// above 15, adds their extra bits. It also points the tree's bit writer at this writer.
        /// </summary>
        public void WriteTo(BitOutputBuffer writer, HuffmanTree tree)
        {
            tree.SetBitWriter(writer);
            for (int index = 0; index < SymbolCount; index++)
            {
                tree.WriteSymbol(Symbols[index]);
                if (Symbols[index] > 15)
                {
                    writer.WriteBits(ExtraBits[index], ExtraBitLengths[index]);
                }
            }
        }

        /// <summary>
        /// Counts symbol uses into the tree's frequencies so that Build can size the code-length
        /// codes from them.
        /// </summary>
        public void CountSymbols(HuffmanTree tree)
        {
            for (int index = 0; index < SymbolCount; index++)
            {
                tree.Frequencies[Symbols[index]]++;
            }
        }
    }
}
