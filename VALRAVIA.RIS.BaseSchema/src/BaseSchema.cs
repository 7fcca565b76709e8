/*
 * Entry point to the schema table; each SchemaDefinitions read builds a new BaseSchemaDefinitions,
 * and AllTypes lists its types.
 */
using VALRAVIA.RIS.BaseSchema.Utils;
using VALRAVIA.RIS.BaseSchema.Types;

namespace VALRAVIA.RIS.BaseSchema
{
    public sealed class BaseSchema
    {
        public BaseSchemaDefinitions SchemaDefinitions => new BaseSchemaDefinitions();

        public System.Collections.Generic.IEnumerable<System.Type> AllTypes => SchemaDefinitions.AllTypes;
    }
}
