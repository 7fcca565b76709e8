/*
 * Checks that a dataset exists on the server and that every base schema stored for it equals the
 * local copy, in blocking and awaitable forms. Both forms first look up the dataset. They then
 * fetch each type's server schema through the SDK and pass it, with the local text, to
 * BaseSchemaComparer. The result is Ok only if every comparison matches.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using VALRAVIA.RIS.Sdk;

namespace VALRAVIA.RIS.BaseSchema.Utils
{
    public static class BaseSchemaValidator
    {
        /// <summary>
        /// Validate if the base schema is available on the RIS-server for the given dataset identifier.
        /// </summary>
        /// <param name="sdk">The RIS server SDK.</param>
        /// <param name="datasetIdentifier">The dataset identifier.</param>
        public static BaseSchemaValidationResult Validate(IRisServerSdk sdk, string datasetIdentifier)
        {
            // Identifiers are compared with string ==, so the match is exact and case-sensitive;
            // the full data set list is fetched for this check.
            if (sdk.Management.GetDataSets().FirstOrDefault(x => x.Identifier == datasetIdentifier) == null)
            {
                return BaseSchemaValidationResult.DataSetDoesNotExist;
            }

            BaseSchema baseSchema = new BaseSchema();
            // All stops at the first mismatch, so later schemas are not fetched from the server.
            if (baseSchema.SchemaDefinitions.All.All(schemaDefinition => SchemaMatchesBaseSchema(sdk, datasetIdentifier, schemaDefinition)))
            {
                return BaseSchemaValidationResult.Ok;
            }
            return BaseSchemaValidationResult.SchemaDoesNotMatch;
        }

        /// <summary>
        /// Validate if the base schema is available asynchronously on the RIS-server for the given dataset identifier.
        /// </summary>
        /// <param name="sdk">The RIS server SDK.</param>
        /// <param name="datasetIdentifier">The dataset identifier.</param>
        public static async Task<BaseSchemaValidationResult> ValidateAsync(IRisServerSdk sdk, string datasetIdentifier)
        {
            if ((await sdk.Management.GetDataSetsAsync().ConfigureAwait(false)).FirstOrDefault(x => x.Identifier == datasetIdentifier) == null)
            {
                return BaseSchemaValidationResult.DataSetDoesNotExist;
            }

            BaseSchema baseSchema = new BaseSchema();
            // Unlike the blocking form, this starts every fetch and comparison at once and waits
            // for all of them; if any of them throws, the await rethrows.
            bool[] results = await Task.WhenAll(
                    baseSchema.SchemaDefinitions.All
                        .Select(schemaDefinition => SchemaMatchesBaseSchemaAsync(sdk, datasetIdentifier, schemaDefinition)))
                .ConfigureAwait(false);
            return results.All(b => b)
                ? BaseSchemaValidationResult.Ok
                : BaseSchemaValidationResult.SchemaDoesNotMatch;
        }

        private static bool SchemaMatchesBaseSchema(IRisServerSdk sdk, string datasetIdentifier, CustomObjectSchema customObjectSchema)
        {
            // If only one of the server and local strings is null, the comparer reports a
            // mismatch.
            string schemaString = sdk.FindSchema(datasetIdentifier, customObjectSchema.Type);

            string baseSchemaString = customObjectSchema.Schema;

            return BaseSchemaComparer.AreEqual(schemaString, baseSchemaString);
        }

        private static async Task<bool> SchemaMatchesBaseSchemaAsync(IRisServerSdk sdk, string datasetIdentifier, CustomObjectSchema customObjectSchema)
        {
            string schemaString = await sdk.FindSchemaAsync(datasetIdentifier, customObjectSchema.Type)
                .ConfigureAwait(false);

            string baseSchemaString = customObjectSchema.Schema;

            return await BaseSchemaComparer.AreEqualAsync(schemaString, baseSchemaString)
                .ConfigureAwait(false);
        }
    }
}
