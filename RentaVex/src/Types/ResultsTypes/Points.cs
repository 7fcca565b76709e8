namespace RentaVex.Types.ResultsTypes
{
    /// <summary>
    /// Representation of accumulated points
    /// </summary>
    [Serializable]
    public class Points : IEquatable<Points?>
    {
        /// <summary>
        /// Gets or Sets Driver
        /// </summary>
        public uint Driver { get; set; }

        /// <summary>
        /// Gets or Sets Entrant
        /// </summary>
        public uint Entrant { get; set; }

        /// <summary>
        /// Gets or Sets Engine
        /// </summary>
        public uint Engine { get; set; }

        /// <summary>
        /// Takes part in both Equals and the hash like the other point categories, so a change here
        /// alone counts as a change.
        /// </summary>
        public uint PitStopPerformance { get; set; }

        /// <summary> Determines if another Points object is equal to the current Points object </summary>
        public override bool Equals(object? obj) => Equals(obj as Points);

        /// <summary> Determines if another Points object is equal to the current Points object </summary>
        /// <param name="other"> The other Points object to compare to </param>
        public bool Equals(Points? other) => other != null &&
                   Driver == other.Driver &&
                   Entrant == other.Entrant &&
                   Engine == other.Engine &&
                   PitStopPerformance == other.PitStopPerformance;

        /// <inheritdoc/>
        public override int GetHashCode()
        {
            // Mixes the same four fields that Equals compares; keep the two in step when a
            // category is added.
            int hashCode = -611371401;
            hashCode = hashCode * -1521134295 + Driver.GetHashCode();
            hashCode = hashCode * -1521134295 + Entrant.GetHashCode();
            hashCode = hashCode * -1521134295 + Engine.GetHashCode();
            hashCode = hashCode * -1521134295 + PitStopPerformance.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Null on both sides compares equal, and null on one side compares unequal.
        /// </summary>
        public static bool operator ==(Points? left, Points? right) => EqualityComparer<Points>.Default.Equals(left, right);

        public static bool operator !=(Points? left, Points? right) => !(left == right);
    }
}
