/*
 * Holds a tire set identifier for each of the four corners, with value equality: two sets are
 * equal only when all four numbers match.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types.TPMSTypes;

[Serializable]
public class TireSetId : IEquatable<TireSetId>
{
    public UInt32 LeftFront { get; set; }

    public UInt32 LeftRear { get; set; }

    public UInt32 RightFront { get; set; }

    public UInt32 RightRear { get; set; }

    #region IEquatable<TireSetId> Members

    public override bool Equals(object obj)
    {
        return Equals(obj as TireSetId);
    }

    public bool Equals(TireSetId other)
    {
        return
            other is not null &&
            LeftFront == other.LeftFront &&
            LeftRear == other.LeftRear &&
            RightFront == other.RightFront &&
            RightRear == other.RightRear;
    }

    /// <summary>
    /// A uint hashes to its own bits as an int, so each corner's number is multiplied in and added
    /// in order; the arithmetic wraps in the default unchecked context.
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
    /// Null-safe through EqualityComparer: null equals only null.
    /// </summary>
    public static bool operator ==(TireSetId left, TireSetId right)
    {
        return EqualityComparer<TireSetId>.Default.Equals(left, right);
    }

    public static bool operator !=(TireSetId left, TireSetId right)
    {
        return !(left == right);
    }

    #endregion
}
