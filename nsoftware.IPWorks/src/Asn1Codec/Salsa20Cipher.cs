/*
 * Provides a stream-cipher front end and several block-buffered hash functions, all on top of
 * .NET's SymmetricAlgorithm and HashAlgorithm model. Salsa20Cipher holds key sizes, counter
 * position, round count and variant, and copies them into a Salsa20Encryptor or Salsa20Decryptor;
 * each of these hands every buffered block to its own Salsa20Engine. Each hash class collects
 * input in HashCore, compresses every full block into a state array, and in HashFinal pads the
 * tail and writes the state out as the digest. The SHA-1 and 256-bit classes set a finalized flag
 * that holds until Initialize resets it. Clone goes through CopyStateTo or a field-by-field copy,
 * so a copy can be finished while the original keeps hashing.
 */
using System.Security.Cryptography;
using System;

namespace Asn1Codec
{
    /// <summary>
    /// Sets up the algorithm sizes and builds transforms. Keys may be 128 or 256 bits, with 256 as
    /// the default. The block is fixed at 512 bits and there is no padding.
    /// </summary>
    internal class Salsa20Cipher : SymmetricAlgorithmBase
    {
        /// <summary>
        /// Counter start that is copied into each transform when it is created, so changing it
        /// later does not move transforms that already exist.
        /// </summary>
        protected ulong position;
        private int rounds;
        /// <summary>
        /// Passed to the engine unchanged and never checked here; SetVariant accepts any int.
        /// </summary>
        private int variant = 1;

        public Salsa20Cipher()
        {
            // A step of 128 between 128 and 256 allows exactly those two key lengths.
            LegalKeySizesValue = new KeySizes[] { new KeySizes(128, 256, 128) };
            LegalBlockSizesValue = new KeySizes[] { new KeySizes(512, 512, 0) };
            BlockSizeValue = 512;
            FeedbackSizeValue = 512;
            KeySizeValue = 256;
            rounds = 20;
            PaddingValue = PaddingMode.None;
        }

        public void SetPosition(ulong value)
        {
            position = value;
        }

        public ulong GetPosition()
        {
            return position;
        }

        /// <summary>
        /// Only 8, 12 or 20 is stored, and any other value throws. Like position, the count only
        /// reaches transforms created after the call.
        /// </summary>
        public void SetRounds(int value)
        {
            switch (value)
            {
                case 8:
                case 12:
                case 20:
                    rounds = value;
                    return;
            }
            throw new InvalidPaddingException("The number of rounds must be 8, 12, or 20.");
        }

        public void SetVariant(int value)
        {
            variant = value;
        }

        public int GetVariant()
        {
            return variant;
        }

        public override byte[] IV
        {
            get { return GetIV(); }
            set { SetIV(value); }
        }

        /// <summary>
        /// Stores a copy, so later edits to the caller's array do not change the IV. A null
        /// argument fails on the Clone call.
        /// </summary>
        public override void SetIV(byte[] iv)
        {
            IVValue = (byte[])iv.Clone();
        }

        public override byte[] GetIV()
        {
            return IVValue;
        }

        public override void GenerateKey()
        {
            // With the default KeySizeValue of 256 this draws 32 random bytes.
            SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
        }

        public override void GenerateIV()
        {
            // FeedbackSizeValue is 512, so the generated IV is 64 bytes long.
            SetIV(CryptoHelper.GenerateRandomBytes(FeedbackSizeValue / 8));
        }

        public override ICryptoTransform CreateDecryptor(byte[] key, byte[] iv)
        {
            // Position, rounds and variant are value types, so the decryptor keeps the values they
            // have at this moment.
            return new Salsa20Decryptor(key, iv, ModeValue, PaddingValue, position, rounds, variant);
        }

        public override ICryptoTransform CreateEncryptor(byte[] key, byte[] iv)
        {
            return new Salsa20Encryptor(key, iv, ModeValue, PaddingValue, position, rounds, variant);
        }
    }

    /// <summary>
    /// Encrypting transform. It feeds each full work block kept by BlockModeEncryptBase through the
    /// engine.
    /// </summary>
    internal class Salsa20Encryptor : BlockModeEncryptBase
    {
        private Salsa20Engine engine = new Salsa20Engine();

        internal Salsa20Encryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, ulong position, int rounds, int variant) : base(iv, 64, 64, mode, padding, 64)
        {
            // The engine is keyed before the stream, reuse and multi-block flags are set on the
            // base.
            engine.Initialize(key, iv, position, rounds, variant);
            StreamMode = true;
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void TransformBuffer()
        {
            // Makes the same engine call as Salsa20Decryptor.EncryptBlock, so both directions run
            // the identical operation on WorkBlock.
            engine.Transform(WorkBlock);
        }
    }

