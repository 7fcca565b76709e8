/*
 * Carries one mileage record: a string id, entrant, engine and run ids, a car number, start/finish
 * and pit-in lap counts, and a miles figure. All eight properties are compared by value. The
 * operators and Equals(object) defer to the typed Equals, and GetHashCode mixes the same eight
 * values in the same order, so instances that Equals accepts share a hash.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    public class EngineMileage : RIS_Type, IEquatable<EngineMileage>
    {
        public string Id { get; set; }
        public uint StartFinishLaps { get; set; }
        public uint PitInLaps { get; set; }
        public uint EntrantId { get; set; }
        public uint EngineId { get; set; }
        public uint RunId { get; set; }
        public string CarNo { get; set; }
        public double Miles { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as EngineMileage);
        }

        public bool Equals(EngineMileage other)
        {
            // Miles is a double compared exactly with ==, so two figures that differ only in the
            // last rounding bit are unequal. Id is a string here rather than a number and compares
            // ordinally.
            return other != null && Id == other.Id && StartFinishLaps == other.StartFinishLaps && PitInLaps == other.PitInLaps && EntrantId == other.EntrantId && EngineId == other.EngineId && RunId == other.RunId && CarNo == other.CarNo && Miles == other.Miles;
        }

        public override int GetHashCode()
        {
            int hashCode = 1068705285;
            // A null Id contributes 0, so an instance with a null Id still hashes without
            // throwing.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Id);
            hashCode = hashCode * -1521134295 + StartFinishLaps.GetHashCode();
            hashCode = hashCode * -1521134295 + PitInLaps.GetHashCode();
            hashCode = hashCode * -1521134295 + EntrantId.GetHashCode();
            hashCode = hashCode * -1521134295 + EngineId.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + Miles.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(EngineMileage mileage1, EngineMileage mileage2)
        {
            return EqualityComparer<EngineMileage>.Default.Equals(mileage1, mileage2);
        }

        public static bool operator !=(EngineMileage mileage1, EngineMileage mileage2)
        {
            return !(mileage1 == mileage2);
        }
    }
}
