/*
 * Wraps zlib streams for chunked compression and decompression with in-memory buffers, turning
 * IOExceptions into MailException. Compression writes each chunk, flushes it, returns the bytes
 * produced, and clears the buffer; FinishCompression closes the stream and returns the trailing
 * bytes. Decompression adds each input chunk to a ByteBufferStream that feeds one inflater, so the
 * inflater keeps its state across chunks.
 */
using System.IO;
using System.Security;
using System.Security.Cryptography;

using Support;

#pragma warning disable CS0649
#pragma warning disable CS0168
#pragma warning disable CS1591

namespace Asn1Codec {
	internal class DeflateCompressor {
		private MemoryStream outputBuffer;
		private ByteBufferStream inputBuffer;
		private ZlibCompressStream compressor;
		private ZlibInflaterStream inflater;
		private int level;

		public DeflateCompressor() {
			level = 4;
		}

		public byte[] CompressBytes(byte[] e) {
			return CompressChunk(e, 0, e.Length);
		}

		/// <summary>
		/// The compressor is created on the first call with the level held then, so later SetLevel
		/// calls do not change it. The output is emptied after each chunk, so each return holds
		/// only the bytes flushed for this chunk.
		/// </summary>
		public byte[] CompressChunk(byte[] e, int o, int @as) {
			byte[] result;
			try {
				if (outputBuffer == null) {
					outputBuffer = new MemoryStream();
					compressor = new ZlibCompressStream(StreamAdapter.FromStream(outputBuffer));
					compressor.SetLeaveOpen(true);
					compressor.SetLevel(level);
				}
				compressor.Write(e, o, @as);
				compressor.Flush();
				result = outputBuffer.ToArray();
				outputBuffer.SetLength(0L);
			} catch (IOException ex) {
				throw new MailException(ex);
			}
			return result;
		}

		/// <summary>
		/// Must follow at least one CompressChunk call, because the compressor is created there.
		/// Leave-open keeps the MemoryStream readable after the close.
		/// </summary>
		public byte[] FinishCompression() {
			try {
				compressor.Close();
			} catch (IOException ex) {
				throw new MailException(ex);
			}
			return outputBuffer.ToArray();
		}

		/// <summary>
		/// Drains the inflater in 2000-byte blocks until a read yields no bytes, and returns
		/// everything decoded so far.
		/// </summary>
		public byte[] DecompressBytes(byte[] e, int o, int @as) {
			SetDecompressInput(e, o, @as);
			byte[] array = new byte[2000];
			ByteBuffer transient = new ByteBuffer();
			int num;
			while ((num = ReadDecompressed(array, 0, array.Length)) > 0) {
				transient.Append(array, 0, num);
			}
			return transient.ToArray();
		}

		public void SetDecompressInput(byte[] e, int o, int @as) {
			try {
				if (inputBuffer == null) {
					inputBuffer = new ByteBufferStream(CodecUtilities.SliceBytes(e, o, @as));
					inflater = new ZlibInflaterStream(inputBuffer);
					inflater.SetAllowEmptyRead(true);
					inflater.SetCloseUnderlying(true);
				} else {
					inputBuffer.Write(e, o, @as);
				}
			} catch (IOException ex) {
				throw new MailException(ex);
			}
		}

		public int ReadDecompressed(byte[] e, int o, int @as) {
			try {
				return inflater.Read(e, o, @as);
			} catch (IOException ex) {
				throw new MailException(ex);
			}
		}

		public void CloseStreams() {
			try {
				if (compressor != null) {
					compressor.Close();
				}
				if (inflater != null) {
					inflater.Close();
				}
			} catch (IOException ex) {
				throw new MailException(ex);
			}
		}

		public void SetLevel(int e) {
			level = e;
		}
	}
}
