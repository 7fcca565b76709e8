/*
 * Holds a message raised in a run: an id, a run id, a time stored as a long, a message type and a
 * text. All five properties are compared and hashed by value, and the operators defer to the typed
 * Equals.
 */
using System;
using System.Collections.Generic;
using VALRAVIA.RIS.Sdk;
using RentaVex.EnumTypes;

namespace RentaVex.Types
{
    public class Message : RIS_Type, IEquatable<Message>
    {
        public uint Id { get; set; }
        public uint RunId { get; set; }
        /// <summary>
        /// Compared and hashed as a raw long; this class offers no conversion of it to a date.
        /// </summary>
        public long MessageTime { get; set; }   
        public MessageType MessageType { get; set; }
        public string MessageText { get; set; }

        public override bool Equals(object obj)
        {
            return Equals(obj as Message);
        }

        public bool Equals(Message other)
        {
            // MessageText compares ordinally and case-sensitively, so texts that differ only in
            // letter case or trailing spaces are different messages.
            return other != null && Id == other.Id && RunId == other.RunId && MessageTime == other.MessageTime && MessageType == other.MessageType && MessageText == other.MessageText;
        }

        public override int GetHashCode()
        {
            int hashCode = 1908471747;
            hashCode = hashCode * -1521134295 + Id.GetHashCode();
            hashCode = hashCode * -1521134295 + RunId.GetHashCode();
            hashCode = hashCode * -1521134295 + MessageTime.GetHashCode();
            hashCode = hashCode * -1521134295 + MessageType.GetHashCode();
            hashCode = hashCode * -1521134295 + EqualityComparer<string>.Default.GetHashCode(MessageText);
            return hashCode;
        }

        public static bool operator ==(Message left, Message right)
        {
            // EqualityComparer<Message>.Default returns true for two nulls and false for one null,
            // without calling Equals on a null reference.
            return EqualityComparer<Message>.Default.Equals(left, right);
        }

        public static bool operator !=(Message left, Message right)
        {
            return !(left == right);
        }
    }
}
