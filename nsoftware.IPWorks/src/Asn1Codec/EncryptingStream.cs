/*
 * Collects plaintext written to it in a buffer of 10000 input blocks and writes the encrypted
 * bytes to the wrapped stream. A full buffer is run through TransformBlock only when more data
 * arrives. Whatever is still held at Flush or Close therefore goes through TransformFinalBlock.
 */
using System;
using System.Security;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;

namespace Asn1Codec {
	/// <summary>Wraps an existing stream so that data written to it is encrypted.</summary>
	internal class EncryptingStream : Support.StreamAdapter {
		private Support.StreamAdapter inner;
		private ICryptoTransform transform;
		private byte[] buffer;
		private int count;

		/// <param name="stream">The stream to wrap.</param>
		/// <param name="cryptoTransform">The crypto transform to use.</param>
		public EncryptingStream(Support.StreamAdapter stream, ICryptoTransform cryptoTransform) {
			inner = stream;
			transform = cryptoTransform;
			buffer = new byte[CryptoHelper.GetInputBlockSize(cryptoTransform) * 10000];
		}

		public override void Flush() {
			FlushBlock(true);
			inner.Flush();
		}

		public override void WriteByte(int value) {
			if (count >= buffer.Length) {
				FlushBlock(false);
			}

			buffer[count++] = (byte)value;
		}

		public override void Write(byte[] data) {
			Write(data, 0, data.Length);
		}

		public override void Write(byte[] data, int offset, int length) {
			int total = 0;
			while (total < length) {
				if (count >= buffer.Length) {
					FlushBlock(false);
				}

				int chunk = Math.Min(length - total, buffer.Length - count);
				Support.ArrayUtil.Copy(data, offset + total, buffer, count, chunk);
				total += chunk;
				count += chunk;
			}
		}

		/// <summary>
		/// With final false, only a completely full buffer is encrypted as an intermediate run;
		/// every other call, including a non-final one on a partly filled buffer, uses
		/// TransformFinalBlock. With nothing buffered, nothing is written, not even a final block.
		/// </summary>
		public void FlushBlock(bool final) {
			if (count == 0) {
				return;
			}

			try {
				if (count == buffer.Length && !final) {
					byte[] output = new byte[CryptoHelper.GetOutputBlockSize(transform) * 10000];
					int written = transform.TransformBlock(buffer, 0, count, output, 0);
					inner.Write(output, 0, written);
				} else {
					inner.Write(transform.TransformFinalBlock(buffer, 0, count));
				}
			} catch (System.Exception ex) {
				throw new MailException(2801, "Error Encrypting data: " + MailException.GetMessageText(ex));
			}

			// The buffer is emptied only after the write succeeds; if the transform or the write
			// throws, count keeps its value.
			count = 0;
		}

		public override void Close() {
			Flush();
			inner.Close();
		}
	}
}
