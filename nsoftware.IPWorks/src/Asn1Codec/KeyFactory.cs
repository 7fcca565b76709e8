/*
 * Abstract base for key factories, with a static selector that picks the RSA or DSA subclass by
 * name and hands it the algorithm name.
 */
using System;

namespace Asn1Codec
{
    internal abstract class KeyFactory
    {
        public static KeyFactory GetFactory(string name)
        {
            return KeyFactory.CreateFactory(name, null);
        }
        /// <summary>
        /// Matching is exact and case-sensitive; a null name throws NullReferenceException, and any
        /// unmatched name throws.
        /// </summary>
        public static KeyFactory CreateFactory(string name, string algorithmName)
        {
            if (name.Equals("RSA"))
            {
                return new RsaKeyFactory(algorithmName);
            }
            if (name.Equals("DSA"))
            {
                return new DsaKeyFactory(algorithmName);
            }
            throw new Exception("Unknown private key algorithm: " + algorithmName);
        }

        // Embed this key format type
        protected string algorithmName;

        // Subclasses must implement these methods
        public abstract CryptoKey GeneratePublic(IKeySpec pk);
        public abstract AsymmetricKey GeneratePrivate(IKeySpec pk);

        protected KeyFactory(string algorithmName)
        {
            this.algorithmName = algorithmName;
        }
    }
}
