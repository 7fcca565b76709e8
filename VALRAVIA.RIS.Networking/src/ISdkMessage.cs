using VALRAVIA.Fmsg.Protocol;
using VALRAVIA.RIS.Protocol.v1;

namespace VALRAVIA.RIS.Networking
{
    /// <summary>
    /// Defines an object to be sent and received by the SDK
    /// </summary>
    internal interface ISdkMessage
    {
    }
}
