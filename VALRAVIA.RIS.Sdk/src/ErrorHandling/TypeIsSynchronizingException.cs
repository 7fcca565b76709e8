/*
 * Exception recording the Type whose objects are being synchronized. The one-argument constructor,
 * the one ClientCustomObjectSet uses, builds its message from the type's Name.
 */
using System;

namespace VALRAVIA.RIS.Sdk.ErrorHandling
{
    public class TypeIsSynchronizingException : Exception
    {
        public Type Type { get; }

        public TypeIsSynchronizingException(Type type) : base($"The custom objects of type {type.Name} are still being synchronized.")
        {
            Type = type;
        }

        public TypeIsSynchronizingException(Type type, string message) : base(message)
        {
            Type = type;
        }
    }
}
