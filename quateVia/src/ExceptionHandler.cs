/*
 * Reports exceptions to the user. Handle first notifies any ErrorOccurred subscribers. HandleCore
 * then unwraps a single-item AggregateException and shows a message box for a race information
 * server error or a timeout. Otherwise it recurses into the inner exception until one matches or
 * the chain ends.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VALRAVIA.RIS.Sdk.ErrorHandling;

namespace quateVia
{
    internal static class ExceptionHandler
    {
        public static event Action<Exception>? ErrorOccurred;

        public static void Handle(Exception exception)
        {
            // A subscriber that throws is swallowed, so the message box path still runs
            // afterwards.
            try
            {
                ErrorOccurred?.Invoke(exception);
            }
            catch
            {
            }

            HandleCore(exception);
        }

        private static void HandleCore(Exception exception)
        {
            exception = FlattenException(exception);

            if (TryHandleAsRisException(exception))
            {
                return;
            }

            if (TryHandleAsTimeoutException(exception))
            {
                return;
            }

            // Recursion walks down InnerException links; a chain where nothing matches ends
            // without showing any message.
            if (TryHandleInnerException(exception))
            {
                return;
            }
        }

        private static Exception FlattenException(Exception exception)
        {
            if (exception is AggregateException aggregateException)
            {
                var innerExceptions = aggregateException.Flatten().InnerExceptions;
                // With zero or several flattened inner exceptions the aggregate itself is kept, so
                // it falls through to its InnerException, which is the first one.
                exception = innerExceptions.Count == 1 ? innerExceptions[0] : aggregateException;
            }

            return exception;
        }

        private static bool TryHandleAsRisException(Exception exception)
        {
            if (exception is RaceInformationServerException risException)
            {
                // The text comes from the innermost exception, and the title falls back to an
                // empty string when the code is null.
                MessageBox.Show(exception.GetBaseException().Message, risException.Code ?? "", MessageBoxButtons.OK,
                    MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return true;
            }

            return false;
        }

        private static bool TryHandleAsTimeoutException(Exception exception)
        {
            if (exception is TimeoutException timeoutException)
            {
                MessageBox.Show(timeoutException.Message, "Timeout", MessageBoxButtons.OK,
                    MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
                return true;
            }

            return false;
        }

        private static bool TryHandleInnerException(Exception exception)
        {
            if (exception.InnerException != null)
            {
                HandleCore(exception.InnerException);
                return true;
            }

            return false;
        }

        private static void HandleAsInternalError()
        {
            MessageBox.Show("Internal error in Race Information Server manager.", "Internal Error", MessageBoxButtons.OK,
                MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, MessageBoxOptions.DefaultDesktopOnly);
        }
    }
}
