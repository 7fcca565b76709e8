/*
 * Shows one error dialog for an exception, chosen by the exception's type. Handle tries, in order,
 * a RaceInformationServerException dialog, a timeout dialog, recursion into the inner exception,
 * and finally a generic internal-error message, so each call ends in exactly one dialog.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using VALRAVIA.RIS.Sdk.ErrorHandling;

namespace quateVia
{
    internal static class ExceptionHandler {
        public static void Handle( Exception exception ) {
            // An AggregateException is unwrapped to its first flattened inner exception before it
            // is matched.
            exception = FlattenException( exception );
            // The order matters: a RaceInformationServerException that wraps a TimeoutException is
            // reported as a server error, not as a timeout. For example, an
            // InvalidOperationException wrapping a TimeoutException fails both checks, recurses on
            // the inner exception and shows the Timeout dialog.
            if ( TryHandleAsRisException( exception ) ) return;
            if ( TryHandleAsTimeoutException( exception ) ) return;
            if ( !TryHandleInnerException( exception ) ) HandleAsInternalError();
        }

        private static Exception FlattenException( Exception exception ) {
            // An aggregate with no inner exceptions is returned unchanged; its InnerException is
            // null, so it ends in the internal-error dialog.
            if ( exception is AggregateException aggregateException ) exception = aggregateException.Flatten().InnerExceptions.FirstOrDefault() ?? exception;
            return exception;
        }

        private static bool TryHandleAsRisException( Exception exception ) {
            if ( exception is RaceInformationServerException riss ) {
                // The message comes from the innermost exception, while the caption is the server
                // error code, or empty when the code is null.
                MessageBox.Show( exception.GetBaseException().Message,
                                 riss.Code ?? "",
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Error,
                                 MessageBoxDefaultButton.Button1,
                                 MessageBoxOptions.ServiceNotification );
                return true;
            }

            return false;
        }

        private static bool TryHandleAsTimeoutException( Exception exception ) {
            if ( exception is TimeoutException te ) {
                MessageBox.Show( te.Message,
                                 "Timeout",
                                 MessageBoxButtons.OK,
                                 MessageBoxIcon.Error,
                                 MessageBoxDefaultButton.Button1,
                                 MessageBoxOptions.ServiceNotification );
                return true;
            }

            return false;
        }

        private static bool TryHandleInnerException( Exception exception ) {
            if ( exception.InnerException != null ) {
                // The recursion ends because each call moves further down the inner-exception
                // chain.
                Handle( exception.InnerException );
                return true;
            }

            return false;
        }

        private static void HandleAsInternalError() {
            MessageBox.Show( "Internal error in Race Information Server manager.",
                             "Internal Error",
                             MessageBoxButtons.OK,
                             MessageBoxIcon.Error,
                             MessageBoxDefaultButton.Button1,
                             MessageBoxOptions.ServiceNotification );
        }
    }
}
