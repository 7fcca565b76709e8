/*
 * Pairs a type with its JSON schema text; only this assembly can construct one, but both
 * properties stay settable.
 */
using System;

namespace VALRAVIA.RIS.BaseSchema.Utils
{
    public class CustomObjectSchema
    {
        internal CustomObjectSchema(Type type, string schema)
        {
            Type = type;
            Schema = schema;
        }

        public Type Type { get; set; }

        public string Schema { get; set; }
    }
}
