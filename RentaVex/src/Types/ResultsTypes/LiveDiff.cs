/*
 * Holds the differences to the cars ahead and behind as a value-equal pair; equality and hashing
 * use both fields in the same order.
 */
namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class LiveDiff : IEquatable<LiveDiff?>
    {
        /// <summary>
        /// Both values are signed, unlike the unsigned pair in LiveGap, so a negative difference
        /// can be stored.
        /// </summary>
        public long Ahead { get; set; }
        public long Behind { get; set; }

        public override bool Equals(object? obj) => Equals(obj as LiveDiff);

        public bool Equals(LiveDiff? other) => other != null &&
                   Ahead == other.Ahead &&
                   Behind == other.Behind;

        public override int GetHashCode()
        {
            int hashCode = 1966075655;
            hashCode = hashCode * -1521134295 + Ahead.GetHashCode();
            hashCode = hashCode * -1521134295 + Behind.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(LiveDiff? left, LiveDiff? right) => EqualityComparer<LiveDiff>.Default.Equals(left, right);

        public static bool operator !=(LiveDiff? left, LiveDiff? right) => !(left == right);
    }
}
