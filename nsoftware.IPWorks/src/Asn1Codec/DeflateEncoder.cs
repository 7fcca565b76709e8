using System;
using System.IO;
using System.Security.Cryptography;

namespace Asn1Codec {

/// <summary>
/// Buffers one block of literals and matches while counting how often each literal/length and
/// distance code occurs, then WriteBlock turns those counts into Huffman codes and emits a
/// dynamic-Huffman block. WriteBlock leaves the counts and buffers as they are, so Reset is what
/// starts a fresh block.
/// </summary>
internal class DeflateEncoder {
  public const int BufferSize = 16384;

  internal CodeLengthEncoder LiteralTree;
  internal CodeLengthEncoder DistanceTree;
  internal HuffmanTree CodeLengthCodes;
  /// <summary>
  /// Each slot holds a literal byte or a match length minus 3; the matching distances slot is 0 for
  /// a literal, which is how WriteBlock tells the two apart.
  /// </summary>
  internal byte[] symbols;
  internal short[] distances;
  internal int symbolCount;

  /// <summary>
  /// The order in which the 19 code-length-code lengths are sent in the block header; WriteBlock
  /// drops trailing zero entries of this order.
  /// </summary>
  internal readonly byte[] CodeLengthOrder = new byte[19];

  public DeflateEncoder() {
    CodeLengthOrder[0] = 16;
    CodeLengthOrder[1] = 17;
    CodeLengthOrder[2] = 18;
    CodeLengthOrder[3] = 0;
    CodeLengthOrder[4] = 8;
    CodeLengthOrder[5] = 7;
    CodeLengthOrder[6] = 9;
    CodeLengthOrder[7] = 6;
    CodeLengthOrder[8] = 10;
    CodeLengthOrder[9] = 5;
    CodeLengthOrder[10] = 11;
    CodeLengthOrder[11] = 4;
    CodeLengthOrder[12] = 12;
    CodeLengthOrder[13] = 3;
    CodeLengthOrder[14] = 13;
    CodeLengthOrder[15] = 2;
    CodeLengthOrder[16] = 14;
    CodeLengthOrder[17] = 1;
    CodeLengthOrder[18] = 15;

    // The sizes cover the indices used below: literal/length codes up to 285, distance codes up to
    // 29, and 19 code-length symbols.
    this.LiteralTree = new CodeLengthEncoder(286, 15);
    this.DistanceTree = new CodeLengthEncoder(30, 15);
    this.CodeLengthCodes = new HuffmanTree(19, 7);

    this.symbols = new byte[BufferSize];
    this.distances = new short[BufferSize];
    this.symbolCount = 0;
  }

  public void Reset() {
    this.LiteralTree = new CodeLengthEncoder(286, 15);
    this.DistanceTree = new CodeLengthEncoder(30, 15);
    this.CodeLengthCodes = new HuffmanTree(19, 7);

    for (int i = 0; i < BufferSize; i++) {
      this.symbols[i] = 0;
      this.distances[i] = 0;
    }
    this.symbolCount = 0;
  }

  /// <summary>
  /// Takes a match length already reduced by 3 (0..255). Each halving while the value is 8 or more
  /// moves up one group of four codes; for example, 10 becomes 261 and 5, giving 266, the code for
  /// lengths 13–14. The value 255 (length 258) maps directly to 285.
  /// </summary>
  private int LengthCode(int length) {
    if (length == 255) {
      return 285;
    }
    int code = 257;
    while (length >= 8) {
      code += 4;
      length >>= 1;
    }
    return code + length;
  }

  /// <summary>
  /// Works on distance minus 1, moving up two codes for each halving above the small range. For
  /// example, distance 5 becomes 4, exceeds 3, and gives 2 + 2 = code 4, which covers distances
  /// 5–6.
  /// </summary>
  private int DistanceCode(int distance) {
    distance--;
    int code = 0;
    if (distance > 511) {
      code += 16;
      distance >>= 8;
    }
    if (distance > 31) {
      code += 8;
      distance >>= 4;
    }
    if (distance > 7) {
      code += 4;
      distance >>= 2;
    }
    if (distance > 3) {
      code += 2;
      distance >>= 1;
    }
    return code + distance;
  }

