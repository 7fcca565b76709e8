/*
 * Extends the Fmsg logger with six severity methods, Verbose through Fatal, each taking a message
 * and params values.
 */
namespace VALRAVIA.RIS.Sdk.Logging
{
    public interface ILogger : VALRAVIA.Fmsg.Logging.ILogger
    {
        void Verbose(string message, params object[] values);
        
        void Debug(string message, params object[] values);

        void Info(string message, params object[] values);

        void Warn(string message, params object[] values);

        void Error(string message, params object[] values);

        void Fatal(string message, params object[] values);
    }
}
