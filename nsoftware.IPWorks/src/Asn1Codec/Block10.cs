/*
 * Plain mutable containers that group fixed-size integer fields, with no validation or behavior.
 * Word16Set holds sixteen unsigned 32-bit words. The other Word* classes bundle several Word16Set
 * instances, and TableBuilder and TableCache use those bundles as the working points and table
 * entries they pass by ref to Ed448Ops. The Block10-based classes do the same with ten signed
 * words. Every composite field is created at construction, so callers can fill it in place without
 * checking for null.
 */
namespace Asn1Codec
{
	using System;

	/// <summary>
	/// Ten signed 32-bit values. The parameterless constructor leaves all ten at zero, and the
	/// other one assigns its arguments to Value1 through Value10 in order.
	/// </summary>
	internal class Block10
	{
		public Int32 Value1;
		public Int32 Value2;
		public Int32 Value3;
		public Int32 Value4;
		public Int32 Value5;
		public Int32 Value6;
		public Int32 Value7;
		public Int32 Value8;
		public Int32 Value9;
		public Int32 Value10;

		public Block10()
		{ }

		public Block10(Int32 value1, Int32 value2, Int32 value3, Int32 value4, Int32 value5, Int32 value6, Int32 value7, Int32 value8, Int32 value9, Int32 value10)
		{
			this.Value1 = value1;
			this.Value2 = value2;
			this.Value3 = value3;
			this.Value4 = value4;
			this.Value5 = value5;
			this.Value6 = value6;
			this.Value7 = value7;
			this.Value8 = value8;
			this.Value9 = value9;
			this.Value10 = value10;
		}
	}

	/// <summary>
	/// The 64-bit counterpart of Block10. It has no filling constructor, so each field must be
	/// assigned on its own after the zeroed default.
	/// </summary>
	internal class LongBlock10
	{
		public Int64 Value1;
		public Int64 Value2;
		public Int64 Value3;
		public Int64 Value4;
		public Int64 Value5;
		public Int64 Value6;
		public Int64 Value7;
		public Int64 Value8;
		public Int64 Value9;
		public Int64 Value10;

		public LongBlock10()
		{ }
	}

	/// <summary>
	/// Each of the three blocks is its own instance, created when the object is built, so the
	/// fields are never null unless reassigned.
	/// </summary>
	internal class BlockTriple
	{
		public Block10 Primary = (new Block10());
		public Block10 Secondary = (new Block10());
		public Block10 Tertiary = (new Block10());

		public BlockTriple()
		{ }
	}

	internal class ScaledBlocks
	{
		public Block10 First = (new Block10());
		public Block10 Second = (new Block10());
		public Block10 Third = (new Block10());
		public Block10 Fourth = (new Block10());

		public ScaledBlocks()
		{ }
	}

	internal class MixedBlocks
	{
		public Block10 Alpha = (new Block10());
		public Block10 Beta = (new Block10());
		public Block10 Gamma = (new Block10());
		public Block10 Delta = (new Block10());

		public MixedBlocks()
		{ }
	}

	/// <summary>
	/// The default constructor creates three new blocks. The second constructor stores the given
	/// references as they are, so a block passed in is shared with the caller, and a null argument
	/// leaves that field null.
	/// </summary>
	internal class ThreeBlocks
	{
		public Block10 Head;
		public Block10 Middle;
		public Block10 Tail;

		public ThreeBlocks()
		{
			this.Head = (new Block10());
			this.Middle = (new Block10());
			this.Tail = (new Block10());
		}

		public ThreeBlocks(Block10 head, Block10 middle, Block10 tail)
		{
			this.Head = head;
			this.Middle = middle;
			this.Tail = tail;
		}
	}

	internal class BlockQuad
	{
		public Block10 Slot1 = (new Block10());
		public Block10 Slot2 = (new Block10());
		public Block10 Slot3 = (new Block10());
		public Block10 Slot4 = (new Block10());

