/*
 * Describes an entrant: its id, team and series ids, class, name, car number, engine, chassis and
 * tire strings, and three separate point totals. Value equality runs across all twelve properties.
 * Equals(object) and the == and != operators funnel into the typed Equals. GetHashCode folds each
 * of the twelve properties in the order Equals checks them, so any two entrants that Equals
 * accepts also share a hash. Six string properties may be null; comparison treats two nulls as
 * equal, and hashing maps null to 0.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;

namespace RentaVex.Types
{
    public class Entrant : RIS_Type, IEquatable<Entrant>
    {
        public uint Id { get; set; }
        public uint TeamId { get; set; }
        public uint SeriesId { get; set; }
        public string Class { get; set; }
        public string Name { get; set; }
        public string CarNo { get; set; }
        public string Engine { get; set; }
        public string Chassis { get; set; }
        public string Tire { get; set; }
        public uint Points { get; set; }
        public uint EnginePoints { get; set; }
        public uint PitPerformancePoints { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Entrant);
        }

        public bool Equals(Entrant other)
        {
            // Points, EnginePoints and PitPerformancePoints are compared separately, so two
            // entrants with the same combined total but a different split are not equal.
            return other != null && Id == other.Id && TeamId == other.TeamId && SeriesId == other.SeriesId && Class == other.Class && Name == other.Name && CarNo == other.CarNo && Engine == other.Engine && Chassis == other.Chassis && Tire == other.Tire && Points == other.Points && EnginePoints == other.EnginePoints && PitPerformancePoints == other.PitPerformancePoints;
        }

        public override int GetHashCode()
        {
            int hashCode = 904839993;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + TeamId.GetHashCode();
            hashCode = hashCode * -1521134295 + SeriesId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Class);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(CarNo);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Engine);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Chassis);
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Tire);
            // With a running value h, Points of 12 gives h * -1521134295 + 12. The product wraps
            // on overflow rather than throwing outside a checked context.
            hashCode = hashCode * -1521134295 + Points.GetHashCode();
            hashCode = hashCode * -1521134295 + EnginePoints.GetHashCode();
            hashCode = hashCode * -1521134295 + PitPerformancePoints.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Entrant entrant1, Entrant entrant2)
        {
            return EqualityComparer<Entrant>.Default.Equals(entrant1, entrant2);
        }

        public static bool operator !=(Entrant entrant1, Entrant entrant2)
        {
            return !(entrant1 == entrant2);
        }
    }
}
