/*
 * Stores a total and a passed count as a value-equal pair; Passed is not checked against Total, so
 * any two unsigned values are accepted.
 */
namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class RacePasses : IEquatable<RacePasses?>
    {
        public uint Total { get; set; }
        public uint Passed { get; set; }

        public override bool Equals(object? obj) => Equals(obj as RacePasses);

        public bool Equals(RacePasses? other) => other != null &&
                   Total == other.Total &&
                   Passed == other.Passed;

        /// <summary>
        /// Hashes the same fields that Equals compares, so equal instances always share a hash
        /// code.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = -1814499618;
            hashCode = hashCode * -1521134295 + Total.GetHashCode();
            hashCode = hashCode * -1521134295 + Passed.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(RacePasses? left, RacePasses? right) => EqualityComparer<RacePasses>.Default.Equals(left, right);

        public static bool operator !=(RacePasses? left, RacePasses? right) => !(left == right);
    }
}
