/*
 * Declares P/Invoke entry points into the Windows CNG library bcrypt.dll, along with helpers that
 * call them and turn nonzero status codes into MailException. Callers open an algorithm provider,
 * set properties such as the chaining mode, and import a key. They then encrypt or decrypt through
 * EncryptData and DecryptData, passing a CipherModeInfo that holds unmanaged copies of the nonce,
 * associated data and tag. The string and byte fields supply the property names, blob type names
 * and blob headers these calls take. Handles are released with the matching Destroy or Close
 * function, and CipherModeInfo buffers with Dispose.
 */
using System;
using System.Runtime.InteropServices;

namespace Asn1Codec
{
	/// <summary>
	/// Every helper here treats any nonzero status as failure; ImportKey and GetProperty return
	/// that status as uint, the other functions as int.
	/// </summary>
	internal class BCryptNative
	{
		/// <summary>
		/// Numeric error codes kept with the interop layer; the helpers and NativeAesCipher in this
		/// document pass literal numbers to MailException rather than these names.
		/// </summary>
		public const int ErrorBadArgument = 1000;

		public const int ErrorSizeQuery = 1001;

		public const int ErrorPropertyRead = 1002;

		public const int ErrorOpenProvider = 1003;

		public const int ErrorImportKey = 1004;

		public const int ErrorOperationFailed = 1005;

