/*
 * Runs the data connection of an FTP transfer on a TcpServerBase, either by connecting out or by
 * accepting one incoming socket. Configuration is copied from the owning FtpClient. Once
 * connected, transfer state 2 pushes a local source stream out, while states 1 and 3 to 6 receive
 * data. Received data is handed to the client, written to a destination stream, or parsed as
 * listing lines. An optional deflate compressor wraps both directions. Progress, data, status and
 * errors are reported back through the client, and paused holds RaiseConnected until ResetPause is
 * called.
 */
using System;
using System.Net.Sockets;

using Support;

namespace Asn1Codec
{
    internal class LocalFileTransfer : TcpServerBase
    {
        private FtpClient ftp = null;

        private long bytesTransferred = 0;
        /// <summary>
        /// Seconds of idle time allowed while streaming an upload; GetConcurrency and
        /// SetConcurrency read and write this value.
        /// </summary>
        private int waitSeconds = 1;
        /// <summary>
        /// Selects the transfer mode: 2 sends, 1 and 3 receive data, and 4 to 6 receive listings; 0
        /// means idle.
        /// </summary>
        private int transferState = 0;

        private StreamAdapter source;
        private StreamAdapter destination;

        private bool paused = false;
        private DeflateCompressor compressor;
        /// <summary>
        /// Holds the unterminated tail of the last listing chunk, so a line split across two reads
        /// is joined before it is parsed.
        /// </summary>
        private String partialLine;
        private bool streaming = false;

        public LocalFileTransfer(FtpClient e, Object o) : base(o)
        {
            ftp = e;
            // Line mode with a 65536-byte line cap is the default until SetTransferState or
            // ShowProgress changes it.
            SetSingleLineMode(true);
            SetMaxLineLength(65536);
        }

        public override void HandleInterruptRequest(bool e)
        {
            // Clearing ftp first makes ReportError and RaiseConnected stop forwarding to the
            // client. Any exception from the base interrupt is then swallowed.
            ftp = null;
            try
            {
                base.HandleInterruptRequest(e);
            }
            catch (Exception) { }
        }

        public void StartTransfer()
        {
            SetReuseSslSession(ftp.GetReuseSslSession());
            if (ftp.HasTag())
            {
                // The tag is copied only when the client has one, so an earlier tag on this object
                // is otherwise kept.
                SetTag(ftp.GetTag());
            }
            SetForceDisconnectOnSslExpiry(ftp.GetForceDisconnectOnSslExpiry());
            // Unlike SetListening, this copies the local host only when the client's field is
            // non-empty.
            if (!CodecUtilities.IsNullOrEmpty(ftp.localHost))
            {
                SetLocalHost(ftp.GetLocalHost());
            }
            SetAutoRead(false);
            // Paused makes RaiseConnected wait until ResetPause is called, so the client can
            // finish its own setup before data moves.
            paused = true;
            DisconnectInternal(true, false);
        }

        public override void SetListening(bool e)
        {
            SetReuseSslSession(ftp.GetReuseSslSession());
            if (ftp.HasTag())
            {
                SetTag(ftp.GetTag());
            }
            SetForceDisconnectOnSslExpiry(ftp.GetForceDisconnectOnSslExpiry());
            SetLocalHost(ftp.GetLocalHost());
            SetAutoRead(false);
            if (e)
            {
                // Only enabling the listener pauses; turning it off leaves the pause flag as it
                // was.
                paused = true;
            }
            base.SetListening(e);
        }

        public void ResetPause()
        {
            paused = false;
        }

        public override void SetTimeoutCount(int e)
        {
            base.SetTimeoutCount(e);
        }

        public void SetSource(StreamAdapter e)
        {
            source = e;
        }

        public void SetDestination(StreamAdapter e)
        {
            destination = e;
        }

        public void SetBytesDone(long e)
        {
            bytesTransferred = e;
        }

        public override void ReportError(Exception e)
        {
            if (e != null && ftp != null)
            {
                ftp.ReportError(e);
            }
        }

        public int GetTransferState()
        {
            return transferState;
        }

        public void SetTransferState(int e)
        {
            transferState = e;
            // States 1 to 3 switch to raw byte mode with no terminator. States 4 to 6 switch to
            // line mode with a line-break terminator. Any other value changes only transferState.
            switch (e)
            {
                case 1:
                case 2:
                case 3:
                    SetSingleLineMode(false);
                    SetCustomData(EmptyBytes.Empty);
                    return;
                case 4:
                case 5:
                case 6:
                    SetCustomData(EmptyBytes.LineBreak);
                    SetSingleLineMode(true);
                    return;
            }
        }

