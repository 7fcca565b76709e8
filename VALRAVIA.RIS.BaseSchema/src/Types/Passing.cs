/*
 * Data object for a single transponder detection at a timeline, with signal readings, quality,
 * state and type, a competitor id and a low-battery flag. It has field-by-field value equality.
 * The == and != operators route through object.Equals to the Equals(object) override, which
 * filters out null, the same instance and other types before the typed Equals runs. GetHashCode
 * covers exactly the compared fields.
 */
using System;
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public sealed class Passing : IEquatable<Passing>
    {
        public uint PassingId { get; set; }

        public uint EventId { get; set; }

        public uint RunId { get; set; }

        public PassingQuality PassingQuality { get; set; }

        public PassingState PassingState { get; set; }

        public PassingType PassingType { get; set; }

        public long TimeOfDay { get; set; }

        public uint TimelineId { get; set; }

        public uint TransponderNumber { get; set; }

        public uint Hits { get; set; }

        public uint Strength { get; set; }

        public uint Noise { get; set; }
        
        public uint CompetitorId { get; set; }

        public bool HasLowBattery { get; set; }

        public static bool operator ==(Passing left, Passing right)
        {
            // Two null operands are equal and a single null operand is not; otherwise this ends in
            // the typed Equals below.
            return Equals(left, right);
        }

        public static bool operator !=(Passing left, Passing right)
        {
            return !Equals(left, right);
        }

        public bool Equals(Passing other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // All fourteen properties must match, in the same order in which GetHashCode mixes
            // them.
            return PassingId == other.PassingId 
                   && EventId == other.EventId 
                   && RunId == other.RunId 
                   && PassingQuality == other.PassingQuality 
                   && PassingState == other.PassingState 
                   && PassingType == other.PassingType 
                   && TimeOfDay == other.TimeOfDay 
                   && TimelineId == other.TimelineId 
                   && TransponderNumber == other.TransponderNumber 
                   && Hits == other.Hits 
                   && Strength == other.Strength 
                   && Noise == other.Noise 
                   && CompetitorId == other.CompetitorId 
                   && HasLowBattery == other.HasLowBattery;
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, null))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // The class is sealed, so this only turns away objects of other types before the cast.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((Passing) obj);
        }

        public override int GetHashCode()
        {
            // Overflow from the repeated multiplications wraps silently instead of throwing.
            unchecked
            {
                // Unlike Lap, the running hash is multiplied by 397 before each field is XORed in.
                // Example: PassingId 1 and EventId 2 give 1 * 397 ^ 2 = 399 after the second step.
                var hashCode = (int) PassingId;
                hashCode = (hashCode * 397) ^ (int) EventId;
                hashCode = (hashCode * 397) ^ (int) RunId;
                hashCode = (hashCode * 397) ^ (int) PassingQuality;
                hashCode = (hashCode * 397) ^ (int) PassingState;
                hashCode = (hashCode * 397) ^ (int) PassingType;
                // TimeOfDay is a long, so it goes through long.GetHashCode instead of a cast.
                hashCode = (hashCode * 397) ^ TimeOfDay.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) TimelineId;
                hashCode = (hashCode * 397) ^ (int) TransponderNumber;
                hashCode = (hashCode * 397) ^ (int) Hits;
                hashCode = (hashCode * 397) ^ (int) Strength;
                hashCode = (hashCode * 397) ^ (int) Noise;
                hashCode = (hashCode * 397) ^ (int) CompetitorId;
                hashCode = (hashCode * 397) ^ HasLowBattery.GetHashCode();

                return hashCode;
            }
        }
    }
}
