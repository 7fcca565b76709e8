/*
 * Adapts a CngCipherTransform to the ICryptoTransform interface so it can drive encryption or
 * decryption in streaming code. The constructor fixes the direction and hands key, IV, mode,
 * padding and feedback size to the wrapped cipher. TransformBlock and TransformFinalBlock then
 * call its EncryptBlocks or DecryptBlocks, passing false or true respectively as the last
 * argument. SetOffset and SetPosition forward values to the cipher, and Dispose releases it.
 */
namespace Asn1Codec
{
	using System;
	using System.Security.Cryptography;
	using System.Security.Cryptography.X509Certificates;
	using System.IO.Compression;
	using Asn1Codec;

	internal class CipherTransform : System.Security.Cryptography.ICryptoTransform, System.IDisposable
	{
		/// <summary>
		/// Set once in the constructor; every later transform call branches on it.
		/// </summary>
		private bool encrypting;

		#region ICryptoTransform Members

		/// <summary>
		/// Fixed at 128 whatever block size the wrapped cipher reports through GetInputBlockSize.
		/// </summary>
		public int InputBlockSize {
			get { return 128; }
		}
		
		public int OutputBlockSize { 
			get { return 128; }
		}

		public bool CanTransformMultipleBlocks {
			get { return true; }
		}
		
		public bool CanReuseTransform {
			get { return true; }
		}

		private CngCipherTransform cipher = new CngCipherTransform();

		public CipherTransform(byte[] rgbKey, byte[] rgbIV, bool encrypt, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, int feedbackSize) 
		{
      		encrypting = encrypt;
    		cipher.Initialize(rgbKey, rgbIV, encrypt, mode, padding, feedbackSize);
		}

		public int TransformBlock(byte[] inputBuffer, int inputOffset, int inputCount, byte[] outputBuffer, int outputOffset) {
			if(encrypting) 
				return cipher.EncryptBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
			else 
				return cipher.DecryptBlocks(inputBuffer, inputOffset, inputCount, outputBuffer, outputOffset, false);
		}


		public byte[] TransformFinalBlock(byte[] inputBuffer, int inputOffset, int inputCount) {
			int retval = 0;
			byte[] tout, toutfinal;
      
      		// With CFB and no padding, a trailing partial block is zero-filled to a full block,
      		// transformed, then cut back to the caller's length.
      		if(cipher.GetCipherMode() == System.Security.Cryptography.CipherMode.CFB && cipher.GetPaddingMode() == System.Security.Cryptography.PaddingMode.None) { 
      			int blocksize = cipher.GetInputBlockSize();
      			if(inputCount%blocksize != 0) { 
		      		// E.g. inputCount 20 with blocksize 16 gives (20/16 + 1) * 16 = 32 bytes;
		      		// counts already a multiple fall through to the general path.
		      		byte[] ttt = new byte[(inputCount/ blocksize + 1) * blocksize];
      				System.Array.Copy(inputBuffer, inputOffset, ttt, 0,  inputCount);
					tout   = new byte[ttt.Length]; 
					if (encrypting)
						retval = cipher.EncryptBlocks(ttt, 0, ttt.Length, tout, 0, true);
					else
						retval = cipher.DecryptBlocks(ttt, 0, ttt.Length, tout, 0, true);
					toutfinal = new byte[inputCount];
					System.Array.Copy(tout, 0, toutfinal, 0,  inputCount);
					return toutfinal;
      			}
      		}     


			if (encrypting) {
				// Sixteen spare bytes leave room for output longer than the input; the result is
				// trimmed to retval.
				tout  = new byte[inputCount + 16];
				retval = cipher.EncryptBlocks(inputBuffer, inputOffset, inputCount, tout, 0, true);
			}
			else {
				tout  = new byte[inputCount];
				retval = cipher.DecryptBlocks(inputBuffer, inputOffset, inputCount, tout, 0, true);
			}
      		toutfinal = new byte[retval]; 
      		System.Array.Copy(tout, 0, toutfinal, 0,  retval);
      		return toutfinal;
      		
		}

		#endregion

    	public void SetOffset(int part) { 
	      cipher.SetMessageBlockLength(part); 
	    }      
    
    	public void SetPosition(long posi) { 
    		cipher.SetDataUnitNumber(posi);
    	}

		/// <summary>
		/// Releases the wrapped cipher; the instance should not be used afterwards.
		/// </summary>
		public void Dispose() {
			cipher.Dispose();
			GC.SuppressFinalize(this);
		}										
	
	}

}
