/*
 * Signs and verifies DSA signatures with big-number arithmetic over the key fields p, q, g, y and
 * x that every method shares. The key comes from ImportParameters, or is generated on first export
 * by GenerateKeys or, on request, by the seed-driven GenerateFipsKeys. CreateSignature needs g and
 * x set and writes r and s in the format chosen through SetSignatureFormat. VerifySignature needs
 * g set and accepts either the plain r || s form or a short DER SEQUENCE form. The helpers that
 * take data hash it with hashAlgorithm before signing or verifying, and Reset clears the key so
 * the next export generates a new one.
 */
namespace Asn1Codec {
using System;
using System.Security;
using System.Security.Cryptography;

/** DSA signature algorithm implemented with managed big-number arithmetic */
internal class ManagedDsa  : DsaBase {

	/** when true, imported keys must have a legal key size */
	private bool enforceLegalKeySizes = false;

	public ManagedDsa() : this(false) { }

	/**
	 * @param enforceFipsConstraints true if importing a key whose size is not legal must fail
	 */
	public ManagedDsa(bool enforceFipsConstraints) {
		enforceLegalKeySizes = enforceFipsConstraints;
		// Legal sizes run from 512 to 4096 bits in steps of 64, so 1024 and 2048 pass and 1000
		// does not; they are checked on import only when enforcement is on.
		this.LegalKeySizesValue = new KeySizes[1]{ new KeySizes(512, 4096, 64) };
		KeySizeValue = 1024; 
	}

	/// <summary>
	/// Used by the data, segment and stream helpers and to derive q and p in GenerateFipsKeys,
	/// which reads 20 bytes of each digest; Reset puts a fresh instance here.
	/// </summary>
	private HashAlgorithm hashAlgorithm = new Sha1Hash();

    /// <summary>
    /// Selects the output form of CreateSignature: 0 (ConcatenatedFormat) or 1 (DerFormat); any
    /// other value is stored without a check and only fails when a signature is made.
    /// </summary>
    int  mo;
	public void SetSignatureFormat(int format)
    {
        mo = format;
    }

    public int GetSignatureFormat()
    {
        return mo;
    }

	/// <summary>
	/// Picks a random k in [1, q-1], computes r and s from it, and retries until both values encode
	/// to exactly the byte length of q before writing them in the form selected by mo.
	/// </summary>
	public override byte[] CreateSignature(byte[] rgbHash) {
		if (rgbHash == null) {
			throw new ArgumentNullException("rgbHash");
		}

		if(g == null) {
			throw new InvalidPaddingException("DSA parameters not set.");
		}
		if (x == null) {
			throw new InvalidPaddingException("Cannot sign without a private key.");
		}
		
		// For a 160-bit q, d = 20, so k comes from 20 random bytes and r || s is 40 bytes.
		int d = q.BitLength() / 8;
		BigNumber r, s, k;
		byte[] rbyte;
		byte[] sbytes;
		byte[] result;
		while(true)
		{	
			byte[] rand = CryptoHelper.GenerateRandomBytes(d);
			k = new BigNumber(1, rand);
			// k must lie in [1, q-1]; any draw of zero or of q or more is discarded and the loop
			// draws again.
			if(!k.Equals(BigNumber.Zero) && k.CompareTo(q) < 0)
			{
				// The whole hash is read as an unsigned big-endian integer; it is not cut to the
				// bit length of q.
				BigNumber m = new BigNumber(1, rgbHash);
				// r = (g^k mod p) mod q
				r = g.ModPow(k, p).Mod(q);
				// s = k^-1 * (H(m) + x*r) mod q
				s = (m.Add(x.Multiply(r))).Multiply(k.ModInverse(q)).Mod(q);
				rbyte = CryptoHelper.GetTrimmedKeyBytes(r);
				sbytes = CryptoHelper.GetTrimmedKeyBytes(s);
				// Keeping both parts at exactly d bytes makes r || s split into equal halves,
				// which is how VerifySignature reads the non-DER form; a shorter r or s starts a
				// new k.
				if(rbyte.Length == d && sbytes.Length == d)
					break;
			}
		}
		result = null;
        switch (mo)
        {
            case 0:
                {
                    // r || s
                    result = new byte[rbyte.Length + sbytes.Length];
                    Array.Copy(rbyte, 0, result, 0, rbyte.Length);
                    Array.Copy(sbytes, 0, result, rbyte.Length, sbytes.Length);
                    break;
                }
            case 1:
                {
                    result = CryptoHelper.EncodeDerIntegerPair(rbyte,sbytes);
                    break;
                }
            default:
                {
                    throw new InvalidPaddingException("Unknown signature format");
                }
        }
		return result;
	}

