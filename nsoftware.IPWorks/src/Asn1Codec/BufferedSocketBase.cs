/*
 * Buffers bytes received from a socket in a ring buffer and hands them to the owning
 * TcpClientControl as lines, delimiter-terminated records or fixed-size blocks, and routes
 * outgoing writes either to the socket or to an attached stream handler. Incoming bytes enter
 * through OnDataReceived, ReadBytes or WriteToBuffer, which advance writePosition and then run
 * ProcessData. That loop scans from readPosition, cuts out a piece, moves readStart past it and
 * passes it to Send. The positions all index one shared ringBuffer that subclasses also see, and
 * subclasses supply the socket work through the virtual StartConnect, ResetState, Close and
 * SendCore. Connect and Negotiate open or tear down the connection, and a blocking connect waits
 * until the state becomes connected. While Attach has an IStreamHandler in place, received bytes
 * bypass the ring buffer until Flush or SetEndOfStream detaches it.
 */
#nullable disable
using System;
using System.Collections;
using System.Net.Sockets;
using System.Threading;

namespace Asn1Codec
{
    internal abstract class BufferedSocketBase : EmptyBytes, IStreamFilter
    {
        #pragma warning disable 219, 414
        /// <summary>
        /// Of these codes, the class itself raises 104 when Connect finds a connected socket, 1105
        /// when a socket exists but is still connecting, 1117 for a write with no socket, 1120 when
        /// the socket disappears during a blocking connect, and 135 for a non-blocking send that is
        /// not yet allowed.
        /// </summary>
        public const int ErrorCodeA = 100;
        public const int ErrorCodeB = 101;
        public const int ErrorCodeC = 102;
        public const int AlreadyConnectedError = 104;
        public const int ErrorCodeF = 106;
        public const int WouldBlockError = 135;
        public const int ErrorCodeG = 5001;
        public const int ErrorCodeH = 5002;
        private const int MillisPerSecond = 1000;
        public const int AlreadyConnectingError = 1105;
        public const int NotConnectedError = 1117;
        public const int ErrorCodeI = 1119;
        public const int ConnectionDroppedError = 1120;
        public const int MaxRetries2 = 15;
        /// <summary>
        /// GetCurrentRate restarts its measurement whenever more than this many milliseconds have
        /// passed since windowStartMs.
        /// </summary>
        public const long RateWindowMs = 60000L;
        protected TcpClientControl host;
        protected Socket socket;
        protected Socket pendingSocket;
        /// <summary>
        /// Grants one non-blocking send. SendInternal throws WouldBlockError while it is false and
        /// clears it on every send, so it must be set again before each further non-blocking write.
        /// </summary>
        protected bool nonBlockingReady;
        protected int replyCode;
        /// <summary>
        /// Holds unread bytes from readStart up to writePosition, wrapping at the end of the array;
        /// GetFreeSpace keeps one slot unused so that readStart == writePosition means empty rather
        /// than full.
        /// </summary>
        protected byte[] ringBuffer;
        /// <summary>
        /// When non-null, the read helpers return this array instead of allocating one, and they
        /// store the real piece length in host.payloadLength; ProcessData compares each result with
        /// it to choose which length to report.
        /// </summary>
        protected byte[] userBuffer;
        /// <summary>
        /// First byte not yet delivered; ProcessData moves it up to readPosition once a piece has
        /// been handed on.
        /// </summary>
        protected int readStart;
        /// <summary>
        /// Scan cursor between readStart and writePosition; it is kept between calls so that an
        /// unfinished scan resumes where it stopped instead of starting again.
        /// </summary>
        protected int readPosition;
        /// <summary>
        /// Index of the next byte to be filled; every write path advances it through WrapIndex.
        /// </summary>
        protected int writePosition;
        /// <summary>
        /// Besides StatusDisconnected and StatusConnected, this can hold PollingAuto (2).
        /// OnDataReceived sets that value on a zero-byte read, and the drain path of ProcessData
        /// treats it as a closing connection.
        /// </summary>
        protected int connectionState;
        /// <summary>
        /// Set by OnDataReceived; Attach uses it to decide whether the first chunk for the handler
        /// comes from the ring buffer.
        /// </summary>
        protected bool hasReceivedData;
        protected bool pendingClose;
        protected Thread workerThread;
        protected MailException closingError;
        /// <summary>
        /// When both this and closePending are set, ProcessData disconnects as soon as the buffer
        /// becomes empty.
        /// </summary>
        protected bool closeWhenEmpty;
        protected bool closePending;
        protected bool flushRequested;
        protected const int StatusDisconnected = 0;
        protected const int StatusConnected = 1;
        protected const int PollingOff = 0;
        protected const int PollingOn = 1;
        protected const int PollingAuto = 2;
        /// <summary>
        /// PollingOff marks a blocking connect, for which OnConnected and OnFailed pulse SyncRoot
        /// to wake the thread waiting in Negotiate.
        /// </summary>
        private int pollingMode;
        private bool isSecure;
        private bool readOnly;
        private bool lineMode;
        private int sizeLimit;
        private bool forceClose;
        protected long bytesSinceWindow;
        protected long totalBytesReceived;
        private long bandwidthLimit;
        /// <summary>
        /// Start of the current rate measurement; it is reset together with windowStartMs and
        /// bytesSinceWindow.
        /// </summary>
        private long rateStartMs;
        protected long windowStartMs;
        /// <summary>
        /// Re-entry guard for ProcessData, so a Send callback that writes more data does not start
        /// a nested delivery loop.
        /// </summary>
        private bool processing;
        private bool closeOnError;
        private bool keepBlocking;
        /// <summary>
        /// True when the first chunk after Attach is to be read from ringBuffer at readStart rather
        /// than from scratchBuffer.
        /// </summary>
        protected bool pendingFirstChunk;
        /// <summary>
        /// Asks OnDataReceived to move the next chunk from scratchBuffer back into the ring buffer
        /// and drop the handler.
        /// </summary>
        protected bool detachRequested;
        protected IStreamHandler transport;
        protected byte[] scratchBuffer;
        /// <summary>
        /// Headers taken from the handler when it is detached, so GetSavedState can still return
        /// them afterwards.
        /// </summary>
        private Hashtable savedState;
        protected bool defaultBlocking = true;
        /// <summary>
        /// Largest piece delivered at once; together with sizeLimit it forms the limit used by the
        /// read helpers.
        /// </summary>
        private int bufferSize = 2048;
        protected bool autoFlush = true;
        protected bool ackEnabled = true;
        /// <summary>
        /// -1 when no line terminator is pending; 13 makes ProcessData skip a following LF, so that
        /// CR LF counts as one line end.
        /// </summary>
        private int lastTerminator = -1;
        /// <summary>
        /// An empty delimiter disables delimiter scanning, and ReadChunk then hands on whatever is
        /// buffered.
        /// </summary>
        private byte[] delimiter = EmptyBytes.Empty;

