namespace VALRAVIA.RIS.Sdk.Types.ProtocolHelpers
{
    /// <summary>
    /// The SDK's permission enums have the same members in the same order as the protocol's, so
    /// each value maps over by number.
    /// </summary>
    internal static class PermissionAssignmentProtocolHelper
    {
        public static Protocol.v1.PermissionAssignment ToProtocol(Permission permission)
        {
            return new Protocol.v1.PermissionAssignment
            {
                Permission = (Protocol.v1.Permissions) permission
            };
        }

        public static Protocol.v1.DataSetPermissionAssignment ToProtocol(Sdk.DataSetPermissionAssignment assignment)
        {
            return new Protocol.v1.DataSetPermissionAssignment
            {
                DataSetIdentifier = assignment.DataSetIdentifier,
                Permission = (Protocol.v1.DataSetPermissions) assignment.Permission
            };
        }
    }
}
