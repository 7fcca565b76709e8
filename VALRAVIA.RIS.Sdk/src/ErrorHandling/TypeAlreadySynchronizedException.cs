/*
 * Exception that records the Type it concerns. Without a message argument, the base Exception
 * supplies its default message.
 */
using System;

namespace VALRAVIA.RIS.Sdk.ErrorHandling
{
    public class TypeAlreadySynchronizedException : Exception
    {
        public Type Type { get; }

        public TypeAlreadySynchronizedException(Type type)
        {
            Type = type;
        }

        public TypeAlreadySynchronizedException(Type type, string message) : base(message)
        {
            Type = type;
        }
    }
}
