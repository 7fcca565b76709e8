/*
 * Runs AES through a CNG provider handle opened at construction, and SetKeyMaterial imports each
 * new key into a native key handle. CngEncryptor and CngDecryptor each wrap a CngTransform. That
 * transform copies the cipher's IV and related values into a CipherModeInfo and calls
 * BCryptNative.EncryptData or DecryptData with the cipher's current key handle. When not
 * streaming, calls are chained: partial blocks are held back, and the chaining flag is cleared
 * only for the final block. Disposing the cipher destroys the key, frees its key object and closes
 * the provider.
 */
using System;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;

namespace Asn1Codec
{
	internal abstract class NativeAesCipher : AuthenticatedCipherBase
	{
		/// <summary>
		/// Opened in the constructor and shared with subclasses, whose constructors configure it
		/// before any key is imported from it.
		/// </summary>
		protected IntPtr algorithmHandle = IntPtr.Zero;

		private IntPtr keyHandle = IntPtr.Zero;

		/// <summary>
		/// Unmanaged memory the key handle lives in; ReleaseKey destroys the handle before freeing
		/// this.
		/// </summary>
		private IntPtr keyObject = IntPtr.Zero;

		/// <summary>
		/// Copied into each transform when it is created; changing it later leaves existing
		/// transforms as they were.
		/// </summary>
		private bool streamingMode;

		/// <summary>
		/// Compared with the mode names to decide block buffering and the GCM tag-length check; it
		/// starts as the GCM name.
		/// </summary>
		private string chainingMode = BCryptNative.GcmModeName;

		internal static int FlagNone = 0;

		/// <summary>
		/// Set in CipherModeInfo.Flags while data is fed in chained pieces; TransformFinalBlock
		/// clears it for the last call.
		/// </summary>
		internal static int FlagPadded = 1;

		internal static int FlagFinal = 2;

		public static string ProviderName = "Microsoft Primitive Provider";

		public bool UsesBlockBuffering => chainingMode != BCryptNative.CcmModeName;

		/// <summary>
		/// Tag sizes run from 96 to 128 bits in 8-bit steps. An InvalidPaddingException from the
		/// default tag check is ignored, while a failure to open the provider throws.
		/// </summary>
		public NativeAesCipher()
		{
			base.LegalBlockSizesValue = new KeySizes[1]
			{
				new KeySizes(128, 128, 0)
			};
			base.LegalKeySizesValue = new KeySizes[1]
			{
				new KeySizes(128, 256, 64)
			};
			tagSizes = new KeySizes[1]
			{
				new KeySizes(96, 128, 8)
			};
			base.BlockSizeValue = 128;
			base.KeySizeValue = 128;
			base.FeedbackSizeValue = 128;
			try
			{
				CheckTagSize(128);
			}
			catch (InvalidPaddingException)
			{
			}
			if (BCryptNative.OpenAlgorithmProvider(out algorithmHandle, "AES", ProviderName, 0) != 0)
			{
				throw new MailException(1003, "Cannot open AES algorithm provider.");
			}
		}

		public bool GetStreamingMode()
		{
			return streamingMode;
		}

		public void SetStreamingMode(bool value)
		{
			streamingMode = value;
		}

		/// <summary>
		/// The transform reads the IV, key handle and other inputs from this cipher's current
		/// state, so these must be set on the cipher before it is created.
		/// </summary>
		public override IBlockTransform CreateEncryptor(byte[] key, byte[] nonce, byte[] authData)
		{
			return new CngEncryptor(this);
		}

		public override IBlockTransform CreateDecryptor(byte[] key, byte[] nonce, byte[] authData, byte[] tag)
		{
			return new CngDecryptor(this);
		}

		public override void GenerateKey()
		{
			SetKeyMaterial(CryptoHelper.GenerateRandomBytes(base.KeySize / 8));
		}

		/// <summary>
		/// Stores the key in the base class, then rebuilds the native handle from it; transforms
		/// read owner.keyHandle on each call, so earlier transforms pick up the new key.
		/// </summary>
		public override void SetKeyMaterial(byte[] key)
		{
			base.SetKeyMaterial(key);
			ImportKeyBlob();
		}