	/**
	 * Generates new domain parameters p, q and g and a key pair x, y.
	 */
	private void GenerateKeys() {
        // delta is the bit length of q; it stays 0 when the key size is outside 512 to 4096 or is
        // not a multiple of 64.
        int delta = 0;

		Random random = new SecureRandom();

		if ((KeySizeValue >= 512 && KeySizeValue <= 4096) && (KeySizeValue % 64 == 0)) 
        {
            // For example, 1024 gives a 160-bit q and 2048 or more gives a 256-bit q.
            delta = KeySizeValue < 2048 ? s_length : 256;
		}

		// calculate the ranges for q and p
		BigNumber twotothevblessone = Two.Pow(delta - 1);
		// With KeySizeValue 1024 and delta 160, q is searched in [2^159, 2^160-1] and p in
		// [2^1023, 2^1024-1].
		BigNumber twotothevb = Two.Pow(delta).Subtract(BigNumber.Unity);
		BigNumber twotothep = Two.Pow(KeySizeValue - 1);
		BigNumber twotothepplusone = Two.Pow(KeySizeValue).Subtract(BigNumber.Unity);
		// A new q is drawn whenever no p is found for the current one, which shows up as a null p.
		do {
			q = CryptoHelper.GeneratePrimeInRange(twotothevblessone, twotothevb, BigNumber.Zero, BigNumber.Unity, random);
			p = CryptoHelper.GeneratePrimeInRange(twotothep, twotothepplusone, BigNumber.Unity, q, random);
		} while(p == null);


		// generate g
        BigNumber j = Two;
		// Raising j = 2, 3, ... to (p-1)/q maps it into the subgroup of order q; the first result
		// above 1 is taken as g.
		BigNumber pSub1div160 = p.Subtract(BigNumber.Unity).Divide(q);
		for ( ; j.CompareTo(p.Subtract(BigNumber.Unity)) < 0; j = j.Add(BigNumber.Unity)) {
			g = j.ModPow(pSub1div160, p); // g = j^((p-1)/q) mod p
			if(g.CompareTo(BigNumber.Unity) > 0) {
				break;
			}
		}
		
		// generate x and y
		x = new BigNumber(delta, random);
		// Draws delta-bit values until 0 < x < q.
		while(x.CompareTo(BigNumber.Zero) <= 0 || x.CompareTo(q) >= 0) {
			x = new BigNumber(delta, random);
		}
		y = g.ModPow(x, p); // g^x mod p
	}

