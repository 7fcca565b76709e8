/*
 * Holds the gaps to the cars ahead and behind as a value-equal pair, hashed from the same two
 * fields that Equals compares.
 */
namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class LiveGap : IEquatable<LiveGap?>
    {
        /// <summary>
        /// Unsigned, unlike LiveDiff, so a gap can never be negative.
        /// </summary>
        public ulong Ahead { get; set; }
        public ulong Behind { get; set; }

        public override bool Equals(object? obj) => Equals(obj as LiveGap);

        public bool Equals(LiveGap? other) => other != null &&
                   Ahead == other.Ahead &&
                   Behind == other.Behind;

        /// <summary>
        /// Uses the same seed as LiveDiff; the two types never compare equal, because
        /// Equals(object) casts with as and gets null for the other type.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 1966075655;
            hashCode = hashCode * -1521134295 + Ahead.GetHashCode();
            hashCode = hashCode * -1521134295 + Behind.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(LiveGap? left, LiveGap? right) => EqualityComparer<LiveGap>.Default.Equals(left, right);

        public static bool operator !=(LiveGap? left, LiveGap? right) => !(left == right);
    }
}
