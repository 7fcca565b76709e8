/*
 * Wraps a single public ObjectList of items, with no other behavior.
 */
namespace Asn1Codec
{
	using Support;

	internal class EntryList
	{
		public ObjectList	Items = new ObjectList();
	}
}
