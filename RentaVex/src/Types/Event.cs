/*
 * Describes an event with id, track and series ids, name, begin and end dates, a list of round
 * numbers and a unique event id. Equality compares Round element by element rather than by list
 * reference. GetHashCode hashes the list contents the same way, so two events built from separate
 * but identical round lists match and hash alike.
 */
using System.Collections.Generic;
using System;
using VALRAVIA.RIS.Sdk;
using System.Linq;

namespace RentaVex.Types
{
    public class Event : RIS_Type, IEquatable<Event>
    {
        public uint Id { get; set; }
        public uint TrackId { get; set; }
        public uint SeriesId { get; set; }
        public string Name { get; set; }
        public DateTimeOffset BeginDate { get; set; }
        public DateTimeOffset EndDate { get; set; }
        /// <summary>
        /// Compared and hashed by contents, so changing the list's items while the event is a key
        /// in a hash-based collection changes its hash.
        /// </summary>
        public List<int> Round { get; set; }
        public uint UniqueEventId { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Event);
        }

        public bool Equals(Event other)
        {
            // Round matches when both refer to the same list, both are null, or both are non-null
            // with the same elements in the same order; an empty list never matches null.
            // DateTimeOffset == compares instants, so the same moment written with different
            // offsets matches.
            return other != null && Id == other.Id && TrackId == other.TrackId && SeriesId == other.SeriesId && Name == other.Name && BeginDate == other.BeginDate && EndDate == other.EndDate && (Round == other.Round || (Round != null && other.Round != null && Round.SequenceEqual(other.Round))) && UniqueEventId == other.UniqueEventId;
        }

        public override int GetHashCode()
        {
            int hashCode = 453891839;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + TrackId.GetHashCode();
            hashCode = hashCode * -1521134295 + SeriesId.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(Name);
            hashCode = hashCode * -1521134295 + BeginDate.GetHashCode();
            hashCode = hashCode * -1521134295 + EndDate.GetHashCode();
            // A null Round adds 0. Otherwise the fold starts at 17 and applies hash * 31 + round:
            // [1, 2] gives 17*31+1 = 528, then 528*31+2 = 16370, and an empty list gives 17.
            hashCode = hashCode * -1521134295 + (Round == null ? 0 : Round.Aggregate(17, (hash, round) => unchecked(hash * 31 + round)));
            hashCode = hashCode * -1521134295 + UniqueEventId.GetHashCode();
            return hashCode;
        }

        public static bool operator ==(Event event1, Event event2)
        {
            return EqualityComparer<Event>.Default.Equals(event1, event2);
        }

        public static bool operator !=(Event event1, Event event2)
        {
            return !(event1 == event2);
        }
    }
}
