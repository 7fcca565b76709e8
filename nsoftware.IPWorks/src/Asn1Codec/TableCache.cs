/*
 * Builds one smaller cached table with the same pattern as TableBuilder, starting from the point
 * loaded by LoadAlternateBasePoint. InitializeWarm must run before EnsureWarmTable, because
 * BuildWarmTable reads basePointCached. Each step uses a check, a lock and a second check, so it
 * runs once across threads. EnsureWarmTable sets TableSize to 5, which gives 2^5 = 32 entries.
 */
namespace Asn1Codec
{
	using System;
	
	internal class TableCache
	{
		public static WordTriple[] Table;
		public static int TableSize;

		/// <summary>
		/// The private constructor means the type is used only through its static members.
		/// </summary>
		private TableCache()
		{ }
		
		public static void InitializeWarm()
		{
			if (!initialized)
			{
				lock (initLock)
				{
					if (!initialized)
					{
						Ed448Ops.LoadAlternateBasePoint(basePoint);
						Ed448Ops.LoadEdwardsFromPoint2D(ref basePointEdwards, basePoint);
						Ed448Ops.ToCached(ref basePointCached, basePointEdwards);
						initialized = true;
					}
				}
			}
		}
		
		public static void EnsureWarmTable()
		{
			if (Table == null || Table.Length == 0)
			{
				lock (tableLock)
				{
					if (Table == null || Table.Length == 0)
					{
						TableSize = 5;
						Table = BuildWarmTable(TableSize);
					}
				}
			}
		}

		/// <summary>
		/// Entry 0 comes from the base point. When bits &gt; 0, the point is doubled, that doubled
		/// form is saved, and the first entry is added to give entry 1. Each later entry adds the
		/// saved doubled value once more. With bits = 1, the loop is skipped and there are two
		/// entries. With bits = 0, only entry 0 is built.
		/// </summary>
		public static WordTriple[] BuildWarmTable(int bits)
		{
			WordFiveSet point = (new WordFiveSet());
			TripleWithWord doubled = (new TripleWithWord());
			TripleWithWord entry = (new TripleWithWord());
			Word16Set product = (new Word16Set());
			int i;
			WordTriple[] result = (new WordTriple[(int)((uint)1 << bits)]);
			for (i = 0; i < result.Length; i++)
				result[i] = (new WordTriple());
			Word16Set[] scales = (new Word16Set[(int)((uint)1 << bits)]);
			Word16Set[] inverses = (new Word16Set[(int)((uint)1 << bits)]);
			
			Ed448Ops.CopyCached(ref point, basePointCached);
			Ed448Ops.PrecomputeFromCached(ref entry, point);
			Ed448Ops.CopyElement(ref scales[0], entry.Extra);
			Ed448Ops.CopyTerms(ref result[0], entry.Core);
			if (bits > 0)
			{
				Ed448Ops.DoubleCached(point);
				Ed448Ops.PrecomputeFromCached(ref doubled, point);
				Ed448Ops.AddPrecompEntry(ref point, entry);
				Ed448Ops.PrecomputeFromCached(ref entry, point);
				Ed448Ops.CopyElement(ref scales[1], entry.Extra);
				Ed448Ops.CopyTerms(ref result[1], entry.Core);
				for (i = 2; i <= (int)((uint)1 << bits) - 1; i++)
				{
					Ed448Ops.AddPrecompEntry(ref point, doubled);
					Ed448Ops.PrecomputeFromCached(ref entry, point);
					Ed448Ops.CopyElement(ref scales[i], entry.Extra);
					Ed448Ops.CopyTerms(ref result[i], entry.Core);
				}
			}
			// Uses the same batch inversion and per-entry scaling of Pivot, Offset and Scale as
			// TableBuilder.BuildTable, but without the final zero check.
			Ed448Ops.BatchInvert(ref inverses, scales, (int)((uint)1 << bits));
			for (i = 0; i <= (int)((uint)1 << bits) - 1; i++)
			{
				Ed448Ops.MultiplyElements(ref product, result[i].Pivot, inverses[i]);
				Ed448Ops.NormalizeElement(ref product);
				Ed448Ops.CopyElement(ref result[i].Pivot, product);
				Ed448Ops.MultiplyElements(ref product, result[i].Offset, inverses[i]);
				Ed448Ops.NormalizeElement(ref product);
				Ed448Ops.CopyElement(ref result[i].Offset, product);
				Ed448Ops.MultiplyElements(ref product, result[i].Scale, inverses[i]);
				Ed448Ops.NormalizeElement(ref product);
				Ed448Ops.CopyElement(ref result[i].Scale, product);
			}
			return result;
		}

		private static WordPair basePoint = (new WordPair());
		private static WordQuintet basePointEdwards = (new WordQuintet());
		private static WordFiveSet basePointCached = (new WordFiveSet());
		private static bool initialized = false;
		private static Object initLock = (new Object());
		private static Object tableLock = (new Object());
	}
}
