/*
 * Reads one length-prefixed record from a PacketBuffer: a name, a list of UTF-8 parts, numeric
 * fields and a data block, with an optional trailing int.
 */
namespace Asn1Codec
{
	using Support;

	internal class StreamEntry
	{
		public int				length;
		public int				argCount;
		public int				flags;
		public int				offset;
		public int				level;
		public int				extra;
		public int				id;
		public TextBuilder2			name = new TextBuilder2();
		public PropertyNameList		parts = new PropertyNameList();
		public ByteWriter		data = new ByteWriter();

		public StreamEntry()
		{
			length		= 0;
			argCount	= 0;
			flags	= 0;
			offset		= 0;
			level	= 0;
			extra	= 0;
			id	= 0;
		}
		
		public void Read(
		int		kind,
		PacketBuffer	buffer)
		{
			length					= buffer.ReadInt32();
			// start is taken after the length field, so length counts only the bytes that follow
			// it.
			int		start			= buffer.GetPosition();
			argCount				= buffer.ReadInt16();

			name._PNA(buffer.ReadBytes(buffer.ReadInt16()));

			for(int i=0; i<argCount; i++)
				parts.Add(CodecUtilities.DecodeUtf8Bytes(buffer.ReadBytes(buffer.ReadInt16())));

			// Kind 1 records carry no flags field, so flags stays 0.
			if(kind != 1)
				flags		= buffer.ReadInt32();

			offset					= buffer.ReadInt32();
			level				= buffer.ReadByte();
			id				= buffer.ReadInt16();

			int		dataLength			= buffer.ReadInt16();

			data._jhB(buffer.ReadBytes(dataLength), dataLength);

			// Subtracts the bytes read since start from length; if at least 4 remain, e.g. length
			// 30 with 26 read, the trailing int is read into extra, otherwise extra stays 0.
			if(length - buffer.GetPosition() + start >= 4)
				extra			= buffer.ReadInt32();
		}
	}
}