        public BufferedSocketBase(TcpClientControl owner, Socket pending, object syncSource)
            : base(syncSource)
        {
            host = owner;
            pendingSocket = pending;
            // 65537 bytes give 65536 usable bytes, because one slot always stays empty.
            ringBuffer = new byte[65537];
        }

        /// <summary>
        /// Free all used resources.
        /// </summary>
        public override void Release(bool disposing)
        {
            host = null;
            pendingSocket = null;
            #pragma warning disable 420
            base.Release(disposing);
        }

        public void ReplaceSocket(object newSocket)
        {
            // Disconnects and reports the close through Pop before the new socket is stored as
            // pending; socket stays null, so IsDisconnected is true until SetSocket is called.
            Negotiate(false, false);
            socket = null;
            pendingSocket = (Socket)newSocket;
        }

        public void SetSocket(object newSocket)
        {
            socket = (Socket)newSocket;
        }

        public Object Payload()
        {
            return socket;
        }

        public bool IsDisconnected()
        {
            return (socket == null);
        }

        public bool GetAutoFlush()
        {
            lock (SyncRoot)
            {
                return autoFlush;
            }
        }

        public void Configure(bool enabled)
        {
            lock (SyncRoot)
            {
                autoFlush = enabled;
                // Enabling delivers whatever piled up meanwhile; while disabled, ProcessData stops
                // before reading, so data only accumulates.
                if (enabled) Reset2();
            }
        }

        public bool IsSecure()
        {
            return isSecure;
        }

        public void SetFlowPaused(bool value)
        {
            isSecure = value;
        }

        public bool IsLocked()
        {
            return readOnly;
        }

        public void SetReadOnly(bool value)
        {
            readOnly = value;
        }

        public bool IsChecked()
        {
            return lineMode;
        }

        public void SetWriteBlocked(bool value)
        {
            lock (SyncRoot)
            {
                lineMode = value;
                // With autoFlush on, buffered data is cut again right away under the new rule.
                if (autoFlush) Reset2();
            }
        }

        public byte[] Buffer()
        {
            lock (SyncRoot)
            {
                return delimiter;
            }
        }

        public void SetDelimiter(byte[] value)
        {
            lock (SyncRoot)
            {
                delimiter = value;
                if (autoFlush) Reset2();
            }
        }