    /// <summary>
    /// Decrypting transform. It overrides EncryptBlock of ModeTransformBase, but that hook runs the
    /// same engine call as the encryptor.
    /// </summary>
    internal class Salsa20Decryptor : ModeTransformBase
    {
        private Salsa20Engine engine = new Salsa20Engine();

        internal Salsa20Decryptor(byte[] key, byte[] iv, CipherMode mode, PaddingMode padding, ulong position, int rounds, int variant) : base(iv, 64, 64, mode, padding, 64)
        {
            engine.Initialize(key, iv, position, rounds, variant);
            StreamMode = true;
            ReuseAllowed = true;
            MultiBlockAllowed = true;
        }

        protected override void EncryptBlock()
        {
            engine.Transform(WorkBlock);
        }
    }

    /// <summary>
    /// Block hash with a 160-bit digest. Input is cut into 64-byte blocks and an 80-word schedule
    /// is expanded from each block. Using it throws unless EmptyBytes.AllowSha1 is set.
    /// </summary>
    internal class Sha1Hash : HashAlgorithm
    {
        private const int DigestSize = 20;
        /// <summary>
        /// Number of bytes waiting in buffer. It is always below 64 between calls, because a full
        /// buffer is processed at once.
        /// </summary>
        private int bufferOffset;
        /// <summary>
        /// Together with bitCountLow this holds a 64-bit count of message bits, split into a high
        /// word and a low word.
        /// </summary>
        private uint bitCountHigh;
        private uint bitCountLow;
        private bool finalized;
        /// <summary>
        /// Sized by DigestSize (20), but only indices 0 to 4 are read or written as chaining words.
        /// </summary>
        private uint[] state = new uint[DigestSize];
        private byte[] buffer = new byte[64];
        /// <summary>
        /// Kept as a field only as scratch space for ProcessBlock. Its contents carry no state
        /// between blocks.
        /// </summary>
        private uint[] schedule = new uint[80];

        public Sha1Hash()
        {
            HashSizeValue = 160;
            Initialize();
        }

        /// <summary>
        /// Copies every field into a fresh instance, so the copy can be finished on its own without
        /// changing this one.
        /// </summary>
        public virtual object Clone()
        {
            Sha1Hash copy = new Sha1Hash();
            for (int i = 0; i < DigestSize; i++)
            {
                copy.state[i] = state[i];
            }
            copy.bufferOffset = bufferOffset;
            for (int i = 0; i < buffer.Length; i++)
            {
                copy.buffer[i] = buffer[i];
            }
            copy.bitCountHigh = bitCountHigh;
            copy.bitCountLow = bitCountLow;
            copy.finalized = finalized;
            for (int i = 0; i < schedule.Length; i++)
            {
                copy.schedule[i] = schedule[i];
            }
            return copy;
        }

        public override void Initialize()
        {
            bitCountLow = 0;
            bitCountHigh = 0;
            bufferOffset = 0;
            // Fixed starting words. HashFinal writes these five words out after the padded input
            // has been mixed into them.
            state[0] = 1732584193;
            state[1] = 4023233417;
            state[2] = 2562383102;
            state[3] = 271733878;
            state[4] = 3285377520;
            finalized = false;
        }

        protected override byte[] HashFinal()
        {
            // HashCore makes the same check, so both feeding and finishing fail with code 702
            // while the flag is off.
            if (!EmptyBytes.AllowSha1)
            {
                throw new MailException(702, "SHA1 is deprecated.");
            }
            // The flag keeps a second HashFinal from padding again. Until Initialize runs,
            // repeated calls return the same digest.
            if (!finalized)
            {
                PadMessage();
                // Leftover message bytes and the length are cleared once the digest is fixed.
                for (int i = 0; i < 64; i++)
                {
                    buffer[i] = 0;
                }
                bitCountLow = 0;
                bitCountHigh = 0;
                finalized = true;
            }
            HashValue = new byte[DigestSize];
            for (int i = 0; i < DigestSize; i++)
            {
                // Writes each word high byte first. For example, i = 5 picks state[1] shifted
                // right by 24, which is its top byte.
                HashValue[i] = unchecked((byte)(state[i >> 2] >> 8 * (3 - (i & 3))));
            }
            return HashValue;
        }

