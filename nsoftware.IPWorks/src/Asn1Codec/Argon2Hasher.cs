/*
 * Computes Argon2 password hashes and provides ChaCha20 and ChaCha20-Poly1305 encryption. Hash
 * digests every parameter with Blake2b, seeds two 1024-byte blocks per lane, fills the block
 * matrix pass by pass with CompressBlock, and stretches the XOR of the lanes' last blocks to the
 * output length. ChaCha20Poly1305Cipher drives one ChaCha20Engine and one Poly1305. Initialize
 * stores the key material, Encrypt or Decrypt stream chunks through both, and ProcessSegment
 * handles the last chunk and writes or checks the tag.
 */
using System;

namespace Asn1Codec {

	/// <summary>
	/// Settings persist across Hash calls. Hash needs a non-null salt and a positive parallelism,
	/// since it reads the salt's length and divides by the thread count.
	/// </summary>
	class Argon2Hasher {
		const int Argon2d = 0;
		const int Argon2i = 1;
		const int Argon2id = 2;
		int _size = 80;
		int _threads;
		int _blockCount;
		int _iterationCount;
		byte[] _salt;
		int _variant = Argon2d;

		public void SetVariant (int variant) { this._variant = variant; }
		public void SetPasses (int passes) { this._iterationCount = passes; }
		public void SetMemoryCost (int memoryCost) { this._blockCount = memoryCost; }
		public void SetParallelism (int parallelism) { this._threads = parallelism; }
		public void SetSalt (byte[] salt) { this._salt = salt; }
		public void SetVariantByName (string variant) { 
			if (CodecUtilities.EqualsIgnoreCase(variant, "Argon2d"))
				this._variant = Argon2d; 
			else if (CodecUtilities.EqualsIgnoreCase(variant, "Argon2i"))
				this._variant = Argon2i; 
			else if (CodecUtilities.EqualsIgnoreCase(variant, "Argon2id"))
				this._variant = Argon2id; 
		}