        public int Mode()
        {
            lock (SyncRoot)
            {
                return bufferSize;
            }
        }

        public void SetBufferSize(int size)
        {
            lock (SyncRoot)
            {
                // The array grows only when the requested size cannot fit; smaller sizes just
                // lower the limit that the read helpers check.
                if (size >= ringBuffer.Length)
                {
                    // Both lengths are measured from readStart so that they remain valid after the
                    // data is moved to index 0; for example, with a ring length of 10, readStart 8
                    // and writePosition 3, used is 5.
                    int used = WrapIndex(writePosition, -readStart);
                    int scanned = WrapIndex(readPosition, -readStart);
                    // One extra byte keeps the empty-slot rule, so size 100000 gives an array of
                    // 100001 bytes.
                    byte[] grown = new byte[size + 1];
                    // Copies the wrapped data into the new array in order, starting at index 0,
                    // which is why readStart becomes 0.
                    CopyFromRing(grown, used);
                    ringBuffer = grown;
                    readStart = 0;
                    readPosition = scanned;
                    writePosition = used;
                }
                bufferSize = size;
                if (autoFlush) Reset2();
            }
        }

        public int Position()
        {
            lock (SyncRoot)
            {
                return sizeLimit;
            }
        }

        public void SetSendLimit(int limit)
        {
            lock (SyncRoot)
            {
                sizeLimit = limit;
                if (autoFlush) Reset2();
            }
        }

        public bool IsReadOnly()
        {
            return closeWhenEmpty;
        }

        public void SetAutoReconnect(bool value)
        {
            // Clears any earlier close request, so that turning the option on does not close on
            // the next empty buffer.
            closePending = false;
            closeWhenEmpty = value;
        }

        public bool IsDefault()
        {
            return flushRequested;
        }

        public void SetFlushRequested(bool value)
        {
            flushRequested = value;
        }

        public int GetTotal()
        {
            return replyCode;
        }

        public bool IsReady()
        {
            return forceClose;
        }

        public void SetForceClose(bool value)
        {
            forceClose = value;
        }

        public long Offset()
        {
            return bandwidthLimit;
        }

        public void SetBandwidthLimit(long limit)
        {
            bandwidthLimit = limit;
        }

        public bool HasData()
        {
            return ackEnabled;
        }

        public void SetAckEnabled(bool value)
        {
            ackEnabled = value;
        }

        public Hashtable GetSavedState()
        {
            // While a handler is attached, its current headers replace the saved copy; after
            // detach, the last saved copy is returned.
            if (transport != null) savedState = transport.GetHeaders();
            return savedState;
        }

        /// <summary>
        /// Writes the settings without taking the lock and without calling Reset2, so buffered data
        /// is not cut again until processing runs next.
        /// </summary>
        public void RestoreState(byte[] savedDelimiter, int savedBufferSize, bool savedAutoFlush)
        {
            delimiter = savedDelimiter;
            bufferSize = savedBufferSize;
            autoFlush = savedAutoFlush;
        }

        public int WriteToBuffer(byte[] data, int offset, int count)
        {
            // Copies only as much as fits in the contiguous free space, and the caller must resend
            // the rest; with 10 free bytes and count 25, this returns 10.
            int copied = System.Math.Min(count, GetFreeSpace());
            System.Array.Copy(data, offset, ringBuffer, writePosition, copied);
            // Reports the stored bytes to the host with type 1, the same type used by ReadBytes
            // and OnDataReceived; outgoing sends use type 0.
            host.SendRange(1, data, offset, copied);
            writePosition = WrapIndex(writePosition, copied);
            // Uses the non-draining path, so none of the disconnect checks at the end of
            // ProcessData run here.
            TryProcess();
            return copied;
        }

        /// <summary>
        /// Start the main data processing loop if it is not being processed right now.
        /// </summary>
        public void TryProcess()
        {
            ProcessData(false);
        }

        /// <summary>
        /// If the main data processing loop is not being processed right now,
        /// start it; otherwise, set the flag that requests the loop to go 
        /// another iteration.
        /// </summary>
        public void Reset2()
        {
            ProcessData(true);
        }

        public void Connect(bool connect)
        {
            lock (SyncRoot)
            {
                // A non-null socket means a connection was already started, whether or not it has
                // completed.
                if (connect && socket != null)
                {
                    if (socket.Connected) throw new MailException(AlreadyConnectedError, "Already connected. If you want to reconnect, close the current connection first.");
                    else throw new MailException(AlreadyConnectingError, "Already connecting. If you want to reconnect, close the current connection first.");
                }
                // The connect blocks only when the host has a nonzero TimeoutCount.
                Negotiate(connect, host.TimeoutCount != 0);
            }
        }

