namespace VALRAVIA.Fmsg.Protocol
{
    public class FmsgMessage
    {
        public FmsgMessage(string messageType, byte[] data)
        {
            MessageType = messageType;
            Data = data;
        }

        public string MessageType { get; }

        public byte[] Data { get; }
    }
}
