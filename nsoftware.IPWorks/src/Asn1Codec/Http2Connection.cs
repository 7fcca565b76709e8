/*
 * Keeps the client-side state of one HTTP/2 connection: the HPACK encode and decode tables,
 * settings values, flow-control windows, the next stream id and a read deadline.
 * SendConnectionPreface has to run before streams are opened; it sends the preface string, then a
 * SETTINGS frame, then a WINDOW_UPDATE. Only one stream is tracked at a time: OpenStream replaces
 * activeStream, and data, flush and timeout calls go to it. Sends and received data pass through
 * here so the deadline can be pushed forward, and output, events and logging are forwarded to the
 * owning client.
 */
using System.IO.Compression;
using Support;

namespace Asn1Codec
{
    internal class Http2Connection
    {
        public Http2Stream GetActiveStream()
        {
            return activeStream;
        }
        public HeaderTable GetEncodeHeaderTable()
        {
            return encodeHeaderTable;
        }
        public HeaderTable GetDecodeHeaderTable()
        {
            return decodeHeaderTable;
        }
        public int GetHostLimit()
        {
            return client.GetLogLevel();
        }
        public int GetHeaderTableSize()
        {
            return headerTableSize;
        }
        public int GetLastStreamId()
        {
            return lastStreamId;
        }
        public int GetMaxConcurrentStreams()
        {
            return maxConcurrentStreams;
        }
        public int GetInitialWindowSize()
        {
            return initialWindowSize;
        }
        public int GetWindowSize()
        {
            return windowSize;
        }
        public int GetMaxFrameSize()
        {
            return maxFrameSize;
        }
        public int GetMaxHeaderListSize()
        {
            return maxHeaderListSize;
        }
        public string GetConnectionHeader()
        {
            return connectionHeader;
        }
        public int GetReadTimeout()
        {
            return readTimeout;
        }
        public void SetHeaderTableSize(int value)
        {
            headerTableSize = value;
        }
        public void SetLastStreamId(int value)
        {
            lastStreamId = value;
        }
        public void SetMaxConcurrentStreams(int value)
        {
            maxConcurrentStreams = value;
        }
        public void SetInitialWindowSize(int value)
        {
            initialWindowSize = value;
        }
        public void SetWindowSize(int value)
        {
            windowSize = value;
        }
        public void SetMaxFrameSize(int value)
        {
            maxFrameSize = value;
        }
        public void SetMaxHeaderListSize(int value)
        {
            maxHeaderListSize = value;
        }
        public void SetConnectionHeader(string value)
        {
            connectionHeader = value;
        }
        public void SetReadTimeout(int value)
        {
            readTimeout = value;
        }
        public bool IsSettingsSent()
        {
            return settingsSent;
        }
        public const int NoLimit = -1;
        public const int DefaultTableSize = 4096;
        private const string Preface = "PRI * HTTP/2.0\r\n\r\nSM\r\n\r\n";
        private HttpRequestClient2 client;
        private HeaderTable encodeHeaderTable = new HeaderTable();
        private HeaderTable decodeHeaderTable = new HeaderTable();
        private Http2Stream activeStream = null;
        private int nextStreamId = 1;
        private int headerTableSize = Http2Connection.DefaultTableSize;
        private bool settingsSent = false;
        private int lastStreamId = 0;
        private int maxConcurrentStreams = 100;
        private int initialWindowSize = 2097152;
        private int windowSize = 65535;
        private int maxFrameSize = 16384;
        private int maxHeaderListSize = 32768;
        private int readTimeout = 0;
        private long deadline = 0;

        internal Http2Connection(HttpRequestClient2 client)
        {
            this.client = client;
            this.ResetState();
        }

        public void Detach()
        {
            this.client = null;
        }

        /// <summary>
        /// Returns the per-connection state to its defaults and clears both HPACK tables.
        /// initialWindowSize, maxFrameSize, readTimeout, connectionHeader and ReceiveWindowSize
        /// keep their current values.
        /// </summary>
        public void ResetState()
        {
            this.activeStream = null;
            this.encodeHeaderTable.Clear();
            this.decodeHeaderTable.Clear();
            this.headerTableSize = Http2Connection.DefaultTableSize;
            this.lastStreamId = 0;
            this.maxConcurrentStreams = 100;
            this.windowSize = 65535;
            this.maxHeaderListSize = 32768;
            this.settingsSent = false;
            this.nextStreamId = 1;
            this.ConnectionWindow = 65535;
        }

