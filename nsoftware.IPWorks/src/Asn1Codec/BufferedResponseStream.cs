/*
 * Buffers bytes between a writing thread and a reading thread as a queue of byte-array chunks,
 * guarded by the shared syncRoot lock. Writers append a chunk and then keep polling in 20 ms waits
 * while more than 8388608 bytes (8 MiB) are queued, which bounds how much is held in memory. The
 * first Read starts a background PumpLoop thread. That thread, like Read itself while it waits for
 * data, calls session.Reset2 when the queue is under that limit. Close sets the closed flag and
 * pulses waiters, which releases a blocked writer and ends both Read and the pump loop.
 */
using System.Threading;
using System.IO.Compression;
using Support;

namespace Asn1Codec
{
    internal class BufferedResponseStream : StreamAdapter
    {
        private const int MaxBufferedLength = 8388608;

        private ObjectList chunks = new ObjectList();
        /// <summary>
        /// Count of bytes queued and not yet consumed. Write adds the whole count at once, but Read
        /// subtracts only after it has finished filling the caller's buffer, so the count stays
        /// high while a Read is still in progress.
        /// </summary>
        private long bufferedLength;
        private object syncRoot;
        private bool closed;
        private IConfigurationBag session;
        private bool started = false;

        public BufferedResponseStream(object syncRoot, IConfigurationBag session)
        {
            this.syncRoot = syncRoot;
            this.session = session;
        }

        public override void WriteByte(int value)
        {
            this.Write(new byte[] {
                (byte)value
            }, 0, 1);
        }

        public override void Write(byte[] buffer, int offset, int count)
        {
            lock (this.syncRoot)
            {
                this.chunks.Add(CodecUtilities.SliceBytes(buffer, offset, count));
                this.bufferedLength += count;
                SystemUtil.PulseAll(this.syncRoot);
                // Back-pressure: the writer stays inside Write until the queue has been drained to
                // the limit or the stream is closed, rechecking every 20 ms.
                while (!this.closed && this.bufferedLength > (long)8388608)
                {
                    SystemUtil.WaitWithTimeout(this.syncRoot, 20);
                }
            }
        }

        public long GetBufferedLength()
        {
            return this.bufferedLength;
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            int total = 0;
            // The pump thread is started only once, on the first Read, so nothing calls Reset2 on
            // a background thread before a reader exists.
            if (!this.started)
            {
                this.started = true;
                new Thread(new ThreadStart(this.PumpLoop)).Start();
            }
            lock (this.syncRoot)
            {
                // Read blocks until exactly count bytes are copied. It returns fewer only once the
                // stream is closed, and returns 0 if it is closed before anything was copied.
                while (!this.closed && total < count)
                {
                    if (this.chunks.GetCount() > 0)
                    {
                        byte[] chunk = (byte[])this.chunks.GetItem(0);
                        int remaining = count - total;
                        // Example: count 10 with queued chunks of 6 and 8 bytes copies all 6, then
                        // 4 of the 8, and puts the 4 bytes left over back at the front so the next
                        // Read starts with them.
                        if (chunk.Length <= remaining)
                        {
                            this.chunks.RemoveAt(0);
                            ArrayUtil.Copy(chunk, 0, buffer, offset, chunk.Length);
                            total += chunk.Length;
                            offset += chunk.Length;
                            continue;
                        }
                        else
                        {
                            ArrayUtil.Copy(chunk, 0, buffer, offset, remaining);
                            total += remaining;
                            offset += remaining;
                            this.chunks.Insert(CodecUtilities.SliceBytes(chunk, remaining, chunk.Length - remaining), 0);
                            continue;
                        }
                    }
                    else
                    {
                        SystemUtil.WaitWithTimeout(this.syncRoot, 20);
                        this.session.Reset2();
                    }
                }
                this.bufferedLength -= (long)total;
            }
            return total;
        }

        public override void Close()
        {
            lock (this.syncRoot)
            {
                this.closed = true;
                SystemUtil.PulseAll(this.syncRoot);
            }
        }

        private void PumpLoop()
        {
            // Runs on its own thread until Close, checking bufferedLength under the lock once per
            // 20 ms wait.
            while (!this.closed)
            {
                lock (this.syncRoot)
                {
                    if (this.bufferedLength < (long)8388608)
                    {
                        this.session.Reset2();
                    }
                    SystemUtil.WaitWithTimeout(this.syncRoot, 20);
                }
            }
        }
    }
}
