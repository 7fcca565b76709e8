/*
 * Converts Protobuf messages into outgoing envelopes, tagging each serialized payload with its
 * type's namespace-qualified name so the receiver can tell which message type to parse.
 */
using Google.Protobuf;
using VALRAVIA.Fmsg.Protocol;
using VALRAVIA.RIS.Protocol.v1;

namespace VALRAVIA.RIS.Networking
{
    internal static class MessageExtensions
    {
        public static FmsgMessage ToFmsgMessage(this IMessage message)
        {
            // For a message class Foo in namespace A.B this yields "A.B.Foo".
            var messageType = $"{message.GetType().Namespace}.{message.GetType().Name}";
            var messageData = message.ToByteArray();

            return new FmsgMessage(messageType, messageData);
        }

        public static RisRequest ToRisRequest(this IMessage message, string conversationId)
        {
            var messageType = $"{message.GetType().Namespace}.{message.GetType().Name}";
            var messageData = message.ToByteArray();

            // Copies the serialized bytes into an immutable ByteString.
            return new RisRequest { ConversationId = conversationId, MessageType = messageType, Message = ByteString.CopyFrom(messageData, 0, messageData.Length) };
        }
    }

}
