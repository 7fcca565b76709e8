/*
 * Wraps and unwraps key material with the key wrap construction over a block transform in ECB mode
 * without padding. Data is handled as 8-byte halves; six passes each encrypt a 16-byte block made
 * of an 8-byte check register and one half. Wrap output is 8 bytes longer than its input. Unwrap
 * runs the passes in reverse and compares the recovered register with the IV.
 */
using System;
using System.Security.Cryptography;

namespace Asn1Codec {
  internal class AesKeyWrap {
    private const int BlockSize = 8;
    private static byte[] DefaultIv =
      new byte[] { 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6, 0xA6 };

    /// <summary>
    /// Writes the step counter big-endian into 8 bytes so it can be XORed into the register.
    /// </summary>
    private static void WriteCounter(ulong value, byte[] buffer, int offset) {
      for (int i = 7; i >= 0; i--) {
        buffer[offset + i] = (byte)(value & 0xFF);
        value >>= 8;
      }
    }
    public byte[] Wrap(byte[] key, byte[] data, int offset, int length) {
      return WrapWithIv(key, null, data, offset, length);
    }

    public byte[] WrapWithIv(byte[] key, byte[] iv, byte[] data, int offset, int length) {
      if (iv == null || iv.Length == 0) {
        iv = DefaultIv;
      }
      // Needs at least two halves and a multiple of 8; a 16-byte input wraps to 24 bytes.
      if (length < 16 || length % 8 != 0 || iv.Length != 8) {
        throw new InvalidPaddingException("Invalid length.");
      }
      BlockCipher cipher = new BlockCipher();
      cipher.Padding = System.Security.Cryptography.PaddingMode.None;
      cipher.Mode = System.Security.Cryptography.CipherMode.ECB;
      cipher._F2b(key);
      System.Security.Cryptography.ICryptoTransform aes = cipher.CreateEncryptor();
      byte[] temp = new byte[length + 8];
      byte[] block = new byte[16];
      int blockCount = length / 8;
      Array.Copy(iv, 0, temp, 0, 8);
      Array.Copy(data, offset, temp, 8, length);
      // Step t = i + blockCount × j runs from 1 to 6 × blockCount, so 16 bytes of data use t =
      // 1..12.
      for (int j = 0; j <= 5; j++) {
        for (int i = 1; i <= blockCount; i++) {
          Array.Copy(temp, 0, block, 0, 8);
          Array.Copy(temp, (i * 8), block, 8, 8);
          aes.TransformBlock(block, 0, block.Length, block, 0);
          // The register is already copied into block, so temp[0..8] can be overwritten with t and
          // then XORed with the encrypted high half.
          WriteCounter((ulong)(i + blockCount * j), temp, 0);
          for (int k = 0; k < 8; k++) {
            temp[k] ^= block[k];
          }
          Array.Copy(block, 8, temp, i * 8, 8);
        }
      }
      return temp;
    }

    public byte[] Unwrap(byte[] key, byte[] data, int offset, int length) {
      return UnwrapWithIv(key, null, data, offset, length);
    }

    public byte[] UnwrapWithIv(byte[] key, byte[] iv, byte[] data, int offset, int length) {
      if (iv == null || iv.Length == 0) {
        iv = DefaultIv;
      }
      if (length < 16 || length % 8 != 0 || iv.Length != 8) {
        throw new InvalidPaddingException("Invalid length.");
      }
      BlockCipher cipher = new BlockCipher();
      cipher.Padding = System.Security.Cryptography.PaddingMode.None;
      cipher.Mode = System.Security.Cryptography.CipherMode.ECB;
      cipher._F2b(key);
      System.Security.Cryptography.ICryptoTransform aes = cipher.CreateDecryptor();
      byte[] temp = new byte[length - 8];
      byte[] check = new byte[8];
      byte[] block = new byte[16];
      int blockCount = length / 8 - 1;
      Array.Copy(data, offset, check, 0, 8);
      Array.Copy(data, offset + 8, temp, 0, temp.Length);

      // Undoes the steps from t = 6 × blockCount down to 1, XORing t into the register before each
      // decryption.
      for (int j = 5; j >= 0; j--) {
        for (int i = blockCount; i > 0; i--) {
          WriteCounter((ulong)(i + blockCount * j), block, 0);
          for (int k = 0; k < 8; k++) {
            block[k] ^= check[k];
          }
          Array.Copy(temp, (i - 1) * 8, block, 8, 8);
          aes.TransformBlock(block, 0, block.Length, block, 0);
          Array.Copy(block, 0, check, 0, 8);
          Array.Copy(block, 8, temp, (i - 1) * 8, 8);
        }
      }
      // A mismatch with the IV throws InvalidPaddingException rather than returning the data.
      for (int i = 0; i < 8; i++) {
        if (iv[i] != check[i]) {
          throw new InvalidPaddingException("Integrity check failed.");
        }
      }
      return temp;
    }
  }
}
