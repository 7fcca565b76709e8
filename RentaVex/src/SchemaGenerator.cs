using NJsonSchema;
using NJsonSchema.Generation;

namespace RentaVex
{
    /// <summary>
    /// Builds NJsonSchema schemas from .NET types so they can be registered or compared as JSON
    /// text.
    /// </summary>
    class SchemaGenerator
    {
        /// <summary>
        /// Every caller relies on these fixed settings giving the same JSON for the same type, so
        /// that later text comparisons stay stable.
        /// </summary>
        internal static JsonSchema GenerateAutomaticSchema<T>()
        {
            var settings = new JsonSchemaGeneratorSettings 
            {
                FlattenInheritanceHierarchy = true,
                GenerateKnownTypes = true,
                GenerateXmlObjects = false,
                DefaultReferenceTypeNullHandling = ReferenceTypeNullHandling.Null,
                SchemaNameGenerator = new DefaultSchemaNameGenerator(),
                TypeNameGenerator = new DefaultTypeNameGenerator()
            };
            var generator = new JsonSchemaGenerator(settings);
            // Generation runs on a thread-pool task and the caller blocks on Result until the
            // schema is ready.
            // A failure inside Generate comes out here wrapped in an AggregateException.
            return Task.Run(() => { return generator.Generate(typeof(T)); }).Result;
        }
    }
}
