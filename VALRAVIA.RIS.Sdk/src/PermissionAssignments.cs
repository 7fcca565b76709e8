using System.Collections.Generic;

namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// Server-wide permissions and per data set permissions granted to a role.
    /// </summary>
    public class PermissionAssignments
    {
        public IEnumerable<Types.Permission> Permissions { get; set; } = new Types.Permission[0];

        public IEnumerable<DataSetPermissionAssignment> DataSetPermissions { get; set; } = new DataSetPermissionAssignment[0];
    }

    /// <summary>
    /// One permission on the data set with the given identifier.
    /// </summary>
    public class DataSetPermissionAssignment
    {
        public string DataSetIdentifier { get; set; }

        public Types.DataSetPermission Permission { get; set; }
    }
}
