/*
 * Checks whether the schemas registered on a RIS dataset still match what the current C# types
 * generate. Each Validate method finds the dataset whose Code equals the given code. For each type
 * in its group, it generates a fresh schema through SchemaGenerator, rewrites its oneOf fragments
 * with one regex, and compares the result with the text FindSchema returns. The groups and their
 * order mirror what RentaVexCreator registers. The result is DataSetDoesNotExist when no code
 * matches, SchemaDoesNotMatch at the first differing type, and Ok otherwise.
 */
using VALRAVIA.RIS.Sdk;
using System.Text.RegularExpressions;
using GaldaLin.EnumTypes;
using GaldaLin.Types;
using TPMSTypes = GaldaLin.Types.TPMSTypes;
using ExtendedTelemetryTypes = GaldaLin.Types.ExtendedTelemetryTypes;

namespace GaldaLin.Utilities
{
    /// <summary>
    /// Holds no state. Every method calls GetDataSets afresh, so each validation sees the server's
    /// current list of datasets.
    /// </summary>
    public static class RentaVexValidator
    {
        /// <summary>
        /// This function will automatically validate the dorriria tire telemetry schema across data set code parameter.
        /// 1) TPMSList
        /// 2) Tire
        /// 3) SidewallShoulderTempList
        /// 4) TireStint
        /// </summary>
        /// <param name="dataSetCode"></param>
        public static RentaVexValidationResult ValidateTireTelemetry(IRisServerSdk _sdk, string dataSetCode)
        {

            // Datasets are scanned in the order GetDataSets returns them. The first one with a
            // matching Code decides the result, so later datasets sharing that code are never
            // checked.
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataSet in _sdk.Management.GetDataSets())
            {

                // This is an exact, case-sensitive string match, so a code of ab does not match
                // AB.
                if (dataSetCode == _dataSet.Code)
                {

                    string generatedSchema = SchemaGenerator.GenerateAutomaticSchema<TPMSList>().ToJson();
                    // FindSchema is keyed by the dataset's Identifier, not by the code the caller
                    // passed, which is why the dataset must be found first.
                    var registeredSchema = _sdk.FindSchema<TPMSList>(_dataSet.Identifier);

                    // The pattern lazily matches from oneOf to the nearest closing brace. Since .
                    // does not cross a line break, the match stays within one line, and each match
                    // becomes oneOf":[{}. For example, "oneOf":[{"type":"null"},{"$ref":"#/x"}]
                    // turns into "oneOf":[{},{"$ref":"#/x"}]. Only the generated side is
                    // rewritten, so the rest of the text must be identical to the registered
                    // schema, whitespace included.
                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        // Returning here skips the remaining three types, so a TPMSList mismatch
                        // hides any mismatch in later schemas.
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    // The same two variables are reused for each type. Adding a type to this group
                    // means copying this block and adding a matching registration in
                    // CreateTireTelemetry.
                    generatedSchema = SchemaGenerator.GenerateAutomaticSchema<Tire>().ToJson();
                    registeredSchema = _sdk.FindSchema<Tire>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    generatedSchema = SchemaGenerator.GenerateAutomaticSchema<TPMSTypes.SidewallShoulderTempList>().ToJson();
                    registeredSchema = _sdk.FindSchema<TPMSTypes.SidewallShoulderTempList>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    // TireStint is the last check. Reaching it means the first three types already
                    // matched.
                    generatedSchema = SchemaGenerator.GenerateAutomaticSchema<TPMSTypes.TireStint>().ToJson();
                    registeredSchema = _sdk.FindSchema<TPMSTypes.TireStint>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    // Ok is returned only after all four comparisons succeed for the first
                    // matching dataset.
                    return RentaVexValidationResult.Ok;
                }
            }
            // Reached only when no dataset code equals dataSetCode, including when GetDataSets
            // yields nothing. A null code matches only a dataset whose Code is null.
            return RentaVexValidationResult.DataSetDoesNotExist;
        }

