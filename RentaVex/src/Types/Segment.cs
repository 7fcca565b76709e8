/*
 * Describes a segment of a track with entry and exit loop ids and a length, and gives it value
 * equality over all seven properties. The operators route through EqualityComparer, so null
 * operands need no special handling.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Types;

public class Segment : RIS_Type, IEquatable<Segment?>
{
    public uint Id { get; set; }
    public uint TrackId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public uint EntryLoopId { get; set; }
    public uint ExitLoopId { get; set; }
    public float Length { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Segment);
    }

    public bool Equals(Segment? other)
    {
        // Length is compared as an exact float and the strings with ordinal ==, so any difference
        // in spelling or case makes two segments unequal.
        return other != null && Id == other.Id && TrackId == other.TrackId && Name == other.Name && Description == other.Description && EntryLoopId == other.EntryLoopId
            && ExitLoopId == other.ExitLoopId && Length == other.Length;
    }

    /// <summary>
    /// Hashes the same seven properties as Equals, so equal segments share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -672601761;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + TrackId.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
        hashCode = hashCode * -1521134295 + EntryLoopId.GetHashCode();
        hashCode = hashCode * -1521134295 + ExitLoopId.GetHashCode();
        hashCode = hashCode * -1521134295 + Length.GetHashCode();
        return hashCode;
    }

    public static bool operator ==(Segment? segment1, Segment? segment2)
    {
        return EqualityComparer<Segment>.Default.Equals(segment1, segment2);
    }

    public static bool operator !=(Segment? segment1, Segment? segment2)
    {
        return !(segment1 == segment2);
    }
}
