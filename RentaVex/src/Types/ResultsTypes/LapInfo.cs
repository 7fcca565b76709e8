/*
 * Pairs a lap time with its speed and gives the pair value equality, with a hash built from the
 * same two fields.
 */
namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class LapInfo : IEquatable<LapInfo?>
    {
        public ulong Time { get; set; }
        public double Speed { get; set; }

        public override bool Equals(object? obj) => Equals(obj as LapInfo);

        /// <summary>
        /// Speed uses double ==, so a NaN speed makes an object unequal even to itself.
        /// </summary>
        public bool Equals(LapInfo? other) => other != null &&
                   Time == other.Time &&
                   Speed == other.Speed;

        public override int GetHashCode()
        {
            int hashCode = 790452420;
            hashCode = hashCode * -1521134295 + Time.GetHashCode();
            hashCode = hashCode * -1521134295 + Speed.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(LapInfo? left, LapInfo? right) => EqualityComparer<LapInfo>.Default.Equals(left, right);

        public static bool operator !=(LapInfo? left, LapInfo? right) => !(left == right);
    }
}
