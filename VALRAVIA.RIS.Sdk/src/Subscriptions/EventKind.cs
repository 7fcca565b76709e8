namespace VALRAVIA.RIS.Sdk.Subscriptions
{
    /// <summary>
    /// Base of the event kinds a subscription can be made for. Each kind is one shared instance,
    /// so kinds compare by reference.
    /// </summary>
    public class EventKind
    {
        private readonly string _Kind;

        protected EventKind(string kind)
        {
            _Kind = kind;
        }

        public override string ToString()
        {
            return _Kind;
        }
    }
}
