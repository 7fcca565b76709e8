/*
 * Wraps another StreamAdapter and doubles every '.' that starts a line, buffering unread bytes
 * between calls the same way the file-based reader does. Close also closes the inner stream.
 */
using Support;
namespace Asn1Codec {
	internal class DotStuffingReader : StreamAdapter {
		private const byte Dot = (byte)'.';
		private const byte LineFeed = (byte)'\n';
		private int bufferPosition;
		private int bufferedCount;
		private byte[] buffer = new byte[0];
		private bool atLineStart = true;
		internal StreamAdapter innerStream = null;

		internal DotStuffingReader(StreamAdapter inner) {
			innerStream = inner;
		}

		/// <summary>
		/// Returns the next output byte as 0–255, or -1 at the end of the stream.
		/// </summary>
		public override int ReadByte() {
			byte[] single = new byte[1];
			if (Read(single, 0, 1) != -1) {
				return (int)single[0] & 255;
			}
			return -1;
		}
		
		public override int Read(byte[] destination, int offset, int count) {
			// Leftover bytes are moved to the front of a buffer of size count before the inner
			// stream fills the rest. The method returns -1 only when the inner stream is at its
			// end and nothing is buffered.
			if (count > bufferedCount) {
				byte[] previous = buffer;
				buffer = new byte[count];
				ArrayUtil.Copy(previous, bufferPosition, buffer, 0, bufferedCount);
				int read = innerStream.Read(buffer, bufferedCount, count - bufferedCount);
				if (read == -1) {
					if (bufferedCount == 0) {
						return -1;
					}
				}
				else {
					bufferedCount += read;
				}
				bufferPosition = 0; }

			int i = 0;
			int max = bufferPosition + bufferedCount;

			while ((i < count) && (bufferPosition < max)) {
				// A line-start dot is emitted once without advancing, then copied again on the
				// next pass with atLineStart false. A line-feed byte sets atLineStart for the byte
				// after it.
				if ((buffer[bufferPosition] == Dot) && atLineStart) {
					destination[offset + i++] = Dot;
					atLineStart = false;
				}
				else {
					atLineStart = (buffer[bufferPosition] == LineFeed);
					destination[offset + i++] = buffer[bufferPosition++];
				}
			}

			bufferedCount = max - bufferPosition;
			return i;
		}

		public override void Close() {
			innerStream.Close();
		}
	}
}
