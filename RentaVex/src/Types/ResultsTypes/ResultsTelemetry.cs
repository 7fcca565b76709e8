/*
 * Carries per-result telemetry, the overtakes remaining and the tire compound, with value equality
 * over just those two properties. Equals and GetHashCode list the same properties, so any property
 * added later must go into both to keep equal objects hashing alike.
 */
using RentaVex.EnumTypes;

namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class ResultsTelemetry : IEquatable<ResultsTelemetry?>
    {
        /// <summary>
        /// Gets or Sets OvertakeRemaining
        /// </summary>
        public uint OvertakeRemaining { get; set; }

        /// <summary>
        /// Gets or sets the tire type
        /// </summary>
        public TireType TireType { get; set; }

        public override bool Equals(object? obj) => Equals(obj as ResultsTelemetry);

        public bool Equals(ResultsTelemetry? other) => other != null &&
                   OvertakeRemaining == other.OvertakeRemaining &&
                   TireType == other.TireType;

        public override int GetHashCode()
        {
            int hashCode = 1158640163;
            hashCode = hashCode * -1521134295 + OvertakeRemaining.GetHashCode();
            hashCode = hashCode * -1521134295 + TireType.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Delegates to EqualityComparer.Default, which handles null on either side before calling
        /// Equals(ResultsTelemetry).
        /// </summary>
        public static bool operator ==(ResultsTelemetry? left, ResultsTelemetry? right) => EqualityComparer<ResultsTelemetry>.Default.Equals(left, right);

        public static bool operator !=(ResultsTelemetry? left, ResultsTelemetry? right) => !(left == right);
    }
}