		public byte[] Hash (byte[] password, int password_offset, int password_length) {

			// Every parameter enters the first digest as a 32-bit little-endian word in this fixed
			// order, and the password and salt are each preceded by their length.
			Blake2b hasher = (Blake2b)CryptoHelper.CreateHashAlgorithm("blake2B");

			hasher.TransformBlock (Int32_BYTES_LittleEndian (_threads), 0, 4, null, 0);
			hasher.TransformBlock (Int32_BYTES_LittleEndian (_size), 0, 4, null, 0);
			hasher.TransformBlock (Int32_BYTES_LittleEndian (_blockCount), 0, 4, null, 0);
			hasher.TransformBlock (Int32_BYTES_LittleEndian (_iterationCount), 0, 4, null, 0);
			hasher.TransformBlock (Int32_BYTES_LittleEndian (0x13), 0, 4, null, 0);
			hasher.TransformBlock (Int32_BYTES_LittleEndian (_variant), 0, 4, null, 0);
			hasher.TransformBlock (Int32_BYTES_LittleEndian (password_length), 0, 4, null, 0);

			hasher.TransformBlock (password, password_offset, password_length, null, 0);

			hasher.TransformBlock (Int32_BYTES_LittleEndian (_salt.Length), 0, 4, null, 0);

			hasher.TransformBlock (_salt, 0, _salt.Length, null, 0);

			hasher.TransformBlock (Int32_BYTES_LittleEndian (0x00), 0, 4, null, 0);

			hasher.TransformFinalBlock (Int32_BYTES_LittleEndian (0x00), 0, 4);

			byte[] hash = CryptoHelper.GetHashValue (hasher);

			// Integer division drops any remainder: memory cost 100 with 4 threads gives 6-block
			// segments, 24-block lanes and 96 blocks in all. segment_count is the length of one
			// lane.
			uint segment_length = (uint) (_blockCount / (4 * _threads));
			uint segment_count = 4 * segment_length;
			uint thread_block_count = (uint) (_threads * segment_count);

			// Lanes are interleaved, so block j of lane l starts at byte (l + _threads * j) *
			// 1024. With 4 threads, block 1 of lane 2 starts at 6144.
			byte[] all_blocks = new byte[thread_block_count * 1024];

			// Block 0 of each lane is the length-prefixed 1024-byte expansion of the first digest,
			// a zero word and the lane number. The next loop uses one in place of zero to build
			// block 1.
			for (int i = 0; i < _threads; i++) {
				hasher = ResetHasher (hasher, 1024);
				hasher.TransformBlock (hash, 0, 64, null, 0);
				hasher.TransformBlock (Int32_BYTES_LittleEndian (0), 0, 4, null, 0);
				hasher.TransformFinalBlock (Int32_BYTES_LittleEndian (i), 0, 4);
				ExtractHash (hasher, 1024, all_blocks, i * 1024);
			}

			for (int i = 0; i < _threads; i++) {
				hasher = ResetHasher (hasher, 1024);
				hasher.TransformBlock (hash, 0, 64, null, 0);
				hasher.TransformBlock (Int32_BYTES_LittleEndian (1), 0, 4, null, 0);
				hasher.TransformFinalBlock (Int32_BYTES_LittleEndian (i), 0, 4);
				ExtractHash (hasher, 1024, all_blocks, (i + _threads) * 1024);
			}

			// Only the first segment of the first pass starts at 2, which skips the seeded blocks.
			// After that segment it becomes 0.
			uint start_index = 2;
			bool data_dependent = (_variant == Argon2d);
			// sound_array will also be used to store random_buffer when generating pseudo-random values
			byte[] sound_array = new byte[1024];

			for (int t = 0; t < _iterationCount; t++) {
				for (uint s = 0; s < 4; s++) {

					// Argon2d reads reference bits from memory throughout and Argon2i never does.
					// Argon2id does so from the third segment of the first pass onward, and the
					// flag is not cleared again.
					if (t == 0 && s == 2 && _variant == Argon2id)
						data_dependent = true;

					for (int l = 0; l < _threads; l++) {
						for (uint i = start_index; i < segment_length; i++) {

							uint current_index = s * segment_length + i;
							uint prev_index = (current_index == 0) ? segment_count - 1 : current_index - 1;
							uint rand_lower;
							uint rand_high;

							if (data_dependent) {
								rand_lower = ReadUInt32LE (all_blocks, (int) ((l + _threads * prev_index) * 1024));
								rand_high = ReadUInt32LE (all_blocks, (int) ((l + _threads * prev_index) * 1024 + 4));
							} else {
								// One address block serves 128 blocks, so it is rebuilt at each
								// segment's first block and at every multiple of 128. Its counter
								// starts at 1, so i = 130 uses counter 2.
								if (i == start_index || i % 128 == 0) {
									byte[] random_input = new byte[1024];
									WriteUInt64LE (random_input, 0, (ulong) t);
									WriteUInt64LE (random_input, 8, (ulong) l);
									WriteUInt64LE (random_input, 16, s);
									WriteUInt64LE (random_input, 24, thread_block_count);
									WriteUInt64LE (random_input, 32, (ulong) _iterationCount);
									WriteUInt64LE (random_input, 40, (ulong) _variant);
									WriteUInt64LE (random_input, 48, i / 128 + 1);

									// The input is compressed twice against zero blocks, because
									// sound_array is replaced by a fresh zero array before the
									// second compression.
									byte[] temp = new byte[1024];
									CompressBlock (temp, 0, temp, 0, random_input, 0);
									sound_array = new byte[1024];
									CompressBlock (sound_array, 0, sound_array, 0, temp, 0);
								}
								rand_lower = ReadUInt32LE (sound_array, 8 * (int) (i % 128));
								rand_high = ReadUInt32LE (sound_array, 8 * (int) (i % 128) + 4);
							}

							// In the first segment of the first pass the other lanes have no
							// finished blocks, so only the block's own lane is referenced.
							uint ref_thread = (t == 0 && s == 0) ? (uint) l : rand_high % (uint) _threads;
							// Later passes start the window at the following segment, which holds
							// the oldest data in the lane.
							uint start_position = (t == 0) ? 0 : ((s + 1) % 4) * segment_length;
							uint end_position;

							// The block's own lane may be read up to the previous block. Other
							// lanes are read only up to the last finished segment, and one block
							// less at a segment's first block.
							if (ref_thread == l)
								end_position = prev_index;
							else {
								end_position = segment_length * s;
								if (i == 0)
									end_position = (end_position + segment_count - 1) % segment_count;
							}

							// The size is taken modulo the lane length so that wrapping windows
							// stay positive: start 768, end 255 and lane length 1024 give 511.
							uint ref_area_size = (end_position + segment_count - start_position) % segment_count;

							ulong rand64;

							// Generate rand64
							rand64 = ((ulong) rand_lower * (ulong) rand_lower) >> 32;

							// Multiply rand64 by refAreaSize
							uint relative_position = (uint) (rand64 * (ulong) ref_area_size >> 32);

							// Squaring biases toward small values, and subtracting from the
							// window's end maps small values to recent blocks. A low value of 0
							// picks ref_area_size - 1, the newest block in the window.
							relative_position = ref_area_size - 1 - relative_position;
							uint ref_index = (start_position + relative_position) % segment_count;

							// The matrix starts zeroed, so in the first pass the compression
							// result simply becomes the block. Later passes XOR the result into
							// the old block.
							CompressBlock (all_blocks, (int) (l + _threads * current_index) * 1024, all_blocks, (int) (l + _threads * prev_index) * 1024, all_blocks, (int) (ref_thread + _threads * ref_index) * 1024);
						}
					}
					start_index = 0;
				}
			}

			// XOR the last block of every lane into last_block
			byte[] last_block = new byte[1024];
			System.Array.Copy (all_blocks, _threads * (segment_count - 1) * 1024, last_block, 0, 1024);
			for (int t = 1; t < _threads; t++) {
				XorBytes (last_block, 0, last_block, 0, all_blocks, (int) (t + _threads * (segment_count - 1)) * 1024, 1024);
			}

			byte[] out_bytes = new byte[_size];

			hasher = ResetHasher (hasher, _size);
			hasher.TransformFinalBlock (last_block, 0, 1024);
			ExtractHash (hasher, _size, out_bytes, 0);
			return out_bytes;
	    }

