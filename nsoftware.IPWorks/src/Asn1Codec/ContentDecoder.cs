/*
 * Decodes gzip or deflate response bodies chunk by chunk, and can gzip-compress request data.
 * BeginEncoding chooses the encoding and creates either a RawDeflateDecoder or a DecoderBase,
 * depending on the rawDeflate flag. DecodeChunk then collects and strips the gzip header or the
 * two-byte zlib header, buffering input across calls until the header is complete, and feeds the
 * rest to the chosen decoder. Each successful DecodeChunk replaces the output buffer with only
 * that call's decoded bytes, which GetDecodedBytes, ToDecodedArray and GetDecodedLength read back.
 * ResetDecoder drops the per-body state but keeps the 64 KB work buffers, the rawDeflate choice
 * and the complete flag.
 */
using System;
using System.IO;
using System.IO.Compression;
using Support;

namespace Asn1Codec
{
    internal class ContentDecoder
    {
        private DecoderBase decoder;
        private RawDeflateDecoder rawDecoder;

        /// <summary>
        /// Non-null only while a gzip header is still being collected; set to null as soon as the
        /// header has been parsed.
        /// </summary>
        private ByteBuffer gzipHeader;
        private ByteBuffer output;

        /// <summary>
        /// 64 KB scratch block, allocated once and reused for every read from the decoder.
        /// </summary>
        private byte[] chunk;
        private string contentEncoding;

        private StreamAdapter compressed;
        private bool complete = false;
        /// <summary>
        /// Decides which decoder class BeginEncoding creates. Changing it afterwards has no effect
        /// until the next BeginEncoding.
        /// </summary>
        private bool rawDeflate = true;

        /// <summary>
        /// Non-null only until the first two body bytes of a deflate stream have been seen.
        /// </summary>
        private ByteBuffer zlibHeader;

        public void ResetDecoder()
        {
            this.decoder = null;
            this.rawDecoder = null;
            this.gzipHeader = null;
            if (output != null)
            {
                output.Clear();
            }
            this.contentEncoding = null;
            this.compressed = null;
            this.zlibHeader = null;
        }

        public bool IsRawDeflate()
        {
            return rawDeflate;
        }

        public void SetRawDeflate(bool value)
        {
            rawDeflate = value;
        }

        public string GetContentEncoding()
        {
            return this.contentEncoding;
        }

        /// <summary>
        /// Only the exact, case-sensitive strings "gzip" and "deflate" set anything up. Any other
        /// value leaves all state, including contentEncoding, as it was.
        /// </summary>
        public void BeginEncoding(string encoding)
        {
            if (encoding.Equals("gzip") || encoding.Equals("deflate"))
            {
                this.gzipHeader = encoding.Equals("gzip") ? new ByteBuffer() : null;
                this.zlibHeader = encoding.Equals("deflate") ? new ByteBuffer() : null;
                if (this.chunk == null)
                {
                    this.chunk = new byte[65536];
                }
                if (this.output == null)
                {
                    this.output = new ByteBuffer(65536);
                }
                else
                {
                    this.output.Clear();
                }
                if (rawDeflate)
                {
                    this.rawDecoder = new RawDeflateDecoder();
                }
                else
                {
                    this.decoder = new DecoderBase();
                }
                this.contentEncoding = encoding;
            }
        }