        public void Negotiate(bool connect, bool blocking)
        {
            if (connect)
            {
                // A blocking connect sets PollingOff, so OnConnected and OnFailed will wake the
                // wait loop below.
                pollingMode = blocking ? PollingOff : PollingOn;
                nonBlockingReady = false;
                try
                {
                    StartConnect();
                    if (pollingMode == PollingOff)
                    {
                        // The loop depends on OnConnected or OnFailed pulsing SyncRoot. A socket
                        // that turns null means the attempt was torn down, so it throws 1120
                        // instead of waiting on.
                        while (!IsConnectedState())
                        {
                            if (socket == null)
                            {
                                throw new MailException(ConnectionDroppedError, "Connection dropped by remote host.");
                            }
                            host.WaitRemaining();
                        }
                    }
                }
                catch (MailException error)
                {
                    // Read before ResetConnection, because that method calls ResetState and may
                    // change both the state and the buffer; Pop fires only when the connection was
                    // closing with unread data.
                    bool notify = (connectionState == PollingAuto && IsEnabled());
                    ResetConnection();
                    if (notify) Pop(closingError);
                    throw error;
                }
            }
            else
            {
                // Disconnecting with no socket does nothing and raises no event.
                if (socket == null) return;
                ResetConnection();
                Pop(closingError);
            }
        }

        public void Write(byte[] data) 
        {
            WriteRange(data, 0, data.Length);
        }

        public void WriteRange(byte[] data, int offset, int count)
        {
            lock(SyncRoot)
            {
         // Only the presence of a socket at this moment is checked, because the send runs after
         // the lock is released.
         if (socket == null) { throw new MailException(NotConnectedError, "Action impossible while not connected."); }
            }
            SendInternal(data, offset, count, 1, defaultBlocking);
        }

        public void WriteFrameRange(byte[] data, int offset, int count, int frameType)
        {
            // Frame writes always pass blocking = true, so they never throw WouldBlockError.
            SendInternal(data, offset, count, frameType, true);
        }

        public void SendInternal(byte[] data, int offset, int count, int frameType, bool blocking)
        {
            lock(SyncRoot)
            {
            	// A non-blocking send goes ahead only when nonBlockingReady is set; otherwise the
            	// host is told first and then the exception follows.
            	if(!nonBlockingReady && !blocking)
            	{
            		NotifyWouldBlock();

            		throw new MailException(WouldBlockError,"Operation would block.");
            	}
            	nonBlockingReady = false;
            }
            // The host sees outgoing bytes with type 0 before they reach the handler or the
            // socket.
            host.SendRange(0,data,offset,count);
            // An attached handler takes the bytes in place of the socket, so SendCore is not
            // called.
            if(transport != null)
            {
            	transport.WriteSegment(data,offset,count,frameType);
            	return ;
            }
            SendCore(data,offset,count,frameType,blocking);
        }

        /// <summary>
        /// Copies the given number of bytes, starting at the read start of the ring buffer.
        /// </summary>
        /// <param name="target">array that receives the data</param>
        /// <param name="count">amount of data to copy</param>
        protected void CopyFromRing(byte[] target, int count)
        {
            // Data that does not wrap lies contiguous after readStart.
            if (writePosition > readStart)
            {
                System.Array.Copy(ringBuffer, readStart, target, 0, count);
                return;
            }
            if (readStart + count <= ringBuffer.Length)
            {
                System.Array.Copy(ringBuffer, readStart, target, 0, count);
                return;
            }
            // Wrapped data is copied in two parts; with a ring length of 10, readStart 8 and count
            // 5, bytes 8 and 9 come first, then 3 bytes from index 0.
            System.Array.Copy(ringBuffer, readStart, target, 0, ringBuffer.Length - readStart);
            int remaining = count - (ringBuffer.Length - readStart);
            System.Array.Copy(ringBuffer, 0, target, ringBuffer.Length - readStart, remaining);
        }