        protected override void HashCore(byte[] array, int ibStart, int cbSize)
        {
            if (!EmptyBytes.AllowSha1)
            {
                throw new MailException(702, "SHA1 is deprecated.");
            }
            if (array == null)
            {
                throw new ArgumentNullException("data");
            }
            while (cbSize > 0)
            {
                // Copies only as much as fits in the block. With bufferOffset 60 and 10 bytes of
                // input, 4 bytes finish the block, it is processed, and the next pass copies the
                // other 6.
                int count = Math.Min(cbSize, 64 - bufferOffset);
                SystemUtil.CopyBytes(array, ibStart, buffer, bufferOffset, count);
                ibStart += count;
                cbSize -= count;
                bufferOffset += count;
                // Adds the bits of this chunk to the low word. A result smaller than before means
                // it wrapped, so one is carried into the high word.
                uint newLow = bitCountLow + unchecked((uint)count * 8);
                if (newLow < bitCountLow)
                {
                    bitCountHigh++;
                    // When the high word also wraps to zero, the loop stops and the rest of the
                    // input is not consumed.
                    if (bitCountHigh == 0)
                    {
                        break;
                    }
                }
                bitCountLow = newLow;
                // The block is compressed as soon as it fills, which keeps bufferOffset below 64.
                if (bufferOffset == 64)
                {
                    ProcessBlock();
                }
            }
        }

        private void ProcessBlock()
        {
            // Loads 16 words from the block, big-endian, so byte 0 is the top byte of word 0.
            for (int i = 0; i < 16; i++)
            {
                schedule[i] = unchecked(((uint)buffer[i * 4] << 24) & 4278190080);
                schedule[i] |= ((uint)buffer[i * 4 + 1] << 16) & 16711680;
                schedule[i] |= ((uint)buffer[i * 4 + 2] << 8) & 65280;
                schedule[i] |= buffer[i * 4 + 3] & 255u;
            }
            // Each further word is the XOR of four earlier words, rotated left by one bit.
            for (int i = 16; i < 80; i++)
            {
                uint temp = schedule[i - 3] ^ schedule[i - 8] ^ schedule[i - 14] ^ schedule[i - 16];
                schedule[i] = (temp << 1) | (temp >> 31);
            }
            uint a = state[0];
            uint b = state[1];
            uint c = state[2];
            uint d = state[3];
            uint e = state[4];
            // DigestSize is 20 here, so this loop covers rounds 0 to 19 with the choose mix
            // (b&c)|(~b&d). The later stages use parity, majority, then parity again.
            for (int i = 0; i < DigestSize; i++)
            {
                uint temp = (a << 5) | (a >> 27);
                temp += ((b & c) | (~b & d)) + e + schedule[i] + RoundConstants[0];
                e = d;
                d = c;
                c = (b << 30) | (b >> 2);
                b = a;
                a = temp;
            }
            for (int i = DigestSize; i < 40; i++)
            {
                uint temp = (a << 5) | (a >> 27);
                temp += (b ^ c ^ d) + e + schedule[i] + RoundConstants[1];
                e = d;
                d = c;
                c = (b << 30) | (b >> 2);
                b = a;
                a = temp;
            }
            for (int i = 40; i < 60; i++)
            {
                uint temp = (a << 5) | (a >> 27);
                temp += ((b & c) | (b & d) | (c & d)) + e + schedule[i] + RoundConstants[2];
                e = d;
                d = c;
                c = (b << 30) | (b >> 2);
                b = a;
                a = temp;
            }
            for (int i = 60; i < 80; i++)
            {
                uint temp = (a << 5) | (a >> 27);
                temp += (b ^ c ^ d) + e + schedule[i] + RoundConstants[3];
                e = d;
                d = c;
                c = (b << 30) | (b >> 2);
                b = a;
                a = temp;
            }
            // The block's result is added into the chaining words, then the buffer is marked empty
            // for the next block.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
            state[4] += e;
            bufferOffset = 0;
        }

        private void PadMessage()
        {
            // A 0x80 marker follows the data. The last 8 bytes of a block are kept for the bit
            // length.
            buffer[bufferOffset++] = 128;
            // At offset 55 the marker brings the offset to 56, so the length still fits. At offset
            // 56 it brings it to 57, so the block is zero-filled and processed, and a new block
            // carries the length.
            if (bufferOffset > 56)
            {
                while (bufferOffset < 64)
                {
                    buffer[bufferOffset++] = 0;
                }
                ProcessBlock();
                while (bufferOffset < 56)
                {
                    buffer[bufferOffset++] = 0;
                }
            }
            else
            {
                while (bufferOffset < 56)
                {
                    buffer[bufferOffset++] = 0;
                }
            }
            // Bit count, high word then low word, each written big-endian into bytes 56 to 63.
            buffer[56] = unchecked((byte)(bitCountHigh >> 24));
            buffer[57] = unchecked((byte)(bitCountHigh >> 16));
            buffer[58] = unchecked((byte)(bitCountHigh >> 8));
            buffer[59] = unchecked((byte)bitCountHigh);
            buffer[60] = unchecked((byte)(bitCountLow >> 24));
            buffer[61] = unchecked((byte)(bitCountLow >> 16));
            buffer[62] = unchecked((byte)(bitCountLow >> 8));
            buffer[63] = unchecked((byte)bitCountLow);
            ProcessBlock();
        }

        private static uint[] RoundConstants = new uint[] { 1518500249, 1859775393, 2400959708, 3395469782 };
    }

