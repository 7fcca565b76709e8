/*
 * Signature for handlers given a custom object's identifier, type and value.
 */
namespace VALRAVIA.RIS.Sdk
{
    public delegate void CustomObjectEventHandler(string identifier, System.Type type, object customObject);
}
