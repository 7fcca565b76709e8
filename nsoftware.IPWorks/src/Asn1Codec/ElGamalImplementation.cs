/*
 * Provides ElGamal public-key encryption over BigNumber arithmetic, a hash-based deterministic
 * random bit generator, an HMAC family built on one shared base, and the IDEA block cipher with
 * its key schedule. ElGamal keys are either imported as byte arrays or generated on the first
 * export. Encryption pads a message into one modulus-sized block and produces a two-part
 * ciphertext, which decryption reverses and unpads. HashDrbgRandom seeds itself on its first
 * non-empty request; after that, each request hashes the secret state V to make output and then
 * advances V with the constant C and a counter. HmacBase buffers message bytes into
 * hash-block-sized chunks behind a key-derived inner block and finishes with an outer hash, while
 * the concrete subclasses only pick the hash. IdeaCipher hands out encryptors and decryptors that
 * expand the 128-bit key into 52 subkeys through IdeaCore, which also runs the rounds on each
 * 8-byte block.
 */
using System;
using System.Text;
using System.Security.Cryptography;
namespace Asn1Codec {
  /// <summary>
  /// Base for ElGamal implementations that adds two-part block encryption and byte-array parameter
  /// exchange to AsymmetricAlgorithm; its XML import and export do nothing.
  /// </summary>
  abstract internal class ElGamalAlgorithmBase : AsymmetricAlgorithm {
    public abstract byte[] DecryptData(byte[][] data);
    public abstract byte[][] EncryptData(byte[] data);
    public abstract ElGamalParameters ExportParameters(bool includePrivateParameters);
    public abstract void ImportParameters(ElGamalParameters parameters);
    /// <summary>
    /// Same as CreateByName("ElGamal"), so it returns a new ElGamalImplementation with default
    /// settings.
    /// </summary>
    public static AsymmetricAlgorithm Create() {
      return CreateByName("ElGamal");
    }
    /// <summary>
    /// The match is exact and case-sensitive, so only "ElGamal" is accepted and any other name
    /// throws; a null name fails on the Equals call itself.
    /// </summary>
    public static AsymmetricAlgorithm CreateByName(System.String name) {
      if (name.Equals("ElGamal")) {
        return new ElGamalImplementation();
      }
      throw new InvalidPaddingException("ElGamal implementation " + name + " is not supported.");
    }
    public override void FromXmlString(System.String xmlString) {
    }
    public override System.String ToXmlString(System.Boolean includePrivateParameters) {
      return "";
    }
  }
  /// <summary>
  /// Holds one key as four numbers: the prime p, the generator g, the public value y = g^x mod p
  /// and the private exponent x. The generator field also serves as the "key is set" test used by
  /// export, encrypt and decrypt.
  /// </summary>
  internal class ElGamalImplementation : ElGamalAlgorithmBase {
    private BigNumber prime;
    private BigNumber generator;
    private BigNumber publicKey;
    private BigNumber privateKey;
    /// <summary>
    /// When true, ImportParameters rejects moduli whose bit length falls outside
    /// LegalKeySizesValue; key generation does not consult this flag.
    /// </summary>
    private System.Boolean enforceKeySize;
    public ElGamalImplementation() : this(false) {
    }
    public ElGamalImplementation(System.Boolean enforceKeySize) {
      this.enforceKeySize = enforceKeySize;
      // Legal sizes run from 512 to 4096 bits in steps of 64, and 1024 is the default key size.
      LegalKeySizesValue = new KeySizes[] {new  KeySizes(512, 4096, 64)};
      KeySizeValue = 1024;
    }
    public override byte[] DecryptData(byte[][] data) {
      return Decrypt(data);
    }
    public override byte[][] EncryptData(byte[] data) {
      return EncryptBlock(data);
    }
    /// <summary>
    /// If no key is set, a key is generated first with the full-length order value (KeySizeValue −
    /// 1 bits), so exporting from an empty instance produces a fresh key pair.
    /// </summary>
    public override ElGamalParameters ExportParameters(System.Boolean includePrivateParameters) {
      if (generator == null) {
        GenerateKeys(true);
      }
      ElGamalParameters parameters = new ElGamalParameters();
      parameters.Prime = CryptoHelper.GetTrimmedKeyBytes(prime);
      parameters.Generator = CryptoHelper.GetTrimmedKeyBytes(generator);
      parameters.PublicKey = CryptoHelper.GetTrimmedKeyBytes(publicKey);
      if (includePrivateParameters) {
        parameters.PrivateKey = CryptoHelper.GetTrimmedKeyBytes(privateKey);
      }
      return parameters;
    }
    /// <summary>
    /// With skipGeneration false and no key, the key is generated with the smaller exponent size
    /// from GetExponentBits before export. With skipGeneration true and no key, ExportParameters
    /// still generates one, using the full exponent.
    /// </summary>
    public ElGamalParameters ExportParametersWithKey(System.Boolean includePrivateParameters, System.Boolean skipGeneration) {
      if (generator == null && !skipGeneration) {
        GenerateKeys(false);
      }
      return ExportParameters(includePrivateParameters);
    }
    /// <summary>
    /// Prime, Generator and PublicKey are required and parsed as unsigned numbers; PrivateKey is
    /// optional.
    /// </summary>
    public override void ImportParameters(ElGamalParameters parameters) {
      BigNumber modulus = null;
      // A prime whose IntValue is 0 is rejected, as is a missing Generator or PublicKey. The
      // assignment inside the condition keeps the parsed modulus for the size check below.
      if (parameters.Prime == null || ((modulus = new BigNumber(1, parameters.Prime)).IntValue() == 0 || parameters.Generator == null || parameters.PublicKey == null)) {
        throw new InvalidPaddingException("Specified ElGamal parameters are invalid.");
      }
      if (enforceKeySize && !CryptoHelper.IsValidKeySize(LegalKeySizesValue, modulus.BitLength())) {
        CryptoHelper.ThrowInvalidKeySize(LegalKeySizesValue);
      }
      // The key size follows the imported modulus, so a 2048-bit prime sets KeySizeValue to 2048
      // and encryption then uses 256-byte blocks.
      KeySizeValue = modulus.BitLength();
      prime = modulus;
      generator = new BigNumber(1, parameters.Generator);
      if (parameters.PublicKey != null) {
        publicKey = new BigNumber(1, parameters.PublicKey);
      }
      if (parameters.PrivateKey != null) {
        privateKey = new BigNumber(1, parameters.PrivateKey);
      }
    }
    public override System.String KeyExchangeAlgorithm {
      get {
        return null;
      }
    }
    public override System.String SignatureAlgorithm {
      get {
        return "http://www.w3.org/2000/09/xmldsig#elgamal";
      }
    }
    ~ElGamalImplementation() {
      Dispose(false);
    }
    /// <summary>
    /// Holds no unmanaged resources, so disposal does nothing; Clear is what drops the key numbers.
    /// </summary>
    protected override void Dispose(System.Boolean disposing) {
    }
    /// <summary>
    /// Takes the pair (a, b) produced by EncryptBlock and recovers the padded block as a^(p−1−x)·b
    /// mod p. Because a^(p−1) ≡ 1 for a prime p, the first factor is the inverse of the shared
    /// value y^k and cancels it.
    /// </summary>
    private byte[] Decrypt(byte[][] data) {
      if (data == null) {
        throw new System.ArgumentNullException("rgb");
      }
      if (data.Length != 2) {
        throw new InvalidPaddingException("Invlid ElGamal data.");
      }
      if (generator == null) {
        throw new InvalidPaddingException("ElGamal parameters not set.");
      }
      if (privateKey == null) {
        throw new InvalidPaddingException("Cannot decrypt without a private key.");
      }
      // Byte length of the modulus, rounded up; for example, a 1024-bit prime gives 128.
      System.Int32 modulusLength = (prime.BitLength() + 7) / 8;
      BigNumber first = new BigNumber(1, data[0]), second = new BigNumber(1, data[1]);
      byte[] plain = first.ModPow(prime.Subtract(BigNumber.One).Subtract(privateKey), prime).Multiply(second).Mod(prime).ToUnsignedBytes();
      if (plain.Length > modulusLength) {
        throw new InvalidPaddingException("Invalid cipher text length.");
      }
      // A decoded value whose first byte exceeds 2 is rejected, as the message says, because it
      // points to a private key that does not match the encrypting key.
      if (plain[0] > 2) {
        throw new InvalidPaddingException("Invalid cipher text. The data may not have been encrypted with the public key corresponding to the specified private key data.");
      }
      // Scans from position 1 for the first zero byte, which is the separator between the nonzero
      // random padding and the message.
      System.Int32 index;
      for (index = 1; index < plain.Length; index++) {
        if (plain[index] == 0) {
          break;
        }
      }
      // At least eight bytes (positions 1 to 8) must come before the separator.
      if (index < 9) {
        throw new InvalidPaddingException("Inadequate amount of padding in encrypted message.");
      }
      if (index == plain.Length) {
        throw new InvalidPaddingException("No delimiter between padding and encrypted data found.");
      }
      // Everything after the separator is the message; a separator in the last position yields an
      // empty array.
      byte[] result = new byte[plain.Length - index - 1];
      System.Array.Copy(plain, index + 1, result, 0, result.Length);
      return result;
    }
    /// <summary>
    /// Pads the message into one modulus-sized block and returns two numbers: result[0] = g^k mod p
    /// and result[1] = m·y^k mod p, for a fresh random k. This needs a key but not its private
    /// part.
    /// </summary>
    public System.Byte[][] EncryptBlock(System.Byte[] data) {
      if (data == null) {
        throw new System.ArgumentNullException("rgb");
      }
      if (generator == null) {
        throw new InvalidPaddingException("ElGamal parameters not set.");
      }
      System.Int32 modulusLength = (prime.BitLength() + 7) / 8;
      // Eleven bytes of each block are overhead, so a 128-byte modulus carries at most 117 message
      // bytes.
      if (data.Length > modulusLength - 11) {
        throw new InvalidPaddingException("Message too long.");
      }
      // Block layout: byte 0 stays 0, byte 1 is 2, then random nonzero padding, a zero separator,
      // and the message right-aligned at the end. For a 128-byte block and a 20-byte message, the
      // padding is at 2–106, the separator at 107 and the message at 108–127.
      byte[] block = new System.Byte[modulusLength];
      block[1] = 2;
      CryptoHelper.FillRandomRange(block, 2, modulusLength - data.Length - 3);
      BigNumber message, k, shared;
      // Any zero in the padding becomes 1, so the first zero that Decrypt finds is the separator.
      // The loop stops just before the separator index, which keeps its initial zero.
      for (System.Int32 i = 2; i < modulusLength - data.Length - 1; i++) {
        if (block[i] == 0) {
          block[i] = 1;
        }
      }
      System.Array.Copy(data, 0, block, modulusLength - data.Length, data.Length);
      message = new BigNumber(1, block);
      // k comes from random bytes; if it is greater than p − 1, one new value is drawn and used in
      // its place.
      k = new BigNumber(1, CryptoHelper.GenerateRandomBytes(KeySizeValue - 1));
      if (k.CompareTo(prime.Subtract(BigNumber.One)) > 0) {
        k = new BigNumber(1, CryptoHelper.GenerateRandomBytes(KeySizeValue - 1));
      }
      System.Byte[][] result = new System.Byte[2][];
      result[0] = generator.ModPow(k, prime).ToUnsignedBytes();
      result[1] = null;
      shared = publicKey.ModPow(k, prime);
      result[1] = message.Multiply(shared).Mod(prime).ToUnsignedBytes();
      return result;
    }
    /// <summary>
    /// Drops all four numbers. The next ExportParameters then generates a new key, and encrypt or
    /// decrypt throw until parameters are imported.
    /// </summary>
    public void Clear() {
      prime = null;
      generator = null;
      publicKey = null;
      privateKey = null;
    }
    /// <summary>
    /// Builds a new key set sized by KeySizeValue. fullExponent chooses KeySizeValue − 1 bits for
    /// the order value; otherwise the size comes from GetExponentBits. The generator is redrawn
    /// while either its power by new BigNumber(2, random) or its power by the order has IntValue 1.
    /// The private exponent is redrawn until it is below p − 1, and the public value is g^x mod p.
    /// </summary>
    private void GenerateKeys(System.Boolean fullExponent) {
      System.Random random = new SecureRandom();
      System.Int32 exponentBits = KeySizeValue - 1;
      if (!fullExponent) {
        exponentBits = GetExponentBits(KeySizeValue);
      }
      BigNumber order = new BigNumber(exponentBits, 100, random), square, power;
      prime = new BigNumber(KeySizeValue, 100, random);
      do {
        generator = new BigNumber(KeySizeValue / 2, random);
        square = generator.ModPow(new BigNumber(2, random), prime);
        power = generator.ModPow(order, prime);
      }
      while (square.IntValue() == 1 || power.IntValue() == 1);
      do {
        privateKey = new BigNumber(KeySizeValue, random);
      }
      while (privateKey.CompareTo(prime.Subtract(BigNumber.One)) >= 0);
      publicKey = generator.ModPow(privateKey, prime);
    }
    /// <summary>
    /// Maps a key size in bits to the exponent size used when fullExponent is false. Sizes are
    /// matched against ascending upper bounds, so 1024 gives 165 and 1100 gives 183. Above 5120 the
    /// result is keySize / 8 + 200, so 6144 gives 968.
    /// </summary>
    private System.Int32 GetExponentBits(System.Int32 keySize) {
      if (keySize <= 512) {
        return 119;
      }
      else if (keySize <= 768) {
        return 145;
      }
      else if (keySize <= 1024) {
        return 165;
      }
      else if (keySize <= 1280) {
        return 183;
      }
      else if (keySize <= 1536) {
        return 198;
      }
      else if (keySize <= 1792) {
        return 212;
      }
      else if (keySize <= 2048) {
        return 225;
      }
      else if (keySize <= 2304) {
        return 237;
      }
      else if (keySize <= 2560) {
        return 249;
      }
      else if (keySize <= 2816) {
        return 249;
      }
      else if (keySize <= 3072) {
        return 259;
      }
      else if (keySize <= 3328) {
        return 269;
      }
      else if (keySize <= 3584) {
        return 279;
      }
      else if (keySize <= 3840) {
        return 288;
      }
      else if (keySize <= 4096) {
        return 296;
      }
      else if (keySize <= 4352) {
        return 305;
      }
      else if (keySize <= 4608) {
        return 313;
      }
      else if (keySize <= 4864) {
        return 320;
      }
      else if (keySize <= 5120) {
        return 328;
      }
      else {
        return keySize / 8 + 200;
      }
    }
    /// <summary>
    /// A System.Random whose values come from RandomNumberGenerator, so that GenerateKeys can pass
    /// it to BigNumber.
    /// </summary>
    private sealed class SecureRandom : System.Random {
      private readonly RandomNumberGenerator source = RandomNumberGenerator.Create();
      /// <summary>
      /// Keeps the top 53 bits of 8 random bytes and divides them by 2^53, which gives a double in
      /// [0, 1) on an even grid of 2^53 steps.
      /// </summary>
      protected override System.Double Sample() {
        System.Byte[] buffer = new System.Byte[8];
        source.GetBytes(buffer);
        return (System.BitConverter.ToUInt64(buffer, 0) >> 11) / (System.Double)(1UL << 53);
      }
      /// <summary>
      /// Scales Sample into [0, Int32.MaxValue); since Sample stays below 1, truncation never
      /// reaches Int32.MaxValue itself.
      /// </summary>
      public override System.Int32 Next() {
        return (System.Int32)(Sample() * System.Int32.MaxValue);
      }
      /// <summary>
      /// The width is computed in 64 bits so that maxValue − minValue cannot overflow, and the
      /// result lies in [minValue, maxValue).
      /// </summary>
      public override System.Int32 Next(System.Int32 minValue, System.Int32 maxValue) {
        return (System.Int32)(minValue + (System.Int64)(Sample() * ((System.Int64)maxValue - minValue)));
      }
      /// <summary>
      /// Fills the buffer straight from the generator rather than going through Sample.
      /// </summary>
      public override void NextBytes(System.Byte[] buffer) {
        source.GetBytes(buffer);
      }
    }
  }
  /// <summary>
  /// Carries a key as byte arrays; ImportParameters reads each one as an unsigned number and treats
  /// PrivateKey as optional.
  /// </summary>
  internal class ElGamalParameters {
    public System.Byte[] Prime, Generator, PublicKey, PrivateKey;
  }
  /// <summary>
  /// Plain holder of public working fields with no behavior of its own; isFinal starts as true and
  /// lastIndex starts at -1.
  /// </summary>
  internal class KeyContainer2 {
    public System.Byte[] inputBlock, outputBlock, keyBytes, initVector;
    public System.UInt32 counter;
    public System.Int32 roundCount;
    public System.UInt64 low64, high64;
    public System.UInt64[] wordsLow, wordsHigh;
    public System.Byte[] workBytes;
    public System.UInt32[] workWords;
    public System.Int32 wordIndex;
    public System.Boolean isFinal = true;
    public System.Int32 lastIndex = -1;
  }
  /// <summary>
  /// Hash_DRBG generator. The secret state V and the constant C, each seedLength / 8 bytes long,
  /// are derived from entropy, nonce and personalization; each request hashes V to make output and
  /// then advances V.
  /// </summary>
  internal class HashDrbgRandom : RandomNumberGenerator {
    /// <summary>
    /// One-byte prefixes: 0x00 derives C from V, while 0x01 starts the reseed input and is also the
    /// increment HashGen adds to its working copy of V.
    /// </summary>
    private static System.Byte[] ZeroByte = new System.Byte[] {0x00};
    private static System.Byte[] OneByte = new System.Byte[] {0x01};
    private CryptoRandom entropySource;
    private System.Security.Cryptography.HashAlgorithm hash;
    /// <summary>
    /// seedLength is in bits (440 or 888, so V and C are 55 or 111 bytes), and entropyLength is in
    /// bytes.
    /// </summary>
    private System.Int32 seedLength, entropyLength;
    private System.Byte[] nonce, personalization;
    private System.Boolean predictionResistance;
    private System.Byte[] stateV, stateC;
    /// <summary>
    /// Counts requests since the last instantiate or reseed; UpdateState sets it back to 1.
    /// </summary>
    private System.Int64 reseedCounter;
    /// <summary>
    /// Defaults are SHA-256, a 440-bit seed length, 32 bytes of entropy, no nonce or
    /// personalization, and no prediction resistance.
    /// </summary>
    public HashDrbgRandom() {
      hash = CryptoHelper.CreateHashAlgorithm("sha256");
      seedLength = 440;
      entropyLength = 32;
      nonce = null;
      personalization = null;
      predictionResistance = false;
      reseedCounter = 0;
    }
    /// <summary>
    /// The hash name is lower-cased with the invariant culture before it is matched. entropyBits
    /// rounds up to whole bytes, so 256 gives 32 and 257 gives 33.
    /// </summary>
    public HashDrbgRandom(System.String hashName, System.Byte[] nonce, System.Byte[] personalization, System.Int32 entropyBits, System.Boolean predictionResistance) {
      System.String name = hashName.ToLower(System.Globalization.CultureInfo.InvariantCulture);
      hash = CryptoHelper.CreateHashAlgorithm(name);
      this.nonce = nonce;
      this.personalization = personalization;
      entropyLength = (entropyBits + 7) / 8;
      this.predictionResistance = predictionResistance;
      reseedCounter = 0;
      // Hashes with output of at most 256 bits use a 440-bit seed length, SHA-384 and SHA-512 use
      // 888 bits, and any other name is rejected.
      if (name.Equals("sha1") || name.Equals("sha224") || name.Equals("sha256") || name.Equals("sha512/224") || name.Equals("sha512/256")) {
        seedLength = 440;
      }
      else if (name.Equals("sha384") || name.Equals("sha512")) {
        seedLength = 888;
      }
      else {
        throw new InvalidPaddingException("Could not create Hash_DRBG: \"" + hashName + "\" not supported.");
      }
    }
    /// <summary>
    /// Fills the whole array, then replaces each zero byte with fresh single bytes until it is
    /// nonzero; each replacement is a separate Generate request.
    /// </summary>
    public override void GetNonZeroBytes(System.Byte[] data) {
      GetBytes(data);
      System.Byte[] single = new System.Byte[1];
      for (System.Int32 i = 0; i < data.Length; i++) {
        while (data[i] == 0) {
          GetBytes(single);
          data[i] = single[0];
        }
      }
    }
    public override void GetBytes(System.Byte[] data) {
      Generate(data, null);
    }
    /// <summary>
    /// An empty output returns without touching state, so it never triggers seeding. The first
    /// non-empty request creates the entropy source and seeds the state. Any failure is rethrown as
    /// MailException carrying only the original message.
    /// </summary>
    public void Generate(System.Byte[] output, System.Byte[] additionalInput) {
      if (output.Length == 0) {
        return;
      }
      try {
        if (entropySource == null) {
          Instantiate();
        }
        GenerateInternal(output, additionalInput);
      }
      catch (System.Exception ex) {
        throw new MailException(ex.Message);
      }
    }
    /// <summary>
    /// Seeds V from entropy || nonce || personalization; a null nonce or personalization is left
    /// out of the hash.
    /// </summary>
    private void Instantiate() {
      entropySource = new CryptoRandom();
      System.Byte[] entropy = GetEntropy();
      UpdateState(entropy, nonce, personalization, null);
    }
    /// <summary>
    /// Derives a new V from 0x01 || old V || fresh entropy || additional input, and resets C and
    /// the counter from it.
    /// </summary>
    private void Reseed(System.Byte[] additionalInput) {
      System.Byte[] entropy = GetEntropy();
      UpdateState(OneByte, stateV, entropy, additionalInput);
    }
    private void GenerateInternal(System.Byte[] output, System.Byte[] additionalInput) {
      // Limits a request to 2^19 bits, which is 65,536 bytes.
      if ((System.Double)output.Length * 8 > (1 << 19)) {
        throw new InvalidPaddingException("Invalid data length");
      }
      // Reseeds before generating when the counter passes 2^48 or when prediction resistance is
      // on; with prediction resistance, every request takes new entropy.
      if (reseedCounter > ((long)1 << 48) || predictionResistance) {
        Reseed(additionalInput);
      }
      System.Byte[] prefix = new System.Byte[] {0x00};
      // With additional input, V is first advanced by adding Hash(0x02 || V || additional input)
      // to it as a big-endian number.
      if (additionalInput != null) {
        prefix[0] = 0x02;
        hash.Initialize();
        hash.TransformBlock(prefix, 0, 1, null, 0);
        hash.TransformBlock(stateV, 0, stateV.Length, null, 0);
        hash.TransformFinalBlock(additionalInput, 0, additionalInput.Length);
        CryptoHelper.GetHashValue(hash);
        AddTo(stateV, CryptoHelper.GetHashValue(hash));
      }
      // Output comes from V as it stands after the optional additional-input step; V is advanced
      // afterward so the next request starts from different state.
      HashGen(output);
      // Advances V by Hash(0x03 || V), then by C, then by the low 32 bits of the request counter
      // as four big-endian bytes. All additions are modulo 2^(8·V.Length).
      prefix[0] = 0x03;
      hash.Initialize();
      hash.TransformBlock(prefix, 0, 1, null, 0);
      hash.TransformFinalBlock(stateV, 0, stateV.Length);
      System.Byte[] counterBytes = new System.Byte[] {(System.Byte)(reseedCounter >> 24), (System.Byte)(reseedCounter >> 16), (System.Byte)(reseedCounter >> 8), (System.Byte)reseedCounter};
      AddTo(stateV, CryptoHelper.GetHashValue(hash));
      AddTo(stateV, stateC);
      AddTo(stateV, counterBytes);
      reseedCounter++;
    }
    /// <summary>
    /// Replaces the whole working state: V from the four inputs through HashDerive, C from 0x00 ||
    /// V, and the counter back to 1. Null inputs are skipped.
    /// </summary>
    private void UpdateState(System.Byte[] input1, System.Byte[] input2, System.Byte[] input3, System.Byte[] input4) {
      stateV = HashDerive(input1, input2, input3, input4);
      stateC = HashDerive(ZeroByte, stateV, null, null);
      reseedCounter = 1;
    }
    private System.Byte[] GetEntropy() {
      System.Byte[] entropy = new System.Byte[entropyLength];
      entropySource.NextBytes(entropy);
      return entropy;
    }
    /// <summary>
    /// Fills output with Hash(data), Hash(data + 1), Hash(data + 2) and so on, where data starts as
    /// a copy of V so that V itself is untouched. Each step copies a full digest except the last,
    /// which is cut to the bytes still needed.
    /// </summary>
    private void HashGen(System.Byte[] output) {
      System.Int32 length = output.Length, outLength = CryptoHelper.GetHashSize(hash) / 8, blocks = (length + outLength - 1) / outLength;
      System.Byte[] data = new System.Byte[stateV.Length];
      System.Array.Copy(stateV, 0, data, 0, stateV.Length);
      hash.Initialize();
      System.Int32 offset = 0;
      for (System.Int32 i = 0; i <= blocks; i++) {
        System.Int32 count = outLength + offset > length ? length - offset : outLength;
        System.Array.Copy(hash.ComputeHash(data), 0, output, offset, count);
        offset += count;
        AddTo(data, OneByte);
      }
    }
    /// <summary>
    /// Stretches the concatenated inputs to seedLength / 8 bytes. Block i hashes a one-byte counter
    /// starting at 1, then seedLength as four big-endian bytes, then each non-null input. With
    /// SHA-256 and 440 bits, that is two blocks: 32 bytes, then 23.
    /// </summary>
    private System.Byte[] HashDerive(System.Byte[] input1, System.Byte[] input2, System.Byte[] input3, System.Byte[] input4) {
      System.Byte counter = 0x01;
      System.Int32 outLength = CryptoHelper.GetHashSize(hash) / 8, blocks = (seedLength / 8 + outLength - 1) / outLength, offset = 0;
      System.Byte[] header = new System.Byte[5];
      System.Byte[] result = new System.Byte[seedLength / 8];
      for (System.Int32 i = 0x01; i <= blocks; i++) {
        header[0] = counter;
        header[1] = (System.Byte)(seedLength >> 24);
        header[2] = (System.Byte)(seedLength >> 16);
        header[3] = (System.Byte)(seedLength >> 8);
        header[4] = (System.Byte)seedLength;
        hash.Initialize();
        hash.TransformBlock(header, 0, 5, null, 0);
        if (input1 != null) {
          hash.TransformBlock(input1, 0, input1.Length, null, 0);
        }
        if (input2 != null) {
          hash.TransformBlock(input2, 0, input2.Length, null, 0);
        }
        if (input3 != null) {
          hash.TransformBlock(input3, 0, input3.Length, null, 0);
        }
        if (input4 != null) {
          hash.TransformBlock(input4, 0, input4.Length, null, 0);
        }
        System.Int32 count = outLength + offset > result.Length ? result.Length - offset : outLength;
        // Finishes the hash with no extra bytes, since every input has already gone through
        // TransformBlock.
        hash.TransformFinalBlock(EmptyBytes.Empty, 0, 0);
        System.Array.Copy(CryptoHelper.GetHashValue(hash), 0, result, offset, count);
        offset += count;
        counter++;
      }
      return result;
    }
    /// <summary>
    /// Adds addend into target as big-endian unsigned numbers with their last bytes aligned,
    /// carrying into target's higher bytes. A carry out of the top byte is dropped, so the sum
    /// wraps; for example, {0x00, 0xFF} + {0x01} gives {0x01, 0x00}. addend must not be longer than
    /// target.
    /// </summary>
    private void AddTo(System.Byte[] target, System.Byte[] addend) {
      System.Int32 carry = 0;
      for (System.Int32 i = 0x01; i <= addend.Length; i++) {
        System.Int32 sum = (target[target.Length - i] & 0xff) + (addend[addend.Length - i] & 0xff) + carry;
        carry = sum > 0xff ? 0x01 : 0x00;
        target[target.Length - i] = (System.Byte)sum;
      }
      for (System.Int32 i = addend.Length + 0x01; i <= target.Length; i++) {
        System.Int32 sum = (target[target.Length - i] & 0xff) + carry;
        carry = sum > 0xff ? 0x01 : 0x00;
        target[target.Length - i] = (System.Byte)sum;
      }
    }
  }
  /// <summary>
  /// HMAC over a named hash. The key is reduced to one hash block and XORed with the 0x36 and 0x5C
  /// pads to make the inner and outer key blocks, and the result is H(outer key || H(inner key ||
  /// message)).
  /// </summary>
  abstract internal class HmacBase : KeyedHashAlgorithm {
    private const System.Int32 InnerPad = 54;
    private const System.Int32 OuterPad = 92;
    private System.Boolean hashing;
    private HashAlgorithm innerHash;
    private HashAlgorithm outerHash;
    private System.String hashName;
    private System.Byte[] innerKey;
    private System.Byte[] outerKey;
    private System.Byte[] buffer;
    private System.Int32 bufferCount;
    /// <summary>
    /// Hash input block length in bytes. It sizes the key blocks and the message buffer, and keys
    /// longer than it are hashed first.
    /// </summary>
    private System.Int32 blockSize = 64;
    public static HashAlgorithm CreateDefault() {
      return CreateByName("HMAC");
    }
    /// <summary>
    /// Matches the name case-insensitively against the seven supported HMAC names and throws for
    /// anything else.
    /// </summary>
    public static HashAlgorithm CreateByName(System.String name) {
      if (CodecUtilities.EqualsIgnoreCase(name, "HMACSHA1")) {
        return new HmacSha1();
      }
      if (CodecUtilities.EqualsIgnoreCase(name, "HMACMD5")) {
        return new HmacMd5();
      }
      if (CodecUtilities.EqualsIgnoreCase(name, "HMACSHA224")) {
        return new HmacSha224();
      }
      if (CodecUtilities.EqualsIgnoreCase(name, "HMACSHA256")) {
        return new HmacSha256();
      }
      if (CodecUtilities.EqualsIgnoreCase(name, "HMACSHA384")) {
        return new HmacSha384();
      }
      if (CodecUtilities.EqualsIgnoreCase(name, "HMACSHA512")) {
        return new HmacSha512();
      }
      if (CodecUtilities.EqualsIgnoreCase(name, "HMACRIPEMD160")) {
        return new HmacRipemd160();
      }
      throw new InvalidPaddingException("Keyed hash algorithm " + name + " is not supported.");
    }
    protected HmacBase(System.String hashName) : this(hashName, null) {
    }
    /// <summary>
    /// The order matters: SetBlockSizeFromHash allocates the key blocks and SetHashAlgorithm
    /// creates innerHash, and only then can SetKey hash an over-long key and fill both blocks.
    /// </summary>
    protected HmacBase(System.String hashName, byte[] key) {
      SetBlockSizeFromHash(hashName);
      SetHashAlgorithm(hashName);
      SetKey(key);
    }
    /// <summary>
    /// SHA-384 and SHA-512 use 128-byte blocks and the other supported hashes use 64; the key block
    /// arrays are reallocated to that size.
    /// </summary>
    public void SetBlockSizeFromHash(System.String name) {
      if (CodecUtilities.EqualsIgnoreCase(name, "SHA1")) {
        blockSize = 64;
      }
      else if (CodecUtilities.EqualsIgnoreCase(name, "SHA224")) {
        blockSize = 64;
      }
      else if (CodecUtilities.EqualsIgnoreCase(name, "SHA256")) {
        blockSize = 64;
      }
      else if (CodecUtilities.EqualsIgnoreCase(name, "SHA384")) {
        blockSize = 128;
      }
      else if (CodecUtilities.EqualsIgnoreCase(name, "SHA512")) {
        blockSize = 128;
      }
      else if (CodecUtilities.EqualsIgnoreCase(name, "MD5")) {
        blockSize = 64;
      }
      else if (CodecUtilities.EqualsIgnoreCase(name, "RIPEMD160")) {
        blockSize = 64;
      }
      else {
        throw new InvalidPaddingException("Keyed hash algorithm " + name + " is not supported.");
      }
      innerKey = new System.Byte[blockSize];
      outerKey = new System.Byte[blockSize];
    }
    public System.String GetHashName() {
      return hashName;
    }
    /// <summary>
    /// Creates separate inner and outer hash objects and sizes HashValue from the hash output, for
    /// example 20 bytes for SHA-1.
    /// </summary>
    public void SetHashAlgorithm(System.String name) {
      hashName = name;
      innerHash = CreateHashAlgorithm(hashName);
      outerHash = CreateHashAlgorithm(hashName);
      hashing = false;
      HashSizeValue = CryptoHelper.GetHashSize(outerHash);
      HashValue = new System.Byte[HashSizeValue / 8];
    }
    virtual protected HashAlgorithm CreateHashAlgorithm(System.String name) {
      return CryptoHelper.CreateHashAlgorithm(name);
    }
    public override byte[] Key {
      get {
        return base.Key;
      }
      set {
        SetKey(value);
      }
    }
    /// <summary>
    /// Refused once message data has been fed in. A null key becomes empty, a key longer than
    /// blockSize is replaced by its hash, and a shorter one is copied. Both key blocks are then
    /// zero-filled, the key is copied to their start, and each byte is XORed with its pad.
    /// </summary>
    public void SetKey(byte[] key) {
      if (hashing) {
        throw new InvalidPaddingException("Cannot set key once hashing has begun.");
      }
      if (key == null) {
        KeyValue = new System.Byte[0];
      }
      else if (key.Length > blockSize) {
        KeyValue = innerHash.ComputeHash(key);
      }
      else {
        KeyValue = (System.Byte[])key.Clone();
      }
      // Clears both blocks first so that bytes from an earlier, longer key do not remain past the
      // new key's end.
      for (System.Int32 i = 0; i < blockSize; innerKey[i] = outerKey[i] = (System.Byte)0x00, i++) {
      }
      System.Array.Copy(KeyValue, 0, innerKey, 0, KeyValue.Length);
      System.Array.Copy(KeyValue, 0, outerKey, 0, KeyValue.Length);
      for (System.Int32 i = 0; i < blockSize; i++) {
        innerKey[i] ^= InnerPad;
        outerKey[i] ^= OuterPad;
      }
    }
    public System.String HashName {
      get {
        return GetHashName();
      }
      set {
        SetHashAlgorithm(value);
      }
    }
    protected override void Dispose(System.Boolean disposing) {
      base.Dispose(disposing);
    }
    /// <summary>
    /// Resets for a new message, and the next HashCore restarts the inner hash with the inner key
    /// block. HashAlgorithm.ComputeHash calls this after HashFinal.
    /// </summary>
    public override void Initialize() {
      hashing = false;
      bufferCount = 0;
      innerHash.Initialize();
      outerHash.Initialize();
    }
    /// <summary>
    /// On the first call for a message, it feeds the inner key block and allocates the buffer.
    /// Input is then copied into the buffer and passed to innerHash in whole blocks, and up to
    /// blockSize − 1 bytes wait in the buffer for the next call or for HashFinal.
    /// </summary>
    protected override void HashCore(System.Byte[] data, System.Int32 offset, System.Int32 count) {
      if (!hashing) {
        innerHash.Initialize();
        innerHash.TransformBlock(innerKey, 0, blockSize, innerKey, 0);
        buffer = new System.Byte[blockSize];
        hashing = true;
      }
      for (System.Int32 done = 0; done < count; ) {
        System.Int32 chunk = System.Math.Min(buffer.Length - bufferCount, count - done);
        System.Array.Copy(data, offset + done, buffer, bufferCount, chunk);
        bufferCount += chunk;
        done += chunk;
        if (bufferCount == buffer.Length) {
          innerHash.TransformBlock(buffer, 0, buffer.Length, buffer, 0);
          bufferCount = 0;
        }
      }
    }
    /// <summary>
    /// Completes the inner hash with the buffered tail, then hashes the outer key block followed by
    /// the inner digest and copies that digest into HashValue.
    /// </summary>
    protected override byte[] HashFinal() {
      innerHash.TransformFinalBlock(buffer, 0, bufferCount);
      bufferCount = 0;
      System.Byte[] innerResult = CryptoHelper.GetHashValue(innerHash);
      outerHash.Initialize();
      outerHash.TransformBlock(outerKey, 0, blockSize, outerKey, 0);
      outerHash.TransformFinalBlock(innerResult, 0, innerResult.Length);
      System.Array.Copy(CryptoHelper.GetHashValue(outerHash), 0, HashValue, 0, HashSizeValue / 8);
      return HashValue;
    }
  }
  /// <summary>
  /// Each subclass only fixes the hash name; the parameterless constructor passes a null key, which
  /// SetKey turns into an empty key.
  /// </summary>
  internal class HmacMd5 : HmacBase {
    public HmacMd5() : this(null) {
    }
    public HmacMd5(byte[] key) : base("MD5", key) {
    }
  }
  internal class HmacRipemd160 : HmacBase {
    public HmacRipemd160() : this(null) {
    }
    public HmacRipemd160(byte[] key) : base("RIPEMD160", key) {
    }
  }
  internal class HmacSha1 : HmacBase {
    public HmacSha1() : this(null) {
    }
    public HmacSha1(byte[] key) : base("SHA1", key) {
    }
  }
  internal class HmacSha224 : HmacBase {
    public HmacSha224() : this(null) {
    }
    public HmacSha224(byte[] key) : base("SHA224", key) {
    }
  }
  internal class HmacSha256 : HmacBase {
    public HmacSha256() : this(null) {
    }
    public HmacSha256(byte[] key) : base("SHA256", key) {
    }
  }
  internal class HmacSha384 : HmacBase {
    public HmacSha384() : this(null) {
    }
    public HmacSha384(byte[] key) : base("SHA384", key) {
    }
  }
  internal class HmacSha512 : HmacBase {
    public HmacSha512() : this(null) {
    }
    public HmacSha512(byte[] key) : base("SHA512", key) {
    }
  }
  /// <summary>
  /// IDEA settings: a fixed 128-bit key, 64-bit blocks, CBC by default and no padding. The
  /// transforms it creates do the actual work.
  /// </summary>
  internal class IdeaCipher : SymmetricAlgorithmBase {
    private const System.Int32 KeyBits = 128;
    private static KeySizes[] LegalKeys = new KeySizes[] {new  KeySizes(KeyBits, KeyBits, 0)};
    public IdeaCipher() {
      LegalKeySizesValue = LegalKeys;
      LegalBlockSizesValue = new KeySizes[] {new  KeySizes(64, 64, 0)};
      BlockSizeValue = 64;
      FeedbackSizeValue = 64;
      KeySizeValue = KeyBits;
      ModeValue = CipherMode.CBC;
      PaddingValue = PaddingMode.None;
    }
    public override ICryptoTransform CreateDecryptor(System.Byte[] key, System.Byte[] iv) {
      return new IdeaDecryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
    }
    public override ICryptoTransform CreateEncryptor(System.Byte[] key, System.Byte[] iv) {
      return new IdeaEncryptor(key, iv, ModeValue, PaddingValue, FeedbackSizeValue);
    }
    /// <summary>
    /// Produces 16 random key bytes; GenerateIV produces 8 IV bytes. Both counts come from
    /// KeySizeValue and BlockSizeValue, which are in bits.
    /// </summary>
    public override void GenerateKey() {
      SetKey(CryptoHelper.GenerateRandomBytes(KeySizeValue / 8));
    }
    public override void GenerateIV() {
      SetIV(CryptoHelper.GenerateRandomBytes(BlockSizeValue / 8));
    }
    public override void SetKey(byte[] key) {
      base.SetKey(key);
    }
  }
  /// <summary>
  /// Expands the key once into 52 subkeys and encrypts each 8-byte work block with them.
  /// </summary>
  internal class IdeaEncryptor : BlockModeEncryptBase {
    private System.UInt16[] subkeys = new System.UInt16[52];
    internal IdeaEncryptor(System.Byte[] key, System.Byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, System.Int32 feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
      IdeaCore.ExpandKey(key, subkeys);
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }
    override protected void TransformBuffer() {
      IdeaCore.CryptBlock(WorkBlock, subkeys);
    }
  }
  /// <summary>
  /// CFB and OFB only run the cipher forward, so they take the encryption schedule; the other modes
  /// need the inverted schedule to undo the cipher.
  /// </summary>
  internal class IdeaDecryptor : ModeTransformBase {
    private System.UInt16[] subkeys = new System.UInt16[52];
    internal IdeaDecryptor(System.Byte[] key, System.Byte[] iv, System.Security.Cryptography.CipherMode mode, System.Security.Cryptography.PaddingMode padding, System.Int32 feedbackSize) : base(iv, 8, 8, mode, padding, feedbackSize) {
      if (Mode == System.Security.Cryptography.CipherMode.CFB || Mode == System.Security.Cryptography.CipherMode.OFB) {
        IdeaCore.ExpandKey(key, subkeys);
      }
      else {
        IdeaCore.InvertKey(key, subkeys);
      }
      ReuseAllowed = true;
      MultiBlockAllowed = true;
    }
    override protected void EncryptBlock() {
      IdeaCore.CryptBlock(WorkBlock, subkeys);
    }
  }
  internal class IdeaCore : IdeaCipher {
    /// <summary>
    /// Reads two bytes as a big-endian 16-bit word.
    /// </summary>
    private static System.UInt16 ReadWord(System.Byte[] data, System.Int32 offset) {
      return (System.UInt16)(((System.UInt16)(data[offset] << 8) & 0xff00) | (data[offset + 1] & 0xff));
    }
    private static void WriteWord(System.UInt16 value, System.Byte[] data, System.Int32 offset) {
      data[offset] = (System.Byte)(value >> 8);
      data[offset + 1] = (System.Byte)value;
    }
    /// <summary>
    /// The first key.Length / 2 words come straight from the key, which is eight words for a
    /// 16-byte key. Each later word takes the low 7 bits of one earlier word as its top bits and
    /// the top 9 bits of the next word as its low bits. This rotates the 128-bit key left by 25
    /// bits for each group of eight words, with the indices wrapping within the previous group.
    /// </summary>
    internal static void ExpandKey(System.Byte[] key, System.UInt16[] subkeys) {
      for (System.Int32 i = 0; i < subkeys.Length; i++) {
        if (i < key.Length / 2) {
          subkeys[i] = ReadWord(key, i * 2);
        }
        else {
          System.UInt32 first = subkeys[((i + 1) % 8 == 0 ? i - 15 : i - 7)] & 0xffffu, second = subkeys[((i + 2) % 8 < 2 ? i - 14 : i - 6)] & 0xffffu;
          subkeys[i] = (System.UInt16)((first << 9 | second >> 7) & 0xffffu);
        }
      }
    }
    /// <summary>
    /// Builds the decryption schedule by walking the encryption rounds in reverse. Multiplication
    /// keys become their inverses modulo 65537, addition keys become their negatives modulo 65536,
    /// and the two MA keys of each round are copied as they are. The first four encryption keys
    /// become the final output transform, and the encryption output transform becomes the first
    /// round's keys.
    /// </summary>
    internal static void InvertKey(System.Byte[] key, System.UInt16[] subkeys) {
      System.UInt16[] encryptionKeys = new System.UInt16[52];
      ExpandKey(key, encryptionKeys);
      System.Int32 index = 0, j, last = 42;
      subkeys[48] = MultiplicativeInverse(encryptionKeys[index++]);
      subkeys[49] = (System.UInt16)(-encryptionKeys[index++] & 0x0000ffff);
      subkeys[50] = (System.UInt16)(-encryptionKeys[index++] & 0x0000ffff);
      subkeys[51] = MultiplicativeInverse(encryptionKeys[index++]);
      for (j = last; j >= 0; j -= 6) {
        subkeys[j + 4] = encryptionKeys[index++];
        subkeys[j + 5] = encryptionKeys[index++];
        subkeys[j] = MultiplicativeInverse(encryptionKeys[index++]);
        // Every decryption round except the first takes the two negated addition keys in swapped
        // positions; the first keeps them in order, matching the output transform, which has no
        // swap of the middle words.
        if (j > 0) {
          subkeys[j + 2] = (System.UInt16)(-encryptionKeys[index++] & 0x0000ffff);
          subkeys[j + 1] = (System.UInt16)(-encryptionKeys[index++] & 0x0000ffff);
        }
        else {
          subkeys[1] = (System.UInt16)(-encryptionKeys[index++] & 0x0000ffff);
          subkeys[2] = (System.UInt16)(-encryptionKeys[index++] & 0x0000ffff);
        }
        subkeys[j + 3] = MultiplicativeInverse(encryptionKeys[index++]);
      }
    }
    /// <summary>
    /// Encrypts or decrypts one 8-byte block in place, depending on the schedule given. It runs
    /// eight rounds of six subkeys and then an output transform of four, 52 subkeys in all, on
    /// big-endian words.
    /// </summary>
    internal static void CryptBlock(System.Byte[] block, System.UInt16[] subkeys) {
      System.UInt16 x1 = ReadWord(block, 0), x2 = ReadWord(block, 2), x3 = ReadWord(block, 4), x4 = ReadWord(block, 6);
      System.Int32 k = 0;
      for (System.Int32 round = 8; round > 0; round--) {
        x1 = Multiply(x1, subkeys[k++]);
        x2 = (System.UInt16)(x2 + subkeys[k++] & 0x0000ffff);
        x3 = (System.UInt16)(x3 + subkeys[k++] & 0x0000ffff);
        x4 = Multiply(x4, subkeys[k++]);
        // The MA stage mixes x1 ^ x3 and x2 ^ x4 with the round's fifth and sixth subkeys, XORs
        // the results back into all four words, and swaps the middle two.
        System.UInt16 t1 = (System.UInt16)(x1 ^ x3);
        t1 = Multiply(t1, subkeys[k++]);
        System.UInt16 t2 = (System.UInt16)(t1 + (x2 ^ x4) & 0x0000ffff);
        t2 = Multiply(t2, subkeys[k++]);
        t1 = (System.UInt16)(t2 + t1 & 0x0000ffff);
        x1 ^= t2;
        x4 ^= t1;
        t1 ^= x2;
        x2 = (System.UInt16)(x3 ^ t2);
        x3 = t1;
      }
      x1 = Multiply(x1, subkeys[k++]);
      WriteWord(x1, block, 0);
      // The output writes x3 before x2, which undoes the swap made by the last round.
      WriteWord((System.UInt16)(x3 + subkeys[k++] & 0x0000ffff), block, 2);
      WriteWord((System.UInt16)(x2 + subkeys[k++] & 0x0000ffff), block, 4);
      x4 = Multiply(x4, subkeys[k]);
      WriteWord(x4, block, 6);
    }
    /// <summary>
    /// Multiplies modulo 65537, with 0 standing for 65536. It forms a·b as (a−1)(b−1) + (a−1) +
    /// (b−1) + 1, splits that into 16-bit halves, and takes low − high, adding 1 when low does not
    /// exceed high. Example: 0 (65536) × 2 gives 131072, with low 0 and high 2, so −2 + 1 wraps to
    /// 65535, which is 131072 mod 65537.
    /// </summary>
    private static System.UInt16 Multiply(System.UInt16 a, System.UInt16 b) {
      a = (System.UInt16)(((a & 0xffff) - 1) & 0xffff);
      System.UInt16 c = (System.UInt16)(((b & 0xffff) - 1) & 0xffff);
      System.Int32 product = ((a & 0xffff) * (c & 0xffff) + ((a & 0xffff) + (c & 0xffff)) + 1);
      a = (System.UInt16)(product & 0xffff);
      c = (System.UInt16)((product >> 16) & 0xffff);
      System.Int32 difference = ((a & 0xffff) - (c & 0xffff)), borrow;
      if ((a & 0xffff) > (c & 0xffff)) {
        borrow = 0;
      }
      else {
        borrow = 1;
      }
      a = (System.UInt16)(difference + borrow & 0x0000ffff);
      return a;
    }
    /// <summary>
    /// Computes the inverse modulo 65537 by the extended Euclidean algorithm. 0 and 1 are returned
    /// as they are, since 1 and 65536 (written 0) are their own inverses. Example: for 2, the first
    /// step gives quotient 32768 and coefficient −32768, which becomes 32769 after adding 65537,
    /// and 2 × 32769 = 65538 ≡ 1.
    /// </summary>
    private static System.UInt16 MultiplicativeInverse(System.UInt16 value) {
      System.Int32 a = 65537, b = value & 0x0000ffff;
      System.Int32 previous = 0, current = 1;
      if (b <= 1) {
        return value;
      }
      while (true) {
        System.Int32 quotient, remainder = a % b;
        quotient = a / b;
        if (remainder == 0) {
          if (current < 0) {
            current += 65537;
          }
          return (System.UInt16)(current & 0x0000ffff);
        }
        a = b;
        b = remainder;
        System.Int32 temp = current;
        current = previous - quotient * current;
        previous = temp;
      }
    }
  }
}
