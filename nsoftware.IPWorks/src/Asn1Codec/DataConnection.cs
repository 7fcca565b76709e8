/*
 * Runs one FTP data channel for a session on a worker thread. An integer state moves from Starting
 * through Waiting or Connected to Sending or Receiving, and finally to Closed. BeginTransfer
 * either listens or takes the active path, then starts Run, which holds syncRoot and loops on the
 * state until it is Closed. Outbound bytes come from SendBytes or from a stream set by
 * SetSendStream2, and inbound bytes reach the receive stream through RaiseDataIn. Mode Z
 * compression applies whenever a compressor exists, and events go to the session until Destroy
 * clears it.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Threading;

namespace Asn1Codec
{
  using Support;

  internal partial class DataConnection : TcpServerBase
  {
    /// <summary>
    /// State values held in state. Run, RaiseConnected and the Is* queries compare against them,
    /// and BeginTransfer writes Starting as the literal 1.
    /// </summary>
    public const int StateIdle = 0;
    public const int StateStarting = 1;
    public const int StateWaiting = 2;
    public const int StateConnected = 3;
    public const int StateSendPending = 4;
    public const int StateSending = 5;
    public const int StateReceivePending = 6;
    public const int StateReceiving = 7;
    public const int StateClosed = 8;

    private FtpSession session;
    /// <summary>
    /// Buffer queued by SendBytes. While it is set, Run sends it instead of reading sendStream, and
    /// clears it once the attempt ends.
    /// </summary>
    private byte[] pendingData;
    private StreamAdapter sendStream;
    private StreamAdapter receiveStream;
    private bool useModeZ = false;
    private DeflateCompressor compressor;
    private Thread workerThread;
    private int state;
    /// <summary>
    /// Running byte count for progress events. Run starts it at resumeOffset when that is positive.
    /// It counts bytes before compression on send and after decompression on receive.
    /// </summary>
    private long bytesTransferred;
    private long resumeOffset;
    private bool passiveMode = true;
    /// <summary>
    /// Error code and text of the last failed step. A nonzero code triggers cleanup in RaiseDataIn
    /// and is passed on through NotifyFileDone.
    /// </summary>
    private int errorCode;
    /// <summary>
    /// Mode Z level on a 0 to 9 scale, default 7, mapped to the compressor's level as level / 9 * 6
    /// and truncated.
    /// </summary>
    private int modeZLevel = 7;
    private String errorMessage = "";

    /// <summary>
    /// Sets up the base connection for raw data rather than single lines, with a 65536 maximum line
    /// length and non-exclusive binding. The owner receives forwarded events until Destroy sets
    /// session to null.
    /// </summary>
    public DataConnection(FtpSession owner, Object syncObject)
      : base(syncObject)
    {
      this.session = owner;
      this.SetSingleLineMode(false);
      this.SetCustomData(EmptyBytes.Value);
      this.SetMaxLineLength(65536);
      this.SetWaitInterval(100, 1);
      this.SetBindExclusively(false);
    }

    public bool GetUseModeZ()
    {
      return this.useModeZ;
    }

    /// <summary>
    /// Enabling builds a fresh compressor and puts the connection back into raw mode; disabling
    /// closes and drops any existing one. Compression in Run and RaiseDataIn depends on compressor
    /// being non-null, not on useModeZ, and RaiseDisconnected also drops the compressor.
    /// </summary>
    public void SetUseModeZ(bool enabled)
    {
      this.useModeZ = enabled;
      if (enabled)
      {
        this.compressor = new DeflateCompressor();
        // Example: the default level 7 gives 7 / 9.0 * 6.0 = 4.67, truncated to 4. Level 9 gives
        // 6, and level 1 gives 0.
        this.compressor.SetLevel((int)(this.modeZLevel / 9.0 * 6.0));
        this.SetSingleLineMode(false);
        this.SetCustomData(EmptyBytes.Value);
      }
      else
      {
        if (this.compressor != null)
        {
          this.compressor.CloseStreams();
          this.compressor = null;
        }
      }
    }

    public int GetModeZLevel()
    {
      return this.modeZLevel;
    }

    public void SetModeZLevel(int level)
    {
      // The level is stored first so that a later SetUseModeZ(true) picks it up. A live compressor
      // is updated at once with the same mapping.
      this.modeZLevel = level;
      if (this.compressor != null)
      {
        this.compressor.SetLevel((int)(this.modeZLevel / 9.0 * 6.0));
      }
    }

    public long GetResumeOffset()
    {
      return this.resumeOffset;
    }

    public void SetResumeOffset(long offset)
    {
      this.resumeOffset = offset;
    }

    /// <summary>
    /// Passive mode starts listening for the peer. Active mode calls DisconnectInternal(true,
    /// false), the same call HandleAccepted makes after attaching a socket. Auto-read stays off, so
    /// no data flows until StartReceiving. The worker is a foreground thread and keeps the process
    /// alive until Run exits.
    /// </summary>
    public void BeginTransfer(bool passive)
    {
      this.passiveMode = passive;
      this.state = 1;
      try
      {
        this.workerThread = new Thread(this.Run);
        this.workerThread.IsBackground = false;
        if (this.passiveMode)
        {
          this.SetAutoRead(false);
          this.SetListening(true);
        }
        else
        {
          this.SetAutoRead(false);
          this.DisconnectInternal(true, false);
        }
        this.workerThread.Start();
      }
      catch (MailException ex)
      {
        // The thread field is cleared before the exception propagates, so no stale thread stays
        // attached to the connection.
        this.workerThread = null;
        throw ex;
      }
    }

    /// <summary>
    /// Queues one buffer for Run. Sending starts now if the channel is already Connected; otherwise
    /// SendPending waits for RaiseConnected to promote it.
    /// </summary>
    public override void SendBytes(byte[] data)
    {
      this.pendingData = data;
      this.state = (this.state != StateConnected) ? StateSendPending : StateSending;
    }

    public void RequestReceive()
    {
      // Follows the same promotion rule as SendBytes: receiving starts immediately only when
      // already connected, and otherwise RaiseConnected starts it.
      state = (state != StateConnected) ? StateReceivePending : StateReceiving;
      if (state == StateReceiving)
      {
        this.StartReceiving();
      }
    }

    /// <summary>
    /// Tears the channel down once, because the session check and its reset to null turn later
    /// calls into no-ops. The reset also silences every forwarding method below. Setting Closed
    /// ends Run's loop. Close failures on either stream are ignored, and both fields are cleared
    /// regardless.
    /// </summary>
    public void Destroy()
    {
      if (session != null)
      {
        LogDebug("Destroying the DI immediately. Closing input and output stream.");
        if (this.IsListening())
        {
          this.SetListening(false);
          LogDebug("Destroying the DI immediately. Stop listening for DI.");
        }
        session = null;
        state = StateClosed;
        this.ConnectInternal(false);
        if (sendStream != null)
        {
          try
          {
            sendStream.Close();
          }
          catch (Exception ex)
          {
          }
          finally
          {
            sendStream = null;
          }
        }

        if (receiveStream != null)
        {
          try
          {
            receiveStream.Close();
          }
          catch (Exception ex)
          {
          }
          finally
          {
            receiveStream = null;
          }
        }
      }
    }

    public bool IsIdle()
    {
      if (state == StateIdle)
      {
        return true;
      }
      return false;
    }

    /// <summary>
    /// True only for Connected or Waiting, not while Sending or Receiving.
    /// </summary>
    public bool IsConnected3()
    {
      if (state == StateConnected || state == StateWaiting)
      {
        return true;
      }
      return false;
    }

    public bool IsSending()
    {
      if (state == StateSending)
      {
        return true;
      }
      return false;
    }

    public bool IsReceiving()
    {
      if (state == StateReceiving)
      {
        return true;
      }
      return false;
    }

    public int GetErrorCode()
    {
      return this.errorCode;
    }

    public String GetErrorMessage()
    {
      return this.errorMessage;
    }

    /// <summary>Set the data source for outbound data transfers. 
    /// </summary>
    public void SetSendStream2(StreamAdapter source)
    {
      this.sendStream = source;
    }

    /// <summary>Set the data sink for inbound data transfers.
    /// </summary>
    public void SetReceiveStream(StreamAdapter sink)
    {
      this.receiveStream = sink;
    }

    /// <summary>
    /// After a successful handshake, wakes the threads waiting on syncRoot, then waits on it with a
    /// timeout of 1.
    /// </summary>
    public override void OnSslHandshakeResult(MailException error)
    {
      base.OnSslHandshakeResult(error);
      if (error == null)
      {
        lock(this.syncRoot)
        {
          SystemUtil.PulseAll(this.syncRoot);
          SystemUtil.WaitWithTimeout(this.syncRoot, 1);
        }
      }
    }

    /// <summary>
    /// Exceptions are passed to the session only while both the exception and the session are
    /// non-null.
    /// </summary>
    public override void OnException(Exception ex)
    {
      if (ex != null && session != null)
      {
        session.OnException(ex);
      }
    }

    /// <summary>
    /// The listener may accept a socket only while this channel has no connection, so at most one
    /// peer is taken.
    /// </summary>
    protected internal override bool HasFreeSlot()
    {
      return !this.IsConnected2();
    }

    /// <param name="socket">
    /// The socket accepted.
    /// </param>
    protected internal override bool HandleAccepted(Socket socket)
    {
      LogDebug("Begin registerSocket");
      String remoteAddress = SystemUtil.GetRemoteAddress(socket);
      // Only the control link's peer IP may take the data channel; any other host is refused and
      // the listener keeps waiting.
      if (!remoteAddress.Equals(session.GetRemoteHostIp()))
      {
        return false;
      }
      // When the data channel is encrypted and the session's host name differs from its IP, the
      // host name is kept as the remote host. Otherwise the accepted address is used.
      if (remoteAddress.Equals(session.GetRemoteHostIp()) && !remoteAddress.Equals(session.GetRemoteHost()) && session.IsEncryptDataChannel())
      {
        this.SetRemoteHost(session.GetRemoteHost());
      }
      else
      {
        this.SetRemoteHost(remoteAddress);
      }
      this.SetRemotePort(SystemUtil.GetRemotePort(socket));
      // Listening stops once a socket is taken, so further connection attempts are not accepted.
      this.ShutdownListener(false);
      this.AttachSocket(socket);
      this.DisconnectInternal(true, false);
      LogDebug("End registerSocket");
      return true;
    }

    /// <summary>
    /// Waiting counts as connected in IsConnected3.
    /// </summary>
    protected internal override void MarkWaiting(Object source)
    {
      state = StateWaiting;
    }

    /// <summary>
    /// A statusCode of 0 means success. A pending send or receive is promoted to its active state;
    /// otherwise the state becomes Connected. PulseAll then wakes threads blocked on syncRoot so
    /// they see the new state. Any other code marks the channel Closed, which ends Run.
    /// </summary>
    public override void RaiseConnected(int statusCode, String description)
    {
      if (statusCode == 0)
      {
        if (state == StateReceivePending)
        {
          state = StateReceiving;
        }
        else if (state == StateSendPending)
        {
          state = StateSending;
        }
        else
        {
          state = StateConnected;
        }
        LogVerbose("DI connected.");
        if (state == StateReceiving)
        {
          StartReceiving();
        }
        lock (this.syncRoot)
        {
          SystemUtil.PulseAll(this.syncRoot);
        }
      }
      else
      {
        LogVerbose("DI failed to connect. " + description);
        state = StateClosed;
      }
    }

    /// <summary>
    /// Drops the compressor. If a receive was running, closes the sink and reports completion with
    /// the current error values. Then it sets Closed and pulses syncRoot so Run leaves its receive
    /// wait.
    /// </summary>
    public override void RaiseDisconnected(int statusCode, String description)
    {
      if (compressor != null)
      {
        compressor.CloseStreams();
        compressor = null;
      }
      if (state == StateReceiving)
      {
        try
        {
          if (receiveStream != null)
          {
            receiveStream.Close();
          }
        }
        catch (IOException ex)
        {
          OnStatus(FileCloseError, "Filed to close receiving file stream.");
        }
        receiveStream = null;
        // This must come before Destroy, because Destroy nulls the session and NotifyFileDone
        // would then report nothing.
        NotifyFileDone(0, errorCode, errorMessage);
      }
      state = StateClosed;
      LogVerbose("DI disconnected.");
      Destroy();
      lock (this.syncRoot)
      {
        SystemUtil.PulseAll(syncRoot);
      }
    }

    /// <param name="data">
    /// Data received.
    /// </param>
    public override void RaiseDataIn(byte[] data, bool isEndOfLine)
    {
      // Data that arrives outside the Receiving state is dropped.
      if (state == StateReceiving)
      {
        if (compressor != null)
        {
          // Decompression happens before counting, so bytesTransferred and the progress event
          // reflect the uncompressed bytes.
          data = compressor.DecompressBytes(data, 0, data.Length);
        }
        bytesTransferred += data.Length;
        try
        {
          receiveStream.Write(data, 0, data.Length);
          this.NotifyFileData(0, bytesTransferred, data);
        }
        catch (IOException ex)
        {
          String reason = "Can't write to LocalFile: " + MailException.GetMessageText(ex);
          this.errorCode = FtpServer.WriteFileError;
          this.errorMessage = "Error on receiving data: " + reason;
          OnStatus(errorCode, errorMessage);
        }
        finally
        {
          // Any nonzero errorCode, including one left from an earlier failure, ends the receive.
          // The sink is closed, completion is reported while the session is still set, and the
          // channel is destroyed.
          if (errorCode != 0)
          {
            try
            {
              receiveStream.Close();
            }
            catch (IOException ex)
            {
              OnStatus(FileCloseError, "Filed to close receiving file stream.");
            }
            receiveStream = null;
            NotifyFileDone(0, errorCode, errorMessage);
            Destroy();
          }
        }
      }
    }

    public override void OnStatus(int code, String message)
    {
      if (code == 10053)
      {
        // Don't pass interrupt events to the user
        LogInfo(message);
        return;
      }
      if (session != null)
      {
        session.OnChannelLog(this, code, message);
      }
    }

    /// <summary>
    /// Runs the base logic first, then reports the count to the session as a channel-closed event.
    /// </summary>
    public override void RefreshWait(int count)
    {
      base.RefreshWait(count);
      if (session != null)
      {
        session.OnChannelClosed(this, count);
      }
    }

    public override void FireSSLStatus(String message)
    {
      if (session != null)
      {
        session.OnChannelMessage(this, message);
      }
    }

    public override void RaiseLog(int level, String message, String logType)
    {
      if (session != null)
      {
        session.OnChannelTrace(this, level, message, logType);
      }
    }

    /// <summary>
    /// In these notifications, direction 0 is inbound and 1 is outbound, as StartReceiving,
    /// RaiseDataIn and Run use them.
    /// </summary>
    public void NotifyFileStarted(int direction)
    {
      if (session != null)
      {
        session.NotifyTransferProgress(direction);
      }
    }

    public void NotifyFileData(int direction, long bytes, byte[] data)
    {
      if (session != null)
      {
        session.NotifyDataBlock(direction, bytes, data);
      }
    }

    public void NotifyFileDone(int direction, int code, String message)
    {
      if (session != null)
      {
        session.FinishTransfer(direction, code, message);
      }
    }

    /// <summary>
    /// The three helpers map to trace levels 1, 2 and 3.
    /// </summary>
    private void LogInfo(String message)
    {
      this.RaiseLog(1, message, "Info");
    }

    private void LogVerbose(String message)
    {
      this.RaiseLog(2, message, "Verb");
    }

    private void LogDebug(String message)
    {
      this.RaiseLog(3, message, "Debug");
    }

    /// <summary>
    /// Reports the start of an inbound transfer, then turns on the auto-read that BeginTransfer
    /// left off, so incoming bytes begin reaching RaiseDataIn.
    /// </summary>
    private void StartReceiving()
    {
      this.LogVerbose("DI starting to receive data.");
      if (compressor != null)
      {
        LogDebug("DI ModeZ enabled for receiving file. ModeZLevel = " + this.GetModeZLevel());
      }
      this.NotifyFileStarted(0);
      this.SetAutoRead(true);
    }

    /// <summary>
    /// Holds syncRoot for the whole loop and re-checks the state after each wait, leaving only when
    /// the state is Closed. On exit it resets to Idle and clears resumeOffset, so every transfer
    /// must set its resume point again.
    /// </summary>
    private void Run()
    {
      lock (syncRoot)
      {
        LogDebug("DI starting connection...");
        // Resumed transfers count from the offset. With resumeOffset 1000 and a first block of 500
        // bytes, progress reports 1500.
        if (resumeOffset > 0)
        {
          bytesTransferred = resumeOffset;
        }
        while (state != StateClosed)
        {
          switch (state)
          {
            case StateSending:
              // A queued buffer takes precedence over sendStream. In either branch, Destroy in the
              // finally block sets Closed, so the loop ends after one send.
              if (this.pendingData != null)
              {
                try
                {
                  LogVerbose("DI starting to send data. data is " + this.pendingData.Length + " bytes");
                  LogDebug("DI send data:\r\n" + CodecUtilities.DecodeUtf8TrimNull(this.pendingData));
                  if (this.compressor != null)
                  {
                    LogDebug("DI ModeZ enabled for sending data. ModeZLevel = " + this.GetModeZLevel());
                    byte[] compressed = this.compressor.CompressChunk(this.pendingData, 0, this.pendingData.Length);
                    this.SendRange(compressed, 0, compressed.Length, 3);
                  }
                  else
                  {
                    this.SendRange(this.pendingData, 0, this.pendingData.Length, 3);
                  }
                  LogDebug("DI finished sending data.");
                }
                catch (Exception ex)
                {
                  this.errorCode = 204;
                  this.errorMessage = "Error on sending data: " + MailException.GetMessageText(ex);
                  OnStatus(errorCode, errorMessage);
                }
                finally
                {
                  this.pendingData = null;
                  this.Destroy();
                }
              }
              else if (sendStream != null)
              {
                // Clears errors from earlier transfers, so the checks below see only this one.
                this.errorCode = StateIdle;
                this.errorMessage = "";
                try
                {
                  // Uses the configured output buffer size, or 65536 bytes when that size is 0.
                  byte[] buffer = new byte[this.GetOutBufferSize() == StateIdle ? 65536 : this.GetOutBufferSize()];
                  int read = StateIdle;
                  NotifyFileStarted(1);
                  LogVerbose("DI starting to send file.");
                  if (this.compressor != null)
                  {
                    LogDebug("DI ModeZ enabled for sending file. ModeZLevel = " + this.GetModeZLevel());
                  }
                  // The loop stops when Read returns 0 or less, when sendStream becomes null, or
                  // when the connection drops.
                  while (sendStream != null && (read = sendStream.Read(buffer, 0, buffer.Length)) > 0)
                  {
                    if (!this.IsConnected2())
                    {
                      // user interrupted the request
                      break;
                    }
                    if (this.compressor != null)
                    {
                      // The compressed result goes to its own array, so the next Read fills the
                      // original buffer.
                      byte[] compressed = this.compressor.CompressChunk(buffer, 0, read);
                      this.SendRange(compressed, 0, compressed.Length, 3);
                    }
                    else
                    {
                      this.SendRange(buffer, 0, read, 3);
                    }
                    // Counts the bytes read rather than the compressed bytes sent, and passes an
                    // empty array because outbound progress carries no data.
                    bytesTransferred += read;
                    NotifyFileData(1, bytesTransferred, EmptyBytes.Value);
                  }
                }
                catch (MailException ex)
                {
                  // An error already recorded is kept; the exception's values are used only when
                  // none is set.
                  if (errorCode == StateIdle)
                  {
                    this.errorCode = ex.ErrorCode();
                    this.errorMessage = ex.GetDescription();
                  }
                }
                catch (IOException ex)
                {
                  this.errorCode = ReadError;
                  this.errorMessage = "Could not read LocalFile: " + MailException.GetMessageText(ex);
                }
                catch (Exception ex)
                {
                  this.errorCode = FtpServer.SendDataError;
                  this.errorMessage = "Could not read LocalFile: " + MailException.GetMessageText(ex);
                }
                finally
                {
                  // Runs on success and failure alike. Status is reported only for errors, the
                  // source is closed, completion is sent for direction 1, and Destroy then ends
                  // the loop.
                  if (errorCode != StateIdle)
                  {
                    OnStatus(errorCode, errorMessage);
                  }
                  LogVerbose("DI finished sending file." + ((errorCode == StateIdle) ? "" : "Error: " + errorMessage));
                  try
                  {
                    if (sendStream != null)
                    {
                      sendStream.Close();
                    }
                  }
                  catch (IOException ex)
                  {
                    OnStatus(FileCloseError, "Failed to close sending file stream.");
                  }
                  sendStream = null;
                  NotifyFileDone(1, errorCode, errorMessage);
                  Destroy();
                }
              }
              else
              {
                // Sending was requested with nothing queued, so it waits and checks again.
                this.WaitRemaining();
              }
              break;
            case StateReceiving:
              // Wait for the DI to complete.
              while (state == StateReceiving)
              {
                this.WaitRemaining();
              }
              break;
            case StateClosed:
              // The continue re-tests the loop condition, which is now false, so the loop ends.
              continue;
            default:
              this.WaitRemaining();
              break;
          }
        }
        LogVerbose("DI exit.");
        workerThread = null;
        state = StateIdle;
        resumeOffset = 0;
      }
    }
  }
}
