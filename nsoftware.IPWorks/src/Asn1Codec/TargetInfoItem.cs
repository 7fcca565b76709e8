using System;

namespace Asn1Codec
{
	/// <summary>
	/// An NTLM AV pair of the target information: a 16-bit type, a 16-bit length and the value,
	/// least significant byte first. Type 0 ends the list; it is also what a read past the end of
	/// the data gives.
	/// </summary>
	internal class TargetInfoItem
	{
		internal int Type;
		internal byte[] Value = new byte[0];

		/// <summary>The terminating pair (type 0, no value).</summary>
		internal TargetInfoItem()
		{
		}

		internal TargetInfoItem(int type, byte[] value)
		{
			Type = type;
			Value = value ?? new byte[0];
		}

		internal TargetInfoItem(PacketBuffer reader)
		{
			if (reader.GetRemaining() < 4)
			{
				return;
			}
			Type = reader.ReadInt16() & 0xFFFF;
			int length = reader.ReadInt16() & 0xFFFF;
			Value = reader.ReadBytes(Math.Min(length, reader.GetRemaining()));
		}

		internal byte[] GetBytes()
		{
			PacketBuffer buffer = new BigEndianPacketBuffer();
			buffer.WriteUInt16(Type);
			buffer.WriteUInt16(Value.Length);
			buffer.WriteBytes(Value);
			return buffer.ToArray();
		}
	}

	/// <summary>
	/// The GSS-API channel bindings structure hashed for NTLM: no initiator or acceptor address,
	/// then the application data, each with a 32-bit little-endian length.
	/// </summary>
	internal class ChannelBindingsStruct
	{
		internal byte[] ApplicationData = new byte[0];

		internal byte[] GetBytes()
		{
			PacketBuffer buffer = new BigEndianPacketBuffer();
			buffer.WriteInt32(0); // initiator address type
			buffer.WriteInt32(0); // initiator address length
			buffer.WriteInt32(0); // acceptor address type
			buffer.WriteInt32(0); // acceptor address length
			buffer.WriteInt32(ApplicationData.Length);
			buffer.WriteBytes(ApplicationData);
			return buffer.ToArray();
		}
	}
}
