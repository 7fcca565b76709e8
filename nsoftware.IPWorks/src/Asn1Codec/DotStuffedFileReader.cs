/*
 * Reads a file opened with mode "r" and doubles each '.' that begins a line. Unread bytes stay in
 * buffer between calls, and atLineStart carries line position across calls; it starts true, so a
 * dot at the very start of the file is doubled too.
 */
using Asn1Codec.Support;

namespace Asn1Codec {
	internal class DotStuffedFileReader : FileStreamOpener {
		private const byte Dot = (byte)'.';
		private const byte LineFeed = (byte)'\n';

		private int bufferPosition;
		private int bufferedCount;
		private byte[] buffer = new byte[0];
		private bool atLineStart = true;

		internal DotStuffedFileReader(string path) : base(path, "r") { }

		public override int Read(byte[] destination, int offset, int count) {
			// When more is asked than is buffered, leftover bytes move to the front of a buffer of
			// size count, and the gap is filled from the file. The method returns -1 only once the
			// file is at its end and nothing is buffered.
			if (count > bufferedCount) {
				byte[] previous = buffer;
				buffer = new byte[count];
				ArrayUtil.Copy(previous, bufferPosition, buffer, 0, bufferedCount);
				int nRet = base.Read(buffer, bufferedCount, count - bufferedCount);
				if (nRet == -1) {
					if (bufferedCount == 0) {
						return -1;
					}
				}
				else {
					bufferedCount += nRet;
				}
				bufferPosition = 0; 
			}
			int i = 0;
			int max = bufferPosition + bufferedCount;
			while ((i < count) && (bufferPosition < max)) {
				// The dot is written without advancing bufferPosition, so the next pass copies it
				// again. ".x" at a line start comes out as "..x", even when the two dots fall in
				// different calls.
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
	}
}
