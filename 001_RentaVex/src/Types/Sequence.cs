using System;
using System.Collections.Generic;

namespace RentaVex.Types;

/// <summary>
/// Named order of segments, weighted by Weight.
/// </summary>
public class Sequence : RIS_Type, IEquatable<Sequence?>
{
    public uint Id { get; set; }
    public uint TrackSolutionId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public uint Weight { get; set; }
    /// <summary>
    /// SegmentOrder maps uint keys to uint values.
    /// </summary>
    public Dictionary<uint, uint> SegmentOrder { get; set; }

    public override bool Equals(object? obj)
    {
        // An argument of another type casts to null and compares unequal.
        return Equals(obj as Sequence);
    }

    public bool Equals(Sequence? other)
    {
        // SegmentOrder goes through the default comparer for Dictionary, which compares the
        // instances rather than their entries.
        return other != null && Id == other.Id && TrackSolutionId == other.TrackSolutionId && Name == other.Name && Description == other.Description && Weight == other.Weight
            && EqualityComparer<Dictionary<uint, uint>>.Default.Equals(SegmentOrder, other.SegmentOrder);
    }

    public override int GetHashCode()
    {
        // This uses the same wrapping multiply-and-add chain as the other records, in the same
        // field order as Equals.
        int hashCode = 475565972;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + TrackSolutionId.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
        hashCode = hashCode * -1521134295 + Weight.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<Dictionary<uint, uint>>.Default.GetHashCode(SegmentOrder);
        return hashCode;
    }

    /// <summary>
    /// Two nulls are equal, and one null is unequal.
    /// </summary>
    public static bool operator ==(Sequence? sequence1, Sequence? sequence2)
    {
        return EqualityComparer<Sequence>.Default.Equals(sequence1, sequence2);
    }

    public static bool operator !=(Sequence? sequence1, Sequence? sequence2)
    {
        return !(sequence1 == sequence2);
    }
}
