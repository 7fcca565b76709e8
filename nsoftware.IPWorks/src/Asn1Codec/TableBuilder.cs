/*
 * Builds and caches precomputed point tables in static fields. InitializeState loads a base point
 * once and derives the Edwards and cached forms from it. EnsureStages and EnsureTable then build
 * lazily from those forms, so InitializeState must run first or both will start from zeroed
 * points. Each lazy build uses its own lock with a check before and after locking, so concurrent
 * callers build only once. BuildTable also fills the parameters if none exist and publishes its
 * recoded digits through ComputedTable.
 */
namespace Asn1Codec
{
	using System;
	
	internal class TableBuilder
	{
		/// <summary>
		/// Set to 8, 4 and 14 by EnsureTable immediately before BuildTable runs.
		/// </summary>
		public static int RowCount;
		public static int ColumnCount;
		public static int WordCount;
		public static WordQuintet[] stages;
		/// <summary>
		/// The 28-word digits array from the most recent BuildTable call.
		/// </summary>
		public static UInt32[] ComputedTable;
		
		/// <summary>
		/// The outer check skips the lock once setup is done. The inner check stops a second
		/// waiting thread from loading the point again. The flag is set only after all three steps
		/// finish.
		/// </summary>
		public static void InitializeState()
		{
			if (!initialized)
			{
				lock (initLock)
				{
					if (!initialized)
					{
						Ed448Ops.LoadBasePoint(basePoint);
						Ed448Ops.LoadEdwardsFromPoint2D(ref basePointEdwards, basePoint);
						Ed448Ops.ToCached(ref basePointCached, basePointEdwards);
						initialized = true;
					}
				}
			}
		}

		/// <summary>
		/// Builds only while table is null or empty. With 8 rows, 4 columns and a spacing of 14,
		/// the product is 448, which passes BuildTable's minimum of 446.
		/// </summary>
		public static void EnsureTable()
		{
			if ((table == null) || (table.Length == 0))
			{
				lock (tableLock)
				{
					if ((table == null) || (table.Length == 0))
					{
						RowCount = 8;
						ColumnCount = 4;
						WordCount = 14;
						table = BuildTable(RowCount, ColumnCount, WordCount);
					}
				}
			}
		}
		
		public static void EnsureStages()
		{
			if ((stages == null) || (stages.Length == 0))
			{
				lock (stagesLock)
				{
					if ((stages == null) || (stages.Length == 0))
					{
						stages = BuildStages();
					}
				}
			}
		}

		/// <summary>
		/// Returns the existing array if one is built. Otherwise entry i holds the base Edwards
		/// point after i calls to DoubleEdwards on the single working value current, which is
		/// copied out after each step, giving 448 entries.
		/// </summary>
		public static WordQuintet[]  BuildStages()
		{
			if ((stages != null) && (stages.Length != 0))
				return stages;
			int i;
			WordQuintet current = (new WordQuintet());
			Ed448Ops.CopyEdwards(ref current, basePointEdwards);
			WordQuintet[] result = (new WordQuintet[448]);
			for (i = 0; i < result.Length; i++)
				result[i] = (new WordQuintet());
			Ed448Ops.CopyEdwards(ref result[0], current);
			for (i = 1; i <= result.Length - 1; i++)
			{
				Ed448Ops.DoubleEdwards(current);
				Ed448Ops.CopyEdwards(ref result[i], current);
			}
			return result;
		}

