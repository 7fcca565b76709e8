/*
 * Event object carrying one received FmsgMessage, whose reference is fixed at construction.
 */
using VALRAVIA.Fmsg.Protocol;

namespace VALRAVIA.Fmsg.Messages
{
    class MessageReceivedEvent : IFmsgEvent
    {
        public readonly FmsgMessage Message;

        public MessageReceivedEvent(FmsgMessage message)
        {
            Message = message;
        }
    }
}