		private void ReleaseKey()
		{
			if (keyHandle != IntPtr.Zero)
			{
				BCryptNative.DestroyKey(keyHandle);
				keyHandle = IntPtr.Zero;
			}
			if (keyObject != IntPtr.Zero)
			{
				Marshal.FreeHGlobal(keyObject);
				keyObject = IntPtr.Zero;
			}
		}

		~NativeAesCipher()
		{
			Dispose(false);
		}

		/// <summary>
		/// The key is released before the provider is closed, because the key was created from that
		/// provider.
		/// </summary>
		protected override void Dispose(bool disposing)
		{
			ReleaseKey();
			if (algorithmHandle != IntPtr.Zero)
			{
				BCryptNative.CloseAlgorithmProvider(algorithmHandle, 0);
				algorithmHandle = IntPtr.Zero;
			}
		}

		/// <summary>
		/// Builds a key data blob: four header bytes, a four-byte version of 1, a four-byte key
		/// length, then the key. For a 16-byte key that is 4 + 4 + 4 + 16 = 28 bytes. ObjectLength
		/// is read before the old key is released, so if that read fails the previous key stays in
		/// place.
		/// </summary>
		private void ImportKeyBlob()
		{
			int objectLength = BitConverter.ToInt32(BCryptNative.GetPropertyBytes(algorithmHandle, BCryptNative.ObjectLengthProperty), 0);
			ReleaseKey();
			keyObject = Marshal.AllocHGlobal(objectLength);
			int num = 4;
			int num2 = 4;
			int blobLength = BCryptNative.KeyDataBlobMagic.Length + num + num2 + Key.Length;
			byte[] array = new byte[blobLength];
			int num3 = 0;
			SystemUtil.CopyBytes(BCryptNative.KeyDataBlobMagic, 0, array, num3, BCryptNative.KeyDataBlobMagic.Length);
			num3 += BCryptNative.KeyDataBlobMagic.Length;
			// Only the low byte is written and the other three stay zero, so the field reads as
			// little-endian 1.
			array[num3] = 1;
			num3 += num;
			SystemUtil.CopyBytes(BitConverter.GetBytes(Key.Length), 0, array, num3, num2);
			num3 += num2;
			SystemUtil.CopyBytes(Key, 0, array, num3, Key.Length);
			uint num4 = BCryptNative.ImportKey(algorithmHandle, IntPtr.Zero, BCryptNative.KeyDataBlobType, out keyHandle, keyObject, objectLength, array, array.Length, 0u);
			if (num4 != 0)
			{
				throw new MailException(1004, $"Cannot import key, status code:{num4}");
			}
		}

		/// <summary>
		/// Holds one CipherModeInfo for a message, plus the chain buffer, any held-back partial
		/// block and a guard for the final block.
		/// </summary>
		private sealed class CngTransform : IBlockTransform, ICryptoTransform, IDisposable
		{
			private NativeAesCipher owner;

			private bool encrypting;

			private BCryptNative.CipherModeInfo modeInfo;

			/// <summary>
			/// Passed as the IV buffer on every call, so what the provider writes to it carries to
			/// the next chained call.
			/// </summary>
			private byte[] chainBuffer;

			private bool finished;

			private byte[] pendingBytes;

			private bool streaming;

			public bool IsStreaming()
			{
				return streaming;
			}

			public void SetStreaming(bool value)
			{
				streaming = value;
			}

			/// <summary>
			/// Encryption starts with an empty tag, which Initialize replaces with a zeroed buffer
			/// of the tag size; decryption passes a value from the cipher in that position instead.
			/// </summary>
			public CngTransform(NativeAesCipher cipher, bool encrypt)
			{
				owner = cipher;
				encrypting = encrypt;
				if (encrypt)
				{
					Initialize(cipher.IV, cipher._ZGb(), EmptyBytes.NoBytes, cipher._OWc());
				}
				else
				{
					Initialize(cipher.IV, cipher._ZGb(), cipher._Ar(), cipher._OWc());
				}
			}

