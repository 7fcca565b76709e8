namespace VALRAVIA.RIS.Sdk.Types
{
    public class Role
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        public PermissionAssignments Permissions { get; set; }
    }
}
