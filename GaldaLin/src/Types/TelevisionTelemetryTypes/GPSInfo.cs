/*
 * Holds one GPS fix (position, altitude, speed, satellite count, standard deviation and a
 * GPSQuality level) with value equality over all seven properties, shared by Equals, GetHashCode
 * and both operators.
 */
using System;
using System.Collections.Generic;

namespace GaldaLin.Types.TelevisionTelemetryTypes;

[Serializable]
public class GPSInfo : IEquatable<GPSInfo>
{
    public Double Latitude { get; set; }

    public Double Longitude { get; set; }

    public Double Altitude { get; set; }

    public Double Speed { get; set; }

    public UInt32 Satellites { get; set; }

    public Double StandardDeviation { get; set; }

    public GPSQuality GPSQuality { get; set; }

    #region IEquatable<GPSInfo> Members

    public override bool Equals(object obj)
    {
        return Equals(obj as GPSInfo);
    }

    /// <summary>
    /// Every property must match exactly, including GPSQuality; doubles use ==, so a NaN coordinate
    /// makes an instance unequal to itself.
    /// </summary>
    public bool Equals(GPSInfo other)
    {
        return
            other is not null &&
            Latitude == other.Latitude &&
            Longitude == other.Longitude &&
            Altitude == other.Altitude &&
            Speed == other.Speed &&
            Satellites == other.Satellites &&
            StandardDeviation == other.StandardDeviation &&
            GPSQuality == other.GPSQuality;
    }

    /// <summary>
    /// Folds all seven values in declaration order into the seed; an enum hashes as its underlying
    /// int, so GPSQuality.Unknown adds zero at its step.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = 1611059493;
        hashCode = hashCode * -1521134295 + Latitude.GetHashCode();
        hashCode = hashCode * -1521134295 + Longitude.GetHashCode();
        hashCode = hashCode * -1521134295 + Altitude.GetHashCode();
        hashCode = hashCode * -1521134295 + Speed.GetHashCode();
        hashCode = hashCode * -1521134295 + Satellites.GetHashCode();
        hashCode = hashCode * -1521134295 + StandardDeviation.GetHashCode();
        hashCode = hashCode * -1521134295 + GPSQuality.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// EqualityComparer handles nulls before Equals runs: two nulls are equal.
    /// </summary>
    public static bool operator ==(GPSInfo left, GPSInfo right)
    {
        return EqualityComparer<GPSInfo>.Default.Equals(left, right);
    }

    public static bool operator !=(GPSInfo left, GPSInfo right)
    {
        return !(left == right);
    }

    #endregion
}
