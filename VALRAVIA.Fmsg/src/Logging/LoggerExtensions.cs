/*
 * Extension that writes an exception's type name, message and stack trace as one Error entry
 * through any ILogger.
 */
using System;

namespace VALRAVIA.Fmsg.Logging
{
    static class LoggerExtensions
    {
        public static void LogException(this ILogger logger, Exception exception)
        {
            logger.Error($"'{exception.GetType().Name}' exception occured in VALRAVIA.Fmsg.dll with message: '{exception.Message}'.\r\nStacktrace:\r\n{exception.StackTrace}");
        }
    }
}
