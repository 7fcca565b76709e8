/*
 * Reads ciphertext from a wrapped stream in large chunks and hands out plaintext through ReadByte
 * and Read. Fill holds back the last partial block, or a whole block when the chunk is
 * block-aligned. Those held-back bytes reach TransformFinalBlock in Finish once the wrapped stream
 * has no more input. buffer holds first the ciphertext chunk and then, after each transform, the
 * plaintext being handed out, with position and count marking what is left.
 */
using System;

namespace Asn1Codec {
	internal class DecryptingStream : Support.StreamAdapter {
		private Support.StreamAdapter inner;
		private System.Security.Cryptography.ICryptoTransform transform;
		private byte[] buffer;
		private int position;
		private int count;
		private int tailLength;
		private int blockSize;
		private bool finished;

		/// <summary>
		/// Stays -1 until the first Fill; after that it is the offset in buffer where the held-back
		/// tail begins.
		/// </summary>
		private int tailOffset = -1;

		public DecryptingStream(Support.StreamAdapter stream, System.Security.Cryptography.ICryptoTransform cryptoTransform) {
			inner = stream;
			transform = cryptoTransform;
			blockSize = CryptoHelper.GetInputBlockSize(cryptoTransform);
			buffer = new byte[CryptoHelper.GetInputBlockSize(cryptoTransform) * 10000];
		}

		/// <summary>
		/// Finish replaces buffer with the final plaintext; Fill has already reset position, and
		/// the finished flag makes the next Fill report end of stream with count -1.
		/// </summary>
		public void Finish() {
			try {
				buffer = transform.TransformFinalBlock(buffer, tailOffset, tailLength);
				count = buffer.Length;
				finished = true;
			} catch (System.Exception) {
				throw new MailException(2803, "Could not decode message.");
			}
		}

		/// <summary>
		/// With a 16-byte block, reading 100 bytes leaves a 4-byte tail at offset 96, so 96 bytes
		/// are decrypted now; reading 96 bytes leaves a 16-byte tail at offset 80.
		/// </summary>
		private void Fill() {
			count = position = 0;
			if (finished) {
				count = -1;
				return;
			}

			int read;
			if (tailOffset > -1) {
				// The held-back tail moves to the front and new input is read after it, so each
				// decrypted run starts on a block boundary.
				Support.ArrayUtil.Copy(buffer, tailOffset, buffer, 0, tailLength);
				read = count = inner.Read(buffer, tailLength, buffer.Length - tailLength);
				if (count < 0) {
					count = 0;
				}

				count += tailLength;
				tailLength = count % blockSize;
				if (tailLength == 0) {
					tailLength = blockSize;
				}

				tailOffset = count == 0 ? 0 : count - tailLength;
			} else {
				read = count = inner.Read(buffer, 0, buffer.Length);
				tailLength = count % blockSize;
				if (tailLength == 0) {
					tailLength = blockSize;
				}

				tailOffset = count - tailLength;
			}

			// Only the data before the tail is decrypted now. When nothing precedes the tail,
			// more input is read, or Finish handles the final block once input has ended.
			if (count > 0 && tailOffset > 0) {
				byte[] decrypted = new byte[tailOffset];
				try {
					count = transform.TransformBlock(buffer, 0, tailOffset, decrypted, 0);
				} catch (System.Exception ex) {
					throw new MailException(2801, "Unknown crypto error: " + MailException.GetMessageText(ex));
				}

				Support.ArrayUtil.Copy(decrypted, 0, buffer, 0, decrypted.Length);
				// If we didn't decrypt anything, go back once to decrypt the last bit of data
				if (count == 0) {
					Fill();
					return;
				}
			} else if (read > 0) {
				Fill();
				return;
			} else {
				// No new input arrived, so the tail is the final block.
				Finish();
			}
		}

		public override int ReadByte() {
			if (position >= count) {
				Fill();
				if (count <= 0) {
					return -1;
				}
			}

			return buffer[position++];
		}

		public override int Read(byte[] destination, int offset, int length) {
			int total = 0;
			while (total < length) {
				if (position >= count) {
					Fill();
				}

				if (count <= 0) {
					break;
				}

				int chunk = Math.Min(length - total, count - position);
				Support.ArrayUtil.Copy(buffer, position, destination, offset + total, chunk);
				total += chunk;
				position += chunk;
			}

			if (total != 0) {
				return total;
			}
			// Returns -1 instead of 0 when nothing was copied, including when length is 0.
			return -1;
		}

		public override int Available() {
			// The estimate is rounded up to the next block boundary, adding a whole block when it
			// is already aligned: 20 becomes 32 and 32 becomes 48.
			int available = count - position + inner.Available();
			int remainder = available % CryptoHelper.GetInputBlockSize(transform);
			if (remainder > 0) {
				available = available - remainder + CryptoHelper.GetInputBlockSize(transform);
			} else {
				available += CryptoHelper.GetInputBlockSize(transform);
			}

			if (available <= 0) {
				return 0;
			} else {
				return available;
			}
		}
		public override long Seek(long offset) {
			return inner.Seek(offset);
		}
		public override void Close() {
			inner.Close();
		}
	}
}