			/// <summary>
			/// Uses the second 32-bit field of the AuthTagLength property, the maximum tag length,
			/// as both the chain buffer size and the MAC context size. Any failure disposes the
			/// mode info before rethrowing.
			/// </summary>
			private void Initialize(byte[] nonce, byte[] authData, byte[] tag, int tagBits)
			{
				try
				{
					byte[] array = BCryptNative.GetPropertyBytes(owner.algorithmHandle, BCryptNative.AuthTagLengthProperty);
					int num = BitConverter.ToInt32(new byte[4] { array[4], array[5], array[6], array[7] }, 0);
					chainBuffer = new byte[num];
					if (tag == null || tag.Length == 0)
					{
						tag = new byte[tagBits / 8];
					}
					// Frees buffers from an earlier Initialize; on first use the struct is all
					// zero, so nothing is freed.
					modeInfo.Dispose();
					modeInfo = new BCryptNative.CipherModeInfo(nonce, authData, tag, num);
					// Depends on the streaming value as it stands when Initialize runs.
					if (owner.UsesBlockBuffering && !streaming)
					{
						modeInfo.Flags |= FlagPadded;
					}
				}
				catch
				{
					Dispose();
					throw;
				}
			}

			/// <summary>
			/// After the final encrypting call, this holds the tag the provider computed.
			/// </summary>
			public byte[] Finish()
			{
				byte[] array = new byte[modeInfo.TagLength];
				Marshal.Copy(modeInfo.TagPointer, array, 0, modeInfo.TagLength);
				return array;
			}

			public void Update(byte[] tag)
			{
				modeInfo.SetTag(tag);
			}

			public bool CanReuseTransform
			{
				get
				{
					return false;
				}
			}

			public bool CanTransformMultipleBlocks
			{
				get
				{
					return true;
				}
			}

			public int InputBlockSize
			{
				get
				{
					return owner.BlockSize;
				}
			}

			public int OutputBlockSize
			{
				get
				{
					return owner.BlockSize;
				}
			}

			/// <summary>
			/// Can return fewer bytes than inputCount when a partial block is held back; without
			/// block buffering it writes nothing and returns 0.
			/// </summary>
			public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset)
			{
				if (owner.UsesBlockBuffering)
				{
					byte[] array = Transform(inputBuffer, inputOffset, inputCount);
					Array.Copy(array, 0, outputBuffer, outputOffset, array.Length);
					return array.Length;
				}
				return 0;
			}

			/// <summary>
			/// Runs once, and later calls return an empty array. For GCM decryption the supplied
			/// tag must be _OWc()/8 bytes long or this throws. Clearing the chaining flag makes
			/// this the last provider call.
			/// </summary>
			public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				if (finished)
				{
					return EmptyBytes.NoBytes;
				}
				finished = true;
				if (!encrypting && owner.chainingMode == BCryptNative.GcmModeName)
				{
					string message = "Failed to decrypt: invalid cipher/tag.";
					if (owner._OWc() / 8 != Finish().Length)
					{
						throw new MailException(2001, message);
					}
				}
				modeInfo.Flags &= ~FlagPadded;
				return Transform(inputBuffer, inputOffset, inputCount);
			}

			/// <summary>
			/// With the flag set and 16-byte blocks, 40 bytes leave a remainder of 8, so 32 are
			/// processed and 8 are kept in pendingBytes. Those 8 are prepended to the next call's
			/// input unless streaming.
			/// </summary>
			private byte[] Transform(byte[] input, int offset, int count)
			{
				if (!streaming && pendingBytes != null && pendingBytes.Length != 0)
				{
					byte[] array = new byte[pendingBytes.Length + count];
					SystemUtil.CopyBytes(pendingBytes, 0, array, 0, pendingBytes.Length);
					SystemUtil.CopyBytes(input, offset, array, pendingBytes.Length, count);
					pendingBytes = null;
					input = array;
					offset = 0;
					count = input.Length;
				}
				byte[] array2 = null;
				try
				{
					array2 = input;
					if ((modeInfo.Flags & FlagPadded) == FlagPadded)
					{
						int num = count % (owner.BlockSize / 8);
						if (num > 0)
						{
							count -= num;
							pendingBytes = CodecUtilities.SliceBytes(array2, offset + count, num);
						}
					}
					// Copies out the exact range when the input is offset or shortened, since the
					// provider call takes whole arrays.
					if (offset > 0 || count != input.Length)
					{
						array2 = new byte[count];
						Array.Copy(input, offset, array2, 0, array2.Length);
					}
					// An empty streaming call returns without reaching the provider.
					if (streaming && count == 0)
					{
						return EmptyBytes.NoBytes;
					}
					if (encrypting)
					{
						return BCryptNative.EncryptData(owner.keyHandle, array2, chainBuffer, ref modeInfo);
					}
					return BCryptNative.DecryptData(owner.keyHandle, array2, chainBuffer, ref modeInfo);
				}
				finally
				{
					// Zeroes the temporary copy whether the call succeeded or threw; the caller's
					// array is untouched.
					if (array2 != input)
					{
						Array.Clear(array2, 0, array2.Length);
					}
				}
			}

