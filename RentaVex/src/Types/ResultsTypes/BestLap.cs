namespace RentaVex.Types.ResultsTypes
{
    /// <summary>
    /// Class to represent BestLap object
    /// </summary>
    [Serializable]
    public class BestLap : IEquatable<BestLap?>
    {
        /// <summary>
        /// Gets or Sets Time
        /// </summary>
        public ulong Time { get; set; }

        /// <summary>
        /// Gets or Sets Speed
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// Gets or Sets Number
        /// </summary>
        public uint Number { get; set; }

        /// <summary>
        /// Gets or Sets RunId
        /// </summary>
        public uint RunId { get; set; }

        /// <summary> Determines if a object is equal to the current instance </summary>
        public override bool Equals(object? obj) => Equals(obj as BestLap);

        /// <summary> Determines if another BestLap object is equal to the current BestLap object </summary>
        public bool Equals(BestLap? other) => other != null &&
                   Time == other.Time &&
                   Speed == other.Speed &&
                   Number == other.Number &&
                   RunId == other.RunId;

        /// <summary>
        /// Mixes the same four fields that Equals compares; Speed is a double, so it must match
        /// exactly to count as equal.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -69601854;
            hashCode = hashCode * -1521134295 + Time.GetHashCode();
            hashCode = hashCode * -1521134295 + Speed.GetHashCode();
            hashCode = hashCode * -1521134295 + Number.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Null on both sides compares equal, and null on one side compares unequal.
        /// </summary>
        public static bool operator ==(BestLap? left, BestLap? right) => EqualityComparer<BestLap>.Default.Equals(left, right);

        public static bool operator !=(BestLap? left, BestLap? right) => !(left == right);
    }
}
