namespace RentaVex.Types.ResultsTypes
{
    /// <summary>
    /// Class to represent DiffGap object
    /// </summary>
    [Serializable]
    public class DiffGap : IEquatable<DiffGap?>
    {
        /// <summary>
        /// Gets or Sets Time
        /// </summary>
        public ulong Time { get; set; }

        /// <summary>
        /// Gets or Sets Laps
        /// </summary>
        public uint Laps { get; set; }

        /// <summary> Determines if a object is equal to the current instance </summary>
        public override bool Equals(object? obj) => Equals(obj as DiffGap);

        /// <summary> Determines if another DiffGap object is equal to the current DiffGap object </summary>
        public bool Equals(DiffGap? other) => other != null &&
                   Time == other.Time &&
                   Laps == other.Laps;

        /// <summary>
        /// Mixes Time and Laps, the same two fields that Equals compares.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 298048671;
            hashCode = hashCode * -1521134295 + Time.GetHashCode();
            hashCode = hashCode * -1521134295 + Laps.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Null on both sides compares equal, and null on one side compares unequal.
        /// </summary>
        public static bool operator ==(DiffGap? left, DiffGap? right) => EqualityComparer<DiffGap>.Default.Equals(left, right);

        public static bool operator !=(DiffGap? left, DiffGap? right) => !(left == right);
    }
}