	/**
	 * Generates domain parameters from a random seed as described in FIPS 186-2, then a key pair.
	 */
	private void GenerateFipsKeys() {
		Random random = new SecureRandom();
		// The seed is 20 bytes, so seed + offset is wrapped modulo 2^160 before hashing.
		byte[] SEED = new byte[20];
		bool itsOK = false;
		while (true) {			
			random.NextBytes(SEED);
			seed = new BigNumber(1, SEED);
			// U = H(SEED) xor H((SEED + 1) mod 2^160), and q is built from U.
			byte[] temp1b = CryptoHelper.GetTrimmedKeyBytes(seed.Add(BigNumber.Unity).Mod(TwoPow160)); 
			byte[] U1 = hashAlgorithm.ComputeHash(SEED);
			byte[] U2 = hashAlgorithm.ComputeHash(temp1b);
			byte[] U = new byte[20];
			for (int i = 0; i < U.Length; i ++) {
				U[i] = (byte) (U1[i] ^ U2[i]);
			}
			// Setting the top and bottom bits makes q an odd number of exactly 160 bits before the
			// primality test.
			U[0] = (byte) (U[0] | 0x80);  // MSB is 1
			U[19] = (byte) (U[19] | 0x01);  // LSB is 1
			q = new BigNumber(1, U);
			if (!q.IsProbablePrime(20)) {
				continue;
			}
			int k = 2;
			// For KeySizeValue 1024, n = 1023 / 160 = 6 and b = 1023 % 160 = 63, so W is built
			// from 7 hash blocks and the last one adds only its low 63 bits.
			int n = (KeySizeValue-1) / s_length;
			int b = (KeySizeValue-1) % s_length;
			BigNumber W = null;
			// Up to 4096 candidates for p are tried per seed; counter keeps the value at which p
			// was accepted.
			for (counter = 0; counter < 4096; counter++) {
				for (int j = 0; j <= n; j++) {
					byte[] temp = CryptoHelper.GetTrimmedKeyBytes(seed.Add(BigNumber.ValueOf(k)).Add(BigNumber.ValueOf(j)).Mod(TwoPow160));
					BigNumber V = new BigNumber(1, hashAlgorithm.ComputeHash(temp));
					if (j == 0) {
						W = V;
					}  else if (j == n) { 
						// Only the low b bits of the last block are kept, so W stays below
						// 2^(KeySizeValue-1) and adding 2^(KeySizeValue-1) fixes the top bit.
						W = W.Add(V.Mod(Two.Pow(b)).Multiply(Two.Pow(j*s_length)));
					} else {
						W = W.Add(V.Multiply(Two.Pow(j*s_length)));
					}
				}
				BigNumber X = W.Add(Two.Pow(KeySizeValue-1));
				// c = X mod 2q
				BigNumber c = X.Mod(Two.Multiply(q));    
				// Subtracting (X mod 2q) - 1 leaves p congruent to 1 mod 2q, so q divides p - 1.
				p = X.Subtract(c.Subtract(BigNumber.Unity));
				if (p.CompareTo(Two.Pow(KeySizeValue-1)) >= 0 
					&& p.IsProbablePrime(10)) {
					itsOK = true;
					break;
				}
				// The offset moves past the n + 1 seed values used, so the next candidate uses new
				// hash inputs.
				k = k + n + 1;
			}
			// After 4096 failed candidates itsOK is still false and a new random seed is drawn.
			if (itsOK) {
				break;
			}
		}
		
		// generate g
        BigNumber j1 = Two;
		// Same search as in GenerateKeys: the first j^((p-1)/q) mod p above 1 becomes g.
		BigNumber pSub1div160 = p.Subtract(BigNumber.Unity).Divide(q);
        for ( ; j1.CompareTo(p.Subtract(BigNumber.Unity)) < 0; j1 = j1.Add(BigNumber.Unity))
        {
			g = j1.ModPow(pSub1div160, p); // g = j^((p-1)/q) mod p
			if(g.CompareTo(BigNumber.Unity) > 0) {
				break;
			}
		}
		
		// generate x and y
		x = new BigNumber(s_length, random);
		// x here always has up to 160 bits, matching the 160-bit q built above.
		while(x.CompareTo(BigNumber.Zero) <= 0 || x.CompareTo(q) >= 0) {
			x = new BigNumber(s_length, random);
		}
		y = g.ModPow(x, p); // g^x mod p
	}
   	
	/**
	 * Generates a key if none is set yet.
	 */
	public override DSAParameters ExportParameters(bool includePrivateParameters) {
		// With no key set, a new key is generated at the current KeySizeValue.
		if (g == null) {
			GenerateKeys();	
		}

		DSAParameters parameters = new DSAParameters();
		parameters.P = CryptoHelper.GetTrimmedKeyBytes(p);
		parameters.Q = CryptoHelper.GetTrimmedKeyBytes(q);
		parameters.G = CryptoHelper.GetTrimmedKeyBytes(g);
		if (y != null) {
			parameters.Y = CryptoHelper.GetTrimmedKeyBytes(y);
		}
		// X is exported only when includePrivateParameters is true.
		if (includePrivateParameters == true) {
			parameters.X = CryptoHelper.GetTrimmedKeyBytes(x);
		}
		return parameters;
	}

