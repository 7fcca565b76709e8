/*
 * Describes a track configuration belonging to a track id, with a name, description, length,
 * active flag and a list of lap counter values. Scalars are compared by value and the list by
 * content, and GetHashCode walks the list too, so two solutions built from separate but identical
 * lists are equal and hash alike.
 */
namespace RentaVex.Types
{
    public class TrackSolution : RIS_Type, IEquatable<TrackSolution?>
    {
        public uint Id { get; set; }
        public uint TrackId { get; set; }
        public string? Name { get; set; }
        public string? Description { get; set; }
        public float Length { get; set; }
        public bool Active { get; set; }
        public List<uint>? LapCounter { get; set; }

        public override bool Equals(object? obj) => Equals(obj as TrackSolution);

        /// <summary>
        /// The list check passes when both references match, including both null, or when both
        /// lists hold the same values in the same order; [1, 2] and [2, 1] are unequal, and a null
        /// list never equals an empty one.
        /// </summary>
        public bool Equals(TrackSolution? other) => other != null &&
                   Id == other.Id &&
                   TrackId == other.TrackId &&
                   Name == other.Name &&
                   Description == other.Description &&
                   Length == other.Length &&
                   Active == other.Active &&
                   (LapCounter == other.LapCounter || (LapCounter != null && other.LapCounter != null && LapCounter.SequenceEqual(other.LapCounter)));

        public override int GetHashCode()
        {
            int hashCode = -1123022385;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + TrackId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string?>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + Length.GetHashCode();
            hashCode = hashCode * -1521134295 + Active.GetHashCode();
            // A null list adds nothing to the hash, so null and an empty list hash the same; they
            // still compare unequal, which a shared hash code allows.
            if (LapCounter != null)
                foreach (uint lap in LapCounter)
                    hashCode = hashCode * -1521134295 + lap.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(TrackSolution? tracksolution1, TrackSolution? tracksolution2) => EqualityComparer<TrackSolution>.Default.Equals(tracksolution1, tracksolution2);

        public static bool operator !=(TrackSolution? tracksolution1, TrackSolution? tracksolution2) => !(tracksolution1 == tracksolution2);
    }
}
