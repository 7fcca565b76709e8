/*
 * A settings bag of strings, byte arrays, lists and numbers. Clone is a shallow memberwise copy,
 * so clones share the Names and Aliases lists and the byte arrays.
 */
namespace Asn1Codec
{
	using Support;

	internal class ReaderSettings : CloneableBase
	{
		public string	Prefix		= "";
		public string	Suffix		= "";

		public byte[]	EmptyBytes		= PlatformInfo.NoBytes;

		public ObjectList		Names		= new ObjectList();
		public ObjectList		Aliases		= new ObjectList();

		public int		Mode;
		public byte[]	Header		= PlatformInfo.NoBytes;
		public long		Timeout;
		public byte[]	Footer		= PlatformInfo.NoBytes;
		public long		MaxSize;
		public long		Limit;
		public long		Threshold;

		public bool		Enabled;
		public int		Priority;

		public override object Clone() { return MemberwiseClone(); }
	}
}
