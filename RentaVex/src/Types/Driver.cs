/*
 * Holds a driver's id, first and last name, hometown, license and point total, with value equality
 * over all six properties. Equals(object), == and != all end in the typed Equals, and GetHashCode
 * folds the same six properties so equal drivers hash alike.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    [Serializable]
    public class Driver : RIS_Type, IEquatable<Driver>
    {
        public uint Id { get; set; }
        public string FirstName { get; set; }
        public string LastName { get; set; }
        public string Hometown { get; set; }
        public string License { get; set; }
        public uint Points { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Driver);
        }

        public bool Equals(Driver other)
        {
            // "other != null" calls the overloaded operator, which reaches
            // EqualityComparer<Driver>.Default. That comparer tests both references for null
            // itself and calls Equals only when both are non-null, so this check does not recurse.
            return other != null && Id == other.Id && FirstName == other.FirstName && LastName == other.LastName && Hometown == other.Hometown && License == other.License && Points == other.Points;
        }

        public override int GetHashCode()
        {
            int hashCode = 294764534;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            // A null name adds 0 through EqualityComparer<string>.Default, matching Equals, where
            // two null names compare equal.
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(FirstName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(LastName);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Hometown);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(License);
            hashCode = hashCode * -1521134295 + Points.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Driver driver1, Driver driver2)
        {
            return EqualityComparer<Driver>.Default.Equals(driver1, driver2);
        }

        public static bool operator !=(Driver driver1, Driver driver2)
        {
            return !(driver1 == driver2);
        }
    }
}
