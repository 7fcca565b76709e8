/*
 * Holds one lap of a car in a run. It carries ids, elapsed time, an entry tick count, lap time and
 * speed, lap, leader-lap and stint counters, pit, tow and manual markers, flag and track states, a
 * lap state, a car number, telemetry, and diff and gap values. Equality covers twenty properties,
 * including the nested telemetry, diff and gap objects through their own Equals, and leaves out
 * only TireType. GetHashCode folds the same twenty properties in a slightly different order from
 * Equals. That order does not affect consistency, because equal laps hold equal values in every
 * folded field. EntryTimeAsDateTime turns EntryTime into a date using a local 1970 epoch.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;
using RentaVex.EnumTypes;
using RentaVex.Types.ResultsTypes;

namespace RentaVex.Types
{
    public class Lap : RIS_Type, IEquatable<Lap>
    {
        public uint Id { get; set; }
        public uint RunId { get; set; }
        public uint ResultId { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        /// <summary>
        /// EntryTimeAsDateTime reads this as 100-nanosecond ticks from local midnight, 1 January
        /// 1970.
        /// </summary>
        public long EntryTime { get; set; }
        public ulong LapTime { get; set; }
        public double LapSpeed { get; set; }
        public uint LapCount { get; set; }
        public uint LeaderLap { get; set; }
        public bool Pit { get; set; }
        public FlagState FlagState { get; set; }
        public FlagState TrackState { get; set; }
        public bool Manual { get; set; }
        public bool TowLap { get; set; }
        public LapState LapState { get; set; }
        /// <summary>
        /// Excluded from both Equals and GetHashCode, so two laps that differ only here are equal.
        /// </summary>
        [Obsolete("TireType is now included in Telemetry.")]
        public TireType TireType { get; set; }
        public string CarNo { get; set; }
        public ResultsTelemetry Telemetry { get; set; }
        public DiffGap Diff { get; set; }
        public DiffGap Gap { get; set; }
        public uint StintLap { get; set; }

        public DateTimeOffset EntryTimeAsDateTime()
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
            // AddTicks throws ArgumentOutOfRangeException when the sum leaves the DateTime range,
            // for example a negative EntryTime that reaches before year 1.
            return start.AddTicks(EntryTime);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as Lap);
        }

        public bool Equals(Lap other)
        {
            // Telemetry, Diff and Gap go through EqualityComparer<T>.Default: two nulls match,
            // null against a value does not, and two values use their own Equals. LapSpeed is a
            // double and is compared exactly.
            return other != null && Id == other.Id && RunId == other.RunId && ResultId == other.ResultId && ElapsedTime.Equals(other.ElapsedTime) && EntryTime == other.EntryTime && LapTime == other.LapTime && LapSpeed == other.LapSpeed && LapCount == other.LapCount && LeaderLap == other.LeaderLap && Pit == other.Pit && FlagState == other.FlagState && TrackState == other.TrackState && TowLap == other.TowLap && Manual == other.Manual && EqualityComparer<ResultsTelemetry>.Default.Equals(Telemetry, other.Telemetry) && LapState == other.LapState && CarNo == other.CarNo && EqualityComparer<DiffGap>.Default.Equals(Diff, other.Diff) && EqualityComparer<DiffGap>.Default.Equals(Gap, other.Gap) && StintLap == other.StintLap;
        }

        public override int GetHashCode()
        {
            int hashCode = -1612060264;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            hashCode = hashCode * -1521134295 + ResultId.GetHashCode();
            hashCode = hashCode * -1521134295 + ElapsedTime.GetHashCode();
            hashCode = hashCode * -1521134295 + EntryTime.GetHashCode();
            hashCode = hashCode * -1521134295 + LapTime.GetHashCode();
            hashCode = hashCode * -1521134295 + LapSpeed.GetHashCode();
            hashCode = hashCode * -1521134295 + LapCount.GetHashCode();
            hashCode = hashCode * -1521134295 + LeaderLap.GetHashCode();
            hashCode = hashCode * -1521134295 + Pit.GetHashCode();
            hashCode = hashCode * -1521134295 + FlagState.GetHashCode();
            hashCode = hashCode * -1521134295 + TrackState.GetHashCode();
            hashCode = hashCode * -1521134295 + TowLap.GetHashCode();
            // A null Telemetry, Diff or Gap hashes to 0, in step with the null handling in Equals.
            hashCode = hashCode * -1521134295 + EqualityComparer<ResultsTelemetry>.Default.GetHashCode(Telemetry);
            hashCode = hashCode * -1521134295 + Manual.GetHashCode();
            hashCode = hashCode * -1521134295 + LapState.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + StintLap.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<DiffGap>.Default.GetHashCode(Diff);
            hashCode = hashCode * -1521134295 + EqualityComparer<DiffGap>.Default.GetHashCode(Gap);
            return hashCode;
        }

        public static bool operator ==(Lap lap1, Lap lap2)
        {
            return EqualityComparer<Lap>.Default.Equals(lap1, lap2);
        }

        public static bool operator !=(Lap lap1, Lap lap2)
        {
            return !(lap1 == lap2);
        }
    }
}