    /// <summary>
    /// Uses the 256-bit code unchanged except for its eight starting words and a 224-bit output
    /// length.
    /// </summary>
    internal class Sha224Hash : Sha256Hash
    {
        public Sha224Hash()
        {
            HashSizeValue = 224;
            Initialize();
        }

        public override object Clone()
        {
            Sha224Hash copy = new Sha224Hash();
            CopyStateTo(copy);
            return copy;
        }

        public override void Initialize()
        {
            // The base call resets the counters and flags. The override then replaces all eight
            // starting words.
            base.Initialize();
            state[0] = 3238371032;
            state[1] = 914150663;
            state[2] = 812702999;
            state[3] = 4144912697;
            state[4] = 4290775857;
            state[5] = 1750603025;
            state[6] = 1694076839;
            state[7] = 3204075428;
        }
    }

    /// <summary>
    /// Block hash over 64-byte blocks and eight 32-bit words. HashSizeValue sets how many leading
    /// state bytes HashFinal writes out.
    /// </summary>
    internal class Sha256Hash : HashAlgorithm
    {
        private int bufferOffset;
        private const int BlockSize = 64;
        private uint bitCountHigh;
        private uint bitCountLow;
        private bool finalized;
        /// <summary>
        /// Set once the 64-bit bit count wraps. After that HashCore takes no more input until
        /// Initialize clears it.
        /// </summary>
        private bool overflowed;
        /// <summary>
        /// Protected so that Sha224Hash can replace the starting values after base.Initialize.
        /// </summary>
        protected uint[] state = new uint[8];
        private byte[] buffer = new byte[BlockSize];

        public Sha256Hash()
        {
            HashSizeValue = 256;
            Initialize();
        }

        /// <summary>
        /// Copies into the target's existing arrays, including the finalized and overflowed flags,
        /// so a clone resumes in exactly the same place.
        /// </summary>
        protected void CopyStateTo(Sha256Hash target)
        {
            for (int i = 0; i < state.Length; i++)
            {
                target.state[i] = state[i];
            }
            target.bufferOffset = bufferOffset;
            for (int i = 0; i < buffer.Length; i++)
            {
                target.buffer[i] = buffer[i];
            }
            target.bitCountHigh = bitCountHigh;
            target.bitCountLow = bitCountLow;
            target.finalized = finalized;
            target.overflowed = overflowed;
        }

        public virtual object Clone()
        {
            Sha256Hash copy = new Sha256Hash();
            CopyStateTo(copy);
            return copy;
        }

        public override void Initialize()
        {
            bitCountLow = 0;
            bitCountHigh = 0;
            bufferOffset = 0;
            state[0] = 1779033703;
            state[1] = 3144134277;
            state[2] = 1013904242;
            state[3] = 2773480762;
            state[4] = 1359893119;
            state[5] = 2600822924;
            state[6] = 528734635;
            state[7] = 1541459225;
            finalized = false;
            overflowed = false;
        }

        private uint RotateRight(uint value, int bits)
        {
            // Callers pass shift counts between 2 and 25, so 32 - bits is a valid left shift.
            return unchecked((value >> bits) | (value << 32 - bits));
        }

        protected override byte[] HashFinal()
        {
            // Pads only once, as in Sha1Hash. Later calls serialise the same state until
            // Initialize.
            if (!finalized)
            {
                PadMessage();
                for (int i = 0; i < buffer.Length; i++)
                {
                    buffer[i] = 0;
                }
                bitCountLow = 0;
                bitCountHigh = 0;
                finalized = true;
            }
            // The length comes from HashSizeValue, so a 224-bit subclass gets 28 bytes, taken from
            // the first seven words.
            HashValue = new byte[HashSizeValue / 8];
            for (int i = 0; i < HashValue.Length; i++)
            {
                // i >> 2 picks the word and (3 - (i & 3)) * 8 the shift. For i = 6 that is word 1
                // shifted by 8, its third byte.
                HashValue[i] = (byte)(state[i >> 2] >> ((3 - (i & 3)) << 3));
            }
            return HashValue;
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // Takes one byte at a time. Once the bit count has overflowed, the rest of the input
            // is ignored.
            while (count > 0 && !overflowed)
            {
                count--;
                buffer[bufferOffset++] = data[offset++];
                // Each byte adds 8 bits. The low word wraps to zero only at a multiple of 2^32
                // bits, and that is when the high word is carried.
                bitCountLow = unchecked(bitCountLow + 8);
                if (bitCountLow == 0)
                {
                    bitCountHigh++;
                    if (bitCountHigh == 0)
                    {
                        overflowed = true;
                    }
                }
                if (bufferOffset == BlockSize)
                {
                    ProcessBlock();
                }
            }
        }