  /// <summary>
  /// Returns true once the buffer holds BufferSize entries, meaning the block must be written
  /// before anything else is added.
  /// </summary>
  public bool AddLiteral(int literal) {
    this.symbols[this.symbolCount] = (byte) literal;
    this.distances[this.symbolCount] = 0;
    this.symbolCount++;
    this.LiteralTree.Frequencies[literal]++;
    return (this.symbolCount == BufferSize) ;
  }

  /// <summary>
  /// The length is stored minus 3 so lengths 3..258 fit in one byte; LengthCode expects that
  /// reduced value.
  /// </summary>
  public bool AddMatch(int length, int distance) {
    this.symbols[this.symbolCount] = (byte) (length - 3);
    this.distances[this.symbolCount] = (short) distance;
    this.symbolCount++;
    this.LiteralTree.Frequencies[LengthCode(length - 3)]++;
    this.DistanceTree.Frequencies[DistanceCode(distance)]++;
    return (this.symbolCount == BufferSize);
  }

  public void WriteBlock(BitOutputBuffer output, bool lastBlock) {
    // Counts the end-of-block symbol once so it gets a code; it is written after all buffered
    // symbols.
    this.LiteralTree.Frequencies[256]++;

    this.LiteralTree.Build();
    this.DistanceTree.Build();

    this.LiteralTree.EncodeLengths();
    this.DistanceTree.EncodeLengths();

    this.LiteralTree.CountSymbols(this.CodeLengthCodes);
    this.DistanceTree.CountSymbols(this.CodeLengthCodes);

    this.CodeLengthCodes.Build();

    // Searches the transmission order from the end for the last nonzero length, keeping at least 4
    // entries. For example, if entry 17 is the last nonzero one, 18 lengths are sent.
    int codeLengthCount = 4;
    for (int i = 18; i > codeLengthCount; i--) {
      if (this.CodeLengthCodes.CodeLengths[this.CodeLengthOrder[i]] != 0) {
        codeLengthCount = i + 1;
      }
    }

    // Block header: the final-block flag, type 2 (dynamic Huffman), then the HLIT, HDIST and HCLEN
    // counts, each stored minus its minimum.
    output.WriteBits(lastBlock ? 1 : 0, 1);
    output.WriteBits(2, 2);
    output.WriteBits(this.LiteralTree.CountCodeLengths() - 257, 5);
    output.WriteBits(this.DistanceTree.CountCodeLengths() - 1, 5);
    output.WriteBits(codeLengthCount - 4, 4);
    // Each code-length-code length is sent as 3 bits in CodeLengthOrder order.
    for (int i = 0; i < codeLengthCount; i++) {
      output.WriteBits(this.CodeLengthCodes.CodeLengths[this.CodeLengthOrder[i]], 3);
    }

    this.LiteralTree.WriteTo(output, this.CodeLengthCodes);
    this.DistanceTree.WriteTo(output, this.CodeLengthCodes);
    this.LiteralTree.SetBitWriter(output);
    this.DistanceTree.SetBitWriter(output);
    // Symbols are replayed in insertion order, after the literal and distance code-length tables
    // have been written.
    for (int i = 0; i < this.symbolCount; i++) {
      if (this.distances[i] == 0) {
        this.LiteralTree.WriteSymbol(this.symbols[i] & 0xFF);
      } else {
        int length = this.symbols[i] & 0xFF;
        int distance = this.distances[i] & 0xFFFF;
        int lengthCode = LengthCode(length);
        int distanceCode = DistanceCode(distance);
        this.LiteralTree.WriteSymbol(lengthCode);
        // Codes 261–284 carry (code − 261) / 4 extra bits taken from the low bits of the reduced
        // length. For example, length 13 is stored as 10, gives code 266 with 1 extra bit, and 10
        // & 1 = 0 selects 13. Codes 257–260 and 285 carry none.
        if (lengthCode >= 261 && lengthCode <= 284) {
          int lengthExtraBits = (lengthCode - 261) / 4;
          output.WriteBits(length & ((1 << lengthExtraBits) - 1), lengthExtraBits);
        }
        this.DistanceTree.WriteSymbol(distanceCode);
        // Codes 4 and up carry (code − 2) / 2 extra bits. Subtraction binds tighter than &, so the
        // extra bits come from (distance − 1).
        if (distanceCode >= 4) {
          int distanceExtraBits = (distanceCode - 2) / 2;
          output.WriteBits(distance - 1 & ((1 << distanceExtraBits) - 1), distanceExtraBits);
        }
      }
    }

    this.LiteralTree.WriteSymbol(256);
  }
}

/// <summary>
/// Parses a header in front of AES-CBC data, derives the decryption key from a password, then
/// decrypts the remaining payload on demand in chunks as bytes are read.
/// </summary>
internal class EncryptedStream : Support.StreamAdapter {
  private Support.StreamAdapter baseStream;
  private SymmetricAlgorithm cipher;
  private ICryptoTransform decryptor;
  private long remainingLength;
  private int bufferLength;
  private int bufferPosition;
  private int totalRead;
  private byte[] buffer;

