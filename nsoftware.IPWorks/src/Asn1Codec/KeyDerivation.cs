using System;
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class KeyDerivation {
    public static byte[] ComputeHmacSha256(byte[] secret, byte[] seed, int length)
    { // 256

      KeyedHashAlgorithm hmac = CryptoHelper.CreateKeyedHashAlgorithm ("hmacsha256");
      CryptoHelper.SetKeyedHashKey (hmac, secret);
      return ExpandHash (hmac, seed, length);
    }
    public static byte[] ComputeHmacSha384 (byte[] secret, byte[] seed, int length) {
      KeyedHashAlgorithm hmac = CryptoHelper.CreateKeyedHashAlgorithm ("hmacsha384");
      CryptoHelper.SetKeyedHashKey (hmac,secret);
      return ExpandHash (hmac, seed, length);
    }

    // TLS  1.0  was  defined  in  [RFC2246]  and  updated  to  TLS 1.1 in [RFC4346].  It defines PRF
    // as half the data secret is MD5 and half is SHA-1.  Then the two streams are XORed.
    // This takes the secret and splits it into two halves. The first half is used as
    // input for the MD5 side of the PRF, while the second half is used as input for the SHA-1 side.
    public static byte[] ComputeSplitKeyMac (byte[] secret, byte[] seed, int length) {
      // If the length is odd, both halves share the middle byte.
      int secretLength = secret.Length;
      // Rounds up, so with an odd length both halves share the middle byte. For example, a 5-byte
      // secret gives bytes 0..2 and 2..4.
      int halfLength = (int) System.Math.Ceiling (secretLength/2.0);
      byte[] md5Secret = new byte[halfLength];
      byte[] shaSecret = new byte[halfLength];
      System.Array.Copy (secret, 0, md5Secret, 0, halfLength);
      System.Array.Copy (secret, secretLength - halfLength, shaSecret, 0, halfLength);
      Md5KeyedHash md5Hmac = new Md5KeyedHash (md5Secret);
      HmacBase shaHmac = new HmacSha1 (shaSecret);

      byte[] md5Output = ExpandHash (md5Hmac, seed, length);
      byte[] shaOutput = ExpandHash (shaHmac, seed, length);
      byte[] result = new byte[md5Output.Length];
      // Both streams are exactly length bytes long, so they XOR one to one.
      for (int i=0; i < result.Length; i++) {
        result[i] = (byte) (md5Output[i] ^ shaOutput[i]);
      }
      return result;
    }
 
    // SSL style key derivation: each round hashes MD5(secret + SHA1(label + secret + seed)),
    // with the labels "A", "BB", "CCC" and so on.
    public static byte[] DeriveMixedKey (byte[] secret, byte[] seed, int length) {

      HashAlgorithm md5 = CryptoHelper.CreateHashAlgorithmByName ("MD5");
      HashAlgorithm sha1 = CryptoHelper.CreateHashAlgorithmByName ("SHA1");
      // Labels 'A', 'BB', 'CCC' and so on sit in a 100-byte buffer, so at most 100 rounds, about
      // 1600 bytes of output, fit.
      byte label = (byte) 'A';
      byte[] output = new byte[length];
      byte[] labelBytes = new byte[100];

      int labelLength = 1;
      
      int remaining = output.Length;
      int offset = 0;
      while (remaining > 0) {

        byte[] shaDigest;
        for (int i=0; i < labelLength; i++) {
          labelBytes[i] = label;
        }

        // Run the input through digester.
        sha1.Initialize ();
        sha1.TransformBlock (labelBytes, 0, labelLength, labelBytes, 0);
        sha1.TransformBlock (secret, 0, secret.Length, secret, 0);
        sha1.TransformFinalBlock (seed, 0, seed.Length);
        // Result of this digester will turn around and be
        // the input for the next digester.
        shaDigest = CryptoHelper.GetHashValue (sha1);
       
        md5.Initialize();
        md5.TransformBlock (secret, 0, secret.Length, secret, 0);
        md5.TransformFinalBlock (shaDigest, 0, shaDigest.Length);

        byte[] md5Digest = CryptoHelper.GetHashValue (md5);
        // Adding to the result data.
        // If there's enough data remaining to copy it all, do so, 
        // otherwise take part of it.
        int copyLength = System.Math.Min (md5Digest.Length, remaining);
        System.Array.Copy (md5Digest, 0, output, offset, copyLength);
        // Steps by the full digest length, not copyLength. This only matters on the last round,
        // where remaining goes to zero or below.
        remaining -= md5Digest.Length;
        offset += md5Digest.Length;
        labelLength++;
        label++;
      }
      return output;
    }

    private static byte[] ExpandHash (KeyedHashAlgorithm hmac, byte[] seed, int length) {
      byte[] output = new byte[length];   // returned Byte array
      // Chain value: A(0) is the seed, and A(i) is HMAC of A(i-1).
      byte[] current = seed;           // zero or more Bytes of seed.

      int hashLength = hmac.HashSize / 8;
      byte[] buffer = new byte[hashLength + seed.Length];

      // The seed follows the chained hash in the buffer.
      System.Array.Copy (seed, 0, buffer, hashLength, seed.Length);

      int remaining = length;
      int offset = 0;
      while (remaining > 0) {
        // Create the main chain, based on itself to the length
        byte[] next = (byte[]) (hmac.ComputeHash(current)).Clone();
        System.Array.Copy (next, 0, buffer, 0, next.Length);

        // Create the concatenation.
        byte[] chunk = (byte[]) (hmac.ComputeHash(buffer)).Clone();

        // How much of the concatenation would we like to transfer 
        // to final data.
        int copyLength = System.Math.Min (chunk.Length, remaining);
        System.Array.Copy (chunk, 0, output, offset, copyLength);
        offset += copyLength;
        remaining -= copyLength;     // Less to do next time.
        current = next;
      }
      return output;
    }
  }

  internal class Md5KeyedHash : HmacBase { 
    public Md5KeyedHash (byte[] key) : base ("MD5", key){} 
    protected override HashAlgorithm CreateHashAlgorithm (string name) {
      return CryptoHelper.CreateHashAlgorithmByName (name);
    } 
  }
}
