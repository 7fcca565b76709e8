/*
 * Builds a JSON schema for each type with SchemaGenerator.GenerateAutomaticSchema, serializes it
 * with ToJson and passes the text to the SDK's Management.RegisterSchema, together with the data
 * set identifier and the value 15000. CreateTimingData handles the timing types and
 * CreateTrackData handles the track types; the two methods share no state in this class. Inside
 * each method the calls run one after another on the caller's thread, and each is followed by a
 * 500 ms sleep. An exception from generation or registration ends the method at that point, so
 * earlier schemas stay registered and the remaining ones are not attempted.
 */
using VALRAVIA.RIS.Sdk;
using RentaVex.Types;

namespace RentaVex.Utilities
{
    /// <summary>
    /// Registers one generated schema per type into a data set chosen by identifier. The type lists
    /// here and in RentaVexValidator are kept by hand, so a type added on one side must be added on
    /// the other.
    /// </summary>
    public static class RentaVexCreator
    {
        /// <summary>
        /// Registers 17 timing schemas in alphabetical order of type name, from Competitor to
        /// TireTypeStatus. The sleeps alone hold the caller for 17 × 500 ms = 8.5 s, before any
        /// generation or registration time. These are the same 17 types that
        /// RentaVexValidator.ValidateTimingData compares.
        /// </summary>
        public static void CreateTimingData(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            // The type argument of RegisterSchema and the type given to GenerateAutomaticSchema
            // must be the same. The schema text is produced fresh on each call, so a change to a
            // type's shape changes what is registered on the next run.
            _sdk.Management.RegisterSchema<Types.Competitor>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Competitor>().ToJson(), 15000);
            // Blocks the calling thread for 500 ms, so a caller waits through every pause in turn.
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Driver>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Driver>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.EngineMileage>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.EngineMileage>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Entrant>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Entrant>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Event>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Event>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Flag>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Flag>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Lap>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Lap>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.LineCrossing>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.LineCrossing>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.LocalYellow>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.LocalYellow>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Message>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Message>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.PitStop>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.PitStop>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.RacePass>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.RacePass>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Results>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Results>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Run>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Run>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.SectionTime>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.SectionTime>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Team>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Team>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.TireTypeStatus>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.TireTypeStatus>().ToJson(), 15000);
            // The last sleep also runs after TireTypeStatus is registered, so the method returns
            // half a second after its final registration.
            Thread.Sleep(500);
        }

        /// <summary>
        /// Registers 12 track schemas in alphabetical order of type name, from HeartBeat to
        /// Weather, with the same 15000 value and the same 500 ms pause after each. The sleeps add
        /// 12 × 500 ms = 6 s. These are the 12 types that ValidateTrackData compares.
        /// </summary>
        public static void CreateTrackData(IRisServerSdk _sdk, string dataSetIdentifier)
        {
            // Timing and track types are registered by separate methods, so a caller who wants
            // both sets in one data set passes the same identifier to each method.
            _sdk.Management.RegisterSchema<Types.HeartBeat>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.HeartBeat>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Loop>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Loop>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.MarshalSection>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.MarshalSection>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Section>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Section>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Segment>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Segment>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Sequence>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Sequence>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Series>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Series>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Track>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Track>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.TrackIndex>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.TrackIndex>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.TrackSolution>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.TrackSolution>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.TrackTemperature>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.TrackTemperature>().ToJson(), 15000);
            Thread.Sleep(500);
            _sdk.Management.RegisterSchema<Types.Weather>(dataSetIdentifier, SchemaGenerator.GenerateAutomaticSchema<Types.Weather>().ToJson(), 15000);
            // The final sleep runs after Weather is registered, which delays the return by half a
            // second.
            Thread.Sleep(500);
        }
    }
}
