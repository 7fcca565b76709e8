/*
 * Builds protobuf messages from raw bytes. One method finds a message class in this assembly by
 * its full name and fills a new instance; the other parses a v1 RisRequest envelope and wraps it.
 */
using System;
using System.Linq;
using System.Reflection;
using Google.Protobuf;
using Google.Protobuf.Collections;


namespace VALRAVIA.RIS.Protocol
{
    public static class MessageFactory
    {
        public static object CreateProtocolMessage(string messageType, byte[] message)
        {
            // Single throws unless exactly one IMessage class has Namespace.Name equal to
            // messageType, and that class needs a public parameterless constructor.
            var risMessage = (IMessage)Activator.CreateInstance(
                Assembly.GetExecutingAssembly().GetTypes()
                    .Where(x => x.GetInterfaces().Contains(typeof(IMessage))
                                && x != typeof(IMessage)).Single(x => { return $"{x.Namespace}.{x.Name}" == messageType; }));
            risMessage.MergeFrom(message);
            return risMessage;
        }

        public static RisRequest CreateRisRequestMessage(byte[] buffer)
        {
            var risRequest = new VALRAVIA.RIS.Protocol.v1.RisRequest();
#pragma warning disable CS0618 // Type or member is obsolete
            risRequest.MergeFrom(new CodedInputStream(buffer));
#pragma warning restore CS0618 // Type or member is obsolete
            return new RisRequest(risRequest);
        }

    }
}
