/*
 * Holds the four wheel speeds with value equality over all four corners, shared by Equals,
 * GetHashCode and the operators.
 */
using System;
using System.Collections.Generic;
namespace GaldaLin.Types.ExtendedTelemetryTypes
{
    [Serializable]
    public class WheelSpeed : IEquatable<WheelSpeed>
{
    public double LeftFront { get; set; }
    public double LeftRear { get; set; }
    public double RightFront { get; set; }
    public double RightRear { get; set; }

    public override bool Equals(object obj)
        => Equals(obj as WheelSpeed);

    /// <summary>
    /// other != null runs the overloaded operator, which goes through EqualityComparer and returns
    /// true for any non-null other without recursing; a NaN speed makes even an instance unequal to
    /// itself.
    /// </summary>
    public bool Equals(WheelSpeed other)
        => other != null &&
               LeftFront == other.LeftFront &&
               LeftRear == other.LeftRear &&
               RightFront == other.RightFront &&
               RightRear == other.RightRear;

    /// <summary>
    /// Same seed-and-multiply scheme as the other four-corner types.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = -1186152792;
        hash = hash * -1521134295 + LeftFront.GetHashCode();
        hash = hash * -1521134295 + LeftRear.GetHashCode();
        hash = hash * -1521134295 + RightFront.GetHashCode();
        hash = hash * -1521134295 + RightRear.GetHashCode();
        return hash;
    }

    public static bool operator ==(WheelSpeed left, WheelSpeed right)
        => EqualityComparer<WheelSpeed>.Default.Equals(left, right);

    public static bool operator !=(WheelSpeed left, WheelSpeed right)
        => !(left == right);
}
}
