/*
 * Serves as an in-memory stream over a growing byte array: writes append at the end, and reads
 * take bytes from ReadPosition onward. Once more than 65536 bytes have been consumed, the unread
 * tail is copied to a new array, so memory does not keep growing while data passes through.
 * DeflateCompressor feeds compressed chunks through it into the inflater.
 */
using System;
using System.Net.Sockets;
using System.Security;

using Support;

#pragma warning disable CS0649
#pragma warning disable CS0168
#pragma warning disable CS1591

namespace Asn1Codec {
	internal class ByteBufferStream : StreamAdapter {
		internal int ReadPosition;
		internal byte[] Buffer;

		public ByteBufferStream(byte[] e) {
			Buffer = e;
		}

		public byte[] GetBuffer() {
			return Buffer;
		}

		public override void WriteBytes(byte[] e) {
			Write(e, 0, e.Length);
		}

		public override void Write(byte[] e, int o, int @as) {
			// The buffer grows by the write length and the new bytes are appended after the
			// bytes already held, so unread data is kept.
			int end = Buffer.Length;
			if (@as + end > Buffer.Length) {
				byte[] array = new byte[Buffer.Length];
				ArrayUtil.Copy(Buffer, 0, array, 0, Buffer.Length);
				Buffer = new byte[@as + end];
				ArrayUtil.Copy(array, 0, Buffer, 0, array.Length);
			}
			ArrayUtil.Copy(e, o, Buffer, end, @as);
		}

		/// <summary>
		/// Compaction happens before the end-of-data check, so ReadPosition is small again when the
		/// read index is used.
		/// </summary>
		public override int ReadByte() {
			if (ReadPosition > 65536) {
				byte[] array = new byte[Buffer.Length - ReadPosition];
				ArrayUtil.Copy(Buffer, ReadPosition, array, 0, Buffer.Length - ReadPosition);
				Buffer = array;
				ReadPosition = 0;
			}
			if (ReadPosition >= Buffer.Length) {
				return -1;
			}
			return Buffer[ReadPosition++] & 255;
		}

		public override int ReadBytes(byte[] e) {
			return Read(e, 0, e.Length);
		}

		/// <summary>
		/// Reads byte by byte until the count is reached or the data runs out. A null destination
		/// skips bytes but still counts them.
		/// </summary>
		public override int Read(byte[] e, int o, int @as) {
			int num = 0;
			int num2 = -1;
			while (num < @as && (num2 = ReadByte()) != -1) {
				if (e != null) {
					e[o + num] = (byte)num2;
				}
				num++;
			}
			return num;
		}
	}
}