		public BlockQuad()
		{ }
	}

	/// <summary>
	/// Used as the basePoint field of TableBuilder and TableCache, which the LoadBasePoint or
	/// LoadAlternateBasePoint call fills before conversion.
	/// </summary>
	internal class WordPair
	{
		public Word16Set Lower = (new Word16Set());
		public Word16Set Upper = (new Word16Set());

		public WordPair()
		{ }
	}

	internal class WordDuo
	{
		public Word16Set Lead = (new Word16Set());
		public Word16Set Follow = (new Word16Set());

		public WordDuo()
		{ }
	}

	/// <summary>
	/// The form advanced by CopyEdwards and DoubleEdwards, and the element type of
	/// TableBuilder.stages.
	/// </summary>
	internal class WordQuintet
	{
		public Word16Set Lane1 = (new Word16Set());
		public Word16Set Lane2 = (new Word16Set());
		public Word16Set Lane3 = (new Word16Set());
		public Word16Set Lane4 = (new Word16Set());
		public Word16Set Lane5 = (new Word16Set());

		public WordQuintet()
		{ }
	}

	/// <summary>
	/// The working point in both table builders, seeded from the cached base point and then
	/// repeatedly doubled and added to.
	/// </summary>
	internal class WordFiveSet
	{
		public Word16Set Band1 = (new Word16Set());
		public Word16Set Band2 = (new Word16Set());
		public Word16Set Band3 = (new Word16Set());
		public Word16Set Band4 = (new Word16Set());
		public Word16Set Band5 = (new Word16Set());

		public WordFiveSet()
		{ }
	}

	/// <summary>
	/// One stored table entry. After batch inversion, both builders multiply all three elements by
	/// the same inverse.
	/// </summary>
	internal class WordTriple
	{
		public Word16Set Pivot = (new Word16Set());
		public Word16Set Offset = (new Word16Set());
		public Word16Set Scale = (new Word16Set());

		public WordTriple()
		{ }
	}

	/// <summary>
	/// A precomputed entry. Core is copied into the table, and Extra goes into the scales array
	/// that is later batch-inverted.
	/// </summary>
	internal class TripleWithWord
	{
		public WordTriple Core = (new WordTriple());
		public Word16Set Extra = (new Word16Set());

		public TripleWithWord()
		{ }
	}

	/// <summary>
	/// A single element made of sixteen unsigned words, all zero by default. It is the unit that
	/// CopyElement, MultiplyElements and NormalizeElement work on.
	/// </summary>
	internal class Word16Set
	{
		public UInt32 Word1;
		public UInt32 Word2;
		public UInt32 Word3;
		public UInt32 Word4;
		public UInt32 Word5;
		public UInt32 Word6;
		public UInt32 Word7;
		public UInt32 Word8;
		public UInt32 Word9;
		public UInt32 Word10;
		public UInt32 Word11;
		public UInt32 Word12;
		public UInt32 Word13;
		public UInt32 Word14;
		public UInt32 Word15;
		public UInt32 Word16;

		public Word16Set()
		{ }

		public Word16Set(UInt32 word1, UInt32 word2, UInt32 word3, UInt32 word4, UInt32 word5, UInt32 word6, UInt32 word7, UInt32 word8, UInt32 word9, UInt32 word10, UInt32 word11, UInt32 word12, UInt32 word13, UInt32 word14, UInt32 word15, UInt32 word16)
		{
			this.Word1 = word1;
			this.Word2 = word2;
			this.Word3 = word3;
			this.Word4 = word4;
			this.Word5 = word5;
			this.Word6 = word6;
			this.Word7 = word7;
			this.Word8 = word8;
			this.Word9 = word9;
			this.Word10 = word10;
			this.Word11 = word11;
			this.Word12 = word12;
			this.Word13 = word13;
			this.Word14 = word14;
			this.Word15 = word15;
			this.Word16 = word16;
		}
	}
}