	public DSAParameters ExportParametersWithGeneration(bool includePrivateParameters, bool generateFipsKeys) {
		// Seed-based generation runs only while no key is set; otherwise, or when the flag is
		// false, the key is exported as it stands and ExportParameters generates one if needed.
		if (g == null & generateFipsKeys) {
			GenerateFipsKeys();
		}
		 
		return this.ExportParameters(includePrivateParameters);
	}

	public override void ImportParameters(DSAParameters parameters) {
		BigNumber pValue = null;
		BigNumber qValue = null;
		// P, Q and G are required, and at least one of Y and X, so y can always be derived.
		if (parameters.P == null || (pValue = new BigNumber(1, parameters.P)).IntValue() == 0 
		|| parameters.Q == null || (qValue = new BigNumber(1, parameters.Q)).IntValue() == 0 
		|| parameters.G == null || (parameters.Y == null && parameters.X == null)) {
			throw new InvalidPaddingException("Specified DSA parameters are invalid.");
		}

		if (enforceLegalKeySizes && !CryptoHelper.IsValidKeySize(this.LegalKeySizesValue, pValue.BitLength())) {
			CryptoHelper.ThrowInvalidKeySize(this.LegalKeySizesValue);
		}

		// The key size follows the bit length of the imported p, not the earlier setting.
		KeySizeValue = pValue.BitLength();
		p = pValue;
		q = qValue;
		g = new BigNumber(1, parameters.G);

		if (parameters.Y != null) {
			y = new BigNumber(1, parameters.Y);
		}
		// Clearing x means a public-only import drops any earlier private key, and CreateSignature
		// then fails.
		x = null;
		if (parameters.X != null) {
			x = new BigNumber(1, parameters.X);
		}
		// Only reached with X present, because the first check rejects keys that have neither.
		if (parameters.Y == null) {
			y = g.ModPow(x, p); // g^x mod p
		}
	}

	public byte[] CreateSignatureFromStream(System.IO.Stream inputStream) 
    { 
        // The whole stream is hashed with hashAlgorithm and the digest is signed.
        return CreateSignature(hashAlgorithm.ComputeHash(inputStream)); 
    }

    public byte[] CreateSignatureForData(byte[] buffer) 
    { 
        // Signs all of buffer by passing offset 0 and its full length.
        return CreateSignatureForSegment(buffer,0,buffer.Length); 
    }

    public byte[] CreateSignatureForSegment(byte[] buffer, int offset, int count) 
    { 
        return CreateSignature(hashAlgorithm.ComputeHash(buffer,offset,count)); 
    }

    public byte[] CreateSignatureWithAlgorithm(byte[] rgbHash, string hashAlgorithmName) {
		if (rgbHash == null) {
			throw new ArgumentNullException("rgbHash");
		}
        if (hashAlgorithmName != null)
        {
            // The name only gates the call: any listed name or OID signs rgbHash unchanged, and a
            // null or other name throws.
            if (
                hashAlgorithmName.Equals("SHA1")
                || hashAlgorithmName.Equals("1.3.14.3.2.26")
                || hashAlgorithmName.Equals("SHA256")
                || hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.1")
                || hashAlgorithmName.Equals("SHA384")
                || hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.2")
                || hashAlgorithmName.Equals("SHA512")
                || hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.3")
                || hashAlgorithmName.Equals("SHA224")
                || hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.4")
                || hashAlgorithmName.Equals("RIPEMD160"))
            {
                return CreateSignature(rgbHash);
            }
        }
        throw new InvalidPaddingException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
	}


	public bool VerifyData(byte[] data, byte[] signature) 
    { 
        return VerifySignature(hashAlgorithm.ComputeHash(data), signature); 
    }

