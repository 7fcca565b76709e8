using NJsonSchema;
using NJsonSchema.Generation;

namespace quateVia
{
    internal static class SchemaGenerator
    {
        /// <summary>
        /// Simple hand-crafted Lap schema.
        /// Only the properties we actually need are defined; since AdditionalProperties = false,
        /// this effectively behaves like "only the properties you define".
        /// </summary>
        public static string GenerateManualLapSchema()
        {
            // Single quotes are not valid JSON; a consumer must accept them or convert them.
            // Additional properties are rejected, so a new Lap field needs a schema entry here.
            return @"
                {
                  '$schema': 'http://json-schema.org/draft-04/schema#',
                  'type': 'object',
                  'title': 'Lap',
                  'additionalProperties': false,
                  'properties': {
                    'Number': {
                      'type': 'integer',
                      'format': 'int32'
                    },
                    'Time': {
                      'type': 'integer',
                      'format': 'int64'
                    }
                  }
                }";
        }

        /// <summary>
        /// Automatic schema generator based on TObject.
        /// </summary>
        public static string GenerateAutomaticSchema<TObject>()
        {
            // FlattenInheritanceHierarchy folds base-class properties into each type's schema
            // instead of using allOf references.
            var settings = new JsonSchemaGeneratorSettings
            {
                FlattenInheritanceHierarchy = true,
                GenerateKnownTypes = true,
                GenerateXmlObjects = false,
                SchemaNameGenerator = new DefaultSchemaNameGenerator(),
                TypeNameGenerator = new DefaultTypeNameGenerator()
            };

            var generator = new JsonSchemaGenerator(settings);
            JsonSchema schema = generator.Generate(typeof(TObject));
            return schema.ToJson();
        }
    }
}