        public void ShowProgress(bool e, int o)
        {
            // Enabling compression forces raw mode, because compressed bytes have no line
            // structure. It also drops any partial listing line left from before.
            if (e)
            {
                compressor = new DeflateCompressor();
                // Maps level o from a 0 to 9 scale onto 0 to 6 and truncates the result: o = 9
                // gives 6, and o = 5 gives 3.33, which becomes 3.
                compressor.SetLevel((int)(o / 9d * 6));
                SetSingleLineMode(false);
                SetCustomData(EmptyBytes.Empty);
                partialLine = null;
            }
            else
            {
                if (compressor != null)
                {
                    compressor.CloseStreams();
                    compressor = null;
                }
            }
        }

        public bool IsStreaming()
        {
            return streaming;
        }

        public void SetStreaming(bool e)
        {
            streaming = e;
        }

        public int GetConcurrency()
        {
            return waitSeconds;
        }

        public void SetConcurrency(int e)
        {
            waitSeconds = e;
        }

        private void ProcessListing(byte[] e, int o)
        {
            ftp.lastListData = e;
            String s = ftp.GetCodec().Decode(e);
            // Only compressed data arrives as raw chunks that may split lines. Uncompressed
            // listings come one line at a time and are parsed whole.
            if (compressor != null)
            {
                String[] a = CodecUtilities.SplitByChars(s, LineTerminator);
                for (int i = 0; i < a.Length; i++)
                {
                    // The last piece is incomplete unless the chunk ends with the terminator, so
                    // it is saved. If it is also the only piece, it is appended to any earlier
                    // partial line.
                    if (i == a.Length - 1 && !s.EndsWith(LineTerminator, StringComparison.Ordinal))
                    {
                        partialLine = (i == 0 && partialLine != null) ? partialLine + a[i] : a[i];
                    }
                    else
                    {
                        if (i == 0 && (partialLine != null))
                        {
                            a[0] = partialLine + a[0];
                            partialLine = null;
                        }
                        ftp.ParseListLine(a[i], o);
                    }
                }
            }
            else
            {
                ftp.ParseListLine(s, o);
            }
        }

        protected internal override bool HasFreeSlot()
        {
            // Accepts only while no data connection is open, so one connection at most is taken.
            return !IsConnected2();
        }

        protected internal override bool HandleAccepted(Socket e)
        {
            String address = SystemUtil.GetRemoteAddress(e);
            // The client's host name is used when the peer matches the client's resolved IP, the
            // host name differs from that IP, and a tag is set. Otherwise the raw peer address is
            // used.
            if ((address.Equals(ftp.GetRemoteHostIp()) && (!address.Equals(ftp.GetRemoteHost())) && ftp.HasTag()))
            {
                SetRemoteHost(ftp.GetRemoteHost());
            }
            else
            {
                SetRemoteHost(address);
            }
            SetRemotePort(SystemUtil.GetRemotePort(e));
            // The listener is shut down before the socket is attached, so no further connections
            // are accepted for this transfer.
            ShutdownListener(false);
            AttachSocket(e);
            DisconnectInternal(true, false);
            return true;
        }

