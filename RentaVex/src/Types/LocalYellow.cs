/*
 * Records a local yellow within a run: id, marshal section, flag type, begin and end times, the
 * cars involved, whether safety was involved and how many laps were invalidated. Equals and
 * GetHashCode cover all nine properties. The involved-cars list, however, is compared by identity
 * rather than by contents.
 */
using System.Collections.Generic;
using System;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    public class LocalYellow : RIS_Type, IEquatable<LocalYellow>
    {
        public uint Id { get; set; }
        public uint RunId { get; set; }
        /// <summary>
        /// Equality and hashing use the List reference, so only the same list instance matches, or
        /// null on both sides. Two yellows with separate lists naming the same cars are unequal.
        /// </summary>
        public List<string> InvolvedCars { get; set; }
        public uint MarshalSectionId { get; set; }
        public MarshalFlagType FlagType { get; set; }
        public DateTimeOffset BeginTime { get; set; }
        public DateTimeOffset EndTime { get; set; }
        public bool SafetyInvolved { get; set; }
        public uint LapsInvalidated { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as LocalYellow);
        }

        public bool Equals(LocalYellow other)
        {
            // DateTimeOffset.Equals compares the UTC instant, so a BeginTime of 12:00+01:00 equals
            // one of 11:00+00:00.
            return other != null &&
                   Id == other.Id &&
                   RunId == other.RunId &&
                   EqualityComparer<List<string>>.Default.Equals(InvolvedCars, other.InvolvedCars) &&
                   MarshalSectionId == other.MarshalSectionId &&
                   FlagType == other.FlagType &&
                   BeginTime.Equals(other.BeginTime) &&
                   EndTime.Equals(other.EndTime) &&
                   SafetyInvolved == other.SafetyInvolved &&
                   LapsInvalidated == other.LapsInvalidated;
        }

        public override int GetHashCode()
        {
            int hashCode = -1698346832;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            // List<string> does not override GetHashCode, so this is the reference-based hash, and
            // null gives 0. It stays consistent with the reference comparison in Equals.
            hashCode = hashCode * -1521134295 + EqualityComparer<List<string>>.Default.GetHashCode(InvolvedCars);
            hashCode = hashCode * -1521134295 + MarshalSectionId.GetHashCode();
            hashCode = hashCode * -1521134295 + FlagType.GetHashCode();
            hashCode = hashCode * -1521134295 + BeginTime.GetHashCode();
            hashCode = hashCode * -1521134295 + EndTime.GetHashCode();
            hashCode = hashCode * -1521134295 + SafetyInvolved.GetHashCode();
            hashCode = hashCode * -1521134295 + LapsInvalidated.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(LocalYellow left, LocalYellow right)
        {
            return EqualityComparer<LocalYellow>.Default.Equals(left, right);
        }

        public static bool operator !=(LocalYellow left, LocalYellow right)
        {
            return !(left == right);
        }
    }
}