  public EncryptedStream(Support.StreamAdapter input, byte[] password, long length) {
    // Every failure inside this block is rethrown as error 199, including the unsupported-flags
    // error 702.
    try {
      this.baseStream = input;
      this.remainingLength = length;
      int ivLength = this.ReadUInt16();
      byte[] iv = new byte[ivLength];
      input.Read(iv, 0, iv.Length);
      int headerSize = this.ReadUInt32();
      // The 6 bytes are the 2-byte IV length and the 4-byte header size. After this step,
      // remainingLength is the number of payload bytes that follow the header.
      this.remainingLength -= 6 + ivLength + headerSize;
      this.ReadUInt16();
      this.ReadUInt16();
      int bitLength = this.ReadUInt16();
      int flags = this.ReadUInt16();
      // Only headers with bit 0 of the flags set are handled.
      if ((flags & 0x01) != 0x01) {
        throw new MailException(702, "Not implemented.");
      }
      int randomDataLength = this.ReadUInt16();
      byte[] encryptedRandomData = new byte[randomDataLength];
      input.Read(encryptedRandomData, 0, encryptedRandomData.Length);
      byte[] reserved = new byte[4];
      input.Read(reserved, 0, reserved.Length);
      int validationLength = this.ReadUInt16();
      byte[] validationData = new byte[validationLength];
      input.Read(validationData, 0, validationData.Length);
      this.cipher = CryptoHelper.CreateSymmetricAlgorithm("aes");
      CryptoHelper.SetCipherMode(this.cipher, CipherMode.CBC);
      HashAlgorithm sha1 = CryptoHelper.CreateHashAlgorithm("SHA1");
      sha1.Initialize();
      sha1.TransformFinalBlock(password, 0, password.Length);
      byte[] hash = sha1.Hash;
      // The password's SHA-1 hash is expanded by DeriveKey to 40 bytes and cut to the key size.
      // For example, a bit length of 256 gives 32 bytes.
      byte[] passwordKey = CodecUtilities.SliceBytes(this.DeriveKey(hash), 0, bitLength / 8);
      this.decryptor = this.cipher.CreateDecryptor(passwordKey, iv);
      byte[] randomData = this.decryptor.TransformFinalBlock(encryptedRandomData, 0, encryptedRandomData.Length);
      sha1.Initialize();
      sha1.TransformBlock(iv, 0, iv.Length, iv, 0);
      // The file key is hashed from the IV followed by the decrypted random data without its last
      // 16 bytes.
      sha1.TransformFinalBlock(randomData, 0, randomData.Length - 16);
      hash = sha1.Hash;
      byte[] fileKey = CodecUtilities.SliceBytes(this.DeriveKey(hash), 0, bitLength / 8);
      this.decryptor = this.cipher.CreateDecryptor(fileKey, iv);
      this.decryptor.TransformBlock(validationData, 0, validationData.Length, validationData, 0);
    } catch (Exception) {
      throw new MailException(199, "Error creating keys.");
    }
  }