        /// <summary>
        /// Checks whether the delimiter has been received.
        /// </summary>
        /// <param name="pattern"> The delimiter to look for. </param>
        /// <param name="found"> Set when the data ends at the delimiter. </param>
        /// <returns>The data before the delimiter, or a full block if the size limit is reached.</returns>
        protected byte[] ReadUntilDelimiter(byte[] pattern, ref bool found)
        {
            int next = readPosition;
            int skip = 0;
            int patternLength = pattern.Length;
            byte[] result = null;
            // The limit is the smaller of bufferSize and a positive sizeLimit; bufferSize 2048
            // with sizeLimit 512 gives 512.
            int limit = Mode();
            if (Position() > 0)
            {
                limit = System.Math.Min(Position(), limit);
            }

            // The first pass uses skip 0 to re-test the saved readPosition. Each pass needs
            // patternLength bytes available, so a possible match that is cut off ends the scan
            // with null, and it resumes there on the next call.
            while ((next = TryAdvance(readPosition, skip, patternLength)) != -1)
            {
                readPosition = next;
                // Once limit bytes have been scanned without a match, exactly limit bytes are
                // returned and found stays false, so the receiver can tell a partial record.
                if (limit > 0 && WrapIndex(readPosition, -readStart) == limit)
                {
                    if (userBuffer != null)
                    {
                        result = userBuffer;
                        host.payloadLength = limit;
                    }
                    else
                    {
                        result = new byte[limit];
                    }
                    CopyFromRing(result, limit);
                    break;
                }
                int index = readPosition;
                int matched = 0;
                // Compares the pattern byte by byte, wrapping through the ring buffer.
                for (; matched < patternLength && ringBuffer[index] == pattern[matched]; index = WrapIndex(index, 1), matched++)
                {
                }
                if (matched == patternLength)
                {
                    // The delimiter is left out of the result; with readStart 0, data "ab\r\n" and
                    // pattern "\r\n", index ends at 4 and length is 4 - 2 = 2.
                    int length = WrapIndex(index, -readStart) - patternLength;
                    if (userBuffer != null)
                    {
                        result = userBuffer;
                        host.payloadLength = length;
                    }
                    else
                    {
                        result = new byte[length];
                    }
                    CopyFromRing(result, length);
                    // Moving past the delimiter consumes it along with the record.
                    readPosition = index;
                    found = true;
                    break;
                }
                skip = 1;
            }
            return result;
        }

        /// <summary>
        /// Moves a position in the ring buffer forward, provided enough data is available.
        /// </summary>
        /// <param name="start"> start location in the ring buffer </param>
        /// <param name="skip"> offset from <code>start</code> to skip initially </param>
        /// <param name="required"> number of bytes that must be available at the new location </param>
        /// <returns> The new location in the ring buffer, or -1 if not enough data is available. </returns>
        protected int TryAdvance(int start, int skip, int required)
        {
            // For example, with a ring length of 10, start 8 and skip 1 give 9; writePosition 2
            // leaves 3 bytes there, which meets a requirement of 3.
            int position = WrapIndex(start, skip);
            if (WrapIndex(writePosition, -position) < required) return -1;
            return position;
        }

        protected int WrapIndex(int index, int delta)
        {
            // Only one wrap is applied, so delta must be smaller in magnitude than the array
            // length.
            int result = index + delta;
            if (result < 0)
            {
                result += ringBuffer.Length;
            }
            else if (result >= ringBuffer.Length)
            {
                result -= ringBuffer.Length;
            }
            return result;
        }

        protected byte[] ReadLine()
        {
            int next = readPosition;
            int skip = 0;
            byte[] line = null;
            int limit = Mode();
            if (Position() > 0)
            {
                limit = System.Math.Min(Position(), limit);
            }
            // Each pass needs just one byte; when the data runs out, null is returned and
            // readPosition keeps the scan point for the next call.
            while ((next = TryAdvance(readPosition, skip, 1)) != -1)
            {
                readPosition = next;
                int value = ringBuffer[readPosition];
                // CR and LF both end a line; for "ab\r\n" the CR at index 2 moves readPosition to
                // 3, giving length 3 - 0 - 1 = 2.
                if (value == 10 || value == 13)
                {
                    readPosition = WrapIndex(readPosition, 1);
                    int length = WrapIndex(readPosition, -readStart) - 1;
                    if (userBuffer != null)
                    {
                        line = userBuffer;
                        host.payloadLength = length;
                    }
                    else
                    {
                        line = new byte[length];
                    }
                    CopyFromRing(line, length);
                    // Records the terminator so that ProcessData can discard the LF of a CR LF
                    // pair.
                    lastTerminator = value;
                    break;
                }
                // A line that reaches the limit without a terminator is left to the block rules,
                // which hand on exactly limit bytes as a partial line.
                if (limit > 0 && WrapIndex(readPosition, -readStart) >= limit)
                {
                    break;
                }
                skip = 1;
            }
            return line;
        }

