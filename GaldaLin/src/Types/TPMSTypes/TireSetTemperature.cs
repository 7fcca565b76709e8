/*
 * Holds one whole-number temperature per tire corner, with value equality over all four used by
 * Equals, GetHashCode and the operators; SidewallShoulderTemp holds two of these.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types.TPMSTypes;

[Serializable]
public class TireSetTemperature : IEquatable<TireSetTemperature>
{
    public UInt32 LeftFront { get; set; }

    public UInt32 LeftRear { get; set; }

    public UInt32 RightFront { get; set; }

    public UInt32 RightRear { get; set; }

    #region IEquatable<TireSetTemperature> Members

    public override bool Equals(object obj)
    {
        return Equals(obj as TireSetTemperature);
    }

    /// <summary>
    /// The is not null pattern bypasses the overloaded operators, so this check never calls back
    /// into this class.
    /// </summary>
    public bool Equals(TireSetTemperature other)
    {
        return
            other is not null &&
            LeftFront == other.LeftFront &&
            LeftRear == other.LeftRear &&
            RightFront == other.RightFront &&
            RightRear == other.RightRear;
    }

    /// <summary>
    /// Each uint hashes to itself as an int; with all four at zero the result is just the seed
    /// multiplied four times, wrapping on overflow.
    /// </summary>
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
    /// Routes through EqualityComparer so null operands compare without throwing.
    /// </summary>
    public static bool operator ==(TireSetTemperature left, TireSetTemperature right)
    {
        return EqualityComparer<TireSetTemperature>.Default.Equals(left, right);
    }

    public static bool operator !=(TireSetTemperature left, TireSetTemperature right)
    {
        return !(left == right);
    }

    #endregion
}
