/*
 * Checks whether a socket is still usable by sending zero bytes in non-blocking mode. Success or a
 * would-block error counts as connected, and any other socket error as not. The previous blocking
 * mode is restored in every case.
 */
using System.Net.Sockets;

namespace VALRAVIA.Fmsg.Networking
{
    static class SocketExtensions
    {
        public static bool IsConnected(this Socket socket)
        {
            var blockingState = socket.Blocking;
            try
            {
                var tmp = new byte[1];

                socket.Blocking = false;
                socket.Send(tmp, 0, SocketFlags.None);
                return true;
            }
            catch (SocketException exception)
            {
                // 10035 == WSAEWOULDBLOCK
                return exception.NativeErrorCode.Equals(10035);
            }
            finally
            {
                socket.Blocking = blockingState;
            }
        }
    }
}
