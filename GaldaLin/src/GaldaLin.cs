/*
 * Builds JSON schemas from C# types with NJsonSchema. RentaVexCreator registers this output and
 * RentaVexValidator compares against it, so both rely on this one set of settings.
 */
namespace GaldaLin
{
    public class GaldaLin
    {

        public GaldaLin() { }
    }
    internal class SchemaGenerator
    {
        internal static NJsonSchema.JsonSchema GenerateAutomaticSchema<T>()
        {
            NJsonSchema.Generation.JsonSchemaGeneratorSettings settings = new ();
            settings.FlattenInheritanceHierarchy = true;
            settings.GenerateKnownTypes = true;
            settings.GenerateXmlObjects = false;
            settings.DefaultReferenceTypeNullHandling = NJsonSchema.Generation.ReferenceTypeNullHandling.Null;
            settings.SchemaNameGenerator = new NJsonSchema.Generation.DefaultSchemaNameGenerator();
            settings.TypeNameGenerator = new NJsonSchema.DefaultTypeNameGenerator();
            NJsonSchema.Generation.JsonSchemaGenerator generator = new (settings);
            // Generate runs on a thread-pool task and the caller blocks on Result, so any failure
            // surfaces wrapped in an AggregateException.
            return System.Threading.Tasks.Task.Run(() => generator.Generate(typeof(T))).Result;
        }
    }
}
