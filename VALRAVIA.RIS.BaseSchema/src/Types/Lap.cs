/*
 * Data object for one recorded lap of a competitor in a run, with timing, transponder signal
 * readings and flag states, and with value equality over every property. The == and != operators
 * go through the static object.Equals, which handles nulls and then calls the Equals(object)
 * override. That override checks the runtime type before the typed Equals compares each field.
 * GetHashCode mixes the same fields, so equal laps hash equal and laps work as dictionary or set
 * keys.
 */
using System;
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public sealed class Lap : IEquatable<Lap>
    {
        public uint LapId { get; set; }

        public uint EventId { get; set; }

        public uint RunId { get; set; }

        public uint CompetitorId { get; set; }

        public uint DriverId { get; set; }

        public LapState LapState { get; set; }

        public ulong ElapsedTime { get; set; }

        public ulong TimeOfDay { get; set; }

        public ulong TimeOfDayPhotocell { get; set; }

        public uint LapNumberLeader { get; set; }

        public uint LapNumber { get; set; }

        public ulong LapTime { get; set; }

        public bool IsManualLap { get; set; }

        public double AverageSpeed { get; set; }

        public LengthUnit LengthUnit { get; set; }

        public uint TimelineId { get; set; }

        public uint TransponderNumber { get; set; }

        public uint Hits { get; set; }

        public uint Strength { get; set; }

        public uint Noise { get; set; }

        public FlagState FlagState { get; set; }

        public FlagStateSpecial FlagStateSpecial { get; set; }

        public static bool operator ==(Lap left, Lap right)
        {
            // object.Equals returns true for two nulls and false for one null; otherwise it calls
            // left.Equals(right).
            return Equals(left, right);
        }

        public static bool operator !=(Lap left, Lap right)
        {
            return !Equals(left, right);
        }

        public bool Equals(Lap other)
        {
            // A null argument is never equal, and the same instance is equal without comparing any
            // field.
            if (ReferenceEquals(other, null))
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Every property takes part; AverageSpeed uses double.Equals rather than ==, so two
            // NaN speeds count as equal, matching their hash codes.
            return LapId == other.LapId 
                   && EventId == other.EventId 
                   && RunId == other.RunId 
                   && CompetitorId == other.CompetitorId 
                   && DriverId == other.DriverId 
                   && LapState == other.LapState 
                   && ElapsedTime == other.ElapsedTime 
                   && TimeOfDay == other.TimeOfDay   
                   && TimeOfDayPhotocell == other.TimeOfDayPhotocell   
                   && LapNumberLeader == other.LapNumberLeader 
                   && LapNumber == other.LapNumber 
                   && LapTime == other.LapTime 
                   && IsManualLap == other.IsManualLap 
                   && AverageSpeed.Equals(other.AverageSpeed) 
                   && LengthUnit == other.LengthUnit 
                   && TimelineId == other.TimelineId 
                   && TransponderNumber == other.TransponderNumber 
                   && Hits == other.Hits 
                   && Strength == other.Strength 
                   && Noise == other.Noise 
                   && FlagState == other.FlagState 
                   && FlagStateSpecial == other.FlagStateSpecial;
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

            return Equals((Lap) obj);
        }

        public override int GetHashCode()
        {
            // unchecked lets the multiplications wrap on overflow instead of throwing in a checked
            // build, and uint values above int.MaxValue wrap to negatives when cast.
            unchecked
            {
                // Each step XORs in a field and then multiplies by 397; LapId is multiplied before
                // the cast. Example: LapId 1 gives 397, then EventId 2 gives (397 ^ 2) * 397 = 399
                // * 397 = 158403.
                var hashCode = (int) (LapId * 397);
                hashCode = (hashCode ^ (int)EventId) * 397;
                hashCode = (hashCode ^ (int)RunId) * 397;
                hashCode = (hashCode ^ (int)CompetitorId) * 397;
                hashCode = (hashCode ^ (int)DriverId) * 397;
                hashCode = (hashCode ^ (int)LapState) * 397;
                // The 64-bit fields use their own GetHashCode, which folds both 32-bit halves into
                // an int instead of dropping the upper half.
                hashCode = (hashCode ^ ElapsedTime.GetHashCode()) * 397;
                hashCode = (hashCode ^ TimeOfDay.GetHashCode()) * 397;
                hashCode = (hashCode ^ TimeOfDayPhotocell.GetHashCode()) * 397;
                hashCode = (hashCode ^ (int)LapNumberLeader) * 397;
                hashCode = (hashCode ^ (int)LapNumber) * 397;
                hashCode = (hashCode ^ LapTime.GetHashCode()) * 397;
                hashCode = (hashCode ^ IsManualLap.GetHashCode()) * 397;
                hashCode = (hashCode ^ AverageSpeed.GetHashCode()) * 397;
                hashCode = (hashCode ^ (int)LengthUnit) * 397;
                hashCode = (hashCode ^ (int)TimelineId) * 397;
                hashCode = (hashCode ^ (int)TransponderNumber) * 397;
                hashCode = (hashCode ^ (int)Hits) * 397;
                hashCode = (hashCode ^ (int)Strength) * 397;
                hashCode = (hashCode ^ (int)Noise) * 397;
                hashCode = (hashCode ^ (int)FlagState) * 397;
                // The last field is XORed in without a trailing multiply.
                hashCode = (hashCode ^ (int)FlagStateSpecial);
                return hashCode;
            }
        }
    }
}