        public void SendConnectionPreface()
        {
            this.client.SendString(Http2Connection.Preface);
            SettingsFrame settings = new SettingsFrame();
            settings.SetMaxConcurrentStreams(this.maxConcurrentStreams);
            settings.SetInitialWindowSize(this.initialWindowSize);
            // The SETTINGS frame advertises maxConcurrentStreams and initialWindowSize before any
            // stream is opened.
            this.SendFrame(settings.Serialize());
            this.LogFrame("Send HTTP/2 Frame type is SettingsFrame(" + settings.GetFrameType() + ").", "HTTP2");
            WindowUpdateFrame windowUpdate = new WindowUpdateFrame();
            // The WINDOW_UPDATE raises the connection-level window by the same amount. With the
            // defaults, ConnectionWindow goes from 65535 to 65535 + 2097152 = 2162687.
            windowUpdate.SetWindowSizeIncrement(this.initialWindowSize);
            this.SendFrame(windowUpdate.Serialize());
            this.LogFrame("Send HTTP/2 Frame type is WindowUpdateFrame(" + windowUpdate.GetFrameType() + ").", "HTTP2");
            this.ConnectionWindow += this.initialWindowSize;
            this.settingsSent = true;
        }

        public void OpenStream(ObjectList headers, bool endStream)
        {
            this.activeStream = new Http2Stream(this);
            // Client-opened stream ids are odd: 1, 3, 5 and so on, advancing by two after each
            // open.
            this.activeStream.SetStreamId(this.nextStreamId);
            this.activeStream.Open(headers, endStream);
            this.nextStreamId += 2;
        }

        /// <summary>
        /// activeStream is used without a null check, so OpenStream must have run first. Data for a
        /// stream whose connection has been cleared is ignored.
        /// </summary>
        public void WriteStreamData(byte[] buffer, int offset, int count, bool endStream)
        {
            if (this.activeStream.GetConnection() != null)
            {
                this.activeStream.WriteData(buffer, offset, count, endStream);
            }
        }

        /// <summary>
        /// readTimeout is in seconds, and zero or less disables the check. Otherwise the active
        /// stream is told it has timed out once the clock passes the deadline set by the last send
        /// or receive.
        /// </summary>
        public void CheckTimeout()
        {
            if (this.readTimeout <= 0)
            {
                return;
            }
            if ((long)ArrayUtil.CurrentTimeMillis() > this.deadline)
            {
                this.activeStream.OnTimeout();
            }
        }

        public void FlushActiveStream()
        {
            if (this.activeStream.GetConnection() != null)
            {
                this.activeStream.Flush();
            }
        }

        public void Reset()
        {
            this.ResetState();
        }

        public void Close()
        {
            this.client.ProcessPending();
        }

        public void ReceiveData(byte[] data, int count, bool endStream)
        {
            if (this.readTimeout > 0)
            {
                // Example: a readTimeout of 30 puts the deadline 30000 ms after the current time.
                this.deadline = (long)ArrayUtil.CurrentTimeMillis() + (long)this.readTimeout * 1000;
            }
            if (this.activeStream != null && this.activeStream.GetConnection() != null)
            {
                this.activeStream.ReceiveData(data, count, endStream);
            }
        }

        public void SendFrame(byte[] frame)
        {
            if (this.readTimeout > 0)
            {
                this.deadline = (long)ArrayUtil.CurrentTimeMillis() + (long)this.readTimeout * 1000;
            }
            this.SendBytes(frame, 0, frame.Length, 1);
        }

        public void SendBytes(byte[] buffer, int offset, int count, int kind)
        {
            if (this.readTimeout > 0)
            {
                this.deadline = (long)ArrayUtil.CurrentTimeMillis() + (long)this.readTimeout * 1000;
            }
            this.client.SendRange(buffer, offset, count, kind);
        }

        public void NotifyHost(int eventId, object argument)
        {
            this.client.HandleEvent(eventId, argument);
        }

        public void LogInfo(string message, string category)
        {
            this.client.LogMessage(message, category);
        }

        public void LogFrame(string message, string category)
        {
            this.client.LogDebug(message, category);
        }

        /// <summary>
        /// Connection-level windows start at 65535, the HTTP/2 default.
        /// </summary>
        public int ConnectionWindow = 65535;
        public int ReceiveWindowSize = 65535;
        private string connectionHeader = "";
    }
}
