/*
 * Holds one car's standing in a run and gives the whole record value equality. The record covers
 * identity, driver and team, ranks, laps, gaps, best and last laps, timing, pit and qualifying
 * details, and the last update time. Equals walks all thirty-five properties and compares nested
 * objects through EqualityComparer. The Transponder array and the Indy500Qualifying list are
 * compared element by element, in order. GetHashCode covers the same properties and uses
 * SequenceHash for the two collections, so equal sequences held in distinct instances still hash
 * alike.
 */
using RentaVex.EnumTypes;
using RentaVex.Types.ResultsTypes;
using System;
using System.Collections.Generic;
using System.Linq;

namespace RentaVex.Types;

[Serializable]
public class Results : RIS_Type, IEquatable<Results>
{
    public uint Id { get; set; }
    public uint RunId { get; set; }
    /// <summary>
    /// Compared and hashed by contents. A null array equals only another null array, and an empty
    /// array is not equal to null.
    /// </summary>
    public string[] Transponder { get; set; }
    public string CarNo { get; set; }
    public Driver Driver { get; set; }
    public string Equipment { get; set; }
    public Team Team { get; set; }
    public uint EntrantId { get; set; }
    public uint StartPosition { get; set; }
    public uint LiveRank { get; set; }
    public uint Rank { get; set; }
    public uint Laps { get; set; }
    public uint LapsLed { get; set; }
    public DiffGap Diff { get; set; }
    public DiffGap Gap { get; set; }
    public LiveGap LiveGap { get; set; }
    public BestLap BestLap { get; set; }
    public BestLap SecondBestLap { get; set; }
    public BestLap OverallBestLap { get; set; }
    public LapInfo LastLap { get; set; }
    /// <summary>
    /// Compared with ==, so the two speeds must be exactly equal; values that differ only by
    /// rounding make two results unequal.
    /// </summary>
    public double AverageSpeed { get; set; }
    public ulong TotalTime { get; set; }
    public TrackMarker Marker { get; set; }
    public string Status { get; set; }
    public string Comment { get; set; }
    public bool OffTrack { get; set; }
    public PitStopInfo PitStops { get; set; }
    public Points Points { get; set; }
    public OvalQualifying OvalQualifying { get; set; }
    public NonTow NonTow { get; set; }
    public RacePasses RacePasses { get; set; }
    public ResultsTelemetry Telemetry { get; set; }
    /// <summary>
    /// Compared in order with SequenceEqual, so the same entries in a different order make two
    /// results unequal. Each element is judged by its own type's equality.
    /// </summary>
    public List<Indy500Qualifying> Indy500Qualifying { get; set; }
    public LiveDiff LiveDiff { get; set; }
    /// <summary>
    /// DateTimeOffset equality compares the UTC instant, so the same moment written with different
    /// offsets still counts as equal.
    /// </summary>
    public DateTimeOffset LastUpdate { get; set; }

    public override bool Equals(object obj)
    {
        return Equals(obj as Results);
    }

    public bool Equals(Results other)
    {
        // Nested types such as Driver, DiffGap and BestLap are compared through EqualityComparer,
        // which treats two nulls as equal and one null as unequal before calling that type's own
        // equality. Each collection check accepts the same reference, including both null.
        // Otherwise both collections must be non-null and equal element by element.
        return other != null &&
               Id == other.Id &&
               RunId == other.RunId &&
               (Transponder == other.Transponder || (Transponder != null && other.Transponder != null && Transponder.SequenceEqual(other.Transponder))) &&
               CarNo == other.CarNo &&
               EqualityComparer<Driver>.Default.Equals(Driver, other.Driver) &&
               Equipment == other.Equipment &&
               EqualityComparer<Team>.Default.Equals(Team, other.Team) &&
               EntrantId == other.EntrantId &&
               StartPosition == other.StartPosition &&
               LiveRank == other.LiveRank &&
               Rank == other.Rank &&
               Laps == other.Laps &&
               LapsLed == other.LapsLed &&
               EqualityComparer<DiffGap>.Default.Equals(Diff, other.Diff) &&
               EqualityComparer<DiffGap>.Default.Equals(Gap, other.Gap) &&
               EqualityComparer<LiveGap>.Default.Equals(LiveGap, other.LiveGap) &&
               EqualityComparer<LiveDiff>.Default.Equals(LiveDiff, other.LiveDiff) &&
               EqualityComparer<BestLap>.Default.Equals(BestLap, other.BestLap) &&
               EqualityComparer<BestLap>.Default.Equals(SecondBestLap, other.SecondBestLap) &&
               EqualityComparer<BestLap>.Default.Equals(OverallBestLap, other.OverallBestLap) &&
               EqualityComparer<LapInfo>.Default.Equals(LastLap, other.LastLap) &&
               AverageSpeed == other.AverageSpeed &&
               TotalTime == other.TotalTime &&
               Marker == other.Marker &&
               Status == other.Status &&
               Comment == other.Comment &&
               OffTrack == other.OffTrack &&
               EqualityComparer<PitStopInfo>.Default.Equals(PitStops, other.PitStops) &&
               EqualityComparer<Points>.Default.Equals(Points, other.Points) &&
               EqualityComparer<OvalQualifying>.Default.Equals(OvalQualifying, other.OvalQualifying) &&
               EqualityComparer<NonTow>.Default.Equals(NonTow, other.NonTow) &&
               EqualityComparer<RacePasses>.Default.Equals(RacePasses, other.RacePasses) &&
               EqualityComparer<ResultsTelemetry>.Default.Equals(Telemetry, other.Telemetry) &&
               (Indy500Qualifying == other.Indy500Qualifying || (Indy500Qualifying != null && other.Indy500Qualifying != null && Indy500Qualifying.SequenceEqual(other.Indy500Qualifying))) &&
               LastUpdate == other.LastUpdate;
    }

