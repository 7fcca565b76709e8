/*
 * Holds the cancellation source of the current download under a lock. StartDownload replaces the
 * source, CancelDownload cancels it, and IsCancellationRequested reads its state.
 */
using System.Threading;
using VALRAVIA.RIS.Sdk.ErrorHandling;

namespace VALRAVIA.RIS.Sdk
{
    /// <summary>
    /// Allows one download at a time; a new one may start only after the previous one ended or was
    /// cancelled.
    /// </summary>
    internal class DownloadContext
    {
        private readonly object _Sync = new object();

        private CancellationTokenSource? _CancellationTokenSource;

        public bool IsCancellationRequested
        {
            get
            {
                lock (_Sync)
                {
                    // False before any download has started or been cancelled, since there is no
                    // source yet.
                    return _CancellationTokenSource?.Token.IsCancellationRequested ?? false;
                }
            }
        }

        public void StartDownload()
        {
            lock (_Sync)
            {
                AssertNotAlreadyDownloading();

                _CancellationTokenSource = new CancellationTokenSource();
            }
        }

        public void CancelDownload()
        {
            lock (_Sync)
            {
                // With no source yet, one is created just so it can be cancelled.
                // IsCancellationRequested then reports true, and StartDownload is allowed
                // afterwards.
                if (_CancellationTokenSource == null)
                {
                    _CancellationTokenSource = new CancellationTokenSource();
                }

                _CancellationTokenSource.Cancel();
            }
        }

        private void AssertNotAlreadyDownloading()
        {
            // Throws only when a source exists and has not been cancelled. A missing source
            // compares as null, not false, so it passes.
            if (_CancellationTokenSource?.Token.IsCancellationRequested == false)
            {
                throw new RaceInformationServerException("Cannot start multiple downloads at once.");
            }
        }
    }
}
