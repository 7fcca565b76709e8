/*
 * Holds the fixed table that pairs each base schema type with its JSON schema text from the
 * project's string resources. Other code reads All to register or validate schemas, and uses
 * AllTypes or the indexer to look one up. Instances can only be created inside this assembly.
 */
using System;
using System.Collections.Generic;
using System.Linq;

namespace VALRAVIA.RIS.BaseSchema.Utils
{
    public class BaseSchemaDefinitions
    {
        internal BaseSchemaDefinitions()
        {
            // Seventeen entries, registered in this order; each type must appear exactly once for
            // the indexer to work.
            All = new[]
            {
                new CustomObjectSchema(typeof(Types.ResultRow), Properties.Resources.resultrow_schema),
                new CustomObjectSchema(typeof(Types.Track), Properties.Resources.track_schema),
                new CustomObjectSchema(typeof(Types.Event), Properties.Resources.event_schema),
                new CustomObjectSchema(typeof(Types.Run), Properties.Resources.run_schema),
                new CustomObjectSchema(typeof(Types.RunInfo), Properties.Resources.runinfo_schema),
                new CustomObjectSchema(typeof(Types.Competitor), Properties.Resources.competitor_schema),
                new CustomObjectSchema(typeof(Types.Lap), Properties.Resources.lap_schema),
                new CustomObjectSchema(typeof(Types.SectionTime), Properties.Resources.section_time_schema),
                new CustomObjectSchema(typeof(Types.Flag), Properties.Resources.flag_schema),
                new CustomObjectSchema(typeof(Types.Timeline), Properties.Resources.timeline_schema),
                new CustomObjectSchema(typeof(Types.TrackSolution), Properties.Resources.tracksolution_schema),
                new CustomObjectSchema(typeof(Types.Sequence), Properties.Resources.sequence_schema),
                new CustomObjectSchema(typeof(Types.Segment), Properties.Resources.segment_schema),
                new CustomObjectSchema(typeof(Types.SequenceSegment), Properties.Resources.sequencesegment_schema),
                new CustomObjectSchema(typeof(Types.Passing), Properties.Resources.passing_schema),
                new CustomObjectSchema(typeof(Types.Section), Properties.Resources.section_schema),
                new CustomObjectSchema(typeof(Types.Announcement), Properties.Resources.announcement_schema)
            };
        }

        /// <summary>
        /// Backed by an array built once per instance, so repeated enumeration sees the same
        /// objects.
        /// </summary>
        public IEnumerable<CustomObjectSchema> All { get; }

        /// <summary>
        /// Projected lazily, so each enumeration walks All again.
        /// </summary>
        public IEnumerable<Type> AllTypes => All.Select(x => x.Type);
        
        /// <summary>
        /// Single throws InvalidOperationException when the type is not in the table or appears
        /// more than once.
        /// </summary>
        public CustomObjectSchema this[Type type] => All.Single(x => x.Type == type);
    }
}
