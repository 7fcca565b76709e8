/*
 * Lists eleven permissions, numbered 0 to 10 in declaration order; inserting a member renumbers
 * the ones after it.
 */
namespace VALRAVIA.RIS.Sdk.Types
{
    public enum Permission
    {
        ManageUsers,
        ManageRoles,
        ManageDataSets,
        ManageConfiguration,
        QueryPings,
        QueryDataSets,
        QueryRoles,
        QueryConnectedClients,
        DownloadLogFiles,
        Synchronization,
        QueryEventLogs
    }
}
