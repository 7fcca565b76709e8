/*
 * Outcome of a base schema check: Ok, DataSetDoesNotExist or SchemaDoesNotMatch; without
 * StringEnumConverter, Json.NET writes it as a number.
 */
using NJsonSchema;
using Newtonsoft.Json.Linq;
using VALRAVIA.RIS.BaseSchema.Properties;

namespace VALRAVIA.RIS.BaseSchema.Utils
{
    public enum BaseSchemaValidationResult
    {
        Ok,
        DataSetDoesNotExist,
        SchemaDoesNotMatch,
    }
}
