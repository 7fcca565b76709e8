namespace VALRAVIA.RIS.Sdk.Types
{
    /// <summary>
    /// A stored custom object with its identifier and the sequence number paging continues from.
    /// </summary>
    public class CustomObject<T>
    {
        public string ObjectIdentifier { get; set; }

        public long SequenceNumber { get; set; }

        public T Object { get; set; }
    }
}
