/*
 * Declares a factory that produces a typed custom object set for each element type.
 */
namespace VALRAVIA.RIS.Sdk.Data
{
    internal interface ICustomObjectSetBuilder
    {
        IClientCustomObjectSet<T> BuildCustomObjectSet<T>();
    }
}