		byte[] Int32_BYTES_LittleEndian (int i) {
			return new byte[] { (byte) (i & 0xff), (byte)( (i >> 8) & 0xff), (byte) ((i >> 16) & 0xff), (byte) ((i >> 24) & 0xff) };
		}

		/// <summary>
		/// It acts only when add is a multiple of 16, as the 1024-byte calls here are. Otherwise
		/// lhs is left unchanged.
		/// </summary>
		void XorBytes (byte[] lhs, int lhs_offset, byte[] rhs, int rhs_offset, byte[] rhs1, int rhs1_offset, int add) {

			if ((add & 0x0f) == 0) {
				while (add >= 0x10) {
					add -= 0x10;
					for (int x = 0; x < 0x10; x++)
						lhs [lhs_offset++] = (byte) (rhs [rhs_offset++] ^ rhs1 [rhs1_offset++]);
				}
			}
		}

		uint ReadUInt32LE (byte[] bytes, int offset) {
			return bytes [offset] | (((uint) bytes [offset + 1]) << 8) | (((uint) bytes [offset + 2]) << 16) | (((uint) bytes [offset + 3]) << 24);
		}

		ulong ReadUInt64LE (byte[] bytes, int offset) {
			return bytes [offset] | (((ulong) bytes [offset + 1]) << 8) | (((ulong) bytes [offset + 2]) << 16) |
				(((ulong) bytes [offset + 3]) << 24) | (((ulong) bytes [offset + 4]) << 32) | (((ulong) bytes [offset + 5]) << 40) |
				(((ulong) bytes [offset + 6]) << 48) | (((ulong) bytes [offset + 7]) << 56);
		}

		void WriteUInt64LE (byte[] bytes, int offset, ulong data) {
			bytes [offset] = (byte) (data);
			bytes [offset + 1] = (byte) (data >> 8);
			bytes [offset + 2] = (byte) (data >> 16);
			bytes [offset + 3] = (byte) (data >> 24);
			bytes [offset + 4] = (byte) (data >> 32);
			bytes [offset + 5] = (byte) (data >> 40);
			bytes [offset + 6] = (byte) (data >> 48);
			bytes [offset + 7] = (byte) (data >> 56);
		}

