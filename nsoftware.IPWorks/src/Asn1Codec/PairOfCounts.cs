/*
 * Two small data holders: PairOfCounts, with two Int32 fields that default to zero, and
 * TableParams, which stores its four constructor arguments unchanged. TableBuilder creates its
 * single TableParams instance.
 */
namespace Asn1Codec
{
	using System;
	
	internal class PairOfCounts
	{
		public Int32 Low;
		public Int32 High;

		public PairOfCounts()
		{ }
	}
	
	internal class TableParams
	{
		public Int32 Degree;
		public UInt32 Remainder;
		public Int32 Shift;
		/// <summary>
		/// Holds the array reference that was passed in, so the caller's array and this field are
		/// the same object.
		/// </summary>
		public UInt32[] Coefficients;

	 	public TableParams(Int32 degree, UInt32 remainder, Int32 shift, UInt32[] coefficients)
		{
			this.Degree = degree;
			this.Remainder = remainder;
			this.Shift = shift;
			this.Coefficients = coefficients;
		}
	}
}