        private void ProcessBlock()
        {
            // The schedule has 64 words, one per round. Its size equals BlockSize only because
            // both are 64. A new array is allocated for every block.
            uint[] words = new uint[BlockSize];
            for (int i = 0; i < 16; i++)
            {
                words[i] = unchecked(((uint)buffer[i * 4] << 24) & 4278190080);
                words[i] = words[i] | (((uint)buffer[i * 4 + 1] << 16) & 16711680);
                words[i] = words[i] | (((uint)buffer[i * 4 + 2] << 8) & 65280);
                words[i] = words[i] | (buffer[i * 4 + 3] & 255u);
            }
            for (int i = 16; i < BlockSize; i++)
            {
                // Words 16 to 63 mix four earlier words using rotations and right shifts.
                uint s0 = RotateRight(words[i - 15], 7) ^ RotateRight(words[i - 15], 18) ^ (words[i - 15] >> 3);
                uint s1 = RotateRight(words[i - 2], 17) ^ RotateRight(words[i - 2], 19) ^ (words[i - 2] >> 10);
                words[i] = words[i - 16] + s0 + words[i - 7] + s1;
            }
            uint a = state[0];
            uint b = state[1];
            uint c = state[2];
            uint d = state[3];
            uint e = state[4];
            uint f = state[5];
            uint g = state[6];
            uint h = state[7];
            // 64 rounds, each adding the round constant and schedule word of the same index.
            for (int i = 0; i < BlockSize; i++)
            {
                uint sum0 = RotateRight(a, 2) ^ RotateRight(a, 13) ^ RotateRight(a, 22);
                uint majority = (a & b) ^ (a & c) ^ (b & c);
                uint temp2 = sum0 + majority;
                uint sum1 = RotateRight(e, 6) ^ RotateRight(e, 11) ^ RotateRight(e, 25);
                uint choice = (e & f) ^ (~e & g);
                uint temp1 = h + sum1 + choice + RoundConstants[i] + words[i];
                h = g;
                g = f;
                f = e;
                e = d + temp1;
                d = c;
                c = b;
                b = a;
                a = unchecked(temp1 + temp2);
            }
            // Adds the working words back into the state and empties the buffer.
            state[0] += a;
            state[1] += b;
            state[2] += c;
            state[3] += d;
            state[4] += e;
            state[5] += f;
            state[6] += g;
            state[7] += h;
            bufferOffset = 0;
        }

        private void PadMessage()
        {
            // Same layout as Sha1Hash.PadMessage: marker byte, zero fill, possibly an extra block,
            // then the 64-bit big-endian bit count.
            buffer[bufferOffset++] = 128;
            if (bufferOffset > 56)
            {
                while (bufferOffset < BlockSize)
                {
                    buffer[bufferOffset++] = 0;
                }
                ProcessBlock();
                while (bufferOffset < 56)
                {
                    buffer[bufferOffset++] = 0;
                }
            }
            else
            {
                while (bufferOffset < 56)
                {
                    buffer[bufferOffset++] = 0;
                }
            }
            buffer[56] = (byte)(bitCountHigh >> 24);
            buffer[57] = (byte)(bitCountHigh >> 16);
            buffer[58] = (byte)(bitCountHigh >> 8);
            buffer[59] = (byte)bitCountHigh;
            buffer[60] = (byte)(bitCountLow >> 24);
            buffer[61] = (byte)(bitCountLow >> 16);
            buffer[62] = (byte)(bitCountLow >> 8);
            buffer[63] = (byte)bitCountLow;
            ProcessBlock();
        }

        public static uint[] RoundConstants = new uint[] { 1116352408, 1899447441, 3049323471, 3921009573, 961987163, 1508970993, 2453635748, 2870763221, 3624381080, 310598401, 607225278, 1426881987, 1925078388, 2162078206, 2614888103, 3248222580, 3835390401, 4022224774, 264347078, 604807628, 770255983, 1249150122, 1555081692, 1996064986, 2554220882, 2821834349, 2952996808, 3210313671, 3336571891, 3584528711, 113926993, 338241895, 666307205, 773529912, 1294757372, 1396182291, 1695183700, 1986661051, 2177026350, 2456956037, 2730485921, 2820302411, 3259730800, 3345764771, 3516065817, 3600352804, 4094571909, 275423344, 430227734, 506948616, 659060556, 883997877, 958139571, 1322822218, 1537002063, 1747873779, 1955562222, 2024104815, 2227730452, 2361852424, 2428436474, 2756734187, 3204031479, 3329325298 };
    }

    /// <summary>
    /// Changes only the output size and the starting words. Buffering and compression come from
    /// Hash512Base.
    /// </summary>
    internal class Sha384Hash : Hash512Base
    {
        public Sha384Hash()
        {
            HashSizeValue = 384;
            Initialize();
        }

