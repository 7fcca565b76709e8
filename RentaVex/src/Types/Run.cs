/*
 * Holds a run's settings and live state and gives it value equality. That state includes its type,
 * start times, lap and time limits, flag and track states, and flag totals by time and by laps.
 * Two helpers turn the stored start values into DateTimeOffset values counted from the Unix epoch:
 * StartTime is read as seconds and ElapsedStartTime as ticks. Equals compares all twenty
 * properties, and GetHashCode hashes the same set in the same order.
 */
using RentaVex.EnumTypes;
using System;
using System.Collections.Generic;

namespace RentaVex.Types;

public class Run : RIS_Type, IEquatable<Run?>
{
    public uint Id { get; set; }
    public string Name { get; set; }
    public string Preamble { get; set; }
    public RunType RunType { get; set; }
    public long StartTime { get; set; }
    public long ElapsedStartTime { get; set; }
    public uint FinishAtLap { get; set; }
    public ulong TimeToGo { get; set; }
    public long MinLapTime { get; set; }
    public bool Active { get; set; }
    public uint EventId { get; set; }
    public uint TrackSolutionId { get; set; }
    public FlagState CurrentFlagState{ get; set; }
    public FlagState CurrentTrackState{ get; set; }
    public SessionFlagsTime FlagTotalTime{ get; set; }
    public SessionFlagsLaps FlagTotalLaps{ get; set; }
    public bool StopClockUnderRed{ get; set; }
    public uint CombinedSessionId{ get; set; }
    public uint UniqueEventId { get; set; }
    public uint UniqueRunId { get; set; }

    /// <summary>
    /// Treats StartTime as whole seconds after the Unix epoch in UTC. For example, 90 gives the
    /// epoch plus one minute thirty seconds, with offset zero because the DateTime has Utc kind
    /// when it is converted.
    /// </summary>
    public DateTimeOffset StartTimeAsDateTime()
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddSeconds(StartTime);
    }

    /// <summary>
    /// Treats ElapsedStartTime as 100-nanosecond ticks, not seconds, so 10,000,000 gives one second
    /// past the epoch. This helper and StartTimeAsDateTime are not interchangeable.
    /// </summary>
    public DateTimeOffset ElapsedStartTimeAsDateTime()
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc).AddTicks(ElapsedStartTime);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as Run);
    }

    public bool Equals(Run? other)
    {
        // FlagTotalTime and FlagTotalLaps are compared with their overloaded ==, so two runs
        // holding separate but identical flag-total objects are equal.
        return other != null &&
               Id == other.Id &&
               Name == other.Name &&
               Preamble == other.Preamble &&
               RunType == other.RunType &&
               StartTime == other.StartTime &&
               ElapsedStartTime == other.ElapsedStartTime &&
               FinishAtLap == other.FinishAtLap &&
               TimeToGo == other.TimeToGo &&
               MinLapTime == other.MinLapTime &&
               Active == other.Active &&
               EventId == other.EventId &&
               TrackSolutionId == other.TrackSolutionId &&
               CurrentFlagState == other.CurrentFlagState &&
               CurrentTrackState == other.CurrentTrackState &&
               FlagTotalTime == other.FlagTotalTime &&
               FlagTotalLaps == other.FlagTotalLaps &&
               StopClockUnderRed == other.StopClockUnderRed &&
               CombinedSessionId == other.CombinedSessionId &&
               UniqueEventId == other.UniqueEventId &&
               UniqueRunId == other.UniqueRunId;
    }

    /// <summary>
    /// Keep this in step with Equals. Every field compared there is mixed in here, so equal runs
    /// produce equal hashes; a field added to only one of the two breaks hashed lookups.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = 1622681832;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Preamble);
        hashCode = hashCode * -1521134295 + RunType.GetHashCode();
        hashCode = hashCode * -1521134295 + StartTime.GetHashCode();
        hashCode = hashCode * -1521134295 + ElapsedStartTime.GetHashCode();
        hashCode = hashCode * -1521134295 + FinishAtLap.GetHashCode();
        hashCode = hashCode * -1521134295 + TimeToGo.GetHashCode();
        hashCode = hashCode * -1521134295 + MinLapTime.GetHashCode();
        hashCode = hashCode * -1521134295 + Active.GetHashCode();
        hashCode = hashCode * -1521134295 + EventId.GetHashCode();
        hashCode = hashCode * -1521134295 + TrackSolutionId.GetHashCode();
        hashCode = hashCode * -1521134295 + CurrentFlagState.GetHashCode();
        hashCode = hashCode * -1521134295 + CurrentTrackState.GetHashCode();
        hashCode = hashCode * -1521134295 + FlagTotalTime.GetHashCode();
        hashCode = hashCode * -1521134295 + FlagTotalLaps.GetHashCode();
        hashCode = hashCode * -1521134295 + StopClockUnderRed.GetHashCode();
        hashCode = hashCode * -1521134295 + CombinedSessionId.GetHashCode();
        hashCode = hashCode * -1521134295 + UniqueEventId.GetHashCode();
        hashCode = hashCode * -1521134295 + UniqueRunId.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// Null operands are resolved by EqualityComparer, so comparing a run with null never calls
    /// Equals.
    /// </summary>
    public static bool operator ==(Run? run1, Run? run2)
    {
        return EqualityComparer<Run>.Default.Equals(run1, run2);
    }

    public static bool operator !=(Run run1, Run run2)
    {
        return !(run1 == run2);
    }
}
