/*
 * Data object for the time a competitor took through one track section on a given lap, with its
 * speed and its entry and exit times, plus value equality. The == and != operators reach the typed
 * Equals through object.Equals and the Equals(object) override. GetHashCode folds in the same
 * fifteen fields, so equal instances share a hash.
 */
using System;
using VALRAVIA.RIS.BaseSchema.EnumTypes;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public sealed class SectionTime : IEquatable<SectionTime>
    {
        public uint SectionTimeId { get; set; }

        public uint EventId { get; set; }

        public uint RunId { get; set; }

        public uint CompetitorId { get; set; }

        public ulong ElapsedTime { get; set; }

        public uint LeaderLapNumber { get; set; }

        public uint LapNumber { get; set; }

        public uint TrackId { get; set; }

        public uint SectionId { get; set; }

        public string Name { get; set; }

        public double Speed { get; set; }

        public LengthUnit LengthUnit { get; set; }

        public ulong Time { get; set; }
        
        public ulong EntryTime { get; set; }

        public ulong ExitTime { get; set; }
        
        public static bool operator ==(SectionTime left, SectionTime right)
        {
            // Both null gives true and a single null gives false before any field is read.
            return Equals(left, right);
        }

        public static bool operator !=(SectionTime left, SectionTime right)
        {
            return !Equals(left, right);
        }

        public bool Equals(SectionTime other)
        {
            if (ReferenceEquals(other, null))
            {
                return false;
            }
            
            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // Name is compared ordinally, so the match is case-sensitive and char by char, and two
            // null names are equal; Speed uses double.Equals, so NaN equals NaN.
            return SectionTimeId == other.SectionTimeId
                && EventId == other.EventId
                && RunId == other.RunId
                && CompetitorId == other.CompetitorId
                && ElapsedTime == other.ElapsedTime
                && LeaderLapNumber == other.LeaderLapNumber
                && LapNumber == other.LapNumber
                && TrackId == other.TrackId
                && SectionId == other.SectionId
                && string.Equals(Name, other.Name, StringComparison.Ordinal)
                && Speed.Equals(other.Speed)
                && LengthUnit == other.LengthUnit
                && Time == other.Time
                && EntryTime == other.EntryTime
                && ExitTime == other.ExitTime;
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
            
            // The type is sealed, so only objects of exactly SectionTime pass this check.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            return Equals((SectionTime) obj);
        }

        public override int GetHashCode()
        {
            // unchecked allows the multiplications by 397 to overflow and wrap.
            unchecked
            {
                // The running hash is multiplied by 397 and the next field is XORed in. Example:
                // SectionTimeId 1 and EventId 2 give 1 * 397 ^ 2 = 399 after two steps.
                var hashCode = (int) SectionTimeId;
                hashCode = (hashCode * 397) ^ (int) EventId;
                hashCode = (hashCode * 397) ^ (int) RunId;
                hashCode = (hashCode * 397) ^ (int) CompetitorId;
                // The 64-bit times go through ulong.GetHashCode rather than a narrowing cast.
                hashCode = (hashCode * 397) ^ ElapsedTime.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) LeaderLapNumber;
                hashCode = (hashCode * 397) ^ (int) LapNumber;
                hashCode = (hashCode * 397) ^ (int) TrackId;
                hashCode = (hashCode * 397) ^ (int) SectionId;
                // A null Name adds 0, which matches Equals treating two null names as equal;
                // string.GetHashCode is ordinal, consistent with the ordinal compare.
                hashCode = (hashCode * 397) ^ (Name != null ? Name.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Speed.GetHashCode();
                hashCode = (hashCode * 397) ^ (int) LengthUnit;
                hashCode = (hashCode * 397) ^ Time.GetHashCode();
                hashCode = (hashCode * 397) ^ EntryTime.GetHashCode();
                hashCode = (hashCode * 397) ^ ExitTime.GetHashCode();
                return hashCode;
            }
        }
    }
}
