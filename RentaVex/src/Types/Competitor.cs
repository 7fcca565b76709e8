/*
 * Holds one competitor record and gives it value equality over all twelve properties. The record
 * has ids linking a driver, an entrant, a series and an optional run, plus class, car number, main
 * and backup transponder numbers and three flags. Equals(object) narrows to the typed Equals, and
 * the == and != operators route through EqualityComparer<Competitor>.Default, so null operands are
 * settled before any property is read. GetHashCode folds the same twelve properties so equal
 * instances hash alike. Every property is settable and feeds the hash, so an instance must not
 * change while it is a key in a hash set or dictionary.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    public class Competitor : RIS_Type, IEquatable<Competitor>
    {
        public uint Id { get; set; }
        public uint? RunId { get; set; }
        public uint DriverId { get; set; }
        public uint EntrantId { get; set; }
        public uint SeriesId { get; set; }
        public string Class { get; set; }
        public uint Transponder { get; set; }
        public uint TransponderBackup { get; set; }
        public string CarNo { get; set; }
        public bool IsActive { get; set; }
        public bool IsMainTransponderOwner { get; set; }
        public bool IsBackupTransponderOwner { get; set; }

        public override bool Equals(object obj)
        {
            // "as" yields null both for a null argument and for an object of another type, so both
            // cases end as false in the typed Equals.
            return Equals(obj as Competitor);
        }

        public bool Equals(Competitor other)
        {
            // RunId is a nullable uint, so the lifted == treats two nulls as equal and null
            // against any number as unequal; Class and CarNo compare ordinally and
            // case-sensitively.
            return other != null && Id == other.Id && RunId == other.RunId && DriverId == other.DriverId && EntrantId == other.EntrantId && SeriesId == other.SeriesId && Class == other.Class && Transponder == other.Transponder && TransponderBackup == other.TransponderBackup && CarNo == other.CarNo && IsActive == other.IsActive && IsMainTransponderOwner == other.IsMainTransponderOwner && IsBackupTransponderOwner == other.IsBackupTransponderOwner;
        }

        public override int GetHashCode()
        {
            int hashCode = -1621225161;
            // Each step multiplies the running value by -1521134295 and adds the next property's
            // hash, wrapping on int overflow outside a checked context; uint.GetHashCode returns
            // the value reinterpreted as int, so an Id of 5 adds 5.
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            // A null RunId hashes to 0, the same as a RunId of 0, while Equals still tells those
            // two apart.
            hashCode = hashCode * -1521134295 + EqualityComparer<uint?>.Default.GetHashCode(RunId);
            hashCode = hashCode * -1521134295 + DriverId.GetHashCode();
            hashCode = hashCode * -1521134295 + EntrantId.GetHashCode();
            hashCode = hashCode * -1521134295 + SeriesId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Class);
            hashCode = hashCode * -1521134295 + Transponder.GetHashCode();
            hashCode = hashCode * -1521134295 + TransponderBackup.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + IsActive.GetHashCode();
            hashCode = hashCode * -1521134295 + IsMainTransponderOwner.GetHashCode();
            hashCode = hashCode * -1521134295 + IsBackupTransponderOwner.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Competitor competitor1, Competitor competitor2)
        {
            return EqualityComparer<Competitor>.Default.Equals(competitor1, competitor2);
        }

        public static bool operator !=(Competitor competitor1, Competitor competitor2)
        {
            return !(competitor1 == competitor2);
        }
    }
}