		/// <summary>
		/// The digest size is capped at 64 bytes, and the full requested length is hashed as a
		/// 4-byte prefix. Callers then add their input and a final block.
		/// </summary>
		Blake2b ResetHasher (Blake2b hasher, int newSize) {
			hasher.Initialize ();
			hasher.SetDigestSize (newSize > 64 ? 64 : newSize);
			hasher.TransformBlock (Int32_BYTES_LittleEndian (newSize), 0, 4, null, 0);
			return hasher;
		}

		/// <summary>
		/// Expects a finished digest. While more than 64 bytes remain, it keeps 32 bytes of the
		/// 64-byte digest and rehashes that whole digest at the next size. For 80 bytes this gives
		/// 32 bytes, then a 48-byte digest; for 1024 it takes thirty 32-byte steps, then 64 bytes.
		/// </summary>
		Blake2b ExtractHash (Blake2b hasher, int size, byte[] arr, int offset) {
			int cur = offset;
			byte[] cumulative = null;
			while (size > 64) {
				cumulative = CryptoHelper.GetHashValue (hasher);
				Array.Copy (cumulative, 0, arr, cur, 32);
				cur += 32;
				size -= 32;
				hasher.Initialize ();
				hasher.SetDigestSize (size > 64 ? 64 : size);
				hasher.TransformFinalBlock (cumulative, 0, 64);
			}
			cumulative = CryptoHelper.GetHashValue (hasher);
			Array.Copy (cumulative, 0, arr, cur, size);
			return hasher;
		}

		ulong RotateRight (ulong w, int c) {
			int cL = 63 & -c;
			int cR = 63 & c;
			return ( w << cL ) | ( w >> cR );
		}

		/// <summary>
		/// Each addition also adds twice the product of both words' low 32 bits, and the sum wraps
		/// at 64 bits.
		/// </summary>
		void Mix (ulong[] s, int a, int b, int c, int d) {
			s [a] += s [b] + 2 * (s [a] & 0xffffffff) * (s [b] & 0xffffffff);
			s [d] = RotateRight (s [d] ^ s [a], 32);
			s [c] += s [d] + 2 * (s [c] & 0xffffffff) * (s [d] & 0xffffffff);
			s [b] = RotateRight (s [b] ^ s [c], 24);
			s [a] += s [b] + 2 * (s [a] & 0xffffffff) * (s [b] & 0xffffffff);
			s [d] = RotateRight (s [d] ^ s [a], 16);
			s [c] += s [d] + 2 * (s [c] & 0xffffffff) * (s [d] & 0xffffffff);
			s [b] = RotateRight (s [b] ^ s [c], 63);
		}

		/// <summary>
		/// Loads 16 words in pairs, with stride bi from blocks and stride st into state. It then
		/// mixes them as a 4-by-4 grid: four column mixes, then four diagonal mixes.
		/// </summary>
		void Permute (ulong[] state, int v, int st, ulong[] blocks, int b, int bi) {
			for (int z = 0; z < 8; z++) {
				state [v + z * st] = blocks [b + z * bi];
				state [v + z * st + 1] = blocks [b + z * bi + 1];
			}
			Mix (state, v, v + 2 * st, v + 4 * st, v + 6 * st);
			Mix (state, v + 1, v + 2 * st + 1, v + 4 * st + 1, v + 6 * st + 1);
			Mix (state, v + st, v + 3 * st, v + 5 * st, v + 7 * st);
			Mix (state, v + st + 1, v + 3 * st + 1, v + 5 * st + 1, v + 7 * st + 1);
			Mix (state, v, v + 2 * st + 1, v + 5 * st, v + 7 * st + 1);
			Mix (state, v + 1, v + 3 * st, v + 5 * st + 1, v + 6 * st);
			Mix (state, v + st, v + 3 * st + 1, v + 4 * st, v + 6 * st + 1);
			Mix (state, v + st + 1, v + 2 * st, v + 4 * st + 1, v + 7 * st);
		}

