/*
 * Holds at most one pending callback for an FtpClient and runs it later. One of the Queue methods
 * stores the arguments and marks which callback is pending. Execute then makes that single call on
 * the client and wakes every thread waiting on the shared sync object. Queuing again before
 * Execute runs replaces the earlier pending callback and any fields it shares with the new one.
 */
using System;

namespace Asn1Codec
{
    internal class DeferredCommand
    {
        private FtpClient client;
        private object syncObject;

        private const int PendingNone = 0;
        private const int PendingStatus = 1;
        private const int PendingFileInfo = 2;
        private const int PendingWrite = 3;
        private const int PendingClose = 4;

        /// <summary>
        /// Pending is one of the Pending constants and selects the branch in Execute; PendingNone
        /// means nothing is waiting.
        /// </summary>
        private int pending = PendingNone;
        /// <summary>
        /// Shared by the status, write and close callbacks, so only the most recently queued one
        /// keeps its value.
        /// </summary>
        private int code;

        private bool isDir;
        private long fileSize;
        private long bytesTransferred;

        private String dirEntry = "";
        private String fileName = "";
        private byte[] data = EmptyBytes.Empty;
        private String fileTime = "";

        internal DeferredCommand(FtpClient e, Object o)
        {
            client = e;
            syncObject = o;
        }

        internal void Execute()
        {
            // Pending is cleared before the client is called, so a callback that queues a new
            // command from inside Execute is kept rather than wiped afterwards.
            int e = pending;
            pending = PendingNone;
            switch (e)
            {
                case PendingStatus:
                    client.OnProgress(code);
                    break;
                case PendingFileInfo:
                    client.RaiseDirList(dirEntry, fileName, isDir, fileSize,
                        fileTime);
                    break;
                case PendingWrite:
                    client.OnData(code, bytesTransferred, data);
                    break;
                case PendingClose:
                    client.OnFinished(code);
                    break;
            }
            // Runs even when nothing was pending, so waiters on syncObject are woken after every
            // Execute call.
            SystemUtil.PulseAll(syncObject);
        }

        internal bool IsIdle()
        {
            return pending == PendingNone;
        }

        internal void QueueStatusCode(int e)
        {
            code = e;
            pending = PendingStatus;
        }

        internal void QueueFileInfo(String e, String o, bool @as, long by, String ce)
        {
            dirEntry = e;
            fileName = o;
            isDir = @as;
            fileSize = by;
            fileTime = ce;
            pending = PendingFileInfo;
        }

        internal void QueueWrite(int e, long o, byte[] @as)
        {
            code = e;
            bytesTransferred = o;
            data = @as;
            pending = PendingWrite;
        }

        internal void QueueClose(int e)
        {
            code = e;
            pending = PendingClose;
        }
    }
}
