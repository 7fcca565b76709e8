/*
 * Holds a hybrid reading of a remaining percentage plus deploy and regen flags, compared by value
 * over all three properties.
 */
using System;
using System.Collections.Generic;
namespace GaldaLin.Types.BaseTelemetryTypes
{
    [Serializable]
public class Hybrid : IEquatable<Hybrid>
{
    public uint PctRemain { get; set; }
    public bool DeployActive { get; set; }
    public bool RegenActive { get; set; }

    public override bool Equals(object obj)
        => Equals(obj as Hybrid);

    public bool Equals(Hybrid other)
        => other is not null &&
           PctRemain == other.PctRemain &&
           DeployActive == other.DeployActive &&
           RegenActive == other.RegenActive;

    /// <summary>
    /// The anonymous type's hash combines the same three values, so it stays consistent with
    /// Equals; changing a property after the object is used as a key breaks lookups.
    /// </summary>
    public override int GetHashCode()
        => new { PctRemain, DeployActive, RegenActive }.GetHashCode();

    public static bool operator ==(Hybrid left, Hybrid right)
        => EqualityComparer<Hybrid>.Default.Equals(left, right);

    public static bool operator !=(Hybrid left, Hybrid right)
        => !(left == right);
}
}
