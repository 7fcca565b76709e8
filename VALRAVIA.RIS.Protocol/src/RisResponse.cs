using System;
using Google.Protobuf;
using Newtonsoft.Json;


namespace VALRAVIA.RIS.Protocol
{
    public class RisResponse
    {
        private readonly IMessage _Message;

        /// <summary>
        /// Wrapper for VALRAVIA RIS response message.
        /// Data access to the class is through properties only and the Namespace/Type is available through the <see cref="PayloadType"/> property.
        /// The name of the class should end by "Response" or "Event" to be accepted by this implementation.
        /// </summary>
        /// <param name="message">Instance of the Google Protocol Buffer versioned message to wrap. The class name should end by "Response" or "Event"</param>
        /// <exception cref="InvalidOperationException">When the message doesn't end by "Response" or "Event"</exception>
        public RisResponse(object message)
        {
            // Checking only the class name suffix lets any IMessage called "...Response" or
            // "...Event" through, whatever its namespace.
            IMessage actualMessage = message as IMessage;
            if (actualMessage == null 
                || (!actualMessage.GetType().Name.EndsWith("Response")
                && !actualMessage.GetType().Name.EndsWith("Event")))
            {
                throw new InvalidOperationException($"Message should be assignable to a Google Protocol Buffer Response.");
            }

            _Message = actualMessage;
        }

        /// <summary>
        /// This format matches what MessageFactory.CreateProtocolMessage looks up, so the receiver
        /// can rebuild the payload.
        /// </summary>
        public string PayloadType => $"{_Message.GetType().Namespace}.{_Message.GetType().Name}";
        public byte[] Payload => _Message.ToByteArray();

        /// <summary>
        /// Converts the <see cref="RisResponse"/> to a string that can be used for logging purposes.
        /// </summary>
        public string GetLogMessage()
        {
            var serialized = JsonConvert.SerializeObject(_Message, new JsonSerializerSettings() { Formatting = Formatting.Indented });

            // A message with no serialized values logs just its type name.
            var messageContents = serialized != "{}" ? $" with values {serialized}" : "";

            return $"{_Message.GetType().Name}{messageContents}";
        }
    }
}
