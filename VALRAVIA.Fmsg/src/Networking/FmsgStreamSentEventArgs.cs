/*
 * Event data for MessageSent, carrying the message whose serialized bytes were fully written.
 */
using VALRAVIA.Fmsg.Protocol;

namespace VALRAVIA.Fmsg.Networking
{
    public class FmsgStreamSentEventArgs
    {
        public FmsgStreamSentEventArgs(FmsgMessage message)
        {
            Message = message;
        }

        public FmsgMessage Message { get; }
    }
}
