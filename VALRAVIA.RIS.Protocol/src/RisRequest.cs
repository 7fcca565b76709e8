/*
 * Wraps a parsed v1 RisRequest envelope and exposes its conversation id, message type name and
 * payload bytes.
 */
using System;
using Google.Protobuf;
using Newtonsoft.Json;

namespace VALRAVIA.RIS.Protocol
{
    public class RisRequest
    {
        private readonly VALRAVIA.RIS.Protocol.v1.RisRequest _Message;

        public RisRequest(object message)
        {
            // A null or any other type fails this test and throws.
            if (!(message is VALRAVIA.RIS.Protocol.v1.RisRequest))
            {
                throw new InvalidOperationException($"Message should be assignable to a Google Protocol Buffer RisRequest.");
            }

            _Message = (VALRAVIA.RIS.Protocol.v1.RisRequest)message;
        }

        public string ConversationId => _Message.ConversationId;
        public string MessageType => _Message.MessageType;
        /// <summary>
        /// ToByteArray builds a new array on each read.
        /// </summary>
        public byte[] Message => _Message.Message.ToByteArray();
    }
}
