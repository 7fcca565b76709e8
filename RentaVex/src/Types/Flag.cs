/*
 * Represents a flag period within a run. It holds start and end times, a flag state and a track
 * state (both of type FlagState), a run id, tick-count forms of the two times and a deleted
 * marker. Equality uses the tick properties instead of the DateTimeOffset ones. The hash folds
 * exactly the fields Equals compares, so equal flags hash alike even when their DateTimeOffset
 * values differ.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;
using RentaVex.EnumTypes;

namespace RentaVex.Types
{
    public class Flag : RIS_Type, IEquatable<Flag>
    {
        public string Id { get; set; }
        public DateTimeOffset FlagStartTime { get; set; }
        public DateTimeOffset FlagEndTime { get; set; }
        public FlagState FlagState { get; set; }
        public FlagState TrackState { get; set; }
        public uint RunId { get; set; }
        /// <summary>
        /// Nothing in this class derives these from FlagStartTime or FlagEndTime; Equals and
        /// GetHashCode read only these tick values.
        /// </summary>
        public long FlagStartTimeTicks { get; set; }
        public long FlagEndTimeTicks { get; set; }
        public bool Deleted { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Flag);
        }

        public bool Equals(Flag other)
        {
            // Two flags whose DateTimeOffset times differ but whose tick counts match are equal.
            // Deleted is compared, so a flag marked deleted does not equal an otherwise identical
            // one that is not.
            return other != null && Id == other.Id && FlagStartTimeTicks == other.FlagStartTimeTicks && FlagEndTimeTicks == other.FlagEndTimeTicks && FlagState == other.FlagState && TrackState == other.TrackState && RunId == other.RunId && Deleted == other.Deleted;
        }

        public override int GetHashCode()
        {
            // Each field that Equals compares is folded in with the same multiplier as the other
            // types.
            int hashCode = 1988303281;
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + FlagStartTimeTicks.GetHashCode();
            hashCode = hashCode * -1521134295 + FlagEndTimeTicks.GetHashCode();
            hashCode = hashCode * -1521134295 + FlagState.GetHashCode();
            hashCode = hashCode * -1521134295 + TrackState.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            hashCode = hashCode * -1521134295 + Deleted.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Flag flag1, Flag flag2)
        {
            return EqualityComparer<Flag>.Default.Equals(flag1, flag2);
        }

        public static bool operator !=(Flag flag1, Flag flag2)
        {
            return !(flag1 == flag2);
        }
    }
}
