/*
 * Describes a timing loop: id, name, description, a timeline id, an order, a two-way id, a
 * distance from start/finish, and nine booleans. The booleans cover online state, pit location and
 * the roles lap counter, first-after-pits, blend line, pit counter, pit in, pit out and public.
 * Equality compares all sixteen properties. GetHashCode folds the same sixteen in the same order,
 * so loops that Equals accepts hash alike. Because every property is settable, a loop must not be
 * changed while it is a key in a hash-based collection.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    public class Loop : RIS_Type, IEquatable<Loop>
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public uint OrbitsTimelineId { get; set; }
        public uint Order { get; set; }
        public uint TwoWayId { get; set; }
        public double DistanceFromSF { get; set; }
        public bool IsOnline { get; set; }
        public bool IsInPit { get; set; }
        public bool IsLapCounter { get; set; }
        public bool IsFirstAfterPits { get; set; }
        public bool IsBlendLine { get; set; }
        public bool IsPitCounter { get; set; }
        public bool IsPitIn { get; set; }
        public bool IsPitOut { get; set; }
        public bool IsPublic { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Loop);
        }

        public bool Equals(Loop other)
        {
            // DistanceFromSF is a double compared with ==, so a distance recomputed with any
            // rounding difference makes two loops unequal. Toggling any single flag, such as
            // IsOnline, also breaks equality with an earlier copy.
            return other != null && Id == other.Id && Name == other.Name && Description == other.Description && OrbitsTimelineId == other.OrbitsTimelineId && Order == other.Order && TwoWayId == other.TwoWayId && DistanceFromSF == other.DistanceFromSF && IsOnline == other.IsOnline && IsInPit == other.IsInPit && IsLapCounter == other.IsLapCounter && IsFirstAfterPits == other.IsFirstAfterPits && IsBlendLine == other.IsBlendLine && IsPitCounter == other.IsPitCounter && IsPitIn == other.IsPitIn && IsPitOut == other.IsPitOut && IsPublic == other.IsPublic;
        }

        public override int GetHashCode()
        {
            int hashCode = 1829117093;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            hashCode = hashCode * -1521134295 + OrbitsTimelineId.GetHashCode();
            hashCode = hashCode * -1521134295 + Order.GetHashCode();
            hashCode = hashCode * -1521134295 + TwoWayId.GetHashCode();
            hashCode = hashCode * -1521134295 + DistanceFromSF.GetHashCode();
            // bool.GetHashCode gives 1 for true and 0 for false, so each flag adds 0 or 1 after
            // the running value is multiplied. Flipping IsOnline alone shifts the value by exactly
            // 1 at this step, and the later multiplications spread that difference.
            hashCode = hashCode * -1521134295 + IsOnline.GetHashCode();
            hashCode = hashCode * -1521134295 + IsInPit.GetHashCode();
            hashCode = hashCode * -1521134295 + IsLapCounter.GetHashCode();
            hashCode = hashCode * -1521134295 + IsFirstAfterPits.GetHashCode();
            hashCode = hashCode * -1521134295 + IsBlendLine.GetHashCode();
            hashCode = hashCode * -1521134295 + IsPitCounter.GetHashCode();
            hashCode = hashCode * -1521134295 + IsPitIn.GetHashCode();
            hashCode = hashCode * -1521134295 + IsPitOut.GetHashCode();
            hashCode = hashCode * -1521134295 + IsPublic.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Loop loop1, Loop loop2)
        {
            return EqualityComparer<Loop>.Default.Equals(loop1, loop2);
        }

        public static bool operator !=(Loop loop1, Loop loop2)
        {
            return !(loop1 == loop2);
        }
    }
}
