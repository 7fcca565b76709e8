namespace VALRAVIA.RIS.Sdk.Subscriptions.CustomObjects
{
    /// <summary>
    /// The private constructor limits instances to the three kinds below, one per custom object
    /// event.
    /// </summary>
    public class CustomObjectEventKind : EventKind
    {
        public static CustomObjectEventKind Created = new CustomObjectEventKind("Created");
        public static CustomObjectEventKind Modified = new CustomObjectEventKind("Modified");
        public static CustomObjectEventKind Deleted = new CustomObjectEventKind("Deleted");

        private CustomObjectEventKind(string kind) : base(kind)
        {
        }
    }
}