		/// <summary>
		/// Sets buffer ^= X ^ P(X), where X = lhs XOR rhs, over 128 64-bit words. The inputs are
		/// read into message before buffer is written, so Hash can pass ranges of one array for all
		/// three.
		/// </summary>
		void CompressBlock (byte[] buffer, int bufferOffset, byte[] lhs, int lhsOffset, byte[] rhs, int rhsOffset) {
			
			ulong[] message = new ulong[128];
			ulong[] firstTransposed = new ulong[128];
			ulong[] finalGBlock = new ulong[128];

			for (int i = 0; i < 128; i++)
				message [i] = ReadUInt64LE (lhs, lhsOffset + 8 * i) ^ ReadUInt64LE (rhs, rhsOffset + 8 * i);

			for (int i = 0; i < 8; i++)
				Permute (firstTransposed, 16 * i, 2, message, 16 * i, 2);

			// The second pass mixes columns, each made of two adjacent words at the same place in
			// each of the eight rows.
			for (int i = 0; i < 8; i++)
				Permute (finalGBlock, 2 * i, 16, firstTransposed, 2 * i, 16);

			for (int i = 0; i < 128; i++)
				WriteUInt64LE (buffer, bufferOffset + 8 * i, ReadUInt64LE (buffer, bufferOffset + 8 * i) ^ message [i] ^ finalGBlock [i]);
		}
	}

	/// <summary>
	/// _ws holds the state, _bb the current 64-byte keystream block and _off the position in it.
	/// The position is carried across calls, so one stream can be fed in chunks of any size.
	/// </summary>
	class ChaCha20Engine {
		public const int StateSize = 16;
		const int CHACHA_ROUNDS = 20;

		private int _off;
		private ulong _counter;
		private uint[] _ws = new uint[StateSize];
		private uint[] _blk = new uint[StateSize];
		private byte[] _bb = new byte[64];

		public ChaCha20Engine () { Reset (); }

		public void Reset () {
			for (int i = 0; i < StateSize; ++i)
				_ws[i] = _blk[i] = 0;

			for (int i = 0; i < 64; ++i)
				_bb [i] = 0;

			_off = 0;
			_counter = 0;
		}

	    public void Initialize (byte[] key, byte[] nonce, long ic) {
			SetupState (_ws, key, nonce, ic);
			_off = 0;
		}

		public void XorKeyStream (byte[] data) { 
			GenerateKeyStream (data, _ws, _blk, _bb, _off);
			_off += data.Length;
			_off %= 64;
		}

		public void ProcessKeyStream (byte[] data) { 
			GenerateKeyStream (data, _ws, _blk, _bb, _off);
			_off += data.Length;
			_off %= 64;
		}

		public ulong GetCounter () { return _counter; }

		/// <summary>
		/// Values below 2^32 replace only word 12. Larger values put the high half in word 12 and
		/// the low half in word 13. _counter only records the value.
		/// </summary>
		public int SetCounter (ulong c) { 
			
			uint index1 = (uint) (c >> 32);
			uint index2 = (uint) c;

			if (c > 0 && index1 > 0) {
				_ws [12] = index1;
				_ws [13] = index2;
			} else
				_ws [12] = index2;

			_counter = c;
			return 0;
		}

