/*
 * Holds one pit stop record for a car within a run and gives it value equality. Equals compares
 * every property, and GetHashCode folds the same eight properties into one int. The == and !=
 * operators route through EqualityComparer, so null operands are dealt with before any property is
 * read.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Types
{
    public class PitStop : RIS_Type, IEquatable<PitStop>
    {
        public uint Id { get; set; }
        public uint RunId { get; set; }
        public string CarNo { get; set; }
        public long PitStopTime { get; set; }
        public long PitLaneTime { get; set; }
        public uint Lap { get; set; }
        public bool PitPerformanceEligible { get; set; }
        public bool PitPerformancePenalty { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as PitStop);
        }

        /// <summary>
        /// The other != null test goes through the overloaded operator, which reaches
        /// EqualityComparer. That comparer answers a null operand itself and never calls back into
        /// this method, so there is no recursion.
        /// </summary>
        public bool Equals(PitStop other)
        {
            return other != null &&
                   Id == other.Id &&
                   RunId == other.RunId &&
                   CarNo == other.CarNo &&
                   PitStopTime == other.PitStopTime &&
                   PitLaneTime == other.PitLaneTime &&
                   PitPerformanceEligible == other.PitPerformanceEligible &&
                   PitPerformancePenalty == other.PitPerformancePenalty &&
                   Lap == other.Lap;
        }

        /// <summary>
        /// Any property added to Equals must also be added here, or equal stops could hash
        /// differently.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 105404219;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + PitStopTime.GetHashCode();
            hashCode = hashCode * -1521134295 + PitLaneTime.GetHashCode();
            hashCode = hashCode * -1521134295 + PitPerformanceEligible.GetHashCode();
            hashCode = hashCode * -1521134295 + PitPerformancePenalty.GetHashCode();
            hashCode = hashCode * -1521134295 + Lap.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(PitStop left, PitStop right)
        {
            return EqualityComparer<PitStop>.Default.Equals(left, right);
        }

        public static bool operator !=(PitStop left, PitStop right)
        {
            return !(left == right);
        }
    }
}