        public override object Clone()
        {
            Sha384Hash copy = new Sha384Hash();
            CopyStateTo(copy);
            return copy;
        }

        public override void Initialize()
        {
            // The base reset runs first, then all eight 64-bit starting words are replaced.
            base.Initialize();
            state[0] = 14680500436340154072ul;
            state[1] = 7105036623409894663ul;
            state[2] = 10473403895298186519ul;
            state[3] = 1526699215303891257ul;
            state[4] = 7436329637833083697ul;
            state[5] = 10282925794625328401ul;
            state[6] = 15784041429090275239ul;
            state[7] = 5167115440072839076ul;
        }
    }

    /// <summary>
    /// Rate here is 200 - 2 * 28 = 144 bytes for a 28-byte digest. The 256 and 384 variants follow
    /// the same rule: 200 - 64 = 136 and 200 - 96 = 104.
    /// </summary>
    internal class Keccak224Hash : KeccakHash
    {
        public Keccak224Hash()
        {
            HashSizeValue = 224;
            RateBytes = 144;
            Initialize();
        }

        public override object Clone()
        {
            Keccak224Hash copy = new Keccak224Hash();
            CopyStateTo(copy);
            return copy;
        }
    }

    internal class Keccak256Hash : KeccakHash
    {
        public Keccak256Hash()
        {
            HashSizeValue = 256;
            RateBytes = 136;
            Initialize();
        }

        public override object Clone()
        {
            Keccak256Hash copy = new Keccak256Hash();
            CopyStateTo(copy);
            return copy;
        }
    }

    internal class Keccak384Hash : KeccakHash
    {
        public Keccak384Hash()
        {
            HashSizeValue = 384;
            RateBytes = 104;
            Initialize();
        }

        public override object Clone()
        {
            Keccak384Hash copy = new Keccak384Hash();
            CopyStateTo(copy);
            return copy;
        }
    }

    /// <summary>
    /// Sponge hash over a 5-by-5 grid of 64-bit lanes (200 bytes). Input is XORed into the first
    /// RateBytes bytes and the grid is permuted after each block. Defaults are a 512-bit digest, a
    /// 72-byte rate and version 1 padding.
    /// </summary>
    internal class KeccakHash : HashAlgorithm
    {
        protected const int OriginalVersion = 1;
        protected const int Sha3Version = 2;
        public const int LaneBits = 64;
        /// <summary>
        /// Of these domain bytes, PadMessage uses only KeccakPadByte (version 1) and Sha3PadByte
        /// (version 2).
        /// </summary>
        protected static byte KeccakPadByte = 1;
        protected static byte ReservedPadByteA = 2;
        protected static byte ReservedPadByteB = 4;
        protected static byte ReservedPadByteC = 5;
        protected static byte Sha3PadByte = 6;
        protected static byte ReservedPadByteD = 7;
        /// <summary>
        /// Indexed [x][y]. Lane number x + 5*y decides whether a lane is inside the rate.
        /// </summary>
        protected ulong[][] state;
        /// <summary>
        /// 24 entries, one XORed into lane (0,0) in each of the 24 rounds of Permute.
        /// </summary>
        public static ulong[] RoundConstants = new ulong[] { 1ul, 32898ul, 9223372036854808714ul, 9223372039002292224ul, 32907ul, 2147483649ul, 9223372039002292353ul, 9223372036854808585ul, 138ul, 136ul, 2147516425ul, 2147483658ul, 2147516555ul, 9223372036854775947ul, 9223372036854808713ul, 9223372036854808579ul, 9223372036854808578ul, 9223372036854775936ul, 32778ul, 9223372039002259466ul, 9223372039002292353ul, 9223372036854808704ul, 2147483649ul, 9223372039002292232ul };
        /// <summary>
        /// Indexed [x][y]: the left-rotation amount for lane (x, y) in ApplyRound.
        /// </summary>
        public static ulong[][] RotationOffsets = new ulong[][] { new ulong[] { 0ul, 36ul, 3ul, 41ul, 18ul }, new ulong[] { 1ul, 44ul, 10ul, 45ul, 2ul }, new ulong[] { 62ul, 6ul, 43ul, 15ul, 61ul }, new ulong[] { 28ul, 55ul, 25ul, 21ul, 56ul }, new ulong[] { 27ul, 20ul, 39ul, 8ul, 14ul } };
        /// <summary>
        /// Holds input shorter than one block between HashCore calls. Its 144 bytes fit the largest
        /// rate used by these classes.
        /// </summary>
        protected byte[] buffer;
        protected int bufferLength;
        protected int RateBytes;
        /// <summary>
        /// Chooses the padding byte. It is not reset by Initialize, so a choice made with
        /// SetVersion survives across hashes.
        /// </summary>
        protected int version;

        public KeccakHash()
        {
            HashSizeValue = 512;
            RateBytes = 72;
            version = 1;
            Initialize();
        }