        protected byte[] ReadChunk()
        {
            byte[] chunk = null;
            int limit = Mode();
            if (Position() > 0)
            {
                limit = System.Math.Min(Position(), limit);
            }
            // A full block of limit bytes is cut whenever that much is buffered, even if a
            // delimiter is set.
            if (WrapIndex(writePosition, -readStart) >= limit)
            {
                if (userBuffer != null)
                {
                    chunk = userBuffer;
                    host.payloadLength = limit;
                }
                else
                {
                    chunk = new byte[limit];
                }
                CopyFromRing(chunk, limit);
                readPosition = WrapIndex(readStart, limit);
            }
            else if (delimiter.Length == 0)
            {
                int available = WrapIndex(writePosition, -readStart);
                if (userBuffer != null)
                {
                    chunk = userBuffer;
                    host.payloadLength = available;
                }
                else
                {
                    chunk = new byte[available];
                }
                CopyFromRing(chunk, available);
                readPosition = writePosition;
            }
            return chunk;
        }

        /* returns the free space in the buffer */
        protected int GetFreeSpace()
        {
            int free;
            // Free space counts only to the end of the array, minus one when readStart is 0 so
            // that writePosition cannot reach it; with length 65537, readStart 0 and writePosition
            // 100, this gives 65436.
            if (writePosition >= readStart)
            {
                free = ringBuffer.Length - writePosition;
                if (readStart == 0) free--;
            }
            else
            {
                // Once writing has wrapped, the gap stops one byte short of readStart.
                free = readStart - writePosition - 1;
            }
            return free;
        }

        /// <summary>
        ///Check if there is any data in the input buffer 
        /// </summary>
        protected bool IsEnabled()
        {
            return !(readStart == writePosition);
        }

        protected bool IsConnectedState()
        {
            lock (SyncRoot)
            {
                return (connectionState == StatusConnected);
            }
        }

        protected void ResetConnection()
        {
            lock (SyncRoot)
            {
                if (transport != null)
                {
                    // The handler is shut down only while connected, not when the connection is
                    // closed or closing.
                    if (connectionState != StatusDisconnected && connectionState != PollingAuto)
                    {
                        transport.Shutdown();
                    }
                    // Headers are kept so that GetSavedState still works after detach.
                    savedState = transport.GetHeaders();
                    transport = null;
                    scratchBuffer = null;
                    detachRequested = pendingFirstChunk = false;
                }
                ResetState();
            }
        }

        protected void OnConnected()
        {
            // Wakes a thread blocked in Negotiate on a blocking connect.
            if (pollingMode == PollingOff) SystemUtil.PulseAll(SyncRoot);
            host.RefreshWait(0);
            // A null error reports a successful connect.
            Push(null);
            // Ready-to-send fires only if a callback has not already cleared the socket.
            if (socket != null)
            {
                Commit();
            }
        }

        protected void OnFailed(MailException error)
        {
            // Only the first failure of a blocking connect is stored on the host.
            if (pollingMode == PollingOff && host.lastError == null) host.lastError = error;
            Push(error);
            SystemUtil.PulseAll(SyncRoot);
        }

        protected void ThrottleWait()
        {
            long rate = GetCurrentRate();
            // A negative rate means no bandwidth limit is set.
            if (rate < 0) return;
            // Waits through host.WaitRemaining until the measured rate drops to the limit or
            // below.
            while (rate > bandwidthLimit)
            {
                host.WaitRemaining();
                rate = GetCurrentRate();
            }
        }

        protected void OnDataReceived(int count)
        {
            try
            {
                if (count > 0)
                {
                    // The total includes bytes passed to an attached handler.
                    totalBytesReceived += count;
                    if (transport != null)
                    {
                        // With a handler attached, the first chunk after Attach, when nothing had
                        // arrived before, is read from ringBuffer at readStart, and later chunks
                        // are read from scratchBuffer.
                        if (pendingFirstChunk)
                        {
                            transport.WriteChunk(ringBuffer, readStart, count);
                            pendingFirstChunk = false;
                        }
                        else transport.WriteChunk(scratchBuffer, 0, count);
                        // Zeroing count keeps the handler's bytes out of the ring buffer.
                        count = 0;
                    }
                    // After a detach request, a chunk that arrived in scratchBuffer is copied into
                    // the ring at writePosition so that it is processed like normal input.
                    if (detachRequested)
                    {
                        if (scratchBuffer != null)
                            Array.Copy(scratchBuffer, 0, ringBuffer, writePosition, count);
                        else count = 0;
                        detachRequested = false;
                        savedState = null;
                        transport = null;
                        scratchBuffer = null;
                    }
                    if (transport == null) host.SendRange(1, ringBuffer, writePosition, count);
                    writePosition = WrapIndex(writePosition, count);
                    hasReceivedData = true;
                }
                else if (connectionState != StatusDisconnected) connectionState = PollingAuto;
                Reset2();
            }
            catch
            {
            }
        }

