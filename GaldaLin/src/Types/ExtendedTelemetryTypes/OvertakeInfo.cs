/*
 * Holds overtake state, meaning enabled and status flags plus Event and Remain numbers, with value
 * equality: Equals, GetHashCode and the operators all compare the same four properties.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types.ExtendedTelemetryTypes;

[Serializable]
public class OvertakeInfo : IEquatable<OvertakeInfo>
{
    public Boolean Enabled { get; set; }

    public UInt32 Event { get; set; }

    public UInt32 Remain { get; set; }

    public Boolean Status { get; set; }

    #region IEquatable<OvertakeInfo> Members

    public override bool Equals(object obj)
    {
        return Equals(obj as OvertakeInfo);
    }

    public bool Equals(OvertakeInfo other)
    {
        return
            other is not null &&
            Enabled == other.Enabled &&
            Event == other.Event &&
            Remain == other.Remain &&
            Status == other.Status;
    }

    /// <summary>
    /// Folds each property into the seed by multiply-and-add in the default unchecked context, so
    /// overflow wraps; instances equal under Equals give equal hashes.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = -1102023791;
        hashCode = hashCode * -1521134295 + Enabled.GetHashCode();
        hashCode = hashCode * -1521134295 + Event.GetHashCode();
        hashCode = hashCode * -1521134295 + Remain.GetHashCode();
        hashCode = hashCode * -1521134295 + Status.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// EqualityComparer checks null first: two nulls are equal, one null is unequal, and no
    /// exception is thrown.
    /// </summary>
    public static bool operator ==(OvertakeInfo left, OvertakeInfo right)
    {
        return EqualityComparer<OvertakeInfo>.Default.Equals(left, right);
    }

    public static bool operator !=(OvertakeInfo left, OvertakeInfo right)
    {
        return !(left == right);
    }

    #endregion
}