    /// <summary>
    /// Any property added to Equals must also be folded in here; otherwise two equal results could
    /// hash differently and be missed by dictionaries or hash sets.
    /// </summary>
    public override int GetHashCode()
    {
        int hashCode = -503080135;
        hashCode = hashCode * -1521134295 + Id.GetHashCode();
        hashCode = hashCode * -1521134295 + RunId.GetHashCode();
        // Array elements are hashed in order, matching the comparison in Equals.
        hashCode = hashCode * -1521134295 + SequenceHash(Transponder);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
        hashCode = hashCode * -1521134295 + EqualityComparer<Driver>.Default.GetHashCode(Driver);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Equipment);
        hashCode = hashCode * -1521134295 + EqualityComparer<Team>.Default.GetHashCode(Team);
        hashCode = hashCode * -1521134295 + EntrantId.GetHashCode();
        hashCode = hashCode * -1521134295 + StartPosition.GetHashCode();
        hashCode = hashCode * -1521134295 + LiveRank.GetHashCode();
        hashCode = hashCode * -1521134295 + Rank.GetHashCode();
        hashCode = hashCode * -1521134295 + Laps.GetHashCode();
        hashCode = hashCode * -1521134295 + LapsLed.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<DiffGap>.Default.GetHashCode(Diff);
        hashCode = hashCode * -1521134295 + EqualityComparer<DiffGap>.Default.GetHashCode(Gap);
        hashCode = hashCode * -1521134295 + EqualityComparer<LiveGap>.Default.GetHashCode(LiveGap);
        hashCode = hashCode * -1521134295 + EqualityComparer<LiveDiff>.Default.GetHashCode(LiveDiff);
        hashCode = hashCode * -1521134295 + EqualityComparer<BestLap>.Default.GetHashCode(BestLap);
        hashCode = hashCode * -1521134295 + EqualityComparer<BestLap>.Default.GetHashCode(SecondBestLap);
        hashCode = hashCode * -1521134295 + EqualityComparer<BestLap>.Default.GetHashCode(OverallBestLap);
        hashCode = hashCode * -1521134295 + EqualityComparer<LapInfo>.Default.GetHashCode(LastLap);
        hashCode = hashCode * -1521134295 + AverageSpeed.GetHashCode();
        hashCode = hashCode * -1521134295 + TotalTime.GetHashCode();
        hashCode = hashCode * -1521134295 + Marker.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Status);
        hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Comment);
        hashCode = hashCode * -1521134295 + OffTrack.GetHashCode();
        hashCode = hashCode * -1521134295 + EqualityComparer<PitStopInfo>.Default.GetHashCode(PitStops);
        hashCode = hashCode * -1521134295 + EqualityComparer<Points>.Default.GetHashCode(Points);
        hashCode = hashCode * -1521134295 + EqualityComparer<OvalQualifying>.Default.GetHashCode(OvalQualifying);
        hashCode = hashCode * -1521134295 + EqualityComparer<NonTow>.Default.GetHashCode(NonTow);
        hashCode = hashCode * -1521134295 + EqualityComparer<RacePasses>.Default.GetHashCode(RacePasses);
        hashCode = hashCode * -1521134295 + EqualityComparer<ResultsTelemetry>.Default.GetHashCode(Telemetry);
        // Uses the same in-order fold as Transponder, so a reordered qualifying list changes the
        // hash just as it breaks equality.
        hashCode = hashCode * -1521134295 + SequenceHash(Indy500Qualifying);
        hashCode = hashCode * -1521134295 + LastUpdate.GetHashCode();
        return hashCode;
    }

    /// <summary>
    /// Folds a sequence into one int with a multiplier of 31, so element order changes the result.
    /// A null sequence gives 0 and an empty one gives 17, which keeps the two apart as Equals does.
    /// Null elements add 0 through EqualityComparer. For two elements with hashes 1 and 2, the
    /// steps are 17, then 17*31+1 = 528, then 528*31+2 = 16370.
    /// </summary>
    private static int SequenceHash<T>(IEnumerable<T> items)
    {
        if (items == null)
        {
            return 0;
        }
        int hash = 17;
        foreach (T item in items)
        {
            hash = hash * 31 + EqualityComparer<T>.Default.GetHashCode(item);
        }
        return hash;
    }

    /// <summary>
    /// Both null yields true and one null yields false; otherwise Equals(Results) decides.
    /// </summary>
    public static bool operator ==(Results left, Results right)
    {
        return EqualityComparer<Results>.Default.Equals(left, right);
    }

    public static bool operator !=(Results left, Results right)
    {
        return !(left == right);
    }
}