    public bool VerifyDataWithAlgorithm(byte[] rgbHash, string hashAlgorithmName, byte[] rgbSignature) {
		if (rgbHash == null) {
			throw new ArgumentNullException("rgbHash");
		}
        if (hashAlgorithmName != null)
        {
            // Same gate as CreateSignatureWithAlgorithm; rgbHash is verified unchanged for any
            // listed name.
            if (hashAlgorithmName.Equals("SHA1") ||
                hashAlgorithmName.Equals("1.3.14.3.2.26") ||
                hashAlgorithmName.Equals("SHA256") ||
                hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.1") ||
                hashAlgorithmName.Equals("SHA384") ||
                hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.2") ||
                hashAlgorithmName.Equals("SHA512") ||
                hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.3") ||
                hashAlgorithmName.Equals("SHA224") ||
                hashAlgorithmName.Equals("2.16.840.1.101.3.4.2.4") ||
                hashAlgorithmName.Equals("RIPEMD160")) 
            {
                return VerifySignature(rgbHash, rgbSignature);
            }
        }
        throw new InvalidPaddingException("DSA signatures require SHA1, SHA256, SHA384, SHA512, SHA224, or RIPEMD160.");
	}

	/** @param rgbSignature either r || s or a DER SEQUENCE of the two INTEGERs r and s, big endian */
	public override bool VerifySignature(byte[] rgbHash, byte[] rgbSignature) {

		if (rgbHash == null) {
			throw new ArgumentNullException("rgbHash");
		}
		if (rgbSignature == null) {
			throw new ArgumentNullException("rgbSignature");
		}
		if (g == null) {
			throw new InvalidPaddingException("DSA parameters not set.");
		}

		// signature too short
		if (rgbSignature.Length < rgbHash.Length) {
			return false;
		}

		byte[] rBytes = null;
		byte[] sBytes = null;
		// The DER form is read with one-byte lengths: tag 0x30, length, then tag 0x02, length and
		// bytes for r, then the same for s.
		if (IsDerSignature(rgbSignature)) {
			int sequenceLength = rgbSignature[1];
			int o = 3;
			rBytes = new byte[rgbSignature[o++]];
			Array.Copy(rgbSignature, o, rBytes, 0, rBytes.Length);
			o += rBytes.Length + 1;
			int length = rgbSignature[o++];
			if (length <= 0) {
				return false;
			}
			sBytes = new byte[length];
			Array.Copy(rgbSignature, o, sBytes, 0, sBytes.Length);

			// verify length of encoding
			if (sequenceLength != sBytes.Length + rBytes.Length + 4) {
				return false;
			}
		} else {
			// copy sig r
			rBytes = new byte[rgbSignature.Length / 2];
			Array.Copy(rgbSignature, 0, rBytes, 0, rBytes.Length);

			// copy sig s
			int length = rgbSignature.Length - rBytes.Length;
			if (length <= 0) {
				return false;
			}
			sBytes = new byte[length];
			Array.Copy(rgbSignature, rBytes.Length, sBytes, 0, length);
		}

		BigNumber rBig = new BigNumber(1, rBytes);
		BigNumber sBig = new BigNumber(1, sBytes);
		// 0 < r < q, 0 < s < q
		if (BigNumber.Zero.CompareTo(rBig) >= 0 || q.CompareTo(rBig) <= 0) {
			return false;
		}
		if (BigNumber.Zero.CompareTo(sBig) >= 0 || q.CompareTo(sBig) <= 0) {
			return false;
		}
		BigNumber f = new BigNumber(1, rgbHash);
		BigNumber tempb = sBig.ModInverse(q); // w = s^-1 mod q
		BigNumber u = f.Multiply(tempb).Mod(q);  // u1 = H(m)*w mod q
		BigNumber h = rBig.Multiply(tempb).Mod(q);  // u2 = r*w mod q
		BigNumber v1 = g.ModPow(u, p); // g^u1 mod p
		BigNumber v2 = y.ModPow(h, p); // y^u2 mod p
		
		// (g^u1 * y^u2 mod p) mod q == r
		return v1.Multiply(v2).Mod(p).Mod(q).Equals(rBig);
	}