		/// <summary>
		/// Runs ten double rounds for 20 rounds, columns then diagonals, then adds the input state
		/// back and writes the result as 64 little-endian bytes.
		/// </summary>
		private static void ChaChaBlock (int rounds, uint[] input, uint[] x, byte[] output) {
			Array.Copy (input, 0, x, 0, StateSize);

			for (int i = rounds; i > 0; i -= 2) {
				x [0] += x [4]; x [12] = RotateLeft (x [12] ^ x[0], 16); x [8] += x [12]; x [4] = RotateLeft (x [4] ^ x[8], 12);
				x [0] += x [4]; x [12] = RotateLeft (x [12] ^ x[0], 8); x[8] += x[12]; x[4] = RotateLeft (x [4] ^ x[8], 7);
				x [1] += x [5]; x [13] = RotateLeft (x [13] ^ x[1], 16); x[9] += x[13]; x[5] = RotateLeft (x[5] ^ x[9], 12);
				x [1] += x [5]; x [13] = RotateLeft (x [13] ^ x[1], 8); x[9] += x[13]; x[5] = RotateLeft (x[5] ^ x[9], 7);
				x [2] += x [6]; x [14] = RotateLeft (x [14] ^ x[2], 16); x[10] += x[14]; x[6] = RotateLeft (x [6] ^ x[10], 12);
				x [2] += x [6]; x [14] = RotateLeft (x [14] ^ x[2], 8); x[10] += x[14]; x[6] = RotateLeft (x [6] ^ x [10], 7);
				x [3] += x [7]; x [15] = RotateLeft (x [15] ^ x[3], 16); x[11] += x[15]; x[7] = RotateLeft (x [7] ^ x[11], 12);
				x [3] += x [7]; x [15] = RotateLeft (x [15] ^ x [3], 8); x[11] += x[15]; x[7] = RotateLeft (x [7] ^ x [11], 7);

				x[0] += x[5]; x[15] = RotateLeft(x[15] ^ x[0], 16); x[10] += x[15]; x[5] = RotateLeft(x[5] ^ x[10], 12);
				x[0] += x[5]; x[15] = RotateLeft(x[15] ^ x[0], 8); x[10] += x[15]; x[5] = RotateLeft(x[5] ^ x[10], 7);
				x[1] += x[6]; x[12] = RotateLeft(x[12] ^ x[1], 16); x[11] += x[12]; x[6] = RotateLeft(x[6] ^ x[11], 12);
				x[1] += x[6]; x[12] = RotateLeft(x[12] ^ x[1], 8); x[11] += x[12]; x[6] = RotateLeft(x[6] ^ x[11], 7);
				x[2] += x[7]; x[13] = RotateLeft(x[13] ^ x[2], 16); x[8] += x[13]; x[7] = RotateLeft(x[7] ^ x[8], 12);
				x[2] += x[7]; x[13] = RotateLeft(x[13] ^ x[2], 8); x[8] += x[13]; x[7] = RotateLeft(x[7] ^ x[8], 7);
				x[3] += x[4]; x[14] = RotateLeft(x[14] ^ x[3], 16); x[9] += x[14]; x[4] = RotateLeft(x[4] ^ x[9], 12);
				x[3] += x[4]; x[14] = RotateLeft(x[14] ^ x[3], 8); x[9] += x[14]; x[4] = RotateLeft(x[4] ^ x[9], 7);
			}
			for (int i = 0; i < StateSize; ++i) {
				WriteUInt32LE(x[i] + input[i], output, i * 4);
			}
		}

		private static uint ReadUInt32LE(byte[] x, int off) {
			return (uint) (
				(x[off] & 0xff) |
				(((uint) x[off + 1]) << 8 & 0xff00) |
				(((uint) x[off + 2]) << 16 & 0xff0000) |
				(((uint) x[off + 3]) << 24 & 0xff000000)
			);
		}

		public static void WriteUInt32LE (uint value, byte[] output, int off) {
			output [off++] = (byte) (value);
			output [off++] = (byte) (value >> 8);
			output [off++] = (byte) (value >> 16);
			output [off++] = (byte) (value >> 24);
		}

		private static uint RotateLeft (uint i, int k) {
			// A uint shift count uses only its low five bits, so >> -k shifts by 32 - k.
			return (i << k) | (i >> (-k));
		}

		private static uint[] Sigma = {
			0x61707865, 0x3320646e, 0x79622d32, 0x6b206574
		};


		/// <summary>
		/// A 12-byte nonce puts a 32-bit counter in word 12. An 8-byte nonce puts the counter's
		/// high half in word 12 and its low half in word 13. Any other length leaves words 12-15
		/// unchanged.
		/// </summary>
		public static void SetupState(uint[] state, byte[] key, byte[] nonce, long counter) {
			Array.Copy (Sigma, 0, state, 0, 4);
			state [4] = ReadUInt32LE (key, 0);
			state [5] = ReadUInt32LE (key, 4);
			state [6] = ReadUInt32LE (key, 8);
			state [7] = ReadUInt32LE (key, 12);
			state [8] = ReadUInt32LE (key, 16);
			state [9] = ReadUInt32LE (key, 20);
			state [10] = ReadUInt32LE (key, 24);
			state [11] = ReadUInt32LE (key, 28);
			if (nonce.Length == 12) {
				state [12] = (uint) counter;
				state [13] = ReadUInt32LE (nonce, 0);
				state [14] = ReadUInt32LE (nonce, 4);
				state [15] = ReadUInt32LE (nonce, 8);
			} else if (nonce.Length == 8) {
				state [12] = (uint) ((ulong) counter >> 32);
				state [13] = (uint) counter;
				state [14] = ReadUInt32LE (nonce, 0);
				state [15] = ReadUInt32LE (nonce, 4);
			}
		}

