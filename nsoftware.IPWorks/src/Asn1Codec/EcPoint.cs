/*
 * Represents an affine point with two big-number coordinates, plus one shared Infinity instance
 * whose coordinates are null.
 */
using System;

namespace Asn1Codec
{
	internal class EcPoint
	{
		public static readonly EcPoint Infinity = new EcPoint();

		private BigNumber x;
		private BigNumber y;
		/// <summary>
		/// Only Infinity is built here; the public constructor refuses null coordinates, so every
		/// other point has both set.
		/// </summary>
		private EcPoint()
		{
			this.x = this.y = null;
		}
		public EcPoint(BigNumber x, BigNumber y)
		{
			if(x == null || y == null)
			{
				throw new NullReferenceException("Affine coordinate x or y is null");
			}

			this.x = x;
			this.y = y;
		}
		public BigNumber GetX()
		{
			return this.x;
		}
		public BigNumber GetY()
		{
			return this.y;
		}
		public BigNumber GetAffineX() { return this.x; }
		public BigNumber GetAffineY() { return this.y; }
		public override bool Equals(object o)
		{
			if(o == null)
			{
				return false;
			}

			if(this == o)
			{
				return true;
			}

			// Infinity equals only itself: it has no coordinates to compare, so any other object
			// gives false here.
			if(this == EcPoint.Infinity)
			{
				return false;
			}

			if(!o.GetType().Equals(this.GetType()))
			{
				return false;
			}

			return x.Equals(((EcPoint)o).x) && y.Equals(((EcPoint)o).y);
		}
		public override int GetHashCode()
		{
			if(this.Equals(Infinity))
			{
				return 0;
			}
			return x.GetHashCode() << 5 + y.GetHashCode();
		}
	}
}
