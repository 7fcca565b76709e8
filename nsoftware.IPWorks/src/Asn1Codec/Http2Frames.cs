using System.IO;

namespace Asn1Codec
{
	/// <summary>
	/// The 9-byte HTTP/2 frame header (RFC 7540): 24-bit length, type, flags and 31-bit stream
	/// id, followed by the payload.
	/// </summary>
	internal static class Http2FrameWriter
	{
		public static byte[] Frame(int type, int flags, int streamId, byte[] payload, int offset, int count)
		{
			byte[] frame = new byte[9 + count];
			frame[0] = (byte) (count >> 16);
			frame[1] = (byte) (count >> 8);
			frame[2] = (byte) count;
			frame[3] = (byte) type;
			frame[4] = (byte) flags;
			frame[5] = (byte) ((streamId >> 24) & 0x7f);
			frame[6] = (byte) (streamId >> 16);
			frame[7] = (byte) (streamId >> 8);
			frame[8] = (byte) streamId;
			if (count > 0)
			{
				System.Array.Copy(payload, offset, frame, 9, count);
			}
			return frame;
		}

		public static void WriteInt32(MemoryStream output, int value)
		{
			output.WriteByte((byte) (value >> 24));
			output.WriteByte((byte) (value >> 16));
			output.WriteByte((byte) (value >> 8));
			output.WriteByte((byte) value);
		}
	}

	/// <summary>
	/// A SETTINGS frame on stream 0 with the settings that were set.
	/// </summary>
	internal class SettingsFrame
	{
		public const int FrameType = 4;
		public const int HeaderTableSize = 1;
		public const int EnablePush = 2;
		public const int MaxConcurrentStreams = 3;
		public const int InitialWindowSize = 4;
		public const int MaxFrameSize = 5;
		public const int MaxHeaderListSize = 6;

		private readonly MemoryStream settings = new MemoryStream();

		public void SetMaxConcurrentStreams(int value)
		{
			Add(MaxConcurrentStreams, value);
		}

		public void SetInitialWindowSize(int value)
		{
			Add(InitialWindowSize, value);
		}

		private void Add(int id, int value)
		{
			settings.WriteByte((byte) (id >> 8));
			settings.WriteByte((byte) id);
			Http2FrameWriter.WriteInt32(settings, value);
		}

		public int GetFrameType()
		{
			return FrameType;
		}

		public byte[] Serialize()
		{
			return Http2FrameWriter.Frame(FrameType, 0, 0, settings.ToArray(), 0, (int) settings.Length);
		}
	}

	/// <summary>
	/// A WINDOW_UPDATE frame: the increment of a flow-control window, on stream 0 for the
	/// connection.
	/// </summary>
	internal class WindowUpdateFrame
	{
		public const int FrameType = 8;
		private int increment;
		private int streamId;

		public void SetWindowSizeIncrement(int value)
		{
			increment = value;
		}

		public void SetStreamId(int value)
		{
			streamId = value;
		}

		public int GetFrameType()
		{
			return FrameType;
		}

		public byte[] Serialize()
		{
			MemoryStream payload = new MemoryStream();
			Http2FrameWriter.WriteInt32(payload, increment & 0x7fffffff);
			return Http2FrameWriter.Frame(FrameType, 0, streamId, payload.ToArray(), 0, 4);
		}
	}
}
