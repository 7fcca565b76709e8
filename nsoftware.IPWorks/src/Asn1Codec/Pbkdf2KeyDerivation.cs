/*
 * Derives key bytes from a password and salt with the PBKDF2 scheme, using HMAC-SHA1 as its
 * function. DeriveBytes computes as many 20-byte blocks as the requested length needs and copies
 * them in order, cutting the last one short. Password, salt and iteration count must be set,
 * through the constructor or setters, before DeriveBytes is called.
 */
using Support;

namespace Asn1Codec {
	// PBKDF2 key derivation based on HMAC-SHA1
	internal class Pbkdf2KeyDerivation {
		internal byte[] password;
		internal byte[] salt;
		internal int iterationCount;
    	
    	public Pbkdf2KeyDerivation() {
    	}
    	
    	public Pbkdf2KeyDerivation(byte[] password, byte[] salt, int iterationCount) {
    		this.password = password;
    		this.salt = salt;
    		this.iterationCount = iterationCount;
    	}

		public void SetPassword(byte[] value) {
			this.password = value;
		}

		public void SetSalt(byte[] value) {
			this.salt = value;
		}

		public void SetIterationCount(int value) {
			this.iterationCount = value;
		}
    	
    	private byte[] ComputeHmac(byte[] key, byte[] data) {
    		return CryptoHelper.ComputeKeyedHash("hmacsha1", key, data);
		}
    	
    	/// <summary>
    	/// The first HMAC is over the salt plus a four-byte counter, and each later round hashes
    	/// the previous output; every round's output is XORed into the 20-byte result. Only the
    	/// lowest counter byte is written and the other three stay zero. With an iteration count of
    	/// 0 or less the loop does not run and the block stays all zeros.
    	/// </summary>
    	private byte[] ComputeBlock(byte[] key, byte[] blockSalt, int blockIndex) {
    		byte[] saltBlock = new byte[blockSalt.Length + 4];
    		ArrayUtil.Copy(blockSalt, 0, saltBlock, 0, blockSalt.Length);
    		saltBlock[blockSalt.Length + 3] = (byte) blockIndex;
    		
    		byte[] current = saltBlock;
    		byte[] result = new byte[20];
    		
    		for (int i = 1; i <= this.iterationCount; i++) {
    			current = ComputeHmac(key, current);
    			for (int j = 0; j < current.Length; j++) {
    				result[j] = (byte) (result[j] ^ current[j]);
				}
			}
			return result;
		}
    	
    	public byte[] DeriveBytes(int length) {
    		// 20 is the SHA-1 output length. For length 50: blockCount is 1 + 49/20 = 3, padding
    		// is 60 - 50 = 10, so blocks 1 and 2 fill bytes 0 to 39 and block 3 gives its first 10
    		// bytes at offset 40.
    		int hashLength = 20;
    		int blockCount = 1 + (length-1)/hashLength;
    		int padding = hashLength * blockCount - length;
    		int lastBlockLength = hashLength - padding;

    		byte[] output = new byte[length];
    		for (int i = 0; i < blockCount; i++) {
				byte[] block = ComputeBlock(password, salt, i+1);
				int copyLength = hashLength;
				if (i+1 == blockCount) {
					copyLength = lastBlockLength;
				}
				ArrayUtil.Copy(block, 0, output, 20 * i, copyLength);
			}
			return output;
		}
	}			
}
