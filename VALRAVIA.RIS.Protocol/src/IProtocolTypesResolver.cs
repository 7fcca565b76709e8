using System;

namespace VALRAVIA.RIS.Protocol
{
    public interface IProtocolTypesResolver
    {
        Type[] CommandMessageTypes { get; }
        Type[] QueryMessageTypes { get; }
        Type[] AllMessageTypes { get; }
    }
}
