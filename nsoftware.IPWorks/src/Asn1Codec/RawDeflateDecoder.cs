/*
 * Inflates raw deflate data that is fed in pieces. WriteInput appends compressed bytes to a memory
 * stream that a DeflateStream reads from, and ReadDecoded pulls the decompressed bytes out.
 */
using System.IO;
using System.IO.Compression;

namespace Asn1Codec
{
    internal class RawDeflateDecoder
    {
        private DeflateStream deflateStream;
        private int lastCount = 0;

        private MemoryStream input = new MemoryStream();

        public RawDeflateDecoder()
        {
            this.deflateStream = new DeflateStream(input, CompressionMode.Decompress);
        }

        public void WriteInput(byte[] buffer, int offset, int count)
        {
            this.input.Write(buffer, offset, count);
            // Rewinds over the bytes just written, so the DeflateStream's next read starts at
            // them.
            this.input.Seek((long)(-count), SeekOrigin.Current);
            this.lastCount = count;
        }

        public int ReadDecoded(byte[] buffer, int offset, int count)
        {
            this.lastCount = deflateStream.Read(buffer, offset, count);
            return this.lastCount;
        }

        /// <summary>
        /// Returns 0 once a write or read moved no bytes. Otherwise it returns the total number of
        /// bytes ever written, not the unread remainder.
        /// </summary>
        public int GetAvailable()
        {
            if (this.lastCount == 0)
            {
                return 0;
            }
            return (int)this.input.Length;
        }
    }
}
