namespace VALRAVIA.RIS.Sdk.Types
{
    public class User
    {
        public string Identifier { get; set; }

        public string Name { get; set; }

        public bool IsAdministrator { get; set; }

        public string[] RoleIdentifiers { get; set; }
    }
}
