/*
 * Logger that discards everything. It implements both listed logger interfaces with empty methods,
 * so it can be passed wherever either one is required, and every call does nothing whatever its
 * arguments.
 */
using VALRAVIA.Fmsg.Logging;

namespace VALRAVIA.RIS.Sdk.Logging
{
    internal class NoOpLogger : ILogger, VALRAVIA.Fmsg.Logging.ILogger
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
