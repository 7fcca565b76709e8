/*
 * Names a marshal section with an id, a name, a description and a list of section ids, with
 * equality and hashing over all four properties.
 */
using System.Collections.Generic;
using System;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    public class MarshalSection : RIS_Type, IEquatable<MarshalSection>
    {
        public uint Id { get; set; }
        public string Name { get; set; }
        public string Description { get; set; }
        public List<uint> SectionIds { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as MarshalSection);
        }

        public bool Equals(MarshalSection other)
        {
            // SectionIds compares by list reference through EqualityComparer<List<uint>>.Default,
            // not by contents. Two sections holding identical ids in different List instances are
            // therefore unequal.
            return other != null &&
                   Id == other.Id &&
                   Name == other.Name &&
                   Description == other.Description &&
                   EqualityComparer<List<uint>>.Default.Equals(SectionIds, other.SectionIds);
        }

        public override int GetHashCode()
        {
            int hashCode = -1698346832;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Description);
            // Reference-based list hash, 0 when SectionIds is null, consistent with the identity
            // comparison in Equals.
            hashCode = hashCode * -1521134295 + EqualityComparer<List<uint>>.Default.GetHashCode(SectionIds);
            return hashCode;
        }

        public static bool operator ==(MarshalSection left, MarshalSection right)
        {
            return EqualityComparer<MarshalSection>.Default.Equals(left, right);
        }

        public static bool operator !=(MarshalSection left, MarshalSection right)
        {
            return !(left == right);
        }
    }
}
