/*
 * Describes a section of a track solution and gives it value equality over all eleven properties.
 * A section holds entry and exit loop ids, a length, an order and three flags. The operators pass
 * through EqualityComparer, which handles null operands before Equals runs.
 */
namespace RentaVex.Types;

using System;
using System.Collections.Generic;

public class Section : RIS_Type, IEquatable<Section?>
{
    public uint Id { get; set; }
    public uint TrackSolutionId { get; set; }
    public string Name { get; set; }
    public string Description { get; set; }
    public uint EntryLoopId { get; set; }
    public uint ExitLoopId { get; set; }
    public float Length { get; set; }
    public uint Order { get; set; }
    public bool LapSection { get; set; }
    public bool UseSpeed { get; set; }
    public bool Public { get; set; }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Section);
    }

    public bool Equals(Section? other)
    {
        // Length is a float compared exactly, so lengths produced by different calculations must
        // be exactly equal. Name and Description use string ==, which is ordinal and
        // case-sensitive.
        return other != null && Id == other.Id && TrackSolutionId == other.TrackSolutionId && Name == other.Name && Description == other.Description && EntryLoopId == other.EntryLoopId
            && ExitLoopId == other.ExitLoopId && Length == other.Length && Order == other.Order && LapSection == other.LapSection && UseSpeed == other.UseSpeed && Public == other.Public;
    }

    /// <summary>
    /// Hashes the same eleven properties as Equals in a fixed order. Changing one list without the
    /// other breaks hashed lookups.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -891370978;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + TrackSolutionId.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
        hashCode = hashCode * -1521134295 + EntryLoopId.GetHashCode();
        hashCode = hashCode * -1521134295 + ExitLoopId.GetHashCode();
        hashCode = hashCode * -1521134295 + Length.GetHashCode();
        hashCode = hashCode * -1521134295 + Order.GetHashCode();
        hashCode = hashCode * -1521134295 + LapSection.GetHashCode();
        hashCode = hashCode * -1521134295 + UseSpeed.GetHashCode();
        hashCode = hashCode * -1521134295 + Public.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// Both null gives true and a single null gives false; otherwise Equals(Section) decides.
    /// </summary>
    public static bool operator ==(Section? section1, Section? section2)
    {
        return EqualityComparer<Section>.Default.Equals(section1, section2);
    }

    public static bool operator !=(Section? section1, Section? section2)
    {
        return !(section1 == section2);
    }
}