	public void Reset() {
		// After this, CreateSignature and VerifySignature fail until a key is imported, and the
		// next export generates a new key.
		counter = 0;
		hashAlgorithm = new Sha1Hash();
		p = null;
		q = null;
		g = null;
		y = null;
		x = null;
		seed = null;
	}

	public override string KeyExchangeAlgorithm {
		get {
			return null;
		}
	}

	public override string SignatureAlgorithm {
		get {
			return "http://www.w3.org/2000/09/xmldsig#dsa-sha1";
		}
	}

	protected override void Finalize() {
		// base.Finalize runs in the finally block so it still runs if Dispose throws.
		try {
			this.Dispose(false);
		} finally {
			base.Finalize();
		}
	}

	protected override void Dispose(bool disposing) {

	}

	private static bool IsDerSignature(byte[] data) {
		// Tests only the shape that VerifySignature parses: a SEQUENCE whose length byte fits in
		// data, followed by two INTEGER headers whose one-byte lengths stay inside the array.
		if (data == null || data.Length < 6) {
			return false;
		}

		int offset = 0;
		if (data[offset++] != 0x30) {  // SEQUENCE
			return false;
		}

		// The SEQUENCE length byte must not reach past the end of data.
		if ((offset + (data[offset++] & 0xff)) > data.Length) {
			return false;
		}

		if (data[offset++] != 0x02) {  // INTEGER
			return false;
		}

		// Skips the length byte and the body of the first INTEGER to land on the tag of the
		// second.
		offset += (data[offset] & 0xff) + 1;
		if (offset >= data.Length) {
			return false;
		}

		if (data[offset++] != 0x02) {  // INTEGER
			return false;
		}

		if (offset >= data.Length) {
			return false;
		}

		// The second INTEGER's length byte plus its offset must stay below the array length.
		return offset + (data[offset] & 0xff) < data.Length;
	}

	/// <summary>
	/// The values that SetSignatureFormat stores in mo.
	/// </summary>
	public const int ConcatenatedFormat = 0;  // r || s
	public const int DerFormat = 1;  // ASN.1 DER
	
	/// <summary>
	/// Bit length of q for key sizes below 2048, and the size of each hash block in
	/// GenerateFipsKeys.
	/// </summary>
	private const int s_length = 160;
	/// <summary>
	/// Holds the counter value at which GenerateFipsKeys accepted p; Reset sets it to 0.
	/// </summary>
	private int counter;
	
	private static BigNumber Two = BigNumber.ValueOf(2);
	private BigNumber p;  // prime modulus
	private BigNumber q;  // prime divisor of p - 1
	private BigNumber g;  // generator
	private BigNumber y;  // public key
	private BigNumber x;  // private key
	/// <summary>
	/// Modulus that wraps seed plus offset back to 160 bits.
	/// </summary>
	private static BigNumber TwoPow160 = Two.Pow(160);
	/// <summary>
	/// The seed behind the last key from GenerateFipsKeys; null after Reset.
	/// </summary>
	private BigNumber seed;

	/// <summary>
	/// A Random whose values come from RandomNumberGenerator, so key and x generation draw from it
	/// rather than from the default seeded Random.
	/// </summary>
	private sealed class SecureRandom : Random {
		private readonly RandomNumberGenerator rng = RandomNumberGenerator.Create();

		protected override double Sample() {
			byte[] buffer = new byte[8];
			rng.GetBytes(buffer);
			// The top 53 of 64 random bits are divided by 2^53, giving a double in [0, 1).
			return (BitConverter.ToUInt64(buffer, 0) >> 11) / (double)(1UL << 53);
		}

		public override int Next() {
			// Sample is below 1, so the result lies in [0, int.MaxValue - 1].
			return (int)(Sample() * int.MaxValue);
		}

		public override int Next(int minValue, int maxValue) {
			// The width is taken as a long so that maxValue - minValue cannot overflow; the result
			// lies in [minValue, maxValue).
			return (int)(minValue + (long)(Sample() * ((long)maxValue - minValue)));
		}

		public override void NextBytes(byte[] buffer) {
			rng.GetBytes(buffer);
		}
	}
}
}