        public override void RaiseConnected(int e, String o)
        {
            // Blocks while paused and still connected; a disconnect during the wait ends the loop.
            while (paused && IsConnected2())
            {
                WaitRemaining();
            }
            if (!IsConnected2())
            {
                if (e != 0)
                {
                    // A failed connect (nonzero e) resets the transfer state, so later data or
                    // disconnect events are not handled as part of a transfer.
                    transferState = 0;
                }
                return;
            }
            // For SSL mode 2 the handshake starts here and the method returns. Transfer handling
            // waits for a later connected event.
            if (GetSslMode() == 2 && sslState == 0)
            {
                sslState = 2;
                StartSslWithTimeout(0);
                return;
            }
            if (ftp != null)
            {
                if (transferState == 2)
                {
                    try
                    {
                        ftp.OnProgress(0);
                        // Uses the socket's output buffer size, or 65536 bytes when that size is
                        // 0.
                        byte[] orgBuffer = new byte[GetOutBufferSize() == 0 ? 65536 : GetOutBufferSize()];
                        int lenBuffer = 0;
                        DateTimeHelper timeout = new DateTimeHelper().AddSeconds(waitSeconds);
                        bool expectValue = false;

                        do
                        {
                            // Reads until the source returns 0 or less or the connection drops.
                            // Each chunk is compressed first when a compressor is set.
                            while ((lenBuffer = source.Read(orgBuffer, 0, orgBuffer.Length)) > 0
                                && IsConnected2())
                            {
                                if (compressor != null)
                                {
                                    byte[] compressed = compressor.CompressChunk(orgBuffer, 0, lenBuffer);
                                    WriteData(compressed, 0, compressed.Length, 3);
                                }
                                else
                                {
                                    WriteData(orgBuffer, 0, lenBuffer, 3);
                                }
                                bytesTransferred += lenBuffer;
                                // In streaming mode the total is reported as -1, since the final
                                // size is not known.
                                ftp.OnData(0, streaming ? -1 : bytesTransferred, EmptyBytes.Empty);
                                // The idle deadline is pushed forward after every chunk, so
                                // waitSeconds counts from the last data read.
                                timeout = new DateTimeHelper().AddSeconds(waitSeconds);
                            }

                            // Streaming continues only after an empty read, and only while the
                            // deadline is still ahead. With waitSeconds 1, the upload ends after
                            // one second with no new source data.
                            expectValue = (streaming) && (lenBuffer <= 0)
                                && (timeout.CompareDates(DateTimeHelper.CreateNow()) > 0);

                            if (expectValue)
                            {
                                ftp.WaitRemaining();
                            }
                        } while (expectValue);
                    }
                    catch (System.IO.IOException ioe)
                    {
                        String jfe = "Could not read LocalFile: "
                            + MailException.GetMessageText(ioe);
                        ftp.ReportError(new MailException(ReadErrorCode, jfe));
                    }
                    catch (Exception e1)
                    {
                        ftp.ReportError(new MailException(ReadErrorCode, e1.Message));
                    }
                    finally
                    {
                        // Finished is reported and the connection closed whether the upload
                        // succeeded or failed.
                        ftp.OnFinished(0);
                        DisconnectInternal(false, false);
                    }
                }
                else
                {
                    ftp.OnProgress(1);
                    // Receive modes begin reading only after the connection is confirmed and
                    // unpaused.
                    SetAutoRead(true);
                }
            }
        }

        public override void RaiseDisconnected(int e, String o)
        {
            // Uploads already reported finished in RaiseConnected, so only other states report
            // finished here.
            if (transferState != 2)
            {
                ftp.OnFinished(1);
            }
            if (compressor != null)
            {
                compressor.CloseStreams();
                compressor = null;
            }
            transferState = 0;
        }

        public override void RaiseDataIn(byte[] e, bool o)
        {
            if (compressor != null)
            {
                // Decompression runs before counting, so bytesTransferred counts uncompressed
                // bytes.
                e = compressor.DecompressBytes(e, 0, e.Length);
            }
            bytesTransferred += e.Length;
            switch (transferState)
            {
                case 4:
                case 5:
                case 6:
                    // The state number is passed to the client's listing parser along with the
                    // data.
                    ProcessListing(e, transferState);
                    break;
                case 1:
                    ftp.OnData(1, bytesTransferred, e);
                    break;
                case 3:
                    try
                    {
                        // A write failure is rethrown as a MailException with WriteErrorCode, so
                        // it leaves this handler rather than being reported and ignored.
                        destination.Write(e, 0, e.Length);
                        ftp.OnData(1, bytesTransferred, EmptyBytes.Empty);
                    }
                    catch (System.IO.IOException ioe)
                    {
                        String msg = "Can't write to LocalFile: " + MailException.GetMessageText(ioe);
                        throw new MailException(WriteErrorCode, msg);
                    }
                    break;
                case 2:
                    break;
            }
        }

        public override void OnStatus(int e, String o)
        {
            // The "[DI]" prefix marks status and SSL messages from this connection in the client's
            // output.
            ftp.OnStatus(e, "[DI] " + o);
        }

        public override void RefreshWait(int e)
        {
            ftp.RefreshWait(e);
            base.RefreshWait(e);
        }

        public override void FireSSLStatus(String e)
        {
            ftp.FireSSLStatus("[DI] " + e);
        }
    }
}
