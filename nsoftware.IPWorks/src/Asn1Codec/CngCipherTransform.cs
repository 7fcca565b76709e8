/*
 * Encrypts and decrypts byte buffers with AES through the Windows CNG (BCrypt) API in ECB, CBC and
 * CFB modes, a counter mode selected by mode value 6, and an XTS mode selected by mode value 7.
 * Initialize or InitializeKeys opens an algorithm provider and imports one or two keys into
 * unmanaged memory held in instance fields. EncryptBlocks and DecryptBlocks then dispatch on the
 * stored mode. The XTS methods either pass the data unit number to the native XTS-AES provider or,
 * when the static probe found none, build per-block tweaks themselves from a second ECB key.
 * Counter state lives in _iv and XTS unit state in _dataUnitNumber, both advanced by each call,
 * and Dispose or the finalizer frees every native handle and buffer.
 */
using System;
using System.Security.Cryptography;
using System.Runtime.InteropServices;

namespace Asn1Codec{

	/// <summary>
	/// One instance holds at most one provider handle and up to two imported keys; re-initializing
	/// releases the current keys through ReleaseKeys before new ones are imported, so keys must be
	/// set before any Encrypt or Decrypt call.
	/// </summary>
	internal class CngCipherTransform{
		/// <summary>
		/// AES block length in bytes; it also serves as the IV length, the counter width in counter
		/// mode and the XTS tweak size.
		/// </summary>
		internal const int AesBlockSize = 16;
		/// <summary>
		/// Default XTS data unit length, 512 bytes, which is 32 AES blocks; EncryptSector and
		/// DecryptSector require data lengths that are multiples of it.
		/// </summary>
		internal const int XtsMessageBlockLength = 512;
		private CipherMode _cipherMode;
		private PaddingMode _paddingMode;
		#region "Fields"
		/// <summary>
		/// Bytes consumed per cipher step: 16 in every mode except CFB, where it is feedbackSize /
		/// 8, so 8-bit feedback gives 1 and 128-bit feedback gives 16.
		/// </summary>
		private int _inputBlockSize = 16;
		private IntPtr _algorithmHandle = IntPtr.Zero;
		private IntPtr _keyHandle = IntPtr.Zero;
		/// <summary>
		/// Unmanaged buffer sized from the provider's ObjectLength property and handed to ImportKey
		/// as the key's storage; it is freed in ReleaseKeys.
		/// </summary>
		private IntPtr _keyObject = IntPtr.Zero;
		/// <summary>
		/// Second key used only by the software XTS path, where it encrypts the data unit number to
		/// produce the first tweak of each unit.
		/// </summary>
		private IntPtr _tweakKeyHandle = IntPtr.Zero;
		private IntPtr _tweakKeyObject = IntPtr.Zero;

		/// <summary>
		/// Chaining value handed to each BCrypt call; null with length 0 in ECB, and in counter
		/// mode it is the counter block itself, advanced by ProcessCounterMode.
		/// </summary>
		private byte[] _iv;
		private int _ivLength;
		/// <summary>
		/// Scratch buffer reused across counter-mode calls; it grows to the largest rounded-up
		/// request and never shrinks.
		/// </summary>
		private byte[] _counterBuffer = EmptyBytes.Value;

		/// <summary>
		/// Unit number used by the next XTS EncryptBlocks or DecryptBlocks call; SetDataUnitNumber
		/// sets it and EncryptXtsData adds processed bytes / _dataUnitLength after each call.
		/// </summary>
		private long _dataUnitNumber;
		private int _dataUnitLength;
		/// <summary>
		/// Set once by the static constructor and shared by all instances; it decides between
		/// native and software XTS everywhere below.
		/// </summary>
		private static bool _xtsSupported = false;
		#endregion

		#region "Constructors"
		public CngCipherTransform() {}
		#endregion

