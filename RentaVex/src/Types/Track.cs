/*
 * Describes a track by id, full and short name, layout type, length and a time zone offset, and
 * gives it value equality over all six properties. Equals and GetHashCode never call the RIS_Type
 * versions, so only these declared properties decide equality.
 */
using RentaVex.EnumTypes;

namespace RentaVex.Types
{
    public class Track : RIS_Type, IEquatable<Track?>
    {
        public uint Id { get; set; }
        public string? Name { get; set; }
        public string? ShortName { get; set; }
        public TrackType TrackType { get; set; }
        /// <summary>
        /// No unit is fixed here and no range is checked; a negative offset or length is stored as
        /// given.
        /// </summary>
        public double TrackLength { get; set; }
        public int TimeZoneOffset { get; set; }

        public override bool Equals(object? obj) => Equals(obj as Track);

        /// <summary>
        /// Name and ShortName compare with ordinal string ==, so a difference in case or spacing
        /// makes two tracks unequal.
        /// </summary>
        public bool Equals(Track? other) => other != null &&
                   Id == other.Id &&
                   Name == other.Name &&
                   ShortName == other.ShortName &&
                   TrackType == other.TrackType &&
                   TrackLength == other.TrackLength &&
                   TimeZoneOffset == other.TimeZoneOffset;

        public override int GetHashCode()
        {
            int hashCode = -132298763;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(ShortName);
            hashCode = hashCode * -1521134295 + TrackType.GetHashCode();
            hashCode = hashCode * -1521134295 + TrackLength.GetHashCode();
            hashCode = hashCode * -1521134295 + TimeZoneOffset.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Track? left, Track? right) => EqualityComparer<Track>.Default.Equals(left, right);

        public static bool operator !=(Track? left, Track? right) => !(left == right);
    }
}
