/*
 * Holds one Indy 500 qualifying attempt: an attempt counter, a bubble flag, an id, the session
 * period and an optional OvalQualifying run, with value equality over all five. Equals and
 * GetHashCode read the same five fields, so equal attempts hash alike and can serve as dictionary
 * keys or set members.
 */
using RentaVex.EnumTypes;

namespace RentaVex.Types.ResultsTypes
{
    [Serializable]
    public class Indy500Qualifying : IEquatable<Indy500Qualifying?>
    {
        public uint Attempt { get; set; }
        public bool OnBubble { get; set; }
        public uint QualId { get; set; }
        public Indy500QualifyingPeriod Period { get; set; }
        public OvalQualifying? QualifyingRun { get; set; }

        public override bool Equals(object? obj) => Equals(obj as Indy500Qualifying);

        /// <summary>
        /// QualifyingRun is compared through OvalQualifying.Equals, which matches its dictionaries
        /// by reference, so two attempts built with separate but identical dictionaries are
        /// unequal; two null runs are equal.
        /// </summary>
        public bool Equals(Indy500Qualifying? other) => other != null &&
                   Attempt == other.Attempt &&
                   OnBubble == other.OnBubble &&
                   QualId == other.QualId &&
                   EqualityComparer<OvalQualifying?>.Default.Equals(QualifyingRun, other.QualifyingRun) &&
                   Period == other.Period;

        public override int GetHashCode()
        {
            int hashCode = -719919645;
            hashCode = hashCode * -1521134295 + Attempt.GetHashCode();
            hashCode = hashCode * -1521134295 + OnBubble.GetHashCode();
            hashCode = hashCode * -1521134295 + QualId.GetHashCode();
            hashCode = hashCode * -1521134295 + Period.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<OvalQualifying?>.Default.GetHashCode(QualifyingRun);
            return hashCode;
        }

        /// <summary>
        /// EqualityComparer.Default treats two nulls as equal and a single null as unequal, so
        /// neither side is dereferenced when null.
        /// </summary>
        public static bool operator ==(Indy500Qualifying? left, Indy500Qualifying? right) => EqualityComparer<Indy500Qualifying>.Default.Equals(left, right);

        public static bool operator !=(Indy500Qualifying? left, Indy500Qualifying? right) => !(left == right);
    }
}
