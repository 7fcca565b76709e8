using RentaVex.EnumTypes;

namespace RentaVex.Types.ResultsTypes
{
    /// <summary>
    /// Class to represent OvalQualifying object
    /// </summary>
    [Serializable]
    public class OvalQualifying : IEquatable<OvalQualifying?>
    {
        /// <summary>
        /// Gets or Sets Times
        /// </summary>
        public Dictionary<int, ulong>? Times { get; set; }

        /// <summary>
        /// Gets or Sets TotalTime
        /// </summary>
        public ulong TotalTime { get; set; }

        /// <summary>
        /// Gets or Sets Speed
        /// </summary>
        public double Speed { get; set; }

        /// <summary>
        /// The qualifying status given to indicate if a competitor advanced to next round or not
        /// </summary>
        public OvalQualifyingStatusType Status { get; set; }

        /// <summary>
        /// Gets or Sets Speeds
        /// </summary>
        public Dictionary<int, double>? Speeds { get; set; }

        /// <summary>
        /// Gets or Sets OvalDHQualifying
        /// </summary>
        public Dictionary<int, OvalDHQualifyingLap>? OvalDHQualifying { get; set; }

        /// <summary> Determines if a object is equal to the current instance </summary>
        public override bool Equals(object? obj) => Equals(obj as OvalQualifying);

        /// <summary> Determines if another OvalQualifying object is equal to the current OvalQualifying object </summary>
        public bool Equals(OvalQualifying? other) => other != null &&
                   EqualityComparer<Dictionary<int, ulong>?>.Default.Equals(Times, other.Times) &&
                   EqualityComparer<Dictionary<int, double>?>.Default.Equals(Speeds, other.Speeds) &&
                   TotalTime == other.TotalTime &&
                   Speed == other.Speed &&
                   Status == other.Status &&
                   EqualityComparer<Dictionary<int, OvalDHQualifyingLap>?>.Default.Equals(OvalDHQualifying, other.OvalDHQualifying);

        /// <summary> Gets the hash code of a OvalQualifying object </summary>
        public override int GetHashCode()
        {
            // Each dictionary is hashed through the default comparer, and a null dictionary adds
            // zero.
            int hashCode = 564371832;
            hashCode = hashCode * -1521134295 + EqualityComparer<Dictionary<int, ulong>?>.Default.GetHashCode(Times);
            hashCode = hashCode * -1521134295 + EqualityComparer<Dictionary<int, double>?>.Default.GetHashCode(Speeds);
            // Keep this field list the same as the one compared in Equals when adding fields.
            hashCode = hashCode * -1521134295 + TotalTime.GetHashCode();
            hashCode = hashCode * -1521134295 + Speed.GetHashCode();
            hashCode = hashCode * -1521134295 + Status.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<Dictionary<int, OvalDHQualifyingLap>?>.Default.GetHashCode(OvalDHQualifying);
            return hashCode;
        }

        public static bool operator ==(OvalQualifying? left, OvalQualifying? right) => EqualityComparer<OvalQualifying>.Default.Equals(left, right);

        public static bool operator !=(OvalQualifying? left, OvalQualifying? right) => !(left == right);
    }
}
