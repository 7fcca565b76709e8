/*
 * Lists six data set permissions, numbered 0 to 5 in declaration order.
 */
namespace VALRAVIA.RIS.Sdk.Types
{
    public enum DataSetPermission
    {
        CreateCustomObject,
        ModifyCustomObject,
        DeleteCustomObject,
        QueryCustomObject,
        SubscribeToCustomObjectEvents,
        ManageJsonSchemas
    }
}