        /// <summary>
        /// Returns false while the gzip or zlib header is still incomplete; the bytes are kept for
        /// the next call and output is left untouched. Returns true once it has decoded whatever
        /// input it was given.
        /// </summary>
        public bool DecodeChunk(byte[] buffer, int offset, int count)
        {
            int read;

            if (this.gzipHeader != null)
            {
                this.gzipHeader.Append(buffer, offset, count);

                int pos = 0;
                byte[] header = this.gzipHeader.ToArray();

                // The fixed part of the gzip header is ten bytes: ID1, ID2, method, flags, four
                // bytes of modification time, extra flags and OS. A short buffer makes these
                // checks wait for more data instead of failing.
                if (pos + 3 > header.Length)
                {
                    return false;
                }

                if (header[pos++] != 0x1f || header[pos++] != 0x8b || header[pos++] != 0x08)
                {
                    throw new MailException(102, "The GZIP header is invalid.");
                }

                if (pos + 7 > header.Length)
                {
                    return false;
                }

                int flags = (int)header[pos++];
                // Bits 5 to 7 of the flags byte are reserved and must be zero.
                if ((flags & 0xe0) != 0)
                {
                    throw new MailException(102, "The GZIP header is invalid.");
                }
                pos += 4;
                pos += 1;
                pos += 1;

                // FEXTRA: a little-endian two-byte length, then that many bytes to skip. Example:
                // the bytes 0x05 0x01 give 5 + (1 << 8) = 261.
                if ((flags & 0x04) != 0)
                {
                    if (pos + 2 > header.Length)
                    {
                        return false;
                    }
                    byte lowByte = header[pos++];
                    byte low = (byte)(lowByte & 0xff);
                    byte highByte = header[pos++];
                    int high = (byte)(highByte & 0xff);
                    int extraLength = (low + (high << 8));
                    if (pos + extraLength > header.Length)
                    {
                        return false;
                    }
                    for (int i = 0; i < extraLength; ++i)
                    {
                        ++pos;
                    }
                }

                // FNAME and FCOMMENT are zero-terminated strings. If the terminator has not
                // arrived yet, the whole accumulated header is parsed again from the start on the
                // next call.
                if ((flags & 0x08) != 0)
                {
                    while (pos < header.Length && header[pos++] != 0)
                    {
                    }
                    if (pos >= header.Length)
                    {
                        return false;
                    }
                }

                if ((flags & 0x10) != 0)
                {
                    while (pos < header.Length && header[pos++] != 0)
                    {
                    }
                    if (pos >= header.Length)
                    {
                        return false;
                    }
                }

                // FHCRC: a two-byte header checksum that is skipped, not verified.
                if ((flags & 0x02) != 0)
                {
                    if (pos + 2 > header.Length)
                    {
                        return false;
                    }
                    pos += 1;
                    pos += 1;
                }

                // Whatever follows the header in the accumulated bytes becomes this call's deflate
                // input. Both header buffers are cleared, so later calls decode their input
                // directly.
                buffer = CodecUtilities.SliceBytes(header, pos, header.Length - pos);
                count = buffer.Length;
                offset = 0;

                this.gzipHeader = null;
                this.zlibHeader = null;
            }

            if (this.zlibHeader != null)
            {
                this.zlibHeader.Append(buffer, offset, count);
                if (this.zlibHeader.GetLength() < 2)
                {
                    return false;
                }
                int cmf = (this.zlibHeader.ByteAt(0) & 0xFF);
                int flg = (this.zlibHeader.ByteAt(1) & 0xFF);
                // 0x78 is deflate with a 32 KB window, and each listed FLG value makes CMF*256+FLG
                // a multiple of 31 (for example 0x789C = 30876 = 31*996). Anything else is taken
                // as raw deflate with no zlib header, so those two bytes stay in the data.
                if (cmf == 0x78 && (flg == 0x01 || flg == 0x5E || flg == 0x9C || flg == 0xDA))
                {
                    buffer = this.zlibHeader.GetBytesFrom(2);
                }
                else
                {
                    buffer = this.zlibHeader.ToArray();
                }
                count = buffer.Length;
                offset = 0;
                this.zlibHeader = null;
            }

            read = 0;
            // Output holds only this call's result, so it has to be read before the next
            // DecodeChunk.
            this.output.Clear();
            if (rawDeflate)
            {
                this.rawDecoder.WriteInput(buffer, offset, count);
                // Keeps reading in 64 KB blocks until the decoder reports nothing more available,
                // so one input chunk can produce more output than the scratch block holds.
                do
                {
                    read = this.rawDecoder.ReadDecoded(this.chunk, 0, this.chunk.Length);
                    this.output.Append(this.chunk, 0, read);
                }
                while (this.rawDecoder.GetAvailable() > 0);
            }
            else
            {
                this.decoder.SetInput(buffer, offset, count);
                do
                {
                    read = this.decoder.ReadOutput(this.chunk, 0, this.chunk.Length);
                    this.output.Append(this.chunk, 0, read);
                }
                while (this.decoder.GetAvailable() > 0);
            }
            return true;
        }

        public byte[] GetDecodedBytes()
        {
            return this.output.ToArray();
        }

        public int GetDecodedLength()
        {
            return this.output.GetLength();
        }

        public byte[] ToDecodedArray()
        {
            return this.output.ToArray();
        }

        public bool IsComplete()
        {
            return complete;
        }

        public void SetComplete(bool value)
        {
            this.complete = value;
        }

        public StreamAdapter GetCompressedResult()
        {
            return this.compressed;
        }

        /// <summary>
        /// Writes data first and then all of source, in 4 KB blocks, through a GZipStream into
        /// memory. Closing the GZipStream before calling ToArray is what flushes the last
        /// compressed block and the gzip trailer into target. The result is kept so
        /// GetCompressedResult can return it; that method returns null before this has run or after
        /// ResetDecoder.
        /// </summary>
        public StreamAdapter CompressGzip(byte[] data, StreamAdapter source)
        {
            this.compressed = null;
            MemoryBuffer target = new MemoryBuffer();
            System.IO.Stream gzip = new GZipStream(StreamAdapter.ToStream(target), CompressionMode.Compress);
            if (data != null && data.Length != 0)
            {
                gzip.Write(data, 0, data.Length);
            }
            if (source != null)
            {
                int read = 0;
                byte[] block = new byte[4096];
                while ((read = source.Read(block, 0, block.Length)) > 0)
                {
                    gzip.Write(block, 0, read);
                }
            }
            gzip.Close();
            this.compressed = new ByteArrayStream(target.ToArray());
            return this.compressed;
        }

    }
}