        public void SetVersion(int value)
        {
            // Only 1 (original padding) or 2 (SHA-3 padding) is accepted, and anything else
            // throws.
            if (value != OriginalVersion && value != Sha3Version)
            {
                throw new MailException("Invalid version.");
            }
            version = value;
        }

        /// <summary>
        /// Also copies RateBytes and HashSizeValue, so even the base Clone gives a copy that hashes
        /// like the source. The target's buffer must already be at least as long as this one.
        /// </summary>
        protected void CopyStateTo(KeccakHash target)
        {
            for (int x = 0; x < 5; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    target.state[x][y] = state[x][y];
                }
            }
            System.Array.Copy(buffer, 0, target.buffer, 0, buffer.Length);
            target.bufferLength = bufferLength;
            target.RateBytes = RateBytes;
            target.HashSizeValue = HashSizeValue;
            target.version = version;
        }

        public virtual object Clone()
        {
            KeccakHash copy = new KeccakHash();
            CopyStateTo(copy);
            return copy;
        }

        protected override byte[] HashFinal()
        {
            // bufferLength is below RateBytes here, so padding yields exactly one block, and
            // absorbing it runs the last permutation.
            byte[] padded = PadMessage(buffer, bufferLength);
            Absorb(padded, RateBytes);
            HashValue = new byte[HashSizeValue / 8];
            int index = 0;
            // Reads lanes in x-then-y order within the rate, each lane low byte first. For a
            // 256-bit digest, lanes 0 to 3 give the 32 bytes.
            for (int y = 0; y < 5; y++)
            {
                for (int x = 0; x < 5; x++)
                {
                    if (x + 5 * y < RateBytes / 8)
                    {
                        ulong lane = state[x][y];
                        for (int i = 0; i < 8 && index < (HashSizeValue / 8); i++)
                        {
                            HashValue[index] = unchecked((byte)lane);
                            index++;
                            lane >>= 8;
                        }
                    }
                }
            }
            return HashValue;
        }

        protected override void HashCore(byte[] data, int offset, int count)
        {
            if (data == null)
            {
                throw new ArgumentNullException("data");
            }
            // When the input does not fill the block, it is only buffered. Equal length takes the
            // path below and is absorbed at once.
            if (count < (RateBytes - bufferLength))
            {
                System.Array.Copy(data, offset, buffer, bufferLength, count);
                bufferLength += count;
                return;
            }
            // Example with rate 136: buffer 100 and count 300. Filled is 36, which completes and
            // absorbs the buffer. Of the remaining 264 bytes, 136 are absorbed directly, and 128
            // are kept starting at offset+172.
            int filled = 0;
            if (bufferLength > 0)
            {
                filled = RateBytes - bufferLength;
                System.Array.Copy(data, offset, buffer, bufferLength, filled);
                Absorb(buffer, RateBytes);
            }
            if ((count - filled) >= RateBytes)
            {
                // Whole blocks are absorbed straight from the input, without passing through the
                // buffer.
                byte[] blocks = new byte[count - filled - ((count - filled) % RateBytes)];
                System.Array.Copy(data, offset + filled, blocks, 0, blocks.Length);
                Absorb(blocks, blocks.Length);
            }
            // The tail always comes from the end of the input, so its start does not depend on how
            // much went into the buffer.
            bufferLength = ((count - filled) % RateBytes);
            if (bufferLength > 0)
            {
                System.Array.Copy(data, offset + count - bufferLength, buffer, 0, bufferLength);
            }
        }

        /// <summary>
        /// Clears lanes and buffer but leaves RateBytes, HashSizeValue and version as they are.
        /// </summary>
        public override void Initialize()
        {
            bufferLength = 0;
            state = new ulong[5][];
            for (int i = 0; i < state.Length; i++)
            {
                state[i] = new ulong[5];
            }
            buffer = new byte[72 * 2];
        }

        private byte[] PadMessage(byte[] bytes, int length)
        {
            // Rounds up to the next multiple of the rate. A length already on a multiple still
            // gets a full extra block, so padding always adds at least one byte.
            int paddedLength = length + RateBytes - (length % RateBytes);
            byte[] padded = new byte[paddedLength];
            System.Array.Copy(bytes, 0, padded, 0, length);
            // When only one byte is left in the block (length % rate == rate - 1), the domain byte
            // and the final 0x80 bit share that byte. With version 2 that gives 6 | 128 = 134.
            if ((length % RateBytes) > (RateBytes - 2))
            {
                padded[length] = (byte)((version == Sha3Version ? Sha3PadByte : KeccakPadByte) | 128);
            }
            else
            {
                if (version == Sha3Version)
                {
                    padded[length] = Sha3PadByte;
                }
                else
                {
                    padded[length] = KeccakPadByte;
                }
                // Otherwise the domain byte goes right after the data and the top bit of the last
                // byte is set. For length 0 and rate 136 that means byte 0 = 1 or 6, and byte 135
                // = 128.
                padded[paddedLength - 1] |= 128;
            }
            return padded;
        }

