/*
 * Carries one timestamp as a raw tick count, compares and hashes by that value alone, and can
 * convert it to a date.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    public class HeartBeat : RIS_Type, IEquatable<HeartBeat>
    {
        public long TimeOfDay { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as HeartBeat);
        }

        public bool Equals(HeartBeat other)
        {
            return other != null && TimeOfDay == other.TimeOfDay;
        }

        public override int GetHashCode()
        {
            // With a single field, the hash is a fixed seed plus the tick value's hash.
            return -666671115 + TimeOfDay.GetHashCode();
        }

        public DateTimeOffset TimeOfDayAsDateTime()
        {
            // The epoch is midnight, 1 January 1970, local time, not UTC, and TimeOfDay is added
            // as 100-nanosecond ticks. A value of 10,000,000 gives one second past that local
            // midnight, and the result takes the local offset when converted to DateTimeOffset.
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
            return start.AddTicks(TimeOfDay);
        }

        public static bool operator ==(HeartBeat left, HeartBeat right)
        {
            return EqualityComparer<HeartBeat>.Default.Equals(left, right);
        }

        public static bool operator !=(HeartBeat left, HeartBeat right)
        {
            return !(left == right);
        }
    }
}
