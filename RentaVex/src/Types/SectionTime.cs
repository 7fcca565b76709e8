/*
 * Records one timed pass through a section for a result within a run. It holds elapsed and raw
 * times, entry and exit stamps, speed, lap counts, flag and track states, tire type and car
 * number. Two helpers convert the entry and exit stamps, read as ticks after the Unix epoch, into
 * DateTimeOffset values. Equals and GetHashCode cover every property except Resend.
 */
using RentaVex.EnumTypes;
using System;
using System.Collections.Generic;

namespace RentaVex.Types;

public class SectionTime : RIS_Type, IEquatable<SectionTime?>
{
    public uint Id { get; set; }
    public uint SectionId { get; set; }
    public uint RunId { get; set; }
    public uint ResultId { get; set; }
    public TimeSpan ElapsedTime { get; set; }
    public long EntryTime { get; set; }
    public long ExitTime { get; set; }
    public ulong Time { get; set; }
    public double SectionSpeed { get; set; }
    public uint LapCount { get; set; }
    public uint LeaderLap { get; set; }
    public FlagState FlagState { get; set; }
    public FlagState TrackState { get; set; }
    public TireType TireType { get; set; }
    /// <summary>
    /// Resend is left out of Equals and GetHashCode, so two records that differ only in this flag
    /// are equal.
    /// </summary>
    public bool Resend { get; set; }

     public string CarNo { get; set; }

    /// <summary>
    /// Builds the epoch as a Local-kind DateTime, so the conversion to DateTimeOffset takes the
    /// local zone's offset and the resulting instant depends on the machine's time zone. For
    /// example, 10,000,000 ticks gives one second after local midnight at the epoch.
    /// </summary>
    public DateTimeOffset EntryTimeAsDateTime()
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local).AddTicks(EntryTime);
    }

    public DateTimeOffset ExitTimeAsDateTime()
    {
        return new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Local).AddTicks(ExitTime);
    }

    public override bool Equals(object? obj)
    {
        return Equals(obj as SectionTime);
    }

    public bool Equals(SectionTime? other)
    {
        return other != null && Id == other.Id && RunId == other.RunId && ResultId == other.ResultId && SectionId == other.SectionId
                && ElapsedTime.Equals(other.ElapsedTime) && EntryTime == other.EntryTime && ExitTime == other.ExitTime && Time == other.Time
                && SectionSpeed == other.SectionSpeed && LapCount == other.LapCount && LeaderLap == other.LeaderLap && FlagState == other.FlagState
                && TrackState == other.TrackState && TireType == other.TireType && CarNo == other.CarNo;
    }

    /// <summary>
    /// Mixes in the same fifteen properties that Equals compares, with Resend excluded, so equal
    /// records share a hash.
    /// </summary>
    public override int GetHashCode()
    {
        var hashCode = 300569602;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + RunId.GetHashCode();
        hashCode = hashCode * -1521134295 + ResultId.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<uint>.Default.GetHashCode(SectionId);
        hashCode = hashCode * -1521134295 + EqualityComparer<TimeSpan>.Default.GetHashCode(ElapsedTime);
        hashCode = hashCode * -1521134295 + EntryTime.GetHashCode();
        hashCode = hashCode * -1521134295 + ExitTime.GetHashCode();
        hashCode = hashCode * -1521134295 + Time.GetHashCode();
        hashCode = hashCode * -1521134295 + SectionSpeed.GetHashCode();
        hashCode = hashCode * -1521134295 + LapCount.GetHashCode();
        hashCode = hashCode * -1521134295 + LeaderLap.GetHashCode();
        hashCode = hashCode * -1521134295 + FlagState.GetHashCode();
        hashCode = hashCode * -1521134295 + TrackState.GetHashCode();
        hashCode = hashCode * -1521134295 + TireType.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
        return hashCode;
    }

    /// <summary>
    /// Null operands are settled by EqualityComparer before Equals(SectionTime) is called.
    /// </summary>
    public static bool operator ==(SectionTime? time1, SectionTime? time2)
    {
        return EqualityComparer<SectionTime>.Default.Equals(time1, time2);
    }

    public static bool operator !=(SectionTime? time1, SectionTime? time2)
    {
        return !(time1 == time2);
    }
}
