/*
 * Data object describing a competitor in an event, optionally scoped to one run through the
 * nullable RunId, with nested types for run-specific details and free-form key/value data.
 * Newtonsoft.Json attributes mark the two list members and both fields of the key/value pair as
 * required. JSON input missing any of them, or giving them as null, fails to deserialize.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace VALRAVIA.RIS.BaseSchema.Types
{
    public class Competitor
    {
        public uint EventId { get; set; }

        public uint? RunId { get; set; }

        public uint CompetitorId { get; set; }

        public string Number { get; set; }

        public string FirstName { get; set; }

        public string LastName { get; set; }

        public string FullName { get; set; }

        public string Class { get; set; }

        public RunSpecificInformation RunSpecificInfo { get; set; }

        [JsonProperty("AdditionalCustomInfo", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public List<AdditionalCustomInfoPair> AdditionalCustomInfo { get; set; }

        public string CarRegistrationNumber { get; set; }

        public string DriverRegistrationNumber { get; set; }

        [JsonProperty("Transponders", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
        public List<string> Transponders { get; set; }

        public string Label { get; set; }

        /// <summary>
        /// Nullable, so a competitor can have no main transponder; it is a number here while
        /// Transponders holds strings.
        /// </summary>
        public uint? MainTransponder { get; set; }

        public class RunSpecificInformation
        {
            public double Points { get; set; }

            public string Comment { get; set; }

            public uint StartPosition { get; set; }

            public string StartingGridComment { get; set; }

            public bool IsHiddenFromResults { get; set;  }

            public string Status { get; set; }
        }

        /// <summary>
        /// One free-form entry of AdditionalCustomInfo; both Key and Value must be present and
        /// non-null in JSON input.
        /// </summary>
        public class AdditionalCustomInfoPair
        {
            [JsonProperty("Key", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
            public string Key { get; set; }
            [JsonProperty("Value", Required = Required.Always, NullValueHandling = NullValueHandling.Ignore)]
            public string Value { get; set; }
        }
    }
}
