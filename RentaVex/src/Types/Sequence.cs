/*
 * Describes a weighted sequence within a track solution, with a SegmentOrder map from uint to
 * uint, and gives it value equality. Equals compares the scalar properties and then the map by its
 * contents. GetHashCode folds in a map hash that does not depend on enumeration order, so two maps
 * holding the same pairs agree for both equality and hashing.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Types;

public class Sequence : RIS_Type, IEquatable<Sequence?>
{
    public uint Id { get; set; }
    public uint TrackSolutionId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public uint Weight { get; set; }
    public Dictionary<uint, uint> SegmentOrder { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Sequence);
    }

    public bool Equals(Sequence? other)
    {
        // SegmentOrder is compared by its entries rather than by instance.
        return other != null && Id == other.Id && TrackSolutionId == other.TrackSolutionId && Name == other.Name && Description == other.Description && Weight == other.Weight
            && SegmentOrderEquals(SegmentOrder, other.SegmentOrder);
    }

    public override int GetHashCode()
    {
        int hashCode = 475565972;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + TrackSolutionId.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
        hashCode = hashCode * -1521134295 + Weight.GetHashCode();
        hashCode = hashCode * -1521134295 + SegmentOrderHash(SegmentOrder);
        return hashCode;
    }

    /// <summary>
    /// The same instance, or both null, counts as equal. Otherwise both maps must be non-null with
    /// the same count, and every key of the first must map to the same value in the second; with
    /// equal counts, that means the contents are identical.
    /// </summary>
    private static bool SegmentOrderEquals(Dictionary<uint, uint>? first, Dictionary<uint, uint>? second)
    {
        if (ReferenceEquals(first, second)) return true;
        if (first == null || second == null || first.Count != second.Count) return false;
        foreach (KeyValuePair<uint, uint> pair in first)
        {
            if (!second.TryGetValue(pair.Key, out uint value) || value != pair.Value) return false;
        }
        return true;
    }

    /// <summary>
    /// Sums one term per entry, so enumeration order does not matter. For example, {1:2, 2:5} gives
    /// (397 XOR 2) + (794 XOR 5) = 399 + 799 = 1198. A null map and an empty map both give 0.
    /// </summary>
    private static int SegmentOrderHash(Dictionary<uint, uint>? segmentOrder)
    {
        if (segmentOrder == null) return 0;
        int hash = 0;
        foreach (KeyValuePair<uint, uint> pair in segmentOrder)
        {
            hash += (pair.Key.GetHashCode() * 397) ^ pair.Value.GetHashCode();
        }
        return hash;
    }

    public static bool operator ==(Sequence? sequence1, Sequence? sequence2)
    {
        return EqualityComparer<Sequence>.Default.Equals(sequence1, sequence2);
    }

    public static bool operator !=(Sequence? sequence1, Sequence? sequence2)
    {
        return !(sequence1 == sequence2);
    }
}
