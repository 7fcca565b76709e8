/*
 * Holds one passing record for a run, naming the car that passed and the car passed, and gives it
 * value equality over all ten properties. The operators defer to EqualityComparer, which settles
 * null operands before Equals is reached.
 */
using System;
using System.Collections.Generic;

namespace RentaVex.Types
{
    public class RacePass : RIS_Type, IEquatable<RacePass>
    {
        public uint Id { get; set; }
        public uint RunId { get; set; }
        public uint LineCrossingId { get; set; }
        public string CarNo { get; set; }
        public string CarNoPassed { get; set; }
        public uint LoopId { get; set; }
        public uint Lap { get; set; }
        public bool ForPosition { get; set; }
        public uint Position { get; set; }
        public bool Deleted { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as RacePass);
        }

        public bool Equals(RacePass other)
        {
            // Deleted takes part in equality, so a record and a copy flagged as deleted compare
            // unequal.
            return other != null &&
                   Id == other.Id &&
                   RunId == other.RunId &&
                   LineCrossingId == other.LineCrossingId &&
                   CarNo == other.CarNo &&
                   CarNoPassed == other.CarNoPassed &&
                   LoopId == other.LoopId &&
                   Lap == other.Lap &&
                   ForPosition == other.ForPosition &&
                   Deleted == other.Deleted &&
                   Position == other.Position;
        }

        /// <summary>
        /// Covers the same ten properties as Equals. CarNo and CarNoPassed go through
        /// EqualityComparer&lt;string&gt;, so a null string hashes to 0 instead of throwing.
        /// </summary>
        public override int GetHashCode()
        {
            int hashCode = 1187452370;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            hashCode = hashCode * -1521134295 + LineCrossingId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNoPassed);
            hashCode = hashCode * -1521134295 + LoopId.GetHashCode();
            hashCode = hashCode * -1521134295 + Lap.GetHashCode();
            hashCode = hashCode * -1521134295 + ForPosition.GetHashCode();
            hashCode = hashCode * -1521134295 + Deleted.GetHashCode();
            hashCode = hashCode * -1521134295 + Position.GetHashCode();
            return hashCode;
        }

        /// <summary>
        /// Two null operands give true and one null operand gives false without calling Equals;
        /// otherwise Equals(RacePass) decides.
        /// </summary>
        public static bool operator ==(RacePass left, RacePass right)
        {
            return EqualityComparer<RacePass>.Default.Equals(left, right);
        }

        public static bool operator !=(RacePass left, RacePass right)
        {
            return !(left == right);
        }
    }
}