		/// <summary>
		/// The handle returned here must later go to CloseAlgorithmProvider; passing an
		/// implementation name selects a specific provider, as NativeAesCipher does.
		/// </summary>
		[DllImport("bcrypt.dll", EntryPoint = "BCryptOpenAlgorithmProvider", CharSet = CharSet.Unicode)]
		public static extern int OpenAlgorithmProvider(out IntPtr algorithmHandle, [MarshalAs(UnmanagedType.LPWStr)] string algorithmId, [MarshalAs(UnmanagedType.LPWStr)] string implementation, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptSetProperty")]
		public static extern int SetProperty(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string property, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptGenerateSymmetricKey")]
		public static extern int GenerateSymmetricKey(IntPtr algorithmHandle, out IntPtr keyHandle, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] keyObject, int keyObjectLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] secret, int secretLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptImportKeyPair", CharSet = CharSet.Unicode)]
		public static extern int ImportKeyPair(IntPtr algorithmHandle, IntPtr importKey, [MarshalAs(UnmanagedType.LPWStr)] string blobType, ref IntPtr keyHandle, byte[] input, int inputLength, uint flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptSecretAgreement")]
		public static extern int SecretAgreement(IntPtr privateKey, IntPtr publicKey, ref IntPtr secretHandle, uint flags);

		/// <summary>
		/// Takes the key derivation parameters as a KdfParameters passed by reference; the derived
		/// bytes are written into derivedKey and their count into resultLength.
		/// </summary>
		[DllImport("bcrypt.dll", EntryPoint = "BCryptDeriveKey", CharSet = CharSet.Unicode)]
		public static extern int DeriveKey(IntPtr secretHandle, string kdf, ref KdfParameters parameters, byte[] derivedKey, uint derivedKeyLength, out uint resultLength, uint flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDestroySecret", CharSet = CharSet.Unicode)]
		public static extern int DestroySecret(IntPtr secretHandle);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptEncrypt")]
		public static extern int Encrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, ref CipherModeInfo paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDecrypt")]
		public static extern int Decrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, ref CipherModeInfo paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		/// <summary>
		/// These overloads take the padding info as a raw pointer, so IntPtr.Zero can be passed
		/// when no authenticated mode structure is needed; EncryptData and DecryptData use the ref
		/// overloads above.
		/// </summary>
		[DllImport("bcrypt.dll", EntryPoint = "BCryptEncrypt")]
		public static extern int Encrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDecrypt")]
		public static extern int Decrypt(IntPtr keyHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, IntPtr paddingInfo, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] iv, int ivLength, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, out int resultLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptCloseAlgorithmProvider")]
		public static extern int CloseAlgorithmProvider(IntPtr algorithmHandle, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDestroyKey")]
		public static extern int DestroyKey(IntPtr keyHandle);

		/// <summary>
		/// keyObject is caller-allocated unmanaged memory sized by the provider's ObjectLength
		/// property, and it must stay allocated until the key handle is destroyed, which is why
		/// NativeAesCipher frees it only after DestroyKey.
		/// </summary>
		[DllImport("bcrypt.dll", EntryPoint = "BCryptImportKey")]
		public static extern uint ImportKey(IntPtr algorithmHandle, IntPtr importKey, [MarshalAs(UnmanagedType.LPWStr)] string blobType, out IntPtr keyHandle, IntPtr keyObject, int keyObjectLength, byte[] input, int inputLength, uint flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptCreateHash", CharSet = CharSet.Unicode)]
		public static extern int CreateHash(IntPtr algorithmHandle, out IntPtr hashHandle, IntPtr hashObject, int hashObjectLength, [In][Out][MarshalAs(UnmanagedType.LPArray)] byte[] secret, int secretLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptHashData")]
		public static extern int HashData(IntPtr hashHandle, [In][MarshalAs(UnmanagedType.LPArray)] byte[] input, int inputLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptFinishHash")]
		internal static extern int FinishHash(IntPtr hashHandle, [Out][MarshalAs(UnmanagedType.LPArray)] byte[] output, int outputLength, int flags);

		[DllImport("bcrypt.dll", EntryPoint = "BCryptDestroyHash")]
		public static extern int DestroyHash(IntPtr hashHandle);

		/// <summary>
		/// Called with a null output and length zero, it reports the needed size through
		/// resultLength; GetPropertyBytes relies on that.
		/// </summary>
		[DllImport("bcrypt.dll", EntryPoint = "BCryptGetProperty")]
		public static extern uint GetProperty(IntPtr handle, [MarshalAs(UnmanagedType.LPWStr)] string property, byte[] output, int outputLength, ref int resultLength, uint flags);

		/// <summary>
		/// Encrypts the whole input in one call into a buffer exactly as long as the input, then
		/// trims it to the byte count the call reports. A null input or iv is passed with length
		/// zero. The iv array is passed in and out, so whatever the provider writes there carries
		/// into the next call that reuses the same array.
		/// </summary>
		internal static byte[] EncryptData(IntPtr keyHandle, byte[] input, byte[] iv, ref CipherModeInfo modeInfo)
		{
			byte[] output = new byte[(input == null) ? 0 : input.Length];
			int written = 0;
			int status = Encrypt(keyHandle, input, (input == null) ? 0 : input.Length, ref modeInfo, iv, (iv == null) ? 0 : iv.Length, output, output.Length, out written, 0);
			if (status != 0)
			{
				throw new MailException(1005, "Encrypt error:" + status);
			}
			// Trimming example: with 32 input bytes and 16 written, a 16-byte copy is returned; if
			// all 32 are written, the buffer itself is returned.
			if (written != output.Length)
			{
				byte[] array = new byte[written];
				Buffer.BlockCopy(output, 0, array, 0, array.Length);
				output = array;
			}
			return output;
		}

		/// <summary>
		/// Mirrors EncryptData but reports failure with code 2001; with an authenticated mode, a
		/// tag that does not match surfaces here as a nonzero status.
		/// </summary>
		internal static byte[] DecryptData(IntPtr keyHandle, byte[] input, byte[] iv, ref CipherModeInfo modeInfo)
		{
			byte[] output = new byte[(input == null) ? 0 : input.Length];
			int written = 0;
			int status = Decrypt(keyHandle, input, (input == null) ? 0 : input.Length, ref modeInfo, iv, (iv == null) ? 0 : iv.Length, output, output.Length, out written, 0);
			if (status != 0)
			{
				throw new MailException(2001, "Cannot decrypt. error code:" + status);
			}
			if (written != output.Length)
			{
				byte[] array = new byte[written];
				Buffer.BlockCopy(output, 0, array, 0, array.Length);
				output = array;
			}
			return output;
		}

		/// <summary>
		/// Uses the two-call pattern: the first call only learns the property size, the second
		/// fills a buffer of exactly that size. Either failure throws, so a returned array always
		/// holds the full property.
		/// </summary>
		public static byte[] GetPropertyBytes(IntPtr handle, string property)
		{
			int size = 0;
			uint status = GetProperty(handle, property, null, 0, ref size, 0u);
			if (status != 0u)
			{
				throw new MailException(1005, $"Cannot get size, ret_code code:{status}");
			}
			byte[] result = new byte[size];
			status = GetProperty(handle, property, result, result.Length, ref size, 0u);
			if (status != 0u)
			{
				throw new MailException(1005, $"Cannot get property:{property}, ret_code code:{status}");
			}
			return result;
		}

		/// <summary>
		/// value must not be null because its Length is read; the raw status is returned unchanged
		/// for the caller to check.
		/// </summary>
		public static int SetPropertyStatus(IntPtr handle, string property, byte[] value, int flags)
		{
			return SetProperty(handle, property, value, value.Length, flags);
		}

		public static void SetPropertyOrThrow(IntPtr handle, string property, byte[] value)
		{
			if (SetPropertyStatus(handle, property, value, 0) != 0)
			{
				throw new MailException(1005, "Cannot set property:" + property);
			}
		}

		/// <summary>
		/// Written into CipherModeInfo.InfoVersion by its constructor.
		/// </summary>
		public static int StructVersion = 1;

		/// <summary>
		/// Chaining mode names; CngAesGcm encodes GcmModeName as UTF-16 bytes before setting it as
		/// the ChainingMode property.
		/// </summary>
		public static string CbcModeName = "ChainingModeCBC";

		public static string CcmModeName = "ChainingModeCCM";

		public static string CfbModeName = "ChainingModeCFB";

		public static string EcbModeName = "ChainingModeECB";

		public static string GcmModeName = "ChainingModeGCM";

		/// <summary>
		/// Property names for GetProperty and SetProperty; ObjectLength sizes the key object in
		/// NativeAesCipher, and AuthTagLength sizes the chain buffer in CngTransform.
		/// </summary>
		public static string AuthTagLengthProperty = "AuthTagLength";

		public static string BlockLengthProperty = "BlockLength";

		public static string ChainingModeProperty = "ChainingMode";

		public static string IvProperty = "IV";

		public static string KeyLengthProperty = "KeyLength";

		public static string ObjectLengthProperty = "ObjectLength";

		public static string MessageBlockLengthProperty = "MessageBlockLength";

		/// <summary>
		/// Four-byte blob header markers; KeyDataBlobMagic opens the key blob NativeAesCipher
		/// builds for ImportKey.
		/// </summary>
		public static byte[] RsaPublicMagic = new byte[4] { 82, 83, 65, 49 };

		public static byte[] RsaPrivateMagic = new byte[4] { 82, 83, 65, 50 };

		public static byte[] KeyDataBlobMagic = new byte[4] { 75, 68, 66, 77 };

		public static byte[] DhPublicMagic = new byte[4] { 68, 72, 80, 77 };

		public static byte[] DhPrivateMagic = new byte[4] { 68, 72, 80, 66 };

		public static byte[] DhParamsMagic = new byte[4] { 68, 72, 80, 86 };

		public static byte[] ScratchBuffer = new byte[4];

		public static int FlagNone = 0;

		public static int FlagFirst = 1;

		public static int FlagSecond = 2;

		/// <summary>
		/// KeyDataBlobType names the blob layout NativeAesCipher passes to ImportKey, which must
		/// match the header written into that blob.
		/// </summary>
		public static string KeyDataBlobType = "KeyDataBlob";

		public static string RsaFullPrivateBlobType = "RSAFULLPRIVATEBLOB";

		public static string RsaPrivateBlobType = "RSAPRIVATEBLOB";

		public static string RsaPublicBlobType = "RSAPUBLICBLOB";

		public static string DhAlgorithmName = "DH";

		public static string DhParametersBlobType = "DHParameters";

		public static string DhPrivateBlobType = "DHPRIVATEBLOB";

		public static string DhPublicBlobType = "DHPUBLICBLOB";

		public static string TruncateFlag = "TRUNCATE";

		public static string HashHandleType = "HASH";

		public static string HmacAlgorithmName = "HMAC";

		public static string TlsPrfAlgorithmName = "TLS_PRF";

		public static string Sha1AlgorithmName = "SHA1";

		public static string Sha256AlgorithmName = "SHA256";

		public static string Sha384AlgorithmName = "SHA384";

		public static string Sha512AlgorithmName = "SHA512";

		public static string HashDigestLengthProperty = "HashDigestLength";

		public static int BitsPerByte = 8;

		public static int SecretLengthBytes = 32;

		/// <summary>
		/// Sequential layout lets it be passed by reference to BCryptEncrypt and BCryptDecrypt as
		/// the authenticated cipher mode info. Its pointers refer to unmanaged memory this struct
		/// allocates, and that memory is freed only through SetTag and Dispose.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct CipherModeInfo : IDisposable
		{
			public int StructSize;

			public int InfoVersion;

			public IntPtr NoncePointer;

			public int NonceLength;

			public IntPtr AuthDataPointer;

			public int AuthDataLength;

			public IntPtr TagPointer;

			public int TagLength;

			public IntPtr MacContextPointer;

			public int MacContextLength;

			public int AadLength;

			public long DataLength;

			/// <summary>
			/// CngTransform sets its chaining flag here between partial calls and clears it before
			/// the last call.
			/// </summary>
			public int Flags;

			/// <summary>
			/// Copies each non-null array into freshly allocated unmanaged memory and records its
			/// length; a null array leaves both pointer and length zero. The MAC context buffer is
			/// allocated only together with a tag, is sized by macContextLength, and is not
			/// initialized.
			/// </summary>
			public CipherModeInfo(byte[] nonce, byte[] authData, byte[] tag, int macContextLength)
			{
				// Zeroing the whole struct first leaves every pointer not allocated below as
				// IntPtr.Zero, which Dispose and SetTag test before freeing.
				this = default(CipherModeInfo);
				InfoVersion = StructVersion;
				// Marshal.SizeOf counts the IntPtr fields at the process pointer size, so this
				// value differs between 32-bit and 64-bit processes.
				StructSize = Marshal.SizeOf(typeof(CipherModeInfo));
				if (nonce != null)
				{
					NonceLength = nonce.Length;
					NoncePointer = Marshal.AllocHGlobal(NonceLength);
					Marshal.Copy(nonce, 0, NoncePointer, NonceLength);
				}
				if (authData != null)
				{
					AuthDataLength = authData.Length;
					AuthDataPointer = Marshal.AllocHGlobal(AuthDataLength);
					Marshal.Copy(authData, 0, AuthDataPointer, AuthDataLength);
				}
				if (tag != null)
				{
					TagLength = tag.Length;
					TagPointer = Marshal.AllocHGlobal(TagLength);
					Marshal.Copy(tag, 0, TagPointer, TagLength);
					MacContextLength = macContextLength;
					MacContextPointer = Marshal.AllocHGlobal(MacContextLength);
				}
			}

			/// <summary>
			/// Frees the previous tag allocation, then copies the new tag into fresh unmanaged
			/// memory; CngDecryptor.Update reaches this to supply the expected tag after the
			/// transform is built.
			/// </summary>
			public void SetTag(byte[] tag)
			{
				if (TagPointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(TagPointer);
					TagPointer = IntPtr.Zero;
				}
				if (tag != null)
				{
					TagLength = tag.Length;
					TagPointer = Marshal.AllocHGlobal(TagLength);
					Marshal.Copy(tag, 0, TagPointer, TagLength);
				}
			}

			/// <summary>
			/// Each freed pointer is reset to zero, so a second Dispose call, or one on a default
			/// struct, frees nothing.
			/// </summary>
			public void Dispose()
			{
				if (NoncePointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(NoncePointer);
					NoncePointer = IntPtr.Zero;
				}
				if (TagPointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(TagPointer);
					TagPointer = IntPtr.Zero;
				}
				if (AuthDataPointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(AuthDataPointer);
					AuthDataPointer = IntPtr.Zero;
				}
				if (MacContextPointer != IntPtr.Zero)
				{
					Marshal.FreeHGlobal(MacContextPointer);
					MacContextPointer = IntPtr.Zero;
				}
			}
		}

		/// <summary>
		/// Passed by reference to DeriveKey.
		/// </summary>
		[StructLayout(LayoutKind.Sequential)]
		public struct KdfParameters
		{
			public int BufferLength;

			public int BufferType;

			public IntPtr BufferPointer;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Unicode)]
		public struct SecretParameters
		{
			public int ParamCount;

			public int ParamType;

			public IntPtr ParamPointer;
		}
	}
}
