/*
 * Describes one indexed point on a track: a string id, a loop id, two names and an order id,
 * compared by value across all five properties. The hash mixes the same properties in the same
 * order as Equals.
 */
namespace RentaVex.Types
{
    public class TrackIndex : RIS_Type, IEquatable<TrackIndex?>
    {
        /// <summary>
        /// Unlike Track, the id is a nullable string; two null ids compare equal and hash alike
        /// through EqualityComparer&lt;string?&gt;.
        /// </summary>
        public string? Id { get; set; }
        public uint LoopId { get; set; }
        public string? Name { get; set; }
        public string? TimelineName { get; set; }
        /// <summary>
        /// Only stored and compared; nothing in this type sorts by it or checks that it is unique.
        /// </summary>
        public uint OrderId { get; set; }

        public override bool Equals(object? obj) => Equals(obj as TrackIndex);

        public bool Equals(TrackIndex? other) => other != null &&
                   Id == other.Id &&
                   LoopId == other.LoopId &&
                   Name == other.Name &&
                   TimelineName == other.TimelineName &&
                   OrderId == other.OrderId;

        public override int GetHashCode()
        {
            int hashCode = 607570067;
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + LoopId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(TimelineName);
            hashCode = hashCode * -1521134295 + OrderId.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(TrackIndex? left, TrackIndex? right) => EqualityComparer<TrackIndex>.Default.Equals(left, right);

        public static bool operator !=(TrackIndex? left, TrackIndex? right) => !(left == right);
    }
}
