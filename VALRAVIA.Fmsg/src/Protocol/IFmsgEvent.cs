namespace VALRAVIA.Fmsg.Protocol
{
    public interface IFmsgEvent
    {
    }
}