  /// <summary>
  /// XORs the hash into a 64-byte block of 0x36 and hashes it, then repeats with 0x5C. The two
  /// SHA-1 results are concatenated, so a 20-byte hash yields 40 bytes.
  /// </summary>
  private byte[] DeriveKey(byte[] hash) {
    byte[] result = new byte[hash.Length * 2];
    try {
      byte[] pad = new byte[64];
      for (int i = 0; i < pad.Length; i++) {
        pad[i] = 0x36;
        if (i < hash.Length) {
          pad[i] ^= hash[i];
        }
      }
      HashAlgorithm sha1 = CryptoHelper.CreateHashAlgorithm("SHA1");
      byte[] first = sha1.ComputeHash(pad);
      Support.ArrayUtil.Copy(first, 0, result, 0, first.Length);
      pad = new byte[64];
      for (int i = 0; i < pad.Length; i++) {
        pad[i] = 0x5C;
        if (i < hash.Length) {
          pad[i] ^= hash[i];
        }
      }
      byte[] second = sha1.ComputeHash(pad);
      Support.ArrayUtil.Copy(second, 0, result, first.Length, second.Length);
    } catch (Exception) {
      throw new MailException(199, "Error creating keys.");
    }
    return result;
  }

  private int ReadUInt16() {
    return this.ReadLittleEndian(2);
  }

  private int ReadUInt32() {
    return this.ReadLittleEndian(4);
  }

  private int ReadLittleEndian(int count) {
    byte[] data = new byte[count];
    for (int i = 0; i < count; i++) {
      int value = this.baseStream.ReadByte();
      if (value == -1) {
        throw new IOException("Could not read from underlying input stream.");
      }
      data[i] = (byte) value;
    }
    return this.ToInt(data, 0, count);
  }

  /// <summary>
  /// Little-endian: the last byte is shifted in first. For example, {0x34, 0x12} gives 0x1234.
  /// </summary>
  private int ToInt(byte[] data, int offset, int count) {
    int result = 0;
    for (int i = count - 1; i >= 0; i--) {
      result = (result << 8) + (data[offset + i] & 0xFF);
    }
    return result;
  }

  /// <summary>
  /// Returns fewer than count bytes at end of data, and 0 once the stream is exhausted.
  /// </summary>
  public override int Read(byte[] buffer, int offset, int count) {
    int read = 0;
    for (; read < count; read++) {
      int value = this.ReadByte();
      if (value == -1) {
        break;
      }
      buffer[offset + read] = (byte) value;
    }
    return read;
  }

  public override int ReadByte() {
    // When the decrypted buffer is used up it is refilled; -1 is returned only when the base
    // stream yields no more bytes.
    if (this.bufferPosition >= this.bufferLength) {
      this.bufferPosition = 0;
      if (!this.FillBuffer()) {
        return -1;
      }
    }
    return this.buffer[this.bufferPosition++] & 0xFF;
  }

  private bool FillBuffer() {
    byte[] input = new byte[65536];
    int read = this.baseStream.Read(input, 0, input.Length);
    if (read <= 0) {
      return false;
    }
    this.totalRead += read;
    // The chunk that brings the running total to exactly the payload size is finished with
    // TransformFinalBlock. All earlier chunks use TransformBlock.
    if (this.totalRead == this.remainingLength) {
      try {
        this.buffer = this.decryptor.TransformFinalBlock(input, 0, read);
      } catch (Exception) {
        throw new MailException(199, "Error decrypting data.");
      }
      this.bufferLength = this.buffer.Length;
    } else {
      // This buffer is 16 bytes larger than the read chunk. bufferLength takes the count the
      // transform actually produced, which can differ from read.
      this.buffer = new byte[65552];
      try {
        this.bufferLength = this.decryptor.TransformBlock(input, 0, read, this.buffer, 0);
      } catch (Exception) {
        throw new MailException(199, "Error decrypting data.");
      }
    }
    return true;
  }
}

}
