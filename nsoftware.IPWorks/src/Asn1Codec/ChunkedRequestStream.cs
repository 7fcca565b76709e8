/*
 * Queues written bytes and sends them from a background thread in HTTP/1.1 chunked transfer
 * coding: each chunk is an uppercase hex size line, then the data, then a CRLF. The first Write
 * starts SendLoop, which holds the shared syncRoot lock while it takes chunks in order, lowers
 * queuedLength and passes the three pieces to session.WriteFrameRange. Close sets the closed flag
 * and pulses waiters. The loop checks that flag only between passes.
 */
using System.Threading;
using System.IO.Compression;
using Support;

namespace Asn1Codec
{
    internal class ChunkedRequestStream : StreamAdapter
    {
        /// <summary>
        /// Bytes written but not yet taken by SendLoop. It drops as soon as a chunk is dequeued,
        /// before that chunk's bytes are handed to the session.
        /// </summary>
        private long queuedLength;
        private object syncRoot;
        private bool closed;
        private IConfigurationBag session;
        private bool started = false;

        private ObjectList chunks = new ObjectList();

        public ChunkedRequestStream(object syncRoot, IConfigurationBag session)
        {
            this.syncRoot = syncRoot;
            this.session = session;
        }

        /// <summary>
        /// Peeks at the first byte of the oldest queued chunk without removing it, and returns -1
        /// when nothing is queued.
        /// </summary>
        public override int ReadByte()
        {
            if (this.chunks.GetCount() <= 0)
            {
                return -1;
            }
            return ((byte[])this.chunks.GetItem(0))[0];
        }

        public long GetQueuedLength()
        {
            return this.queuedLength;
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (this.syncRoot)
            {
                this.chunks.Add(CodecUtilities.SliceBytes(buffer, offset, count));
                this.queuedLength += count;
                SystemUtil.PulseAll(this.syncRoot);
            }
            // The sender thread starts once, on the first Write, after the first chunk is already
            // queued, so the loop never begins with an empty queue.
            if (!this.started)
            {
                this.started = true;
                new Thread(new ThreadStart(this.SendLoop)).Start();
            }
        }

        public override void Close()
        {
            lock (this.syncRoot)
            {
                this.closed = true;
                SystemUtil.PulseAll(this.syncRoot);
            }
        }

        private void SendLoop()
        {
            while (!this.closed)
            {
                lock (this.syncRoot)
                {
                    if (this.chunks.GetCount() > 0)
                    {
                        byte[] data = (byte[])this.chunks.GetItem(0);
                        this.chunks.RemoveAt(0);
                        this.queuedLength -= data.Length;
                        // Example: a 300-byte chunk gives the size line "12C\r\n", followed by the
                        // 300 data bytes and then CRLF.
                        byte[] sizeLine = CodecUtilities.EncodeLatin1Bytes(CodecUtilities.FormatHexUpper(data.Length) + "\r\n");
                        this.session.WriteFrameRange(sizeLine, 0, sizeLine.Length, 1);
                        this.session.WriteFrameRange(data, 0, data.Length, 2);
                        this.session.WriteFrameRange(EmptyBytes.CrLf, 0, 2, 1);
                    }
                    else
                    {
                        SystemUtil.WaitWithTimeout(this.syncRoot, 20);
                    }
                }
            }
        }
    }
}
