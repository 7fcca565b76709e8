/*
 * Records one crossing of a timing loop by a car. It holds run, result and loop ids, a car number,
 * a crossing tick count, elapsed time, crossing type, track state, a pit flag, telemetry, live gap
 * and diff, and lap and leader-lap counts. Value equality spans fifteen properties and skips two,
 * TireType and Resend, so a crossing marked as a resend equals the same crossing without the mark.
 * GetHashCode folds the same fifteen properties, keeping the hash in step with Equals.
 * LineCrossingAsDateTime converts the tick count into a date from a local 1970 epoch.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;
using RentaVex.EnumTypes;
using RentaVex.Types.ResultsTypes;

namespace RentaVex.Types
{
    public class LineCrossing : RIS_Type, IEquatable<LineCrossing>
    {
        public uint Id { get; set; }
        public uint RunId { get; set; }
        public string CarNo { get; set; }
        public uint ResultId { get; set; }
        public uint LoopId { get; set; }
        /// <summary>
        /// LineCrossingAsDateTime reads this as 100-nanosecond ticks from local midnight, 1 January
        /// 1970; 864,000,000,000 ticks is one day, giving local midnight on 2 January 1970.
        /// </summary>
        public long LineCrossingTimeTicks { get; set; }
        public TimeSpan ElapsedTime { get; set; }
        public LineCrossingType LineCrossingType { get; set; }
        public FlagState TrackState { get; set; }
        public bool IsInPit { get; set; }
        [Obsolete("TireType is now included in Telemetry.")]
        public TireType TireType { get; set; }
        /// <summary>
        /// Not part of Equals or GetHashCode, so setting it never changes whether two crossings
        /// compare equal.
        /// </summary>
        public bool Resend { get; set; }
        public ResultsTelemetry Telemetry { get; set; }
        public LiveGap LiveGap { get; set; }
        public uint LapCount { get; set; }
        public uint LeaderLap { get; set; }
        public LiveDiff LiveDiff { get; set; }

        public DateTimeOffset LineCrossingAsDateTime()
        {
            var start = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local);
            // The DateTime has Local kind, so the implicit conversion to DateTimeOffset attaches
            // the machine's local offset for that date.
            return start.AddTicks(LineCrossingTimeTicks);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as LineCrossing);
        }

        public bool Equals(LineCrossing other)
        {
            // Telemetry, LiveGap and LiveDiff compare through EqualityComparer<T>.Default, so
            // nulls are settled before their own Equals is called. RunId is checked last but
            // counts toward equality like the rest.
            return other != null && Id == other.Id && CarNo == other.CarNo && ResultId == other.ResultId && LoopId == other.LoopId && LineCrossingTimeTicks == other.LineCrossingTimeTicks && ElapsedTime.Equals(other.ElapsedTime) && LineCrossingType == other.LineCrossingType && TrackState == other.TrackState && IsInPit == other.IsInPit && EqualityComparer<ResultsTelemetry>.Default.Equals(Telemetry, other.Telemetry) && EqualityComparer<LiveGap>.Default.Equals(LiveGap, other.LiveGap) && EqualityComparer<LiveDiff>.Default.Equals(LiveDiff, other.LiveDiff) && LapCount == other.LapCount && LeaderLap == other.LeaderLap && RunId == other.RunId;
        }

        public override int GetHashCode()
        {
            int hashCode = 160577923;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + ResultId.GetHashCode();
            hashCode = hashCode * -1521134295 + LoopId.GetHashCode();
            hashCode = hashCode * -1521134295 + LineCrossingTimeTicks.GetHashCode();
            hashCode = hashCode * -1521134295 + ElapsedTime.GetHashCode();
            hashCode = hashCode * -1521134295 + LineCrossingType.GetHashCode();
            hashCode = hashCode * -1521134295 + TrackState.GetHashCode();
            hashCode = hashCode * -1521134295 + IsInPit.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<ResultsTelemetry>.Default.GetHashCode(Telemetry);
            hashCode = hashCode * -1521134295 + EqualityComparer<LiveGap>.Default.GetHashCode(LiveGap);
            hashCode = hashCode * -1521134295 + EqualityComparer<LiveDiff>.Default.GetHashCode(LiveDiff);
            hashCode = hashCode * -1521134295 + LapCount.GetHashCode();
            hashCode = hashCode * -1521134295 + LeaderLap.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(LineCrossing crossing1, LineCrossing crossing2)
        {
            return EqualityComparer<LineCrossing>.Default.Equals(crossing1, crossing2);
        }

        public static bool operator !=(LineCrossing crossing1, LineCrossing crossing2)
        {
            return !(crossing1 == crossing2);
        }
    }
}