		/// <summary>
		/// Returns null if any dimension is below 1 or rows*columns*spacing is below 446. The
		/// result has rows * 2^(columns-1) entries, so 8 * 8 = 64 for EnsureTable's sizes.
		/// </summary>
		private static WordTriple[] BuildTable(int rows, int columns, int spacing)
		{
			if (rows < 1 || columns < 1 || spacing < 1 || rows * columns * spacing < 446)
				return null;
			WordFiveSet point = (new WordFiveSet());
			WordFiveSet sum = (new WordFiveSet());
			TripleWithWord entry = (new TripleWithWord());
			int i, column, step, gray, scalarLength, index, change, lowOffset, highOffset;
			if (parameters == null)
				InitializeParameters();

			Ed448Ops.CopyCached(ref point, basePointCached);
			TripleWithWord[] doubles = (new TripleWithWord[columns - 1]);
			for (i = 0; i < doubles.Length; i++)
				doubles[i] = (new TripleWithWord());
			Word16Set[] scales = (new Word16Set[rows * ((int)((uint)1 << (columns - 1)))]);
			Word16Set[] inverses = (new Word16Set[rows * ((int)((uint)1 << (columns - 1)))]);
			WordTriple[] result = (new WordTriple[scales.Length]);
			for (i = 0; i < result.Length; i++)
				result[i] = (new WordTriple());
			for (i = 0; i < scales.Length; i++)
			{
				scales[i] = (new Word16Set());
				inverses[i] = (new Word16Set());
			}
			Word16Set product = (new Word16Set());
			UInt32[] digits = (new UInt32[28]);
			// For 448 bits this gives 448/32 + 1 = 15 words. A length below 14 throws.
			scalarLength = rows * columns * spacing / 32 + 1;
			if (scalarLength < 14)
				throw new InvalidPaddingException("Should not happen.");
			UInt32[] scalar = (new UInt32[scalarLength]);
			UInt32 allOnes = ((unchecked((UInt32)((Int32)(-1)))));
			for (i = 0; i < scalarLength; i++)
				scalar[i] = allOnes;
			// Because * and % bind tighter than <<, the shift amount is 448 % 32 = 0. That adds 1
			// to the all-ones last word, which wraps to 0 in unchecked arithmetic.
			scalar[scalarLength - 1] = unchecked(scalar[scalarLength - 1] + (UInt32)(1 << rows * columns * spacing % 32));
			Ed448Ops.RecodeScalar(ref scalar, scalarLength, 0, parameters);
			
			// The two offsets are always opposite halves of digits. An odd scalar[0] puts the
			// recoded words at 14 and SubtractMultiple's output at 0, and an even one does the
			// reverse.
			lowOffset = 14 * ((int)scalar[0] & 1);
			highOffset = 14 * ((~(int)scalar[0]) & 1);
			for (i = 0; i <= 13; i++)
				digits[lowOffset + i] = scalar[i];
			Ed448Ops.SubtractMultiple(ref digits, highOffset, scalar, 14, parameters.Coefficients, parameters.Shift, -1);
			// With Remainder 30 and Degree 14, this adds 1 << 30 to word highOffset+13.
			if (parameters.Remainder > 0)
			{
				i = highOffset + parameters.Degree - 1;
				digits[i] = unchecked(digits[i] + (UInt32)(1 << (int)parameters.Remainder));
			}
			ComputedTable = digits;
			// For each row, sum accumulates the point at each column, and point advances by
			// spacing doublings between columns: one doubling here plus spacing-1 below.
			// doubles[column] keeps the value after the first of those doublings. The break on the
			// last column of the last row skips doublings that nothing would use.
			for (i = 0; i <= rows - 1; i++)
			{
				for (column = 0; column <= columns - 1; column++)
				{
					if (column > 0)
					{
						Ed448Ops.PrecomputeFromCached(ref entry, point);
						Ed448Ops.AddPrecompEntry(ref sum, entry);
					}
					else
						Ed448Ops.CopyCached(ref sum, point);
					if (column == columns - 1 && i == rows - 1)
						break;
					Ed448Ops.DoubleCached(point);
					if (column < columns - 1)
						Ed448Ops.PrecomputeFromCached(ref doubles[column], point);
					for (step = 0; step <= spacing - 2; step++)
						Ed448Ops.DoubleCached(point);
				}
				// Walks the 2^(columns-1) combinations in Gray-code order, writing row i's entries
				// at indices 8i to 8i+7 in reverse. For row 0, column 0 gives gray 0 and index 7,
				// and column 1 gives gray 1 and index 6.
				column = 0;
				do
				{
					gray = column ^ (int)((uint)column >> 1);
					index = (int)(((uint)(i + 1) << (columns - 1)) - 1) ^ gray;
					Ed448Ops.PrecomputeFromCached(ref entry, sum);
					Ed448Ops.CopyTerms(ref result[index], entry.Core);
					Ed448Ops.CopyElement(ref scales[index], entry.Extra);
					if (column >= (int)((uint)1 << (columns - 1)) - 1)
						break;
					// Exactly one bit differs between consecutive Gray codes, and step becomes its
					// position. For example, going from column 1 to 2, gray changes from 1 to 3,
					// so change is 2 and step is 1. Since bit 1 of gray 1 is clear, the Alt
					// variant is applied with doubles[1].
					change = column + 1 ^ (int)((uint)(column + 1) >> 1) ^ gray;
					step = 0;
					while (change > 1)
					{
						change = (int)((uint)change >> 1);
						step++;
					}
					if ((gray & (1 << step)) > 0)
						Ed448Ops.AddPrecompEntry(ref sum, doubles[step]);
					else
						Ed448Ops.AddPrecompEntryAlt(ref sum, doubles[step]);
					column++;
				} while (true);
			}
			// A single batch inversion covers all entries. Each entry's three elements are then
			// multiplied by their own inverse and normalized. The final check throws if
			// inverses[0] tests as zero.
			Ed448Ops.BatchInvert(ref inverses, scales, (int)((uint)1 << (columns - 1)) * rows);
			for (i = 0; i <= ((int)((uint)1 << (columns - 1)) * rows) - 1; i++)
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
			if (Ed448Ops.IsZero(inverses[0]) != 0)
				throw new InvalidPaddingException("Should not happen.");
			return result;
		}

		/// <summary>
		/// Creates parameters only once, with degree 14, remainder 30 and a shift equal to the
		/// number of coefficients (seven). It takes no lock of its own, and BuildTable calls it
		/// while holding tableLock.
		/// </summary>
		public static void InitializeParameters()
		{
			if (parameters == null)
			{
				int degree = 14;
				UInt32 remainder = 30;
				int shift = reductionCoefficients.Length;
				parameters = new TableParams(degree, remainder, shift, reductionCoefficients);
			}
		}

		public static WordTriple[] table = null;
		public static TableParams parameters = null;
		private static WordPair basePoint = (new WordPair());
		private static WordQuintet basePointEdwards = (new WordQuintet());
		private static WordFiveSet basePointCached = (new WordFiveSet());
		/// <summary>
		/// Passed unchanged as TableParams.Coefficients. Its length sets Shift.
		/// </summary>
		private static UInt32[] reductionCoefficients = (new UInt32[]{1420278541, 3699850605, 1916432554, 3734191501, 1361693039, 1001465014, 2201345046});
		private static bool initialized = false;
		private static Object initLock = (new Object());
		private static Object tableLock = (new Object());
		private static Object stagesLock = (new Object());
	}
}
