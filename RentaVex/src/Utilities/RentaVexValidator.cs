/*
 * Finds a data set by Code, then checks each of the timing or track types in turn. For each type
 * it generates the schema the same way RentaVexCreator does, rewrites it with two regular
 * expressions, fetches the stored schema through FindSchema and compares the two as plain strings.
 * The first type that differs ends the check with SchemaDoesNotMatch. Ok comes back only after
 * every listed type passes, and DataSetDoesNotExist comes back when no Code matches. A stored
 * schema equal to the empty string counts as a pass. The two methods share no state, and each
 * makes its own GetDataSets call.
 */
using RentaVex.EnumTypes;
using VALRAVIA.RIS.Sdk;
using System.Text.RegularExpressions;

namespace RentaVex.Utilities
{
    /// <summary>
    /// Compares the schemas stored in a data set against freshly generated ones. Lookup is by data
    /// set Code, while registration in RentaVexCreator takes an identifier.
    /// </summary>
    public static class RentaVexValidator
    {
        /// <summary>
        /// Checks the same 17 types that CreateTimingData registers, but in a different order:
        /// Event, Run, EngineMileage, LineCrossing, Flag, Competitor, Lap, LocalYellow,
        /// SectionTime, Results, Driver, Entrant, Team, TireTypeStatus, PitStop, RacePass, Message.
        /// The order decides only which mismatch is reported, because the first mismatch returns
        /// and the types after it are not checked.
        /// </summary>
        public static RentaVexValidationResult ValidateTimingData(IRisServerSdk _sdk, string dataSetCode)
        {
            // Fetches the data set list once, passing 15000 as every SDK call here does. An empty
            // list skips the loop and yields DataSetDoesNotExist.
            var dataSets = _sdk.Management.GetDataSets(15000);
            foreach(var dataSet in dataSets)
            {
                // String == is ordinal and case-sensitive, so "ABC" does not match a data set
                // whose Code is "abc". Only the first data set with a matching Code is examined,
                // even if later ones share that Code.
                if (dataSetCode == dataSet.Code)
                {
                    _sdk.FindSchema<Types.Run>(dataSet.Identifier, 15000);
                    
                    string schemaDefinitionRun = SchemaGenerator.GenerateAutomaticSchema<Types.Run>().ToJson();
                    // Normalizes the generated text in two passes. The inner Replace turns each
                    // run from oneOf up to the nearest } on the same line into oneOf":[{}, so
                    // "oneOf":[{"$ref":"#/definitions/X"}] becomes "oneOf":[{}]. The outer Replace
                    // then deletes every remaining "$ref":"…" pair written with no space after the
                    // colon. Without RegexOptions.Singleline the . does not match a newline, so
                    // neither pattern reaches across lines. The stored schema is not rewritten, so
                    // it must already be in this reduced form to compare equal.
                    schemaDefinitionRun = Regex.Replace(Regex.Replace(schemaDefinitionRun, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    var schemaDefinitionEvent = SchemaGenerator.GenerateAutomaticSchema<Types.Event>().ToJson();
                    schemaDefinitionEvent = Regex.Replace(Regex.Replace(schemaDefinitionEvent, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    // A type passes when its stored schema is exactly "" or matches the rewritten
                    // text character for character, so any difference in whitespace, key order or
                    // line endings counts as a mismatch. FindSchema is called twice per type, once
                    // for each test. Because string != accepts null, a null result would fail the
                    // "" test and then differ from the generated text, which gives
                    // SchemaDoesNotMatch.
                    if (_sdk.FindSchema<Types.Event>(dataSet.Identifier, 15000) != "" && schemaDefinitionEvent != _sdk.FindSchema<Types.Event>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    // Run is generated and rewritten before Event but compared after it, so an
                    // Event mismatch is the one reported when both types differ.
                    if (_sdk.FindSchema<Types.Run>(dataSet.Identifier, 15000) != "" && schemaDefinitionRun != _sdk.FindSchema<Types.Run>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    // EngineMileage is compared with its generated JSON exactly as ToJson returns
                    // it, without the oneOf and $ref rewrite, so the stored text must hold that
                    // full form to match. && stops after a false left side, so this schema is
                    // generated only when the stored one is not "".
                    if (_sdk.FindSchema<Types.EngineMileage>(dataSet.Identifier, 15000) != "" && SchemaGenerator.GenerateAutomaticSchema<Types.EngineMileage>().ToJson() != _sdk.FindSchema<Types.EngineMileage>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    // From here on each type follows the same three steps: generate, rewrite, then
                    // compare with the stored schema. A new timing type needs all three steps here
                    // as well as a registration in CreateTimingData.
                    var schemaDefinitionLineCrossing = SchemaGenerator.GenerateAutomaticSchema<Types.LineCrossing>().ToJson();
                    schemaDefinitionLineCrossing = Regex.Replace(Regex.Replace(schemaDefinitionLineCrossing, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.LineCrossing>(dataSet.Identifier, 15000) != "" && schemaDefinitionLineCrossing != _sdk.FindSchema<Types.LineCrossing>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionFlag = SchemaGenerator.GenerateAutomaticSchema<Types.Flag>().ToJson();
                    schemaDefinitionFlag = Regex.Replace(Regex.Replace(schemaDefinitionFlag, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Flag>(dataSet.Identifier, 15000) != "" && schemaDefinitionFlag != _sdk.FindSchema<Types.Flag>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    // Competitor, like most types here, is generated and rewritten even when its
                    // stored schema is "", because that work happens before the if. Only
                    // EngineMileage and TrackTemperature skip generation in that case.
                    var schemaDefinitionCompetitor = SchemaGenerator.GenerateAutomaticSchema<Types.Competitor>().ToJson();
                    schemaDefinitionCompetitor = Regex.Replace(Regex.Replace(schemaDefinitionCompetitor, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Competitor>(dataSet.Identifier, 15000) != "" && schemaDefinitionCompetitor != _sdk.FindSchema<Types.Competitor>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionLap = SchemaGenerator.GenerateAutomaticSchema<Types.Lap>().ToJson();
                    schemaDefinitionLap = Regex.Replace(Regex.Replace(schemaDefinitionLap, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Lap>(dataSet.Identifier, 15000) != "" && schemaDefinitionLap != _sdk.FindSchema<Types.Lap>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionLocalYellow = SchemaGenerator.GenerateAutomaticSchema<Types.LocalYellow>().ToJson();
                    schemaDefinitionLocalYellow = Regex.Replace(Regex.Replace(schemaDefinitionLocalYellow, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.LocalYellow>(dataSet.Identifier, 15000) != "" && schemaDefinitionLocalYellow != _sdk.FindSchema<Types.LocalYellow>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionSectionTime = SchemaGenerator.GenerateAutomaticSchema<Types.SectionTime>().ToJson();
                    schemaDefinitionSectionTime = Regex.Replace(Regex.Replace(schemaDefinitionSectionTime, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.SectionTime>(dataSet.Identifier, 15000) != "" && schemaDefinitionSectionTime != _sdk.FindSchema<Types.SectionTime>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionResults = SchemaGenerator.GenerateAutomaticSchema<Types.Results>().ToJson();
                    schemaDefinitionResults = Regex.Replace(Regex.Replace(schemaDefinitionResults, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Results>(dataSet.Identifier, 15000) != "" && schemaDefinitionResults != _sdk.FindSchema<Types.Results>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionDriver = SchemaGenerator.GenerateAutomaticSchema<Types.Driver>().ToJson();
                    schemaDefinitionDriver = Regex.Replace(Regex.Replace(schemaDefinitionDriver, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Driver>(dataSet.Identifier, 15000) != "" && schemaDefinitionDriver != _sdk.FindSchema<Types.Driver>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionEntrant = SchemaGenerator.GenerateAutomaticSchema<Types.Entrant>().ToJson();
                    schemaDefinitionEntrant = Regex.Replace(Regex.Replace(schemaDefinitionEntrant, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Entrant>(dataSet.Identifier, 15000) != "" && schemaDefinitionEntrant != _sdk.FindSchema<Types.Entrant>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionTeam = SchemaGenerator.GenerateAutomaticSchema<Types.Team>().ToJson();
                    schemaDefinitionTeam = Regex.Replace(Regex.Replace(schemaDefinitionTeam, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Team>(dataSet.Identifier, 15000) != "" && schemaDefinitionTeam != _sdk.FindSchema<Types.Team>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionTireTypeStatus = SchemaGenerator.GenerateAutomaticSchema<Types.TireTypeStatus>().ToJson();
                    schemaDefinitionTireTypeStatus = Regex.Replace(Regex.Replace(schemaDefinitionTireTypeStatus, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.TireTypeStatus>(dataSet.Identifier, 15000) != "" && schemaDefinitionTireTypeStatus != _sdk.FindSchema<Types.TireTypeStatus>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionPitStop = SchemaGenerator.GenerateAutomaticSchema<Types.PitStop>().ToJson();
                    schemaDefinitionPitStop = Regex.Replace(Regex.Replace(schemaDefinitionPitStop, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.PitStop>(dataSet.Identifier, 15000) != "" && schemaDefinitionPitStop != _sdk.FindSchema<Types.PitStop>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionRacePass = SchemaGenerator.GenerateAutomaticSchema<Types.RacePass>().ToJson();
                    schemaDefinitionRacePass = Regex.Replace(Regex.Replace(schemaDefinitionRacePass, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.RacePass>(dataSet.Identifier, 15000) != "" && schemaDefinitionRacePass != _sdk.FindSchema<Types.RacePass>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionMessage = SchemaGenerator.GenerateAutomaticSchema<Types.Message>().ToJson();
                    schemaDefinitionMessage = Regex.Replace(Regex.Replace(schemaDefinitionMessage, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    // Message is the last timing type, so a mismatch here is reported only after
                    // all 16 earlier checks have passed.
                    if (_sdk.FindSchema<Types.Message>(dataSet.Identifier, 15000) != "" && schemaDefinitionMessage != _sdk.FindSchema<Types.Message>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    // Ok is returned from inside the loop, so once a Code has matched no later
                    // data set is looked at.
                    return RentaVexValidationResult.Ok;
                }
            }

            // Reached only when the loop finds no Code equal to dataSetCode, including when
            // GetDataSets returns an empty list.
            return RentaVexValidationResult.DataSetDoesNotExist;
        }
        
        /// <summary>
        /// Checks the same 12 types that CreateTrackData registers, in the order Weather,
        /// TrackTemperature, Loop, TrackSolution, Track, TrackIndex, Sequence, Segment, Section,
        /// MarshalSection, Series, HeartBeat. It applies the same pass rules as ValidateTimingData
        /// and returns at the first mismatch.
        /// </summary>
        public static RentaVexValidationResult ValidateTrackData(IRisServerSdk _sdk, string dataSetCode)
        {
            // Makes its own GetDataSets call, so validating timing data and then track data
            // fetches the list twice.
            var dataSets = _sdk.Management.GetDataSets(15000);
            foreach(var dataSet in dataSets)
            {
                // As in ValidateTimingData, only the first data set with an exactly matching Code
                // is checked.
                if (dataSetCode == dataSet.Code)
                {
                    var schemaDefinitionWeather = SchemaGenerator.GenerateAutomaticSchema<Types.Weather>().ToJson();
                    // Uses the same two-pass rewrite as the timing checks: each run from oneOf to
                    // the first } on a line becomes oneOf":[{}, and then the "$ref":"…" pairs are
                    // deleted.
                    schemaDefinitionWeather = Regex.Replace(Regex.Replace(schemaDefinitionWeather, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Weather>(dataSet.Identifier, 15000) != "" && schemaDefinitionWeather != _sdk.FindSchema<Types.Weather>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    // TrackTemperature is handled like EngineMileage. Its generated JSON is
                    // compared without the rewrite, and it is produced only when the stored schema
                    // is not "".
                    if (_sdk.FindSchema<Types.TrackTemperature>(dataSet.Identifier, 15000) != "" && SchemaGenerator.GenerateAutomaticSchema<Types.TrackTemperature>().ToJson() != _sdk.FindSchema<Types.TrackTemperature>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionLoop = SchemaGenerator.GenerateAutomaticSchema<Types.Loop>().ToJson();
                    schemaDefinitionLoop = Regex.Replace(Regex.Replace(schemaDefinitionLoop, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Loop>(dataSet.Identifier, 15000) != "" && schemaDefinitionLoop != _sdk.FindSchema<Types.Loop>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionTrackSolution = SchemaGenerator.GenerateAutomaticSchema<Types.TrackSolution>().ToJson();
                    schemaDefinitionTrackSolution = Regex.Replace(Regex.Replace(schemaDefinitionTrackSolution, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.TrackSolution>(dataSet.Identifier, 15000) != "" && schemaDefinitionTrackSolution != _sdk.FindSchema<Types.TrackSolution>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionTrack = SchemaGenerator.GenerateAutomaticSchema<Types.Track>().ToJson();
                    schemaDefinitionTrack = Regex.Replace(Regex.Replace(schemaDefinitionTrack, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Track>(dataSet.Identifier, 15000) != "" && schemaDefinitionTrack != _sdk.FindSchema<Types.Track>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionTrackIndex = SchemaGenerator.GenerateAutomaticSchema<Types.TrackIndex>().ToJson();
                    schemaDefinitionTrackIndex = Regex.Replace(Regex.Replace(schemaDefinitionTrackIndex, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.TrackIndex>(dataSet.Identifier, 15000) != "" && schemaDefinitionTrackIndex != _sdk.FindSchema<Types.TrackIndex>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    // Sequence, Segment and Section are checked in reverse alphabetical order,
                    // unlike their registration order. This affects only which mismatch is
                    // reported first.
                    var schemaDefinitionSequence = SchemaGenerator.GenerateAutomaticSchema<Types.Sequence>().ToJson();
                    schemaDefinitionSequence = Regex.Replace(Regex.Replace(schemaDefinitionSequence, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Sequence>(dataSet.Identifier, 15000) != "" && schemaDefinitionSequence != _sdk.FindSchema<Types.Sequence>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionSegment = SchemaGenerator.GenerateAutomaticSchema<Types.Segment>().ToJson();
                    schemaDefinitionSegment = Regex.Replace(Regex.Replace(schemaDefinitionSegment, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Segment>(dataSet.Identifier, 15000) != "" && schemaDefinitionSegment != _sdk.FindSchema<Types.Segment>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionSection = SchemaGenerator.GenerateAutomaticSchema<Types.Section>().ToJson();
                    schemaDefinitionSection = Regex.Replace(Regex.Replace(schemaDefinitionSection, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Section>(dataSet.Identifier, 15000) != "" && schemaDefinitionSection != _sdk.FindSchema<Types.Section>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionMarshalSection = SchemaGenerator.GenerateAutomaticSchema<Types.MarshalSection>().ToJson();
                    schemaDefinitionMarshalSection = Regex.Replace(Regex.Replace(schemaDefinitionMarshalSection, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.MarshalSection>(dataSet.Identifier, 15000) != "" && schemaDefinitionMarshalSection != _sdk.FindSchema<Types.MarshalSection>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionSeries = SchemaGenerator.GenerateAutomaticSchema<Types.Series>().ToJson();
                    schemaDefinitionSeries = Regex.Replace(Regex.Replace(schemaDefinitionSeries, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    if (_sdk.FindSchema<Types.Series>(dataSet.Identifier, 15000) != "" && schemaDefinitionSeries != _sdk.FindSchema<Types.Series>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    var schemaDefinitionHeartBeat = SchemaGenerator.GenerateAutomaticSchema<Types.HeartBeat>().ToJson();
                    schemaDefinitionHeartBeat = Regex.Replace(Regex.Replace(schemaDefinitionHeartBeat, @"oneOf.*?}", "oneOf\":[{}"), @"""[$]ref"":"".*?""", "");
                    // HeartBeat is checked last, so a mismatch here means all 11 earlier track
                    // types passed.
                    if (_sdk.FindSchema<Types.HeartBeat>(dataSet.Identifier, 15000) != "" && schemaDefinitionHeartBeat != _sdk.FindSchema<Types.HeartBeat>(dataSet.Identifier, 15000))
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    // Returning Ok inside the loop ends the search, so other data sets with the
                    // same Code are never examined.
                    return RentaVexValidationResult.Ok;
                }
            }

            // Returned when no Code matched, including when GetDataSets returned an empty list.
            return RentaVexValidationResult.DataSetDoesNotExist;
        }
    }
}