			~CngTransform()
			{
				Dispose(false);
			}

			public void Dispose()
			{
				Dispose(true);
				GC.SuppressFinalize(this);
			}

			private void Dispose(bool disposing)
			{
				modeInfo.Dispose();
			}

			/// <summary>
			/// Starts a new message on the same transform, resetting the final-block guard,
			/// rebuilding the mode info, then checking the tag size.
			/// </summary>
			public void Reinitialize(byte[] nonce, byte[] authData, byte[] tag, int tagBits)
			{
				finished = false;
				Initialize(nonce, authData, tag, tagBits);
				owner.CheckTagSize(tagBits);
			}
		}

		/// <summary>
		/// Adapts CngTransform to the block-mode encrypt base; data reaches the provider only
		/// through the wrapped transform.
		/// </summary>
		private sealed class CngEncryptor : BlockModeEncryptBase, IBlockTransform, ICryptoTransform, IDisposable
		{
			private CngTransform transform;

			public CngEncryptor(NativeAesCipher cipher)
				: base(cipher.IV, cipher.BlockSize, cipher.BlockSize, CipherMode.CBC, PaddingMode.None, cipher.FeedbackSize)
			{
				transform = new CngTransform(cipher, true);
				StreamMode = true;
				transform.SetStreaming(cipher.GetStreamingMode());
			}

			public bool IsStreaming()
			{
				return transform.IsStreaming();
			}

			public void SetStreaming(bool value)
			{
				transform.SetStreaming(value);
			}

			public override void ProcessBlock(byte[] nonce, byte[] authData, int tagBits)
			{
				transform.Reinitialize(nonce, authData, EmptyBytes.NoBytes, tagBits);
			}

			/// <summary>
			/// Transforms WorkBlock in place, writing the output over the input.
			/// </summary>
			protected override void TransformBuffer()
			{
				transform.TransformBlock(WorkBlock, 0, WorkBlock.Length, WorkBlock, 0);
			}

			public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				return transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
			}

			/// <summary>
			/// Call this after TransformFinalBlock to get the computed tag.
			/// </summary>
			public byte[] Finish()
			{
				return transform.Finish();
			}

			public void Update(byte[] tag)
			{
			}
		}

		private sealed class CngDecryptor : ModeTransformBase, IBlockTransform, ICryptoTransform, IDisposable
		{
			private CngTransform transform;

			public CngDecryptor(NativeAesCipher cipher)
				: base(cipher.IV, cipher.BlockSize, cipher.BlockSize, CipherMode.CBC, PaddingMode.None, cipher.FeedbackSize)
			{
				transform = new CngTransform(cipher, false);
				StreamMode = true;
				transform.SetStreaming(cipher.GetStreamingMode());
			}

			public bool IsStreaming()
			{
				return transform.IsStreaming();
			}

			public void SetStreaming(bool value)
			{
				transform.SetStreaming(value);
			}

			/// <summary>
			/// Passes the expected tag on, so each new message can be decrypted against its own
			/// tag.
			/// </summary>
			public override void ResetState(byte[] nonce, byte[] authData, byte[] tag, int tagBits)
			{
				transform.Reinitialize(nonce, authData, tag, tagBits);
			}

			protected override void EncryptBlock()
			{
				transform.TransformBlock(WorkBlock, 0, WorkBlock.Length, WorkBlock, 0);
			}

			public override byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount)
			{
				return transform.TransformFinalBlock(inputBuffer, inputOffset, inputCount);
			}

			public byte[] Finish()
			{
				throw new NotSupportedException();
			}

			/// <summary>
			/// Replaces the expected tag before the final block is decrypted.
			/// </summary>
			public void Update(byte[] tag)
			{
				transform.Update(tag);
			}
		}
	}
}