		/// <summary>
		/// A new block is made only when the position reaches a multiple of 64. For example, offset
		/// 60 with 10 bytes uses bytes 60-63 of the saved block, then a new block for the remaining
		/// 6.
		/// </summary>
		internal static void GenerateKeyStream (byte[] buf, uint[] state, uint[] working, byte[] keyStream, int offset) {
			for (int j = 0; j < buf.Length; j++) {
				int position = (j + offset) % 64;
				if (position == 0) {
					ChaChaBlock (CHACHA_ROUNDS, state, working, keyStream);
					if (++state[12] == 0)
						throw new InvalidPaddingException ("The ChaCha counter overflow.");
				}
				buf [j] = (byte) (keyStream [position] ^ buf [j]);
			}
		}
	}


	/// <summary>
	/// ProcessSegment finishes in the direction set by Initialize or by the latest Encrypt or
	/// Decrypt, since those set _forEncryption after processing.
	/// </summary>
	class ChaCha20Poly1305Cipher {

		const int none = 0;
		const int aad = 1;       // reading/processing AAD
		const int text = 2;       // reading/processing data

		/// <summary>
		/// The state is none until the MAC is keyed, aad after the associated data, and text while
		/// data flows. Finish resets it to none.
		/// </summary>
		private int _state = none;
		private ChaCha20Engine _stream = new ChaCha20Engine ();
		private Poly1305 _mac = new Poly1305 ();
		private long _bytesProcessed;
		private byte[] _initialAssociatedText;
		private byte[] _iv;
		private byte[] _key;
		private long _keyStreamOffset;
		private bool _forEncryption = true;
		private byte[] _tag = new byte[16];
		private int _macSize = 128;
		private bool _detached;

		public ChaCha20Poly1305Cipher () {
			Reset ();
		}

		public int Reset () {
			_stream.Reset ();
			_mac.Reset ();
			_state = none;
			_bytesProcessed = 0;
			_forEncryption = true;
			_tag = new byte [16];
			_macSize = 128;
			_initialAssociatedText = null;
			_iv = null;
			_key = null;
			_keyStreamOffset = 0;
			_detached = false;
			return 0;
		}

		public byte[] GetTag () {
			return _tag;
		}

		public void SetTag (byte[] tag) {
			this._tag = tag;
		}

		public bool IsDetached () {
			return _detached;
		}

		public void SetDetached (bool b) {
			this._detached = b;
		}

		public void Initialize (byte[] key, byte[] iv, byte[] associatedText, byte[] tag, int macSize, long initialKeyStreamOffset, bool forEncryption ) {
			this._key = key;
			this._iv = iv;
			this._initialAssociatedText = associatedText;
			this._tag = tag;
			this._macSize = macSize;
			this._keyStreamOffset = initialKeyStreamOffset;
			this._forEncryption = forEncryption;
			this._mac.Clear ();
		}

		public void SetParameters (byte[] iv, byte[] associatedText, byte[] tag, int macSize ) {
			this._iv = iv;
			this._initialAssociatedText = associatedText;
			this._tag = tag;
			this._macSize = macSize;
			
			_stream.Reset ();
			_mac.Reset ();

			_bytesProcessed = 0;
			_state = none;
		}

		public byte[] Encrypt (byte[] data) {
			data = Process (data, true);
			_forEncryption = true;
			return data;
		}

		public byte[] Decrypt (byte[] data) {
			data = Process (data, false);
			_forEncryption = false;
			return data;
		}
		
		public byte[] ProcessSegment (byte[] data, int offset, int length ) {
			return Finish (data, offset, length, _tag, _forEncryption);
		}

