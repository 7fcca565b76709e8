/*
 * Holds longitudinal, lateral and vertical acceleration with value equality across the three axes,
 * shared by Equals, GetHashCode and both operators.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types.TelevisionTelemetryTypes;

[Serializable]
public class AccelerationInfo : IEquatable<AccelerationInfo>
{
    public double Longitudinal { get; set; }

    public double Lateral { get; set; }

    public double Vertical { get; set; }

    #region IEquatable<AccelerationInfo> Members

    public override bool Equals(object obj)
    {
        return Equals(obj as AccelerationInfo);
    }

    /// <summary>
    /// Axes compare with exact double equality; a NaN on any axis makes Equals false, even for the
    /// same instance.
    /// </summary>
    public bool Equals(AccelerationInfo other)
    {
        return
            other is not null &&
            Longitudinal == other.Longitudinal &&
            Lateral == other.Lateral &&
            Vertical == other.Vertical;
    }

    /// <summary>
    /// Seed-and-multiply combination over three axes; order matters, so swapping two axis values
    /// generally changes the hash.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = -225836720;
        hashCode = hashCode * -1521134295 + Longitudinal.GetHashCode();
        hashCode = hashCode * -1521134295 + Lateral.GetHashCode();
        hashCode = hashCode * -1521134295 + Vertical.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// Null-safe via EqualityComparer.
    /// </summary>
    public static bool operator ==(AccelerationInfo left, AccelerationInfo right)
    {
        return EqualityComparer<AccelerationInfo>.Default.Equals(left, right);
    }

    public static bool operator !=(AccelerationInfo left, AccelerationInfo right)
    {
        return !(left == right);
    }

    #endregion
}