        private void ProcessData(bool drain)
        {
            // A drain with no connection has nothing to do.
            if (drain && connectionState == StatusDisconnected) return;
            // A second caller, or any thread other than the host's current thread, only wakes
            // waiters, and the running loop then picks up the new data.
            if (processing || (host.CurrentThread != null && Thread.CurrentThread != host.CurrentThread))
            {
                SystemUtil.PulseAll(SyncRoot);
                return;
            }
            else processing = true;
            try
            {
                object current = socket;
                // Stops as soon as a callback replaces or clears the socket.
                while (current == socket)
                {
                    if (lastTerminator != -1)
                    {
                        if (!IsEnabled()) break;
                        // After a CR, an LF that follows is skipped, so "a\r\nb" yields the lines
                        // "a" and "b" and no empty line; if no byte has arrived yet, the check
                        // waits for the next call.
                        if (lastTerminator == 13 && ringBuffer[readPosition] == 10)
                        {
                            readStart = readPosition = TryAdvance(readPosition, 1, 0);
                        }
                        lastTerminator = -1;
                    }
                    if (!autoFlush) break;
                    byte[] data;
                    if (IsEnabled())
                    {
                        // Line mode is tried first, then the delimiter, then plain blocks.
                        if (IsChecked())
                        {
                            data = ReadLine();
                            if (data != null)
                            {
                                readStart = readPosition;
                                host.RefreshWait(data == userBuffer ? host.payloadLength : data.Length);
                                Send(data, true);
                                continue;
                            }
                        }
                        if (delimiter.Length != 0)
                        {
                            bool found = false;
                            data = ReadUntilDelimiter(delimiter, ref found);
                            if (data != null)
                            {
                                readStart = readPosition;
                                host.RefreshWait(data == userBuffer ? host.payloadLength : data.Length);
                                Send(data, found);
                                continue;
                            }
                        }
                        data = ReadChunk();
                        if (data != null)
                        {
                            readStart = readPosition;
                            host.RefreshWait(data == userBuffer ? host.payloadLength : data.Length);
                            Send(data, false);
                            continue;
                        }
                    }
                    // Only a draining run on a closing connection continues, and it discards the
                    // rest, such as a line that never got a terminator.
                    if (!drain || connectionState != PollingAuto) break;
                    readStart = readPosition = writePosition;
                    break;
                }
            }
            finally
            {
                processing = false;
                // A close that was waiting for the buffer to empty happens here, even if a
                // callback threw.
                if (closeWhenEmpty && closePending && !IsEnabled())
                {
                    closePending = false;
                    Negotiate(false, false);
                }
            }
            // Once a closing connection has been drained, it is reset and reported once, and
            // closingError is cleared.
            if (drain && connectionState == PollingAuto && !IsEnabled())
            {
                ResetConnection();
                Pop(closingError);
                closingError = null;
            }
            // A draining run on a connected socket calls the subclass Close.
            if (drain && connectionState == StatusConnected) Close();

        }

        private long GetCurrentRate()
        {
            long now;
            lock (SyncRoot)
            {
                now = Support.ArrayUtil.CurrentTimeMillis();
                // After the window expires, both start times and the byte count restart.
                if (now - windowStartMs > RateWindowMs)
                {
                    rateStartMs = windowStartMs = now;
                    bytesSinceWindow = 0L;
                }
                if (bandwidthLimit <= 0L)
                {
                    return -1L;
                }
                // Returns 0 when no time has passed, to avoid dividing by zero.
                if (now - rateStartMs <= 0L)
                {
                    return 0L;
                }
                if (bytesSinceWindow < 0) bytesSinceWindow = 0;
                // Bytes per second; 30000 bytes over 1500 ms gives 30000 / 1.5 = 20000.
                return (long)(bytesSinceWindow / (((double)(now - rateStartMs)) / 1000));
            }
        }

        ///
        ///         <summary>* The following methods are implemented by specific child classes to
        ///         * leverage their environment.</summary>
        ///     
        /// <summary>
        /// Test whether any socket has any data pending to read
        /// </summary>

        protected virtual bool IsReadable()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Opens a socket connection
        /// </summary>
        protected virtual void StartConnect()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Closes the connection
        /// </summary>
        protected virtual void ResetState()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Called to allow data reception
        /// </summary>
        public virtual void Close()
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// To treat the sent data
        /// </summary>
        public virtual void SendCore(byte[] data, int offset, int count, int frameType, bool blocking)
        {
            throw new NotSupportedException();
        }

