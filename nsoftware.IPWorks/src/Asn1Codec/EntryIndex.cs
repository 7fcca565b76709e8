/*
 * Loads a file of records into StreamEntry objects and finds them by id, copying a match's data,
 * name and slash-joined parts into the builders.
 */
namespace Asn1Codec
{
	using Support;

	internal class EntryIndex
	{
		public int				version;
		public int				kind;
		public ObjectList		entries = new ObjectList();
		public TextBuilder2			source = new TextBuilder2();
		public TextBuilder2			headerBuffer = new TextBuilder2();
		public TextBuilder2			pathOut = new TextBuilder2();
		public TextBuilder2			pathBuilder = new TextBuilder2();

		/// <summary>
		/// Reads a version byte and a kind byte, then StreamEntry records until no bytes remain,
		/// passing kind to each; entries is not cleared, so a second Load appends.
		/// </summary>
		public void Load()
		{
			PacketBuffer	buffer			= new PacketBuffer(
									KeyFormatter.ReadFileBytes(
										source.GetText()));

			version					= buffer.ReadByte();
			kind				= buffer.ReadByte();

			while(buffer.GetRemaining() > 0)
			{
				StreamEntry	entry		= new StreamEntry();

				entry.Read(kind, buffer);

				entries.Add(entry);
			}
		}

		public bool FindById(
		int		id)
		{
			if(source._fPc() > 0)
			{
				// A linear scan that returns at the first matching id, so with duplicate ids only
				// the earliest loaded entry is found.
				for(int i=0; i<entries.GetCount(); i++)
				{
					StreamEntry	entry	= (StreamEntry) entries.GetItem(i);

					if(id != entry.id)
						continue;

					headerBuffer._QVb(
						entry.data._lrC(),
						entry.data._Vl());

					pathOut._0Db(entry.name);
					pathBuilder._77c();

					for(int part=0; part<entry.argCount; part++)
					{
						// The slash goes only between parts, e.g. parts a and b give a/b.
						if(part != 0)
							pathBuilder.Append("/");

						pathBuilder.Append(entry.parts._EwA(part));
					}
	                
					return true;
				}
			}

			return false;
		}
	}
}