		#region "Finalizer"
		/// <summary>
		/// Probes whether an XTS-AES provider can be opened; a status of 0 means yes. The probe
		/// handle is closed at once, so only the flag survives.
		/// </summary>
		static CngCipherTransform() {
			IntPtr provider = IntPtr.Zero;
			_xtsSupported = BCryptNative.OpenAlgorithmProvider(out provider, "XTS-AES", null, 0) == 0;
			if (provider != IntPtr.Zero) {
				BCryptNative.CloseAlgorithmProvider(provider, 0);
				provider = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Runs the same release path as Dispose, so native handles and key buffers are freed even
		/// if Dispose is never called.
		/// </summary>
		~CngCipherTransform() {
			Dispose(false);
		} //Destructor
		#endregion

		#region "Static Encryption"
		/// <summary>
		/// Sets up a non-XTS mode: stores padding and mode, prepares a 16-byte IV buffer except in
		/// ECB, opens the AES provider, selects the chaining mode, sets the CFB block length when
		/// needed and imports key as a key data blob. Mode value 7 instead goes to InitializeKeys
		/// with a 512-byte data unit, ignoring iv.
		/// </summary>
		internal void Initialize(byte[] key, byte[] iv, bool encrypt, CipherMode mode, PaddingMode padding, int feedbackSize) {
			int status = 0;
			_paddingMode = padding;
			_cipherMode = mode;
			// Mode value 7 takes the XTS route, where key holds the whole XTS key material and no
			// IV is kept.
			if ((int)_cipherMode == 7) {
				InitializeKeys(key, XtsMessageBlockLength);
				return;
			}

			if (mode == CipherMode.ECB) {
				_iv = null;
				_ivLength = 0;
			} else {
				_iv = new byte[AesBlockSize];
				_ivLength = AesBlockSize;
				SystemUtil.CopyBytes(iv, 0, _iv, 0, iv.Length);
			}

			status = BCryptNative.OpenAlgorithmProvider(out _algorithmHandle, "AES", null, 0);
			if (status != 0) {
				throw new MailException(1003, "Cannot open AES algorithm provider.");
			}
			byte[] chainingMode;
			if (mode == CipherMode.CBC) {
				chainingMode = System.Text.Encoding.Unicode.GetBytes(BCryptNative.CbcModeName);
			} else if (mode == CipherMode.ECB) {
				chainingMode = System.Text.Encoding.Unicode.GetBytes(BCryptNative.EcbModeName);
			} else if (mode == CipherMode.CFB) {
				chainingMode = System.Text.Encoding.Unicode.GetBytes(BCryptNative.CfbModeName);
			} else if (mode == (CipherMode)6) {
				chainingMode = System.Text.Encoding.Unicode.GetBytes(BCryptNative.EcbModeName);
			} else {
				throw new MailException(1001, "Invalid cipher mode.");
			}
			BCryptNative.SetPropertyOrThrow(_algorithmHandle, BCryptNative.ChainingModeProperty, chainingMode);

			// CFB converts the feedback size from bits to bytes. If the provider answers
			// STATUS_NOT_SUPPORTED, only a 16-byte feedback is rejected and other sizes continue;
			// any other nonzero status throws.
			if (mode == CipherMode.CFB) {
				_inputBlockSize = feedbackSize / 8;
				var blockLength = System.BitConverter.GetBytes(_inputBlockSize);
				status = BCryptNative.SetPropertyStatus(_algorithmHandle, BCryptNative.MessageBlockLengthProperty, blockLength, 0);
				if (status == -1073741637) { //STATUS_NOT_SUPPORTED
					if (_inputBlockSize == AesBlockSize)
						throw new MailException(1001, "CFB 128 cipher mode is not supported.");
				} else if (status != 0) {
					throw new MailException(1001, "Failed to set cipher mode. Error code: " + status);
				}
			} else {
				_inputBlockSize = AesBlockSize;
			}

			// Existing keys are released before a new key object is allocated, so a repeated
			// Initialize does not leave earlier key handles or buffers behind.
			ReleaseKeys();

			// ObjectLength tells how large the unmanaged key object buffer must be for this
			// provider.
			int objectLength = BitConverter.ToInt32(BCryptNative.GetPropertyBytes(_algorithmHandle, BCryptNative.ObjectLengthProperty), 0);
			_keyObject = Marshal.AllocHGlobal(objectLength);
			// Blob layout is magic, a 4-byte version field, a 4-byte key length and the key bytes;
			// a 32-byte key gives KeyDataBlobMagic.Length + 40 bytes.
			byte[] keyBlob = new byte[BCryptNative.KeyDataBlobMagic.Length + 4 + 4 + key.Length];
			int offset = 0;
			SystemUtil.CopyBytes(BCryptNative.KeyDataBlobMagic, 0, keyBlob, offset, BCryptNative.KeyDataBlobMagic.Length);
			offset += BCryptNative.KeyDataBlobMagic.Length;
			// Only the first byte of the version field is written; the other three stay zero from
			// the new array, giving version 1 in little-endian form.
			keyBlob[offset] = 1; offset += 4;
			SystemUtil.CopyBytes(BitConverter.GetBytes(key.Length), 0, keyBlob, offset, 4);
			offset += 4;
			SystemUtil.CopyBytes(key, 0, keyBlob, offset, key.Length);

			status = (int)BCryptNative.ImportKey(_algorithmHandle, IntPtr.Zero, BCryptNative.KeyDataBlobType, out _keyHandle, _keyObject, objectLength, keyBlob, keyBlob.Length, 0);
			if (status != 0) {
				throw new MailException(1004, "Cannot import key. Error code: " + status);
			}
		}

		/// <summary>
		/// Switches the instance to XTS with the default 512-byte data unit.
		/// </summary>
		internal void SetXtsKey(byte[] key) {
			InitializeKeys(key, XtsMessageBlockLength);
		}

		/// <summary>
		/// Puts the instance into XTS mode (value 7) with the given data unit length. With native
		/// support the whole key goes to GenerateSymmetricKey and the unit length is set on the key
		/// handle. Otherwise the key is split in halves, the first becoming the data key and the
		/// second the tweak key, and both are imported into one ECB AES provider with separate key
		/// objects; a 64-byte key yields two 32-byte keys.
		/// </summary>
		internal void InitializeKeys(byte[] key, int messageBlockLength) {
			int status = 0;
			ReleaseKeys();
			_cipherMode = (CipherMode)7;
			_dataUnitLength = messageBlockLength;

			if (_xtsSupported) {
				status = BCryptNative.OpenAlgorithmProvider(out _algorithmHandle, "XTS-AES", null, 0);
				if (status != 0) {
					throw new MailException(1003, "Cannot open XTS-AES algorithm provider.");
				}

				status = BCryptNative.GenerateSymmetricKey(_algorithmHandle, out _keyHandle, null, 0, key, key.Length, 0);
				if (status != 0) {
					throw new MailException(1004, "Failed to generate symmetric key.");
				}

				byte[] blockLength = System.BitConverter.GetBytes(messageBlockLength);
				status = BCryptNative.SetProperty(_keyHandle, BCryptNative.MessageBlockLengthProperty, blockLength, blockLength.Length, 0);
				if (status != 0) {
					throw new MailException(1005, "Failed to set MessageBlockLength property.");
				}
			} else {
				byte[] dataKey = CodecUtilities.SliceBytes(key, 0, key.Length / 2);
				byte[] tweakKey = CodecUtilities.SliceBytes(key, key.Length / 2, key.Length / 2);

				status = BCryptNative.OpenAlgorithmProvider(out _algorithmHandle, "AES", null, 0);
				if (status != 0) {
					throw new MailException(1003, "Cannot open AES algorithm provider.");
				} else {
					// ECB is chosen because the software XTS path applies tweaks in managed code
					// and needs only independent block encryption.
					BCryptNative.SetPropertyOrThrow(_algorithmHandle, BCryptNative.ChainingModeProperty, System.Text.Encoding.Unicode.GetBytes(BCryptNative.EcbModeName));
					int objectLength = BitConverter.ToInt32(BCryptNative.GetPropertyBytes(_algorithmHandle, BCryptNative.ObjectLengthProperty), 0);

					_keyObject = Marshal.AllocHGlobal(objectLength);
					ByteBuffer dataKeyBlob = new ByteBuffer();
					dataKeyBlob.Append(BCryptNative.KeyDataBlobMagic);
					dataKeyBlob.Append(new byte[]{0x01, 0x00, 0x00, 0x00});
					dataKeyBlob.Append(BitConverter.GetBytes(dataKey.Length), 0, 4);
					dataKeyBlob.Append(dataKey, 0, dataKey.Length);

					status = (int)BCryptNative.ImportKey(_algorithmHandle, IntPtr.Zero, BCryptNative.KeyDataBlobType, out _keyHandle, _keyObject, objectLength, dataKeyBlob.ToArray(), dataKeyBlob.GetLength(), 0);
					if (status != 0) {
						throw new MailException(1004, "Cannot import key. Error code: " + status);
					}

					// The tweak key gets its own key object of the same ObjectLength, since each
					// imported key needs separate storage.
					_tweakKeyObject = Marshal.AllocHGlobal(objectLength);
					ByteBuffer tweakKeyBlob = new ByteBuffer();
					tweakKeyBlob.Append(BCryptNative.KeyDataBlobMagic);
					tweakKeyBlob.Append(new byte[]{0x01, 0x00, 0x00, 0x00});
					tweakKeyBlob.Append(BitConverter.GetBytes(tweakKey.Length), 0, 4);
					tweakKeyBlob.Append(tweakKey, 0, tweakKey.Length);

					status = (int)BCryptNative.ImportKey(_algorithmHandle, IntPtr.Zero, BCryptNative.KeyDataBlobType, out _tweakKeyHandle, _tweakKeyObject, objectLength, tweakKeyBlob.ToArray(), tweakKeyBlob.GetLength(), 0);
					if (status != 0) {
						throw new MailException(1004, "Cannot import key. Error code: " + status);
					}
				}
			}
		}

		internal CipherMode GetCipherMode() {
			return _cipherMode;
		}

		internal PaddingMode GetPaddingMode() {
			return _paddingMode;
		}

		internal int GetInputBlockSize() {
			return _inputBlockSize;
		}

		/// <summary>
		/// Encrypts count bytes from input into output and returns the bytes written. XTS mode goes
		/// to EncryptXtsData with the stored unit number. Other modes encrypt whole blocks, and a
		/// partial tail is accepted only on the final call with padding, where it becomes one
		/// padded extra block.
		/// </summary>
		internal int EncryptBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset, bool isFinal) {
			if ((int)_cipherMode == 7)
				return EncryptXtsData(input, inputOffset, count, output, outputOffset, _dataUnitNumber, true, isFinal);

			int status = 0;
			bool counterMode = _cipherMode == (CipherMode)6;

			int remainder;
			// With no padding and a 1-byte step (CFB with 8-bit feedback) any length is a whole
			// number of steps, so nothing is treated as a remainder.
			if (_paddingMode == PaddingMode.None && _inputBlockSize == 1) {
				remainder = 0;
			} else {
				remainder = count % AesBlockSize;
			}
			if (isFinal) {
				if (remainder > 0 && _paddingMode == PaddingMode.None) {
					throw new MailException(1002, "Length is not a multiple of InputBlockSize and Padding is set to None.");
				} else if (_paddingMode != PaddingMode.None && output.Length - outputOffset < count + _inputBlockSize - remainder) {
					throw new MailException(1005, "The output buffer is too small.");
				}
			} else if (remainder > 0) {
				throw new MailException(1005, "Length must be a multiple of InputBlockSize.");
			}

			int total = 0;

			int written = 0;
			// Only the whole-block part is encrypted in the loop; the remainder waits for the
			// padding step.
			int pending = count - remainder;

			byte[] source = input;
			byte[] target = output;

			// The loop repeats until the bytes BCrypt reports written cover the whole-block
			// portion; pending is recomputed from what is left on each pass.
			while (pending > total) {
				pending = count - remainder - total;
				if (counterMode) {
					written = ProcessCounterMode(input, inputOffset, pending, output, outputOffset);
				} else {
					// BCrypt is called with arrays starting at index 0, so non-zero offsets go
					// through temporary copies that are copied back after the call.
					if (inputOffset > 0) {
						source = new byte[pending];
						Array.Copy(input, inputOffset, source, 0, source.Length);
					}
					if (outputOffset > 0) {
						target = new byte[pending];
					}

					status = BCryptNative.Encrypt(_keyHandle, source, pending, IntPtr.Zero, _iv, _ivLength, target, target.Length, out written, 0);
					if (status != 0) {
						throw new MailException(1005, "Encrypt Error: " + status);
					}

					if (outputOffset > 0)
						Array.Copy(target, 0, output, outputOffset, written);
				}

				total += written;
				inputOffset += written;
				outputOffset += written;
			}

			// The leftover bytes are placed in a fresh 16-byte block, padded to 16 and encrypted
			// in place. With remainder 0 a whole block of padding is added, so PKCS7 appends
			// sixteen bytes of 0x10.
			if (isFinal && _paddingMode != PaddingMode.None) {
				source = new byte[AesBlockSize];
				Array.Copy(input, inputOffset, source, 0, remainder);
				ApplyPadding(source, remainder, AesBlockSize - remainder, _paddingMode);
				if (counterMode) {
					written = ProcessCounterMode(source, 0, source.Length, source, 0);
				} else {
					status = BCryptNative.Encrypt(_keyHandle, source, source.Length, IntPtr.Zero, _iv, _ivLength, source, source.Length, out written, 0);
					if (status != 0) {
						throw new MailException(1005, "Encrypt Error: " + status);
					}
				}

				Array.Copy(source, 0, output, outputOffset, written);
				total += written;
			}

			return total;
		}

		/// <summary>
		/// Decrypts count bytes into output starting at outputOffset and returns the plaintext
		/// length. On the final call with padding, the padding is stripped and the shorter
		/// plaintext is copied back to the start of the output region.
		/// </summary>
		internal int DecryptBlocks(byte[] input, int inputOffset, int count, byte[] output, int outputOffset, bool isFinal) {
			if ((int)_cipherMode == 7)
				return EncryptXtsData(input, inputOffset, count, output, outputOffset, _dataUnitNumber, false, isFinal);

			// An empty call returns before any checks, so an empty final call does not strip
			// padding.
			if (count == 0)
				return 0;

			int status = 0;
			bool counterMode = _cipherMode == (CipherMode)6;

			if (isFinal && output.Length - outputOffset < _inputBlockSize) {
				throw new MailException(1005, "The output buffer is too small.");
			}
			// Ciphertext must be whole steps of _inputBlockSize; partial blocks are never buffered
			// between calls.
			if (count % _inputBlockSize > 0) {
				throw new MailException(1005, "Length must be a multiple of InputBlockSize.");
			}

			int total = 0;
			int written = 0;

			int pending = count;

			byte[] source = input;
			byte[] target = output;

			while (pending > total) {
				pending = count - total;
				if (counterMode) {
					// Output position is outputOffset + total, so successive passes append after
					// the bytes already written.
					written = ProcessCounterMode(input, inputOffset, pending, output, outputOffset + total);
				} else {
					if (inputOffset > 0) {
						source = new byte[pending];
						Array.Copy(input, inputOffset, source, 0, source.Length);
					}
					if (outputOffset > 0) {
						target = new byte[pending];
					}
					status = BCryptNative.Decrypt(_keyHandle, source, pending, IntPtr.Zero, _iv, _ivLength, target, target.Length, out written, 0);
					if (status != 0) {
						throw new MailException(1005, "Decrypt Error: " + status);
					}

					if (outputOffset > 0)
						Array.Copy(target, 0, output, outputOffset + total, written);
				}

				total += written;
				inputOffset += written;
			}

			// RemovePadding returns a copy without the pad: 32 decrypted bytes ending in PKCS7
			// byte 0x04 leave 28 bytes, and total shrinks to match.
			if (isFinal && _paddingMode != PaddingMode.None) {
				target = RemovePadding(output, outputOffset, total, _paddingMode);
				Array.Copy(target, 0, output, outputOffset, target.Length);
				total = target.Length;
			}

			return total;
		}

		/// <summary>
		/// Produces counter-mode output by rounding count up to whole counter blocks, filling the
		/// scratch buffer with successive counter values from _iv, encrypting them in one ECB call
		/// and XORing that keystream with the input. For count 20 the buffer holds 2 blocks (32
		/// bytes) and 20 bytes are output; the counter has still moved past both blocks, so the
		/// next call starts at a fresh block and the unused 12 keystream bytes are dropped.
		/// </summary>
		private int ProcessCounterMode(byte[] input, int inputOffset, int count, byte[] output, int outputOffset) {
			int written = 0;
			int requested = count;	//Save to use later if necessary, reduce possible origin buffer length

			long blockCount = (count + _ivLength - 1) / _ivLength;
			int bufferLength = (int)(blockCount * _ivLength);
			if (_counterBuffer.Length < bufferLength)
				_counterBuffer = new byte[bufferLength];

			// Block k receives the counter value before the k-th increment, so blocks use IV,
			// IV+1, ... and _iv ends at IV + blockCount.
			for (int block = 0; block < blockCount; block++) {
				Array.Copy(_iv, 0, _counterBuffer, block * _ivLength, _ivLength);
				IncrementCounter(_iv, 1);
			}

			int status = BCryptNative.Encrypt(_keyHandle, _counterBuffer, bufferLength, IntPtr.Zero, null, 0, _counterBuffer, bufferLength, out written, 0);
			if (status != 0) {
				throw new MailException(1005, "ProcessCTR Error: " + status);
			}

			// Rounding up can make BCrypt write more keystream than requested; only the requested
			// bytes are used.
			if (written > requested)
				written = requested;

			// Each input byte is read before its output byte is written, so input and output may
			// be the same array at the same offset, as the padding step in EncryptBlocks does.
			for (int i = 0; i < written; i++) {
				output[i + outputOffset] = (byte)(input[i + inputOffset] ^ _counterBuffer[i]);
			}
			return written;
		}

		/// <summary>
		/// Adds amount to counter as a big-endian number, wrapping silently at the top. For amount
		/// 1 the carry runs from the last byte: ..00 FF FF becomes ..01 00 00, and all FF becomes
		/// all zeros. For larger amounts each byte adds the next low byte of amount plus a carry:
		/// counter 00 00 FF plus 2 gives 00 01 01.
		/// </summary>
		private void IncrementCounter(byte[] counter, int amount) {
			if (amount == 1) {
				for (int i = counter.Length - 1; i >= 0; i--) {
					if ((counter[i] & 0xFF) == 0xFF) {
						counter[i] = (byte)0x00;
					} else {
						counter[i] = (byte)(counter[i] + 1);
						return;
					}
				}
			} else {
				for (int i = counter.Length - 1; i >= 0; i--) {
					int addend = amount & 0xFF;
					amount >>= 8;

					int current = counter[i];
					if (current + addend > 255) {
						counter[i] = (byte)((current + addend) & 0xFF);
						amount += 1;
					} else {
						counter[i] = (byte)(counter[i] + addend);
						if (amount == 0)
							break;
					}
				}
			}
		}

		/// <summary>
		/// Sets the data unit number used by the next XTS EncryptBlocks or DecryptBlocks call; each
		/// call then advances it by itself.
		/// </summary>
		internal void SetDataUnitNumber(long dataUnitNumber) {
			_dataUnitNumber = dataUnitNumber;
		}

		/// <summary>
		/// Changes the XTS unit length; with native XTS it also updates the key handle, so
		/// InitializeKeys must run first or the property call fails and throws.
		/// </summary>
		internal void SetMessageBlockLength(int messageBlockLength) {
			int status = 0;
			_dataUnitLength = messageBlockLength;

			if (_xtsSupported) {
				byte[] blockLength = BitConverter.GetBytes(messageBlockLength);
				status = BCryptNative.SetProperty(_keyHandle, BCryptNative.MessageBlockLengthProperty, blockLength, blockLength.Length, 0);
				if (status != 0) {
					throw new MailException(1005, "Failed to set MessageBlockLength property.");
				}
			}
		}

		/// <summary>
		/// Encrypts or decrypts XTS data starting at unit dataUnit. Zero bytes returns 0 and fewer
		/// than 16 bytes throws. The native path passes the 8-byte BitConverter form of dataUnit as
		/// the IV. The software path derives one tweak per block, handles whole blocks with a
		/// single ECB call between two tweak XORs, and uses ciphertext stealing for a final partial
		/// block.
		/// </summary>
		internal int EncryptXtsData(byte[] input, int inputOffset, int count, byte[] output, int outputOffset, Int64 dataUnit, bool encrypt, bool isFinal) {
			if (count == 0)
				return 0;
			
			if (count < AesBlockSize)
				throw new MailException(1005, "Invalid Input.");

			int status = 0;
			int processed = 0;
			byte[] source = input;
			byte[] target = output;
			if (inputOffset > 0) {
				source = new byte[count];
				System.Array.Copy(input, inputOffset, source, 0, source.Length);
			}
			if (outputOffset > 0) {
				target = new byte[count]; //Directly output to origin buffer is possible, but it's complicated
			}

			if (_xtsSupported) {
				byte[] tweak = BitConverter.GetBytes(dataUnit);
				if (encrypt) {
					status = BCryptNative.Encrypt(_keyHandle, source, count, IntPtr.Zero, tweak, tweak.Length, target, count, out processed, 0);
				} else {
					status = BCryptNative.Decrypt(_keyHandle, source, count, IntPtr.Zero, tweak, tweak.Length, target, count, out processed, 0);
				}
				if (status != 0) {
					throw new MailException(1005, "Encrypt Error: " + status);
				} else {
					if (outputOffset > 0)
						Array.Copy(target, 0, output, outputOffset, count);
					// Integer division: 1024 bytes with 512-byte units advance the unit number by
					// 2, while 700 bytes advance it by 1.
					_dataUnitNumber += processed / _dataUnitLength;
					return processed;
				}
			}

			long unitNumber = dataUnit;
			int result = 0;
			int total = 0;
			int fullBlocks = count / AesBlockSize;
			int remainder = count % AesBlockSize;
			// A partial trailing block is allowed only on the final call, because stealing changes
			// the preceding full block.
			if (remainder > 0 && !isFinal)
				throw new MailException(1005, "Length is not a multiple of InputBlockSize.");

			// With a partial tail the last full block is held back for stealing: count 40 gives 2
			// full blocks, remainder 8 and 1 plain block.
			int plainBlocks = remainder == 0 ? fullBlocks : fullBlocks - 1;
			byte[] tweakBlock = new byte[AesBlockSize];
			// Tweak storage is rounded up to whole blocks, 40 bytes giving 48, leaving a slot for
			// the tweak that follows the last full block.
			byte[] tweaks = new byte[((count + AesBlockSize - 1) / AesBlockSize) * AesBlockSize];
			int block = 0;
			for (; block < fullBlocks || block == 0; block++) {
				// At every unit boundary (every 32 blocks for 512-byte units) a new tweak is made
				// by encrypting the little-endian unit number in a zeroed block with the tweak
				// key, and the unit number moves up by one.
				if (block % (_dataUnitLength / AesBlockSize) == 0) {
					Array.Clear(tweakBlock, 0, AesBlockSize);
					CodecUtilities.WriteLittleEndian(unitNumber++, tweakBlock, 0, 8);
					result = BCryptNative.Encrypt(_tweakKeyHandle, tweakBlock, tweakBlock.Length, IntPtr.Zero, null, 0, tweakBlock, tweakBlock.Length, out processed, 0);
					if (result != 0)
						throw new MailException(1005, "Encrypt Error: " + result);
				}
				Array.Copy(tweakBlock, 0, tweaks, block * AesBlockSize, AesBlockSize);
				// Each block's tweak is the previous one multiplied by x, so it is stored before
				// being advanced for the next block.
				MultiplyTweak(tweakBlock);
			}
			// After the loop tweakBlock holds the next tweak, which the stealing step needs for
			// the partial block.
			if (remainder > 0)
				Array.Copy(tweakBlock, 0, tweaks, block * AesBlockSize, AesBlockSize);

			// whiten the input with the tweak values
			block = 0;
			// First whitening: each whole block is XORed with its tweak before encryption.
			for (; block < plainBlocks; block++) {
				int offset = block * AesBlockSize;
				target[0 + offset] = (byte)(source[0 + offset] ^ tweaks[0 + offset]);
				target[1 + offset] = (byte)(source[1 + offset] ^ tweaks[1 + offset]);
				target[2 + offset] = (byte)(source[2 + offset] ^ tweaks[2 + offset]);
				target[3 + offset] = (byte)(source[3 + offset] ^ tweaks[3 + offset]);
				target[4 + offset] = (byte)(source[4 + offset] ^ tweaks[4 + offset]);
				target[5 + offset] = (byte)(source[5 + offset] ^ tweaks[5 + offset]);
				target[6 + offset] = (byte)(source[6 + offset] ^ tweaks[6 + offset]);
				target[7 + offset] = (byte)(source[7 + offset] ^ tweaks[7 + offset]);
				target[8 + offset] = (byte)(source[8 + offset] ^ tweaks[8 + offset]);
				target[9 + offset] = (byte)(source[9 + offset] ^ tweaks[9 + offset]);
				target[10 + offset] = (byte)(source[10 + offset] ^ tweaks[10 + offset]);
				target[11 + offset] = (byte)(source[11 + offset] ^ tweaks[11 + offset]);
				target[12 + offset] = (byte)(source[12 + offset] ^ tweaks[12 + offset]);
				target[13 + offset] = (byte)(source[13 + offset] ^ tweaks[13 + offset]);
				target[14 + offset] = (byte)(source[14 + offset] ^ tweaks[14 + offset]);
				target[15 + offset] = (byte)(source[15 + offset] ^ tweaks[15 + offset]);
			}

			if (encrypt) {
				// All whitened whole blocks are processed in place in one ECB call, which works
				// because tweaks are already applied per block.
				result = BCryptNative.Encrypt(_keyHandle, target, plainBlocks * AesBlockSize, IntPtr.Zero, null, 0, target, plainBlocks * AesBlockSize, out processed, 0);
			} else {
				result = BCryptNative.Decrypt(_keyHandle, target, plainBlocks * AesBlockSize, IntPtr.Zero, null, 0, target, plainBlocks * AesBlockSize, out processed, 0);
			}
			if (result != 0)
				throw new MailException(1005, "Encrypt Error: " + result);
			total += processed;

			// Second whitening with the same tweaks completes each whole block.
			block = 0;
			for (; block < plainBlocks; block++) {
				int offset = block * AesBlockSize;
				target[0 + offset] = (byte)(target[0 + offset] ^ tweaks[0 + offset]);
				target[1 + offset] = (byte)(target[1 + offset] ^ tweaks[1 + offset]);
				target[2 + offset] = (byte)(target[2 + offset] ^ tweaks[2 + offset]);
				target[3 + offset] = (byte)(target[3 + offset] ^ tweaks[3 + offset]);
				target[4 + offset] = (byte)(target[4 + offset] ^ tweaks[4 + offset]);
				target[5 + offset] = (byte)(target[5 + offset] ^ tweaks[5 + offset]);
				target[6 + offset] = (byte)(target[6 + offset] ^ tweaks[6 + offset]);
				target[7 + offset] = (byte)(target[7 + offset] ^ tweaks[7 + offset]);
				target[8 + offset] = (byte)(target[8 + offset] ^ tweaks[8 + offset]);
				target[9 + offset] = (byte)(target[9 + offset] ^ tweaks[9 + offset]);
				target[10 + offset] = (byte)(target[10 + offset] ^ tweaks[10 + offset]);
				target[11 + offset] = (byte)(target[11 + offset] ^ tweaks[11 + offset]);
				target[12 + offset] = (byte)(target[12 + offset] ^ tweaks[12 + offset]);
				target[13 + offset] = (byte)(target[13 + offset] ^ tweaks[13 + offset]);
				target[14 + offset] = (byte)(target[14 + offset] ^ tweaks[14 + offset]);
				target[15 + offset] = (byte)(target[15 + offset] ^ tweaks[15 + offset]);
			}

			// Ciphertext stealing: encryption uses the held-back block's tweak first and the
			// following tweak second, while decryption swaps the two. The held-back block is
			// processed with the first tweak, its leading remainder bytes become the final partial
			// output, and its remaining bytes complete the short tail into a full block processed
			// with the second tweak and written into the held-back slot.
			if (remainder != 0) {
				byte[] lastBlock = new byte[AesBlockSize];
				int firstTweakOffset, secondTweakOffset;
				if (encrypt) {
					firstTweakOffset = plainBlocks * AesBlockSize;
					secondTweakOffset = (plainBlocks + 1) * AesBlockSize;
				} else {
					secondTweakOffset = plainBlocks * AesBlockSize;
					firstTweakOffset = (plainBlocks + 1) * AesBlockSize;
				}

				for (int i = 0; i < AesBlockSize; i++) {
					target[i + plainBlocks * AesBlockSize] = (byte)(source[i + plainBlocks * AesBlockSize] ^ tweaks[i + firstTweakOffset]);
				}
				Array.Copy(target, plainBlocks * AesBlockSize, lastBlock, 0, AesBlockSize);

				if (encrypt) {
					result = BCryptNative.Encrypt(_keyHandle, lastBlock, AesBlockSize, IntPtr.Zero, null, 0, lastBlock, lastBlock.Length, out processed, 0);
				} else {
					result = BCryptNative.Decrypt(_keyHandle, lastBlock, AesBlockSize, IntPtr.Zero, null, 0, lastBlock, lastBlock.Length, out processed, 0);
				}
				if (result != 0)
					throw new MailException(1005, "Encrypt Error: " + result);
				total += processed;

				for (int i = 0; i < AesBlockSize; i++) {
					target[i + plainBlocks * AesBlockSize] = (byte)(lastBlock[i] ^ tweaks[i + firstTweakOffset]);
				}

				byte[] stolenBlock = lastBlock;
				for (block = 0; block < remainder; block++) {
					stolenBlock[block] = source[block + (plainBlocks + 1) * AesBlockSize];
					target[block + (plainBlocks + 1) * AesBlockSize] = target[block + plainBlocks * AesBlockSize];
				}
				for (block = remainder; block < AesBlockSize; block++) {
					stolenBlock[block] = target[block + plainBlocks * AesBlockSize];
				}

				for (int i = 0; i < AesBlockSize; i++) {
					stolenBlock[i] ^= tweaks[i + secondTweakOffset];
				}

				if (encrypt) {
					result = BCryptNative.Encrypt(_keyHandle, stolenBlock, AesBlockSize, IntPtr.Zero, null, 0, stolenBlock, AesBlockSize, out processed, 0);
				} else {
					result = BCryptNative.Decrypt(_keyHandle, stolenBlock, AesBlockSize, IntPtr.Zero, null, 0, stolenBlock, AesBlockSize, out processed, 0);
				}
				if (result != 0)
					throw new MailException(1005, "Encrypt Error: " + result);
				// The tail adds remainder bytes, so count 40 gives 16 + 16 + 8 = 40.
				total += remainder;

				for (int i = 0; i < AesBlockSize; i++) {
					target[i + plainBlocks * AesBlockSize] = (byte)(stolenBlock[i] ^ tweaks[i + secondTweakOffset]);
				}
			}

			// The unit number moves forward by whole units processed, matching the native path.
			_dataUnitNumber += total / _dataUnitLength;
			if (outputOffset > 0)
				Array.Copy(target, 0, output, outputOffset, count);
			return total;
		}

		/// <summary>
		/// Encrypts data in place as consecutive 512-byte sectors, the first being sector position
		/// / 512; position 4096 gives sector 8. Both position and length must be multiples of 512.
		/// With native XTS the sector number is the IV; otherwise tweaks are built in managed code
		/// as in EncryptXtsData.
		/// </summary>
		internal void EncryptSector(byte[] data, Int64 position) {
			if (position % 512 != 0) {
				throw new MailException(1005, "Position should be positive multiple of MessageBlockLength");
			}
			if (data.Length % XtsMessageBlockLength != 0) {
				throw new MailException(1005, "The length of the data should be positive multiple of MessageBlockLength");
			}

			int status = 0;
			int processed = 0;
			if (_xtsSupported) {
				byte[] sectorNumber = BitConverter.GetBytes(position/512);
				status = BCryptNative.Encrypt(_keyHandle, data, data.Length, IntPtr.Zero, sectorNumber, sectorNumber.Length, data, data.Length, out processed, 0);
				if (status != 0) {
					throw new MailException(1005, "Encrypt Error: " + status);
				}
			} else {
				Int64 unitNumber = position / 512;
				int result = 0;
				int fullBlocks = data.Length / AesBlockSize;
				int remainder = data.Length % AesBlockSize;
				int plainBlocks = remainder == 0 ? fullBlocks : fullBlocks - 1;
				byte[] tweak = null;
				byte[] tweaks = new byte[data.Length];
				for (int block = 0; block < plainBlocks || block == 0; block++) {
					// 32 blocks of 16 bytes make one 512-byte sector, so every 32nd block starts a
					// fresh tweak from the next sector number.
					if (block % (32) == 0) {
						tweak = new byte[AesBlockSize];
						byte[] tweakInput = new byte[AesBlockSize];
						byte[] unitBytes = CodecUtilities.ToBytesLittleEndian(unitNumber++, 8);
						System.Array.Copy(unitBytes, 0, tweakInput, 0, unitBytes.Length);
						result = BCryptNative.Encrypt(_tweakKeyHandle, tweakInput, tweakInput.Length, IntPtr.Zero, null, 0, tweak, tweak.Length, out processed, 0);
						if (result != 0) {
							throw new MailException(1005, "Encrypt Error: " + result);
						}
						if (block == 0) {
							int skip = (int)(position % 512) / AesBlockSize;
							for (int i = 0; i < skip; i++) {
								MultiplyTweak(tweak);
							}
						}
					}
					System.Array.Copy(tweak, 0, tweaks, block * AesBlockSize, AesBlockSize);
					MultiplyTweak(tweak);
				}

				// whiten the data with the tweak values
				for (int block = 0; block < plainBlocks; block++) {
					int offset = block * AesBlockSize;
					data[0 + offset] = (byte)(data[0 + offset] ^ tweaks[0 + offset]);
					data[1 + offset] = (byte)(data[1 + offset] ^ tweaks[1 + offset]);
					data[2 + offset] = (byte)(data[2 + offset] ^ tweaks[2 + offset]);
					data[3 + offset] = (byte)(data[3 + offset] ^ tweaks[3 + offset]);
					data[4 + offset] = (byte)(data[4 + offset] ^ tweaks[4 + offset]);
					data[5 + offset] = (byte)(data[5 + offset] ^ tweaks[5 + offset]);
					data[6 + offset] = (byte)(data[6 + offset] ^ tweaks[6 + offset]);
					data[7 + offset] = (byte)(data[7 + offset] ^ tweaks[7 + offset]);
					data[8 + offset] = (byte)(data[8 + offset] ^ tweaks[8 + offset]);
					data[9 + offset] = (byte)(data[9 + offset] ^ tweaks[9 + offset]);
					data[10 + offset] = (byte)(data[10 + offset] ^ tweaks[10 + offset]);
					data[11 + offset] = (byte)(data[11 + offset] ^ tweaks[11 + offset]);
					data[12 + offset] = (byte)(data[12 + offset] ^ tweaks[12 + offset]);
					data[13 + offset] = (byte)(data[13 + offset] ^ tweaks[13 + offset]);
					data[14 + offset] = (byte)(data[14 + offset] ^ tweaks[14 + offset]);
					data[15 + offset] = (byte)(data[15 + offset] ^ tweaks[15 + offset]);
				}

				// Whitened whole blocks are copied out and encrypted back into data from index 0.
				byte[] plain = CodecUtilities.SliceBytes(data, 0, plainBlocks * AesBlockSize);
				status = BCryptNative.Encrypt(_keyHandle, plain, plain.Length, IntPtr.Zero, null, 0, data, data.Length, out processed, 0);
				if (status != 0) {
					throw new MailException(1005, "Encrypt Error: " + status);
				}

				for (int block = 0; block < plainBlocks; block++) {
					int offset = block * AesBlockSize;
					data[0 + offset] = (byte)(data[0 + offset] ^ tweaks[0 + offset]);
					data[1 + offset] = (byte)(data[1 + offset] ^ tweaks[1 + offset]);
					data[2 + offset] = (byte)(data[2 + offset] ^ tweaks[2 + offset]);
					data[3 + offset] = (byte)(data[3 + offset] ^ tweaks[3 + offset]);
					data[4 + offset] = (byte)(data[4 + offset] ^ tweaks[4 + offset]);
					data[5 + offset] = (byte)(data[5 + offset] ^ tweaks[5 + offset]);
					data[6 + offset] = (byte)(data[6 + offset] ^ tweaks[6 + offset]);
					data[7 + offset] = (byte)(data[7 + offset] ^ tweaks[7 + offset]);
					data[8 + offset] = (byte)(data[8 + offset] ^ tweaks[8 + offset]);
					data[9 + offset] = (byte)(data[9 + offset] ^ tweaks[9 + offset]);
					data[10 + offset] = (byte)(data[10 + offset] ^ tweaks[10 + offset]);
					data[11 + offset] = (byte)(data[11 + offset] ^ tweaks[11 + offset]);
					data[12 + offset] = (byte)(data[12 + offset] ^ tweaks[12 + offset]);
					data[13 + offset] = (byte)(data[13 + offset] ^ tweaks[13 + offset]);
					data[14 + offset] = (byte)(data[14 + offset] ^ tweaks[14 + offset]);
					data[15 + offset] = (byte)(data[15 + offset] ^ tweaks[15 + offset]);
				}

				if (remainder != 0) { // ciphertext stealing for a trailing partial block
					byte[] buffer = new byte[AesBlockSize];
					for (int i = 0; i < AesBlockSize; i++) {
						data[i + plainBlocks * AesBlockSize] = (byte)(data[i + plainBlocks * AesBlockSize] ^ tweak[i]);
					}
					status = BCryptNative.Encrypt(_keyHandle, CodecUtilities.SliceBytes(data, (plainBlocks * AesBlockSize), AesBlockSize), AesBlockSize, IntPtr.Zero, null, 0, buffer, buffer.Length, out processed, 0);
					if (status != 0) {
						throw new MailException(1005, "Encrypt Error: " + status);
					}
					for (int i = 0; i < AesBlockSize; i++) {
						data[i + plainBlocks * AesBlockSize] = (byte)(buffer[i] ^ tweak[i]);
					}
					MultiplyTweak(tweak);
					byte[] stolenBlock = new byte[AesBlockSize];
					for (int i = 0; i < remainder; i++) {
						stolenBlock[i] = data[i + (plainBlocks + 1) * AesBlockSize];
						data[i + (plainBlocks + 1) * AesBlockSize] = data[i + plainBlocks * AesBlockSize];
					}
					for (int i = remainder; i < AesBlockSize; i++) {
						stolenBlock[i] = data[i + plainBlocks * AesBlockSize];
					}
					for (int i = 0; i < AesBlockSize; i++) {
						stolenBlock[i] ^= tweak[i];
					}
					status = BCryptNative.Encrypt(_keyHandle, stolenBlock, AesBlockSize, IntPtr.Zero, null, 0, buffer, buffer.Length, out processed, 0);
					if (status != 0) {
						throw new MailException(1005, "Encrypt Error: " + status);
					}
					for (int i = 0; i < AesBlockSize; i++) {
						data[i + plainBlocks * AesBlockSize] = (byte)(buffer[i] ^ tweak[i]);
					}
				}
			}
		}

		/// <summary>
		/// Decrypts data in place as consecutive 512-byte sectors, mirroring EncryptSector with the
		/// same checks and sector numbering.
		/// </summary>
		internal void DecryptSector(byte[] data, Int64 position) {
			if (position % 512 != 0) {
				throw new MailException(1005, "Position should be positive multiple of MessageBlockLength");
			}
			if (data.Length % XtsMessageBlockLength != 0) {
				throw new MailException(1005, "The length of the data should be positive multiple of MessageBlockLength");
			}

			int status = 0;
			int processed = 0;
			if (_xtsSupported) {
				byte[] sectorNumber = BitConverter.GetBytes(position / 512);
				status = BCryptNative.Decrypt(_keyHandle, data, data.Length, IntPtr.Zero, sectorNumber, sectorNumber.Length, data, data.Length, out processed, 0);
				if (status != 0) {
					throw new MailException(1005, "Decrypt Error: " + status);
				}
			} else {
				Int64 unitNumber = position / 512;
				int result = 0;
				int fullBlocks = data.Length / AesBlockSize;
				int remainder = data.Length % AesBlockSize;
				int plainBlocks = remainder == 0 ? fullBlocks : fullBlocks - 1;
				byte[] tweak = null;
				byte[] tweaks = new byte[data.Length];
				for (int block = 0; block < plainBlocks || block == 0; block++) {
					if (block % (32) == 0) {
						tweak = new byte[AesBlockSize];
						byte[] tweakInput = new byte[AesBlockSize];
						byte[] unitBytes = CodecUtilities.ToBytesLittleEndian(unitNumber++, 8);
						System.Array.Copy(unitBytes, 0, tweakInput, 0, unitBytes.Length);
						// Tweaks are always made with the tweak key's encryption, as on the
						// encrypt side, so both directions produce the same tweak sequence.
						result = BCryptNative.Encrypt(_tweakKeyHandle, tweakInput, tweakInput.Length, IntPtr.Zero, null, 0, tweak, tweak.Length, out processed, 0);
						if (result != 0) {
							throw new MailException(1005, "Encrypt Error: " + result);
						}

						if (block == 0) {
							int skip = (int)(position % 512) / AesBlockSize;
							for (int i = 0; i < skip; i++) {
								MultiplyTweak(tweak);
							}
						}
					}
					System.Array.Copy(tweak, 0, tweaks, block * AesBlockSize, AesBlockSize);
					MultiplyTweak(tweak);
				}

				// whiten the data with the tweak values
				for (int block = 0; block < plainBlocks; block++) {
					int offset = block * AesBlockSize;
					data[0 + offset] = (byte)(data[0 + offset] ^ tweaks[0 + offset]);
					data[1 + offset] = (byte)(data[1 + offset] ^ tweaks[1 + offset]);
					data[2 + offset] = (byte)(data[2 + offset] ^ tweaks[2 + offset]);
					data[3 + offset] = (byte)(data[3 + offset] ^ tweaks[3 + offset]);
					data[4 + offset] = (byte)(data[4 + offset] ^ tweaks[4 + offset]);
					data[5 + offset] = (byte)(data[5 + offset] ^ tweaks[5 + offset]);
					data[6 + offset] = (byte)(data[6 + offset] ^ tweaks[6 + offset]);
					data[7 + offset] = (byte)(data[7 + offset] ^ tweaks[7 + offset]);
					data[8 + offset] = (byte)(data[8 + offset] ^ tweaks[8 + offset]);
					data[9 + offset] = (byte)(data[9 + offset] ^ tweaks[9 + offset]);
					data[10 + offset] = (byte)(data[10 + offset] ^ tweaks[10 + offset]);
					data[11 + offset] = (byte)(data[11 + offset] ^ tweaks[11 + offset]);
					data[12 + offset] = (byte)(data[12 + offset] ^ tweaks[12 + offset]);
					data[13 + offset] = (byte)(data[13 + offset] ^ tweaks[13 + offset]);
					data[14 + offset] = (byte)(data[14 + offset] ^ tweaks[14 + offset]);
					data[15 + offset] = (byte)(data[15 + offset] ^ tweaks[15 + offset]);
				}

				byte[] cipher = CodecUtilities.SliceBytes(data, 0, plainBlocks * AesBlockSize);
				// Only the data blocks are decrypted; the tweak whitening around them is the same
				// XOR as in EncryptSector.
				status = BCryptNative.Decrypt(_keyHandle, cipher, cipher.Length, IntPtr.Zero, null, 0, data, data.Length, out processed, 0);
				if (status != 0) {
					throw new MailException(1005, "Encrypt Error: " + status);
				}

				for (int block = 0; block < plainBlocks; block++) {
					int offset = block * AesBlockSize;
					data[0 + offset] = (byte)(data[0 + offset] ^ tweaks[0 + offset]);
					data[1 + offset] = (byte)(data[1 + offset] ^ tweaks[1 + offset]);
					data[2 + offset] = (byte)(data[2 + offset] ^ tweaks[2 + offset]);
					data[3 + offset] = (byte)(data[3 + offset] ^ tweaks[3 + offset]);
					data[4 + offset] = (byte)(data[4 + offset] ^ tweaks[4 + offset]);
					data[5 + offset] = (byte)(data[5 + offset] ^ tweaks[5 + offset]);
					data[6 + offset] = (byte)(data[6 + offset] ^ tweaks[6 + offset]);
					data[7 + offset] = (byte)(data[7 + offset] ^ tweaks[7 + offset]);
					data[8 + offset] = (byte)(data[8 + offset] ^ tweaks[8 + offset]);
					data[9 + offset] = (byte)(data[9 + offset] ^ tweaks[9 + offset]);
					data[10 + offset] = (byte)(data[10 + offset] ^ tweaks[10 + offset]);
					data[11 + offset] = (byte)(data[11 + offset] ^ tweaks[11 + offset]);
					data[12 + offset] = (byte)(data[12 + offset] ^ tweaks[12 + offset]);
					data[13 + offset] = (byte)(data[13 + offset] ^ tweaks[13 + offset]);
					data[14 + offset] = (byte)(data[14 + offset] ^ tweaks[14 + offset]);
					data[15 + offset] = (byte)(data[15 + offset] ^ tweaks[15 + offset]);
				}
				if (remainder != 0) { // ciphertext stealing for a trailing partial block
					byte[] buffer = new byte[AesBlockSize];
					byte[] nextTweak = new byte[tweak.Length];
					System.Array.Copy(tweak, 0, nextTweak, 0, tweak.Length);
					MultiplyTweak(nextTweak);

					for (int i = 0; i < AesBlockSize; i++) {
						data[i + plainBlocks * AesBlockSize] = (byte)(data[i + plainBlocks * AesBlockSize] ^ nextTweak[i]);
					}
					status = BCryptNative.Decrypt(_keyHandle, CodecUtilities.SliceBytes(data, (plainBlocks * AesBlockSize), AesBlockSize), AesBlockSize, IntPtr.Zero, null, 0, buffer, buffer.Length, out processed, 0);
					if (status != 0) {
						throw new MailException(1005, "Encrypt Error: " + status);
					}
					for (int i = 0; i < AesBlockSize; i++) {
						data[i + plainBlocks * AesBlockSize] = (byte)(buffer[i] ^ nextTweak[i]);
					}

					byte[] stolenBlock = new byte[AesBlockSize];
					for (int i = 0; i < remainder; i++) {
						stolenBlock[i] = data[i + (plainBlocks + 1) * AesBlockSize];
						data[i + (plainBlocks + 1) * AesBlockSize] = data[i + plainBlocks * AesBlockSize];
					}
					for (int i = remainder; i < AesBlockSize; i++) {
						stolenBlock[i] = data[i + plainBlocks * AesBlockSize];
					}
					for (int i = 0; i < AesBlockSize; i++) {
						stolenBlock[i] ^= tweak[i];
					}
					status = BCryptNative.Decrypt(_keyHandle, stolenBlock, AesBlockSize, IntPtr.Zero, null, 0, buffer, buffer.Length, out processed, 0);
					if (status != 0) {
						throw new MailException(1005, "Encrypt Error: " + status);
					}
					for (int i = 0; i < AesBlockSize; i++) {
						data[i + plainBlocks * AesBlockSize] = (byte)(buffer[i] ^ tweak[i]);
					}
				}
			}
		}

		// multiplies the tweak by x in GF(2^128)
		private void MultiplyTweak(byte[] tweak) {
			// Byte 0 is the least significant byte: each byte is shifted left and takes the high
			// bit of the byte before it, so byte 0 = 0x80 becomes byte 0 = 0x00, byte 1 = 0x01. A
			// bit carried out of byte 15 is folded back by XORing 0x87 into byte 0.
			byte carryIn = 0 ;
			byte carryOut = 0 ;
			for (int i = 0; i < AesBlockSize; i++) {
				carryOut = (byte)(tweak[i] >> 7);
				tweak[i] = (byte)(((tweak[i] << 1) | carryIn) & 0xFF);
				carryIn = carryOut;
			}
			if (carryOut > 0) {// modular reduction
				tweak[0] = (byte)(tweak[0] ^ 0x87);
			}
		}
		#endregion

		#region "Object Management"		
		/// <summary>
		/// Releases native resources now and suppresses the finalizer, which would otherwise repeat
		/// the release.
		/// </summary>
		internal void Dispose() {
			Dispose(true);
			GC.SuppressFinalize(this);
		}
		
		/// <summary>
		/// Keys go first, then the provider they were created from; each handle is zeroed after
		/// release, so a second call does nothing.
		/// </summary>
		private void Dispose(bool disposing) {
			ReleaseKeys();
			if (_algorithmHandle != IntPtr.Zero) {
				BCryptNative.CloseAlgorithmProvider(_algorithmHandle, 0);
				_algorithmHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Each key handle is destroyed before its key object buffer is freed, since that buffer
		/// was handed to ImportKey as the key's storage; zeroing the fields makes repeated calls
		/// harmless.
		/// </summary>
		private void ReleaseKeys() {
			if (_keyHandle != IntPtr.Zero) {
				BCryptNative.DestroyKey(_keyHandle);
				_keyHandle = IntPtr.Zero;
			}
			if (_keyObject != IntPtr.Zero) {
				Marshal.FreeHGlobal(_keyObject);
				_keyObject = IntPtr.Zero;
			}
			if (_tweakKeyHandle != IntPtr.Zero) {
				BCryptNative.DestroyKey(_tweakKeyHandle);
				_tweakKeyHandle = IntPtr.Zero;
			}
			if (_tweakKeyObject != IntPtr.Zero) {
				Marshal.FreeHGlobal(_tweakKeyObject);
				_tweakKeyObject = IntPtr.Zero;
			}
		}
		#endregion

		#region "Utility Functions"
		/// <summary>
		/// Writes padLength bytes starting at offset. With padLength 4, PKCS7 writes 04 04 04 04,
		/// ANSIX923 writes 00 00 00 04, ISO10126 writes three random bytes then 04, and Zeros
		/// writes four zeros. Other modes and padLength 0 leave the buffer unchanged; from
		/// EncryptBlocks padLength is always 1 to 16.
		/// </summary>
		private static void ApplyPadding(byte[] buffer, int offset, int padLength, PaddingMode padding) {
			if (padLength > 0) {
				switch (padding) {
					case PaddingMode.ISO10126:
						CryptoHelper.FillRandomRange(buffer, offset, padLength - 1);
						buffer[offset + padLength - 1] = (byte)(padLength & 0xFF);
						break;
					case PaddingMode.ANSIX923:
						for (int i = 0; i < padLength - 1; i++) {
							buffer[offset + i] = 0x00;
						}
						buffer[offset + padLength - 1] = (byte)(padLength & 0xFF);
						break;
					case PaddingMode.Zeros:
						for (int i = 0; i < padLength; i++) {
							buffer[offset + i] = 0x00;
						}
						break;
					case PaddingMode.PKCS7:
						for (int i = 0; i < padLength; i++) {
							buffer[offset + i] = (byte)(padLength & 0xFF);
						}
						break;
					default:
						break;
				}
			}
		}

		/// <summary>
		/// Returns a copy of the first length bytes minus the pad. PKCS7, ANSIX923 and ISO10126
		/// take the pad length from the last byte alone, e.g. length 32 ending in 0x05 returns 27
		/// bytes. Zeros counts trailing zero bytes. Other modes remove nothing, and the only check
		/// is that the pad is not longer than the data.
		/// </summary>
		private static byte[] RemovePadding(byte[] buffer, int offset, int length, PaddingMode padding) {
			int padLength = 0;

			if (length > 0) {
				switch (padding) {
					case PaddingMode.ISO10126:
						byte isoPad = buffer[offset + length - 1];
						padLength = isoPad;
						break;
					case PaddingMode.ANSIX923:
						byte ansiPad = buffer[offset + length - 1];
						padLength = ansiPad;
						break;
					case PaddingMode.Zeros:
						// Counting stops at the first non-zero byte from the end, so data that is
						// all zeros yields an empty result.
						while (length > padLength) {
							if (buffer[offset + length - padLength - 1] == 0)
								padLength++;
							else
								break;
						}
						break;
					case PaddingMode.PKCS7:
						byte pkcsPad = buffer[offset + length - 1];
						padLength = pkcsPad;
						break;
				}

				if (padLength > length) {
					throw new MailException(1002, "Invalid padding. This may be an indication that the key is incorrect.");
				}
			}
			byte[] result = new byte[length - padLength];
			Array.Copy(buffer, offset, result, 0, result.Length);
			return result;
		}
		#endregion
	}
}
