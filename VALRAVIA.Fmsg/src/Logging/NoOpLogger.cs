/*
 * ILogger implementation whose every method ignores its arguments. FmsgStream falls back to it
 * when no logger is supplied, so its logging calls never need null checks.
 */
namespace VALRAVIA.Fmsg.Logging
{
    public class NoOpLogger : ILogger
    {
        public void Verbose(string message, params object[] values)
        {
        }

        public void Debug(string message, params object[] values)
        {
        }

        public void Info(string message, params object[] values)
        {
        }

        public void Warn(string message, params object[] values)
        {
        }

        public void Error(string message, params object[] values)
        {
        }

        public void Fatal(string message, params object[] values)
        {
        }
    }
}
