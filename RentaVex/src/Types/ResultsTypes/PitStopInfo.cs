/*
 * Counts pit stops with three unsigned fields: a total, PitLastLap and the laps since the last
 * stop. Nothing here derives one field from another or checks that they agree.
 */
namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class PitStopInfo : IEquatable<PitStopInfo?>
    {
        public uint Total { get; set; }
        public uint PitLastLap { get; set; }
        public uint LapsSincePit { get; set; }

        public override bool Equals(object? obj) => Equals(obj as PitStopInfo);

        public bool Equals(PitStopInfo? other) => other != null &&
                   Total == other.Total &&
                   PitLastLap == other.PitLastLap &&
                   LapsSincePit == other.LapsSincePit;

        /// <summary>
        /// Mixes the fields in Equals order, seed times -1521134295 plus each field's hash, so
        /// swapping two values generally changes the hash.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1874922912;
            hashCode = hashCode * -1521134295 + Total.GetHashCode();
            hashCode = hashCode * -1521134295 + PitLastLap.GetHashCode();
            hashCode = hashCode * -1521134295 + LapsSincePit.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(PitStopInfo? left, PitStopInfo? right) => EqualityComparer<PitStopInfo>.Default.Equals(left, right);

        public static bool operator !=(PitStopInfo? left, PitStopInfo? right) => !(left == right);
    }
}