        /// <summary>
        /// Reports the connection result
        /// </summary>
        public virtual void Push(MailException error)
        {
            host.HandleSocketClose(error);
        }

        /// <summary>
        /// Fire disconnected
        /// </summary>
        public virtual void Pop(MailException error)
        {
            // Checks host because Release sets it to null.
            if (host != null) host.HandleConnectFailure(error);
        }

        /// <summary>
        /// When receiving the data that have been processed 
        /// </summary>
        public virtual void Send(byte[] data, bool complete)
        {
            host.ProcessIncomingData(data, complete);
        }

        /// <summary>
        /// To give pending exceptions 
        /// </summary>
        public virtual void Enqueue(MailException error)
        {
            host.HandleError(error);
        }

        public virtual void Commit()
        {
            host.FireReadyToSend();
        }

        public virtual void NotifyWouldBlock()
        {
            host.FireWouldBlock();
        }

        public virtual void WriteFrame(int code, byte[] data)
        {
            host.ReportBytes(code, data);
        }

        // TCP/HTTP specific: store incoming data in the ring buffer
        public int ReadBytes(byte[] data, int offset, int count)
        {
            // Works like WriteToBuffer but starts a draining run, so close and reset checks take
            // place.
            int copied = System.Math.Min(count, GetFreeSpace());
            System.Array.Copy(data, offset, ringBuffer, writePosition, copied);
            host.SendRange(1, data, offset, copied);
            writePosition = WrapIndex(writePosition, copied);
            Reset2();
            return copied;
        }

        // TCP/HTTP specific: send data directly to the socket
        public void WriteRange(byte[] data, int offset, int count, int frameType, int code)
        {
            SendCore(data, offset, count, frameType, true);
            // The code is stored after the send, and WriteAll later reports data under it.
            replyCode = code;
        }

        public void WriteAll(byte[] data)
        {
            WriteFrame(replyCode, data);
        }

        public void PushFilter(MailException error)
        {
        }

        public void Finish()
        {
        }

        public void SetEndOfStream(bool closeConnection)
        {
            lock (SyncRoot)
            {
                // Detaches the handler and asks OnDataReceived to return the next scratch chunk to
                // the ring buffer.
                detachRequested = true;
                pendingFirstChunk = false;
                if (transport != null)
                {
                    savedState = transport.GetHeaders();
                    transport = null;
                }
                // Wakes Flush, which waits until the handler is gone.
                SystemUtil.PulseAll(SyncRoot);
            }
            if (closeConnection && closeOnError)
            {
                // When closeOnError is set, a closing end of stream marks the connection as
                // closing, so the next drain resets it.
                connectionState = PollingAuto;
            }
        }

       
        public void Reset()
        {
            host.WaitRemaining();
        }
        
        public IStreamHandler Current()
        {
            return transport;
        }
        
        public void SetCloseOnError(bool value)
        {
            closeOnError = value;
        }
        
        public bool IsSigned()
        {
            return closeOnError;
        }
        
        public void SetKeepBlocking(bool value)
        {
            keepBlocking = value;
        }
        
        public bool IsExpired()
        {
            return keepBlocking;
        }
        
        public void Attach(IStreamHandler handler)
        {
            // The socket stays blocking while the handler is attached; Flush restores
            // defaultBlocking.
            socket.Blocking = true;
            // Chunks after the first are received into this 20480-byte buffer.
            scratchBuffer = new byte[20480];
            pendingFirstChunk = !hasReceivedData;
            detachRequested = false;
            transport = handler;
            transport.SetFilter(this);
            // When data was already received, the subclass Close runs with the processing guard
            // cleared.
            if (hasReceivedData)
            {
                processing = false;
                Close();
            }
        }

        public void Flush() 
        {
            lock (SyncRoot)
            {
                if (transport != null)
                {
                    // With keepBlocking set, the handler is shut down and left to detach itself;
                    // otherwise it is detached at once.
                    if (keepBlocking)
                    {
                        transport.Shutdown();
                    }
                    else
                    {
                        savedState = transport.GetHeaders();
                        transport = null;
                        detachRequested = true;
                        pendingFirstChunk = false;
                    }
                }
                // Blocks until the handler is gone, for example through SetEndOfStream.
                while (transport != null)
                {
                    host.WaitRemaining();
                }
            }
            if (socket != null)
                socket.Blocking = defaultBlocking;
        }

        public bool IsCompressed() 
        {
            return hasReceivedData;
        }
        
        public void SetInitialDataReceived(bool value)
        {
            hasReceivedData = value;
        }
    }
}
