using System.Linq;
using VALRAVIA.RIS.Sdk;

namespace VALRAVIA.RIS.BaseSchema.Utils
{
    public static class BaseSchemaCreator
    {
        /// <summary>
        /// Registers the base schema on the RIS-server for the given dataset identifier.
        /// </summary>
        /// <param name="sdk">The RIS server SDK.</param>
        /// <param name="datasetIdentifier">The dataset identifier.</param>
        /// <returns>Number of schema's that were registered.</returns>
        public static int Create(IRisServerSdk sdk, string datasetIdentifier)
        {
            BaseSchema baseSchema = new BaseSchema();

            foreach (CustomObjectSchema customObjectSchema in baseSchema.SchemaDefinitions.All)
            {
                sdk.Management.RegisterSchema(datasetIdentifier, customObjectSchema.Type, customObjectSchema.Schema);
            }

            // The count is of the definitions, not of successful server calls, since any failure
            // throws before this point.
            return baseSchema.SchemaDefinitions.All.Count();
        }

        /// <summary>
        /// Registers the base schema asynchronously on the RIS-server for the given dataset identifier.
        /// </summary>
        /// <param name="sdk">The RIS server SDK.</param>
        /// <param name="datasetIdentifier">The dataset identifier.</param>
        /// <returns>Number of schema's that were registered.</returns>
        public static async System.Threading.Tasks.Task<int> CreateAsync(IRisServerSdk sdk, string datasetIdentifier)
        {
            BaseSchema baseSchema = new BaseSchema();

            // Registrations are awaited one at a time, so the server sees them in the same order
            // as the synchronous version.
            foreach (CustomObjectSchema customObjectSchema in baseSchema.SchemaDefinitions.All)
            {
                await sdk.Management.RegisterSchemaAsync(datasetIdentifier, customObjectSchema.Type, customObjectSchema.Schema)
                         .ConfigureAwait(false);
            }

            return baseSchema.SchemaDefinitions.All.Count();
        }
    }
}