        protected void Absorb(byte[] data, int length)
        {
            // Callers pass only whole blocks. A partial length throws rather than reading past the
            // data.
            if (length % RateBytes != 0)
            {
                throw new MailException("The message size must be an integral multiple of the block size.");
            }
            int laneCount = RateBytes >> 3;
            for (int block = 0; block < (length / RateBytes); block++)
            {
                for (int y = 0; y < 5; y++)
                {
                    for (int x = 0; x < 5; x++)
                    {
                        if (x + 5 * y < laneCount)
                        {
                            // Lane x + 5*y of block b starts at byte 8 * (x + 5*y + b *
                            // laneCount). With rate 72 (9 lanes), lane (3,1) of block 0 reads
                            // bytes 64 to 71, and lane (4,1) is skipped.
                            state[x][y] ^= ReadLane(data, ((x + (block * laneCount) + (5 * y)) << 3));
                        }
                    }
                }
                Permute(state);
            }
        }

        private static ulong ReadLane(byte[] data, int offset)
        {
            unchecked
            {
                // Little-endian: data[offset] becomes the low byte, so the bytes 01 00 00 00 00 00
                // 00 00 read as 1.
                return ((((ulong)data[offset + 7]) & 255) << 56) | ((((ulong)data[offset + 6]) & 255) << 48) | ((((ulong)data[offset + 5]) & 255) << 40) | ((((ulong)data[offset + 4]) & 255) << 32) | ((((ulong)data[offset + 3]) & 255) << 24) | ((((ulong)data[offset + 2]) & 255) << 16) | ((((ulong)data[offset + 1]) & 255) << 8) | ((ulong)data[offset] & 255);
            }
        }

        private static void Permute(ulong[][] lanes)
        {
            // Runs all 24 rounds in order, round i using RoundConstants[i].
            for (int round = 0; round < 24; round++)
            {
                ApplyRound(lanes, RoundConstants[round]);
            }
        }

        private static void ApplyRound(ulong[][] lanes, ulong roundConstant)
        {
            ulong[] columnParity = new ulong[5];
            ulong[] theta = new ulong[5];
            ulong[][] rotated = new ulong[5][];
            for (int i = 0; i < 5; i++)
            {
                rotated[i] = new ulong[5];
            }
            for (int x = 0; x < 5; x++)
            {
                // XOR of the five lanes in each column x.
                columnParity[x] = unchecked(lanes[x][0] ^ lanes[x][1] ^ lanes[x][2] ^ lanes[x][3] ^ lanes[x][4]);
            }
            for (int x = 0; x < 5; x++)
            {
                // Each column gets the parity of its left neighbour XORed with the parity of its
                // right neighbour rotated left by one bit, and this value is then XORed into every
                // lane of the column.
                theta[x] = unchecked(columnParity[(x + 4) % 5] ^ ((columnParity[(x + 1) % 5] << 1) | (columnParity[(x + 1) % 5] >> (64 - 1))));
            }
            for (int x = 0; x < 5; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    lanes[x][y] = unchecked(lanes[x][y] ^ theta[x]);
                }
            }
            for (int x = 0; x < 5; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    // Rotates each lane and moves lane (x, y) to (y, 2x + 3y mod 5). For offset 0
                    // the right shift is 64; C# uses only the low 6 bits of a ulong shift count,
                    // so that is a shift by 0 and the lane stays unchanged.
                    rotated[y][Mod(2 * x + 3 * y, 5)] = unchecked((lanes[x][y] << (int)RotationOffsets[x][y]) | (lanes[x][y] >> LaneBits - (int)RotationOffsets[x][y]));
                }
            }
            for (int x = 0; x < 5; x++)
            {
                for (int y = 0; y < 5; y++)
                {
                    // The only nonlinear step: each lane is XORed with the complement of its x+1
                    // neighbour ANDed with its x+2 neighbour in the same row.
                    lanes[x][y] = unchecked(rotated[x][y] ^ ((~rotated[Mod(x + 1, 5)][y]) & rotated[Mod(x + 2, 5)][y]));
                }
            }
            lanes[0][0] = unchecked(lanes[0][0] ^ roundConstant);
        }

        private static int Mod(int value, int modulus)
        {
            // Always returns a result in [0, modulus) for a positive modulus, so Mod(-1, 5) is 4.
            // A negative modulus is handled by flipping both signs.
            if (modulus < 0)
            {
                return Mod(-value, -modulus);
            }
            int result = value % modulus;
            if (result < 0)
            {
                result += modulus;
            }
            return result;
        }
    }
}
