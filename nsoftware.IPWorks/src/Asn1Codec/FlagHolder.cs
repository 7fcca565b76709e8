/*
 * Wraps one boolean in an object, so every holder of the same reference sees the changes.
 */
using System.IO.Compression;

namespace Asn1Codec
{
    internal class FlagHolder
    {
        public bool Flag = false;
    }
}