		/// <summary>
		/// The MAC key is the keystream block at the given counter. Using up a whole block leaves
		/// the stream at the next block boundary for the data.
		/// </summary>
		private void InitializeMac(byte[] key, byte[] iv, long counter) {
			byte[] macKey = new byte[64];
			_stream.Initialize (key, iv, counter);
			_stream.XorKeyStream (macKey);
			_mac.SetKey (macKey);
			_state = none;
		}

		/// <summary>
		/// Associated data is padded to a multiple of 16 unless detached, so 20 bytes get 12 zero
		/// bytes.
		/// </summary>
		private void ProcessAad(byte[] associatedText) {
			int remainder = (associatedText.Length % 16);
			_mac.Update (associatedText, 0, associatedText.Length);
			if (remainder > 0 && !_detached) {
				byte[] padding = new byte[16 - remainder];
				_mac.Update (padding, 0, padding.Length);
			}
			_state = aad;
		}

		private byte[] Process(byte[] data, bool encrypt) {

			// Any call outside the data phase starts a new message: it rekeys the MAC, then hashes
			// the associated data.
			if (_state != text) {
				InitializeMac (_key, _iv, _keyStreamOffset);
				ProcessAad (_initialAssociatedText);
			}

			if (_state == aad) {
				_state = text;
			}
			if (_state != text)
				throw new InvalidPaddingException ("Invalid arguments.");

			if (data == null)
				data = new byte[0];

			_bytesProcessed += data.Length;
			// The MAC always covers ciphertext, so the order of the two steps flips with the
			// direction.
			if (encrypt == true) {
				_stream.XorKeyStream (data);
				_mac.Update (data, 0, data.Length);
			} else {
				_mac.Update (data, 0, data.Length);
				_stream.XorKeyStream (data);
			}
			return data;
		}

		/// <summary>
		/// Pads the data to 16 bytes and adds both lengths unless detached, then finishes the MAC.
		/// Encryption copies _macSize/8 tag bytes into _tag; decryption compares the given tag with
		/// the computed one and throws on mismatch.
		/// </summary>
		private byte[] Finish (byte[] data, int offset, int length, byte[] tag, bool encrypt) {
			if ( offset + length > data.Length)
				throw new System.Exception("Offset and length combination goes beyond bounds of array.");

			byte[] segment = new byte[length];
			System.Array.Copy (data, offset, segment, 0, length);
			byte[] result = Process (segment, encrypt);
			
			if (_state != text)
				throw new InvalidPaddingException ("Invalid arguments");

			if (_detached == false ) {
				byte[] lengthBytes = new byte[8];
				int remainder = (int) (_bytesProcessed % 16);
				if (remainder > 0) {
					byte[] padding = new byte[16 - remainder];
					_mac.Update(padding, 0, padding.Length);
				}
				WriteLength(lengthBytes, (ulong) _initialAssociatedText.Length);
				_mac.Update(lengthBytes, 0, lengthBytes.Length);
				WriteLength(lengthBytes, (ulong) _bytesProcessed);
				_mac.Update(lengthBytes, 0, lengthBytes.Length);
			}

			_mac.Finish();

			if (encrypt == true) {
				if (_tag == null)
					_tag = new byte[_macSize / 8];
				System.Array.Copy( _mac.GetTag(), 0, _tag, 0, _macSize / 8);
			} else {
				if (tag == null || tag.Length == 0)
					throw new InvalidPaddingException( "tag not exists.");
				else if (CodecUtilities.BytesEqual(tag, _mac.GetTag()) == false)
					throw new MailException (2001, "Failed to decrypt: invalid cipher/tag.");
			}
			// The next Process call then rekeys from the stored key, nonce and offset.
			_state = none;
			return result;
		}

		/// <summary>
		/// Writes the value as 8 little-endian bytes, so 300 gives 2C 01 00 00 00 00 00 00.
		/// </summary>
		private static void WriteLength(byte[] buffer, ulong value) {
			int high = (int)(value >> 32);
			if (buffer == null || buffer.Length < 8)
				buffer = new byte[8];
			for (int i = 0; i < 4; i++) {
				buffer[i] = (byte)(value >> 8 * i);
			}
			for (int i = 0; i < 4; i++) {
				buffer[4 + i] = (byte)(high >> 8 * i);
			}
		}
	} // End of ChaCha20Poly1305Cipher
}
