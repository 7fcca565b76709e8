/*
 * Records one timed lap by its time, speed, lap number and rank, with value equality and a hash
 * over all four fields; Equals(object) returns false for null or any other type because the as
 * cast yields null.
 */
namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class NonTow : IEquatable<NonTow?>
    {
        public ulong Time { get; set; }
        public double Speed { get; set; }
        public uint Lap { get; set; }
        public uint Rank { get; set; }

        public override bool Equals(object? obj) => Equals(obj as NonTow);

        /// <summary>
        /// Fields are compared by plain ==, so a NaN Speed never equals anything, including the
        /// same instance.
        /// </summary>
        public bool Equals(NonTow? other) => other != null &&
                   Time == other.Time &&
                   Speed == other.Speed &&
                   Lap == other.Lap &&
                   Rank == other.Rank;

        public override int GetHashCode()
        {
            int hashCode = -660873115;
            hashCode = hashCode * -1521134295 + Time.GetHashCode();
            hashCode = hashCode * -1521134295 + Speed.GetHashCode();
            hashCode = hashCode * -1521134295 + Lap.GetHashCode();
            hashCode = hashCode * -1521134295 + Rank.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(NonTow? left, NonTow? right) => EqualityComparer<NonTow>.Default.Equals(left, right);

        public static bool operator !=(NonTow? left, NonTow? right) => !(left == right);
    }
}
