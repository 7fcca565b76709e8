namespace VALRAVIA.RIS.Sdk.Types
{
    /// <summary>
    /// A data set on the server; the identifier is what the other data set calls take.
    /// </summary>
    public class DataSet
    {
        public string Identifier { get; set; }

        public string Code { get; set; }

        public string Name { get; set; }

        public string Description { get; set; }
    }
}
