/*
 * Holds the four tire pressures as doubles with value equality over all corners, used identically
 * by Equals, GetHashCode and both operators.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types.TPMSTypes;

[Serializable]
public class TireSetPressure : IEquatable<TireSetPressure>
{
    public double LeftFront { get; set; }

    public double LeftRear { get; set; }

    public double RightFront { get; set; }

    public double RightRear { get; set; }

    #region IEquatable<TireSetPressure> Members

    public override bool Equals(object obj)
    {
        return Equals(obj as TireSetPressure);
    }

    /// <summary>
    /// Comparison is exact double equality, so pressures that differ by any rounding count as
    /// different, and a NaN corner makes an instance unequal even to itself.
    /// </summary>
    public bool Equals(TireSetPressure other)
    {
        return
            other is not null &&
            LeftFront == other.LeftFront &&
            LeftRear == other.LeftRear &&
            RightFront == other.RightFront &&
            RightRear == other.RightRear;
    }

    public override int GetHashCode()
    {
        var hashCode = -1186152792;
        hashCode = hashCode * -1521134295 + LeftFront.GetHashCode();
        hashCode = hashCode * -1521134295 + LeftRear.GetHashCode();
        hashCode = hashCode * -1521134295 + RightFront.GetHashCode();
        hashCode = hashCode * -1521134295 + RightRear.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// EqualityComparer checks null before calling Equals, so null == null is true and null against
    /// an instance is false.
    /// </summary>
    public static bool operator ==(TireSetPressure left, TireSetPressure right)
    {
        return EqualityComparer<TireSetPressure>.Default.Equals(left, right);
    }

    public static bool operator !=(TireSetPressure left, TireSetPressure right)
    {
        return !(left == right);
    }

    #endregion
}