        /// <summary>
        /// This function will automatically validate the dorriria base telemetry schema across data set code parameter.
        /// 1) BaseTelemetry
        /// </summary>
        /// <param name="dataSetCode"></param>
        public static RentaVexValidationResult ValidateBaseTelemetry(IRisServerSdk _sdk, string dataSetCode)
        {

            // Uses the same scan as the tire check, but with a single type to compare.
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataSet in _sdk.Management.GetDataSets())
            {
                
                if (dataSetCode == _dataSet.Code)
                {
                    // The registered schema is read before the fresh one is generated. Each value
                    // is computed on its own before the comparison, so this order does not change
                    // the result.
                    var registeredSchema = _sdk.FindSchema<BaseTelemetryList>(_dataSet.Identifier);
                    string generatedSchema = SchemaGenerator.GenerateAutomaticSchema<BaseTelemetryList>().ToJson();
                    
                    // One comparison decides the result: any difference, even in whitespace, gives
                    // SchemaDoesNotMatch.
                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    return RentaVexValidationResult.Ok;
                }
            }
            return RentaVexValidationResult.DataSetDoesNotExist;
        }

        /// <summary>
        /// This function will automatically validate the dorriria extended telemetry schema across data set code parameter.
        /// 1) ExtendedTelemetry
        /// 2) FuelUsage
        /// </summary>
        /// <param name="dataSetCode"></param>
        public static RentaVexValidationResult ValidateExtendedTelemetry(IRisServerSdk _sdk, string dataSetCode)
        {
            // Checks ExtendedTelemetryList, then FuelUsage, stopping at the first mismatch.
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataSet in _sdk.Management.GetDataSets())
            {

                if (dataSetCode == _dataSet.Code) { 
                    string generatedSchema = SchemaGenerator.GenerateAutomaticSchema<ExtendedTelemetryList>().ToJson();
                    var registeredSchema = _sdk.FindSchema<ExtendedTelemetryList>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    // FuelUsage is compared as its own registered schema, matching the second
                    // registration in CreateExtendedTelemetry.
                    generatedSchema = SchemaGenerator.GenerateAutomaticSchema<ExtendedTelemetryTypes.FuelUsage>().ToJson();
                    registeredSchema = _sdk.FindSchema<ExtendedTelemetryTypes.FuelUsage>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    return RentaVexValidationResult.Ok;
                }
            }
            return RentaVexValidationResult.DataSetDoesNotExist;
        }
        

        /// <summary>
        /// This function will automatically validate the dorriria television telemetry schema across data set code parameter.
        /// 1) TelevisionTelemetry
        /// 2) TrackMap
        /// </summary>
        /// <param name="dataSetCode"></param>
        public static RentaVexValidationResult ValidateTelevisionTelemetry(IRisServerSdk _sdk, string dataSetCode)
        {
            // Validates TelevisionTelemetryList and then TrackMapList, the order in which
            // CreateTelevisionTelemetry registers them.
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataSet in _sdk.Management.GetDataSets())
            {

                if (dataSetCode == _dataSet.Code)
                {

                    string generatedSchema = SchemaGenerator.GenerateAutomaticSchema<TelevisionTelemetryList>().ToJson();
                    var registeredSchema = _sdk.FindSchema<TelevisionTelemetryList>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    // A TrackMapList mismatch is reported only if the television schema already
                    // matched.
                    generatedSchema = SchemaGenerator.GenerateAutomaticSchema<TrackMapList>().ToJson();
                    registeredSchema = _sdk.FindSchema<TrackMapList>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    return RentaVexValidationResult.Ok;
                }
            }
            return RentaVexValidationResult.DataSetDoesNotExist;
        }

        /// <summary>
        /// This function will automatically validate the dorriria special telemetry schema across data set code parameter.
        /// 1) SpecialTelemetry
        /// </summary>
        /// <param name="dataSetCode"></param>
        public static RentaVexValidationResult ValidateSpecialTelemetry(IRisServerSdk _sdk, string dataSetCode)
        {
            // SpecialTelemetry has no list wrapper, so the record type itself is the registered
            // schema.
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataSet in _sdk.Management.GetDataSets())
            {

                if (dataSetCode == _dataSet.Code)
                {
                    string generatedSchema = SchemaGenerator.GenerateAutomaticSchema<SpecialTelemetry>().ToJson();
                    var registeredSchema = _sdk.FindSchema<SpecialTelemetry>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    return RentaVexValidationResult.Ok;
                }
            }
            return RentaVexValidationResult.DataSetDoesNotExist;
        }

        /// <summary>
        /// This function will automatically validate the dorriria hybrid telemetry schema across data set code parameter.
        /// 1) HybridTelemetry
        /// 2) HybridStart
        /// </summary>
        /// <param name="dataSetCode"></param>
        public static RentaVexValidationResult ValidateHybridTelemetry(IRisServerSdk _sdk, string dataSetCode)
        {
            // Compares HybridTelemetryList, then HybridStart. HybridStart is not a list wrapper,
            // so it is checked as a single-record schema.
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataSet in _sdk.Management.GetDataSets())
            {

                if (dataSetCode == _dataSet.Code)
                {
                    string generatedSchema = SchemaGenerator.GenerateAutomaticSchema<HybridTelemetryList>().ToJson();
                    var registeredSchema = _sdk.FindSchema<HybridTelemetryList>(_dataSet.Identifier);

                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    // Reached only if HybridTelemetryList matched.
                    generatedSchema = SchemaGenerator.GenerateAutomaticSchema<HybridStart>().ToJson();
                    registeredSchema = _sdk.FindSchema<HybridStart>(_dataSet.Identifier);
                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }
                    return RentaVexValidationResult.Ok;
                }
            }
            return RentaVexValidationResult.DataSetDoesNotExist;
        }
        /// <summary>
        /// This function will automatically validate the dorriria location telemetry schema across data set code parameter
        /// 1) LocationTelemetry
        /// </summary>
        /// <param name="_sdk"></param>
        /// <param name="dataSetCode"></param>
        /// <returns></returns>
        public static RentaVexValidationResult ValidateLocationTelemetry(IRisServerSdk _sdk, string dataSetCode)
        {
            // Location telemetry is validated as its own schema, separate from the television
            // group that also carries GPS.
            foreach (VALRAVIA.RIS.Sdk.Types.DataSet _dataSet in _sdk.Management.GetDataSets())
            {

                if (dataSetCode == _dataSet.Code)
                {
                    // As in the base check, the registered schema is read before the fresh one is
                    // generated.
                    var registeredSchema = _sdk.FindSchema<LocationTelemetryList>(_dataSet.Identifier);
                    string generatedSchema = SchemaGenerator.GenerateAutomaticSchema<LocationTelemetryList>().ToJson();

                    // The obsolete properties of LocationTelemetry are still members of the type.
                    // Removing them would change the generated schema and make this comparison
                    // fail against a schema registered before the change.
                    if (Regex.Replace(generatedSchema, @"oneOf.*?}", "oneOf\":[{}") != registeredSchema)
                    {
                        return RentaVexValidationResult.SchemaDoesNotMatch;
                    }

                    return RentaVexValidationResult.Ok;
                }
            }
            return RentaVexValidationResult.DataSetDoesNotExist;
        }
    }
}
