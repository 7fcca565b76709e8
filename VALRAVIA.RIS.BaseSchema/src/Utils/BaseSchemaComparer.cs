/*
 * Decides whether two JSON schema texts mean the same schema by parsing each with NJsonSchema and
 * comparing the re-serialized output, in blocking and awaitable forms.
 */
using System;
using System.Threading.Tasks;
using NJsonSchema;

namespace VALRAVIA.RIS.BaseSchema.Utils
{
    internal static class BaseSchemaComparer
    {
        public static bool AreEqual(string schema1, string schema2)
        {
            // Identical text, or two nulls, matches without parsing; after that, a single null
            // never matches.
            if (schema1 == schema2)
                return true;

            if (schema1 == null || schema2 == null)
                return false;

            // Re-serializing evens out formatting such as whitespace before the ordinal compare;
            // .Result blocks, and a parse failure surfaces wrapped in AggregateException.
            string jsonSchema1 = JsonSchema.FromJsonAsync(schema1).Result.ToJson();
            string jsonSchema2 = JsonSchema.FromJsonAsync(schema2).Result.ToJson();

            return jsonSchema1.Equals(jsonSchema2, StringComparison.Ordinal);
        }

        public static async Task<bool> AreEqualAsync(string schema1, string schema2)
        {
            if (schema1 == schema2)
                return true;

            if (schema1 == null || schema2 == null)
                return false;

            string jsonSchema1 = (await JsonSchema.FromJsonAsync(schema1).ConfigureAwait(false)).ToJson();
            string jsonSchema2 = (await JsonSchema.FromJsonAsync(schema2).ConfigureAwait(false)).ToJson();

            return jsonSchema1.Equals(jsonSchema2, StringComparison.Ordinal);
        }
    }
}
