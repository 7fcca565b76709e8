using RentaVex.EnumTypes;

namespace RentaVex.Types.ResultsTypes
{
    /// <summary>
    /// Class to represent OvalDHQualifyingLap object
    /// </summary>
    [Serializable]
    public class OvalDHQualifyingLap : IEquatable<OvalDHQualifyingLap?>
    {
        /// <summary>
        /// Gets or Sets Rank
        /// </summary>
        public uint Rank { get; set; }

        /// <summary>
        /// Gets or Sets Diff
        /// </summary>
        public ulong Diff { get; set; }

        /// <summary>
        /// Gets or Sets Gap
        /// </summary>
        public ulong Gap { get; set; }

        /// <summary>
        /// The qualifying status given to indicate if a competitor advanced to next round or not
        /// </summary>
        public OvalQualifyingStatusType Status { get; set; }

        /// <summary> Determines if a object is equal to the current instance </summary>
        public override bool Equals(object? obj) => Equals(obj as OvalDHQualifyingLap);

        /// <summary> Determines if another OvalDHQualifyingLap object is equal to the current OvalDHQualifyingLap object </summary>
        public bool Equals(OvalDHQualifyingLap? other) => other != null &&
                   Diff == other.Diff &&
                   Gap == other.Gap &&
                   Rank == other.Rank &&
                   Status == other.Status;

        /// <summary>
        /// Mixes the same four fields as Equals, and in the same order, Diff first.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1117608703;
            hashCode = hashCode * -1521134295 + Diff.GetHashCode();
            hashCode = hashCode * -1521134295 + Gap.GetHashCode();
            hashCode = hashCode * -1521134295 + Rank.GetHashCode();
            hashCode = hashCode * -1521134295 + Status.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Null on both sides compares equal, and null on one side compares unequal.
        /// </summary>
        public static bool operator ==(OvalDHQualifyingLap? left, OvalDHQualifyingLap? right) => EqualityComparer<OvalDHQualifyingLap>.Default.Equals(left, right);

        public static bool operator !=(OvalDHQualifyingLap? left, OvalDHQualifyingLap? right) => !(left == right);
    }
}
