/*
 * Implements a TFTP client over a datagram channel; RunAction carries out one whole download or
 * upload in lockstep, one block per round trip. SendRequest, SendAck and SendPacketWithRetry build
 * packets in sendBuffer and send them. They retry until OnDataIn copies a matching reply into
 * receiveBuffer and sets responseReceived and receivedOpcode. Those fields, together with
 * blockNumber and transferPort, are the state the sending and receiving sides share; _Jlb is the
 * lock object around the busy check and the event calls. Progress and errors go to the owner only
 * when it implements ITransferNotifier.
 */
using System;
using Support;

namespace Asn1Codec
{

  internal class TftpClient : RawDataChannel
  {
  #region Constants

    public const int MaxPacketSize        = 8000;
    public const int PacketTooLargeError          =  122;
    public const int WrongResponseError  =  123;
    public const int ServerError  =  124;
    public const int InvalidResponseError  =  125;
    public const int NoLocalFileError  =  126;
    public const int LocalFileOpenError  =  127;
    public const int LocalWriteError  =  128;
    public const int LocalReadError  =  129;
    public const int BusyError    =  130;
    public const int UnknownOptionError = 131;
    public const int MaxErrorCode = 8127;

    const string BlockSizeOption = "blksize";
    const string RolloverOption = "rollover";

    const int DefaultPort =   69;
    const bool  DefaultCloseStream =  true;

    const int  ActionIdle =   0;

    const int  ActionDownload =   1;
    const int  ActionUpload =   2;

    /// <summary>
    /// 65464 plus the 4-byte header is 65468, the buffer length, so a full block of the largest
    /// size fits in one packet buffer.
    /// </summary>
    const int  MaxBlockSize =   65464;
    const int  MinBlockSize =   8;
    const int  DefaultBlockSize =   512;
    const int  HeaderSize =   4;
    const int  BufferLength =   65468;


    const byte OpRead  =   1;
    const byte OpWrite =   2;
    const byte OpData =   3;
    const byte OpAck =   4;
    const byte OpError =   5;
    const byte OpOptionAck =   6;

    const int  ModeOctet =   0;
    const int  ModeNetAscii =   1;


  #endregion

  #region Private Fields

  private int currentAction = ActionIdle;

  StreamAdapter inputStream = null;
  StreamAdapter outputStream = null;
  /// <summary>
  /// transferPort is the server port that replies are accepted from; 0 means it is not yet known,
  /// and the first reply sets it.
  /// </summary>
  private int sendLength, receiveLength, transferPort;

  private ITransferNotifier notifier = null;

  private bool responseReceived = false;
  /// <summary>
  /// blockNumber is the block number a reply must carry to count as the answer; rolloverNumber is
  /// where numbering restarts after 65535.
  /// </summary>
  private int receivedOpcode, blockNumber, rolloverNumber;
  private bool sendRolloverOption = false;
  private int transferMode;
  private int blockSize = DefaultBlockSize;

  private bool closeStreamAfterTransfer = true;

  private byte[] receiveBuffer  = new byte[BufferLength];
  private byte[] sendBuffer = new byte[BufferLength];

  private string localFile ="";
  private string remoteFile = "";
  private int retryCount =3;
  private int port = DefaultPort;
  private int timeout =5;
  #endregion

    public TftpClient(object owner, object  sock) : base(owner, sock)
    {
      if (owner is ITransferNotifier)
      {
        notifier = (ITransferNotifier)owner;
      }
      this.ResetFields();
    }

    public override void _1Jb()
    {
    this.ResetFields();
    }

  /// <summary>
  /// Puts every setting and transfer field back to its default and allocates fresh buffers; called
  /// from the constructor and from _1Jb.
  /// </summary>
  private void ResetFields()
  {
    currentAction = ActionIdle;

    inputStream = null;
    outputStream = null;

    closeStreamAfterTransfer = true;

    receiveBuffer  = new byte[BufferLength];
    sendBuffer = new byte[BufferLength];


    sendLength = 0;
    receiveLength = 0;
    transferPort = 0;


    localFile ="";
    remoteFile = "";
    retryCount =3;
    port = DefaultPort;
    timeout =5;

    responseReceived = false;
    receivedOpcode = 0;
    blockNumber = 0;
    rolloverNumber = 0;
    sendRolloverOption = false;
    transferMode = 0;

    this._JOB(60);
  }

  public void StartDownload()
  {
    this.Start(ActionDownload);
  }

  public void StartUpload()
  {
    this.Start(ActionUpload);
  }


  public void SetOutputStream(StreamAdapter value)
  {
    outputStream = value;

    if (value != null)
    {
      localFile = "";
    }
  }

  public void SetInputStream(StreamAdapter value)
  {
    inputStream = value;
    if (value != null)
    {
      localFile = "";
    }
  }

  /// <summary>
  /// Queries return the value as text, with a bool given as "True" or "False"; sets return an empty
  /// string. Unknown names go to the base class.
  /// </summary>
  protected internal override string HandleSetting(PropertyRequest request)
  {
    if (request.Matches("CloseStreamAfterTransfer"))
    {
      if(request.IsQuery())
      {
        return ""+closeStreamAfterTransfer;
      }
      else
      {
        closeStreamAfterTransfer = request.GetBool();
        return "";
      }
    }
  else  if (request.Matches("TransferMode"))
    {
     if(request.IsQuery())
      {
        return ""+GetTransferMode();
      }
      else
      {
        SetTransferMode(request.GetInt());
      }
    }
  else if (request.Matches("BlockSize"))
    {
     if(request.IsQuery())
      {
        return ""+GetBlockSize();
      }
      else
      {
        SetBlockSize(request.GetInt());
      }
    }
 else  if (request.Matches("RollOverNumber"))
    {
     if(request.IsQuery())
      {
        return ""+GetRolloverNumber();
      }
      else
      {
        SetRolloverNumber(request.GetInt());
      }
    }
  else if (request.Matches("SendRolloverOption"))
    {
     if(request.IsQuery())
      {
        return ""+IsSendRolloverOption();
      }
      else
      {
        SetSendRolloverOption(request.GetBool());
      }
    }
    else
    {
    return base.HandleSetting(request);
    }
    return "";
  }

  public string GetLocalFilePath()
  {
    return localFile;
  }

  /// <summary>
  /// A local path and caller streams exclude each other: a non-empty path clears both streams, and
  /// setting a non-null stream clears the path.
  /// </summary>
  public void SetLocalFilePath(string value)
  {
    localFile = CodecUtilities.NullToEmptyString(value);
    if (localFile.Length != 0)
    {
      outputStream = null;
      inputStream = null;
    }
  }

  public void SetRemoteFileName(string value)
  {
    remoteFile = value != null ? value : "";
  }

  public string GetRemoteFileName()
  {
    return remoteFile;
  }

  public void SetRemoteHost(string value)
  {
    this._Hvb(value);
  }

  public string GetRemoteHost()
  {
    return (this._fb());
  }

  public void SetRetryCount(int value)
  {
    // Negative counts are stored as 0, which means a single send with no retries.
    retryCount = value > 0 ? value : 0;
  }

  public int GetRetryCount()
  {
    return retryCount;
  }

  public void SetTimeout(int value)
  {
    timeout = value;
  }

  public int GetTimeout()
  {
    return timeout;
  }

  public void SetPort(int value)
  {
    port = value;
  }

  public int GetPort()
  {
    return port;
  }


  public int GetTransferMode()
  {
 return transferMode;
  }


  public void SetTransferMode(int value)
  {
    transferMode = value;
  }

    public bool IsIdle()
    {
      return (currentAction == ActionIdle);
    }

  public void Start(int theaction)
    {
    this.RunAction(theaction);
    }



  /// <summary>
  /// Wraps after 65535 to the rollover number: with rolloverNumber 0, block 65535 is followed by
  /// block 0, and with 1, by block 1.
  /// </summary>
  private void IncrementBlockNumber()
  {
    blockNumber++;
    if (blockNumber>65535)
    {
      blockNumber = GetRolloverNumber();
    }
  }


  private void RunAction(int theaction)
  {

    // ActionIdle only calls _l3b; it never takes the lock or marks the client busy.
    if (theaction == ActionIdle)
      {
        this._l3b();
        return;
      }

    object lockObject = _Jlb;
    bool lockTaken = false;
    try
    {
      System.Threading.Monitor.Enter(lockObject, ref lockTaken);
      // Only one action runs at a time: checking and setting currentAction under the lock keeps
      // two callers from both starting.
      if (currentAction != ActionIdle)
        throw new MailException(BusyError, "Busy performing current action.");

      this._OI();
      currentAction = theaction;
    }

  finally
    {
      if(lockTaken)
      {
        System.Threading.Monitor.Exit(lockObject);
      }

    }

    if (theaction != ActionIdle)
      {
        this._sob(0);
        this._62(port);
        this._YFb(true);
      }

    StreamAdapter output = null;
    StreamAdapter input = null;

    try
    {

    switch (theaction)
    {
      case ActionDownload:

        // Without a caller stream, the local file is opened here and is always closed in the
        // finally block.
        if (outputStream == null)
        {
          if (localFile.Length == 0)
          {
            throw new MailException(NoLocalFileError,
              "A valid local file must be provided for put operations.");
          }
          try
          {
            output = StreamAdapter.FromStream(new BufferedReaderAdapter(StreamAdapter.ToStream(new FileSource(localFile))));
        } catch(System.IO.IOException ex)
          {
            string message = "Cannot open local file: " + MailException.GetMessageText(ex);
            throw new MailException(LocalFileOpenError, message);
          }
        }
        else
        {
          output = outputStream;
        }

        // Block 1 is the first DATA block expected, so OnDataIn accepts it as the reply to the
        // read request.
        transferPort = 0; blockNumber = 1;
        SendRequest(OpRead);
        // An option acknowledgement is answered with ACK 0. SendAck writes 0 into the packet and
        // then raises blockNumber to 1, so the awaited DATA block 1 matches.
        if (receivedOpcode == OpOptionAck)
        {
          blockNumber = 0;
          SendAck(true);
        }

        if (receivedOpcode != OpData)
        {
          throw new MailException(WrongResponseError, "Wrong response from server.");
        }

      lock (_Jlb)
      {
        this.OnStartTransfer(1);
        this.OnTransfer(1, 0, 0, EmptyBytes.NoBytes);
      }

        int count;
        byte[] data;
        bool lastBlock = false;
        do
        {
          // The payload length is the packet length less the 4-byte header.
          count = receiveLength - HeaderSize;
          if (output != null)
          {
            try
            {
              output.WriteRange(receiveBuffer, 4, count);
              data = EmptyBytes.NoBytes;
            } catch(System.IO.IOException ex)
            {
              string message = "Cannot write to local file: " + MailException.GetMessageText(ex);
              throw new MailException(LocalWriteError, message);
            }
          }
          else
          {
            data = new byte[count];
            System.Array.Copy(receiveBuffer,4,data,0,data.Length);
          }

          lock (_Jlb)
          {
            // Counts the bytes received so far: with a 512-byte block size, block 3 holding 200
            // bytes gives 2*512+200 = 1224.
            this.OnTransfer(1, ((blockNumber - 1) * GetBlockSize()) + count, 100, data);
          }
          // A block shorter than the block size ends the transfer. This includes a 0-byte block
          // after a file whose size is an exact multiple of the block size. The ACK for that last
          // block is sent without waiting for a reply.
          if (count < GetBlockSize())
          {
            this.SendAck(false);
            lastBlock = true;
            break;
          }

          this.SendAck(true);

        }
        while (receivedOpcode == OpData);
      // The loop also stops when a reply other than DATA arrives; that counts as a protocol error
      // unless the last block was already seen.
      if(!lastBlock)
      {

      throw new MailException(WrongResponseError, "Wrong response from server.");
    }


        lock (_Jlb)
        {
          this.OnEndTransfer(1);
        }
        break;

      case ActionUpload:

        long fileLength = 0;
        if (inputStream == null)
        {
          if (localFile.Length == 0)
          {
            throw new MailException(NoLocalFileError,
              "A valid local file must be provided for put operations.");
          }
          try
          {
            input = StreamAdapter.FromStream(new BufferedReadStream(StreamAdapter.ToStream(new FileReadStream(localFile))));
          }
          catch (System.IO.IOException ex)
          {
            string message = "Cannot open local file: " + MailException.GetMessageText(ex);
            throw new MailException(LocalFileOpenError, message);
          }
        }
        else
        {
          input = inputStream;
        }

        try { fileLength = input.AvailableBytes(); } catch (Exception) { }


        // The write request uses block 0: the server must answer it with ACK 0 or with an option
        // acknowledgement.
        transferPort = 0; blockNumber = 0;
        SendRequest(OpWrite);

        if (receivedOpcode != OpOptionAck)
        {
          // The ACK block number is read big-endian from bytes 2 and 3, and any value but 0 is
          // rejected.
          if(receivedOpcode != OpAck || (receiveBuffer[2] * 256) + receiveBuffer[3] != 0)
          {
            throw new MailException(InvalidResponseError, "Invalid server response.");
          }
        }

       lock (_Jlb)
        {
   
          this.OnStartTransfer(0);
          this.OnTransfer(0, 0, 0, EmptyBytes.NoBytes);
       }
      // The first two bytes of the DATA header are written once; only the block number in bytes 2
      // and 3 changes from block to block.
      sendBuffer[0] = 0;
       sendBuffer[1] = OpData;

 
       int readCount = GetBlockSize();
       blockNumber= 1;
      
       // Each pass fills one block, and a short read marks the last block. A 1024-byte file at a
       // block size of 512 goes out as blocks 1 and 2 of 512 bytes and block 3 of 0 bytes.
       while (readCount == GetBlockSize())
       {
         sendBuffer[2] = (byte)(blockNumber / 256);
         sendBuffer[3] = (byte)(blockNumber % 256);
         try
         {
           readCount = 0;
           // ReadBytes may return fewer bytes than asked for, so reading repeats until the block
           // is full or -1 signals the end of input.
           while (readCount != GetBlockSize())
           {
             int numRead = input.ReadBytes(sendBuffer, 4+readCount, GetBlockSize()-readCount);
             if (numRead == -1)
             {
               break;
             }
             readCount += numRead;
          }
        }
        catch (System.IO.IOException ex)
        {
          string message = "Cannot read from local file: " + MailException.GetMessageText(ex);
          throw new MailException(LocalReadError, message);
         }


        sendLength = 4+readCount;
        SendPacketWithRetry(true);

        // An error packet, or anything else but an ACK for this block, stops the upload with
        // InvalidResponseError.
        if (receivedOpcode != OpAck)
          {
          throw new MailException(InvalidResponseError, "Invalid server response.");
        }

         data = new byte[readCount];
        System.Array.Copy(sendBuffer,4,data,0,data.Length);
        lock (_Jlb)
        {

          long sentLength = ((blockNumber - 1) * GetBlockSize()) + readCount;
          // The percentage is based on AvailableBytes read before the transfer; when that was 0 or
          // failed, 100 is reported.
          this.OnTransfer(0, (int)sentLength, (fileLength == 0 ? 100 : (int)(100 * sentLength / fileLength)), data);
          this._feB(1);
        }
        this.IncrementBlockNumber();
      } // while

      lock (_Jlb)
      {
        this.OnEndTransfer(0);
      } break;

    }

    }
    finally
    {
    MailException closeError = null;
    // Streams opened here are always closed, while caller streams are closed only when
    // CloseStreamAfterTransfer is true. Input close failures are ignored. An output close failure
    // is thrown only after the client has been marked idle again.
    if (outputStream == null || closeStreamAfterTransfer)
        {
          if (output != null)
          {
            try
          {
              output.CloseAdapter();
            }
            catch (System.IO.IOException ex)
            {
              string message = "Cannot write to local file: " + MailException.GetMessageText(ex);
              closeError = new MailException(LocalWriteError, message);
          }
      }
        }

      if (inputStream == null || closeStreamAfterTransfer)
      {
        if (input != null)
        {
          try
          {
            input.CloseAdapter();
          } catch (System.IO.IOException)
          {
          }
        }
      }
    this._YFb(false);
      lock (_Jlb)
      {
          currentAction = ActionIdle;
          this._ne();
        }
      if (closeError != null) throw closeError;
    }

    }

    public int GetCurrentAction()
    {
      return currentAction;
    }

  /// <summary>
  /// Appends the option name, a zero byte, the decimal value and a zero byte at sendLength, which
  /// is how options appear in the request packet.
  /// </summary>
  private void AppendOption(string optionName, int value)
  {

    byte[] bytes = CodecUtilities.EncodeUtf8Bytes(optionName);
    System.Array.Copy(bytes,0,sendBuffer,sendLength,bytes.Length);
    sendLength += bytes.Length;
    sendBuffer[sendLength] = 0;
    sendLength++;

    bytes= CodecUtilities.EncodeUtf8Bytes(""+value);
    System.Array.Copy(bytes,0,sendBuffer,sendLength,bytes.Length);
    sendLength += bytes.Length;
    sendBuffer[sendLength] = 0;
    sendLength++;


  }

    /// <summary>
    /// Builds 0, the opcode, the file name, 0, "netascii" or "octet", 0 and then any options, and
    /// sends the packet and waits for the reply. blksize is added only when the block size is not
    /// 512, and rollover only when SendRolloverOption is set.
    /// </summary>
    internal void SendRequest(byte cmd)
    {
      sendLength = 0;
      sendBuffer[sendLength] = 0;
      sendLength++;
      sendBuffer[sendLength] = cmd;
      sendLength++;

      byte[] fileNameBytes = CodecUtilities.EncodeUtf8Bytes(remoteFile);
      for(int index=0;index < fileNameBytes.Length;index++) {
        sendBuffer[sendLength] = fileNameBytes[index];
        sendLength++;
      }
      sendBuffer[sendLength] = 0;
      sendLength++;

      byte[] modeBytes = CodecUtilities.EncodeUtf8Bytes(GetTransferMode() == ModeNetAscii ? "netascii" : "octet");
      for(int index=0;index < modeBytes.Length;index++) {
        sendBuffer[sendLength] = modeBytes[index];
        sendLength++;
      }
      sendBuffer[sendLength] = 0;
      sendLength++;


      if (DefaultBlockSize != GetBlockSize())
      {
        this.AppendOption(BlockSizeOption, GetBlockSize());
      }

      if (IsSendRolloverOption())
      {
        this.AppendOption(RolloverOption, GetRolloverNumber());
      }

      this.SendPacketWithRetry(true);
      if (receivedOpcode == OpError)
      {
        int errorCode = CodecUtilities.ReadBigEndianInt(receiveBuffer, 2, 2);
        string message = "Server error. [" + errorCode + "] ";
        // The error text starts after the opcode and the error code, and its terminating zero byte
        // is dropped.
        message = message + CodecUtilities.DecodeLatin1Range(receiveBuffer, 4, receiveLength - 4 - 1) + ".";
        throw new MailException( ServerError, message);
      }
    }

    internal void SendAck(bool waitForResponse)
    {
     sendLength = 0;
     sendBuffer[sendLength] = 0;
     sendLength++;

     sendBuffer[sendLength] = OpAck;
     sendLength++;

     sendBuffer[sendLength] = (byte)(blockNumber / 256);
     sendLength++;
     sendBuffer[sendLength] = (byte)(blockNumber % 256);
     sendLength++;


      // The packet already holds the current number. The increment makes the awaited reply the
      // next block, because responseReceived still refers to the previous exchange.
      if (responseReceived)
      {
        this.IncrementBlockNumber();
      }
      this.SendPacketWithRetry(waitForResponse);

     if (!waitForResponse)
     {
       return;
     }

      if (receivedOpcode == OpError)
      {
        int errorCode = CodecUtilities.ReadBigEndianInt(receiveBuffer, 2, 2);
        string message = "Server error. [" + errorCode + "] ";
        message = message + CodecUtilities.DecodeLatin1Range(receiveBuffer, 4, receiveLength - 4) + ".";
        throw new MailException( ServerError, message);
      }

    }


    /// <summary>
    /// Sends sendBuffer and, when asked to, waits for OnDataIn to set responseReceived, resending
    /// after each period of timeout seconds. With a timeout of 5 and a retryCount of 3, the packet
    /// goes out up to four times. The call then throws code 201 about 20 seconds after the first
    /// send.
    /// </summary>
    internal void SendPacketWithRetry(bool waitForResponse)
    {
      try
      {
        int tries = retryCount;
        // Cleared before sending so that only a reply to this packet ends the wait.
        responseReceived = false;

        this._7xC(sendBuffer, 0, sendLength);
        this._mNc(true);
       if (responseReceived)
       {
         this._feB(1);
       }
       if (!waitForResponse)
       {
         return;
       }

        long deadline = ArrayUtil.CurrentTimeMillis()+ (timeout * 1000);
        while (!responseReceived)
        {
          this._ne();

          lock (_Jlb)
          {
          this._feB((timeout * 1000) + 1);
          }
        if (ArrayUtil.CurrentTimeMillis() >= deadline)
          {
            if (tries <= 0)
            {
              break;
            }
            this._7xC(sendBuffer, 0, sendLength);
            deadline = ArrayUtil.CurrentTimeMillis()+ (timeout * 1000);
            tries--;
          }
        }
        if (!responseReceived)
        {
          throw new MailException(201, "Timeout.");
      }
      }
      finally
      {
       this._mNc(false);
    }
  }


    /// <summary>
    /// Filters and decodes each incoming datagram, then releases a waiting sender through _Jlb when
    /// the packet is the reply being waited for.
    /// </summary>
    public override void OnDataIn(byte[] data, string host, int remotePort)
    {

       // Datagrams from any host other than the one GetRemoteHost reports are ignored.
       if (!host.Equals(this._fb()))
      {
        return;
      }

      // Anything longer than the header plus the current block size is rejected before it touches
      // receiveBuffer.
      if (data.Length > HeaderSize+ GetBlockSize())
      {
        this.OnError(PacketTooLargeError, "Packet too large.");
        return;
      }

      // The server answers from its own port. The first reply fixes transferPort, and _62 is
      // called with it; later packets from other ports are dropped.
      if (transferPort != remotePort)
      {
      if(transferPort != 0)
        {
           return;
        }
        transferPort = remotePort;

        try
        {
          this._62(transferPort);
        }
        catch(MailException) {}
      }

     receiveLength = data.Length;
     System.Array.Copy(data,0,receiveBuffer,0,receiveLength);

      receivedOpcode = CodecUtilities.ReadBigEndianInt(receiveBuffer, 0, 2);
      // A packet counts as the reply if it is an error, an option acknowledgement, or carries the
      // block number being waited for.
      responseReceived = (receivedOpcode == OpError) || (blockNumber == CodecUtilities.ReadBigEndianInt(receiveBuffer, 2, 2)) || (receivedOpcode == OpOptionAck);

      if (DefaultBlockSize != GetBlockSize() && receivedOpcode == OpOptionAck)
      {
        // Expects blksize as the first option: bytes 2 to 8 hold its name, byte 9 holds its zero
        // terminator, and the digits run from byte 10 up to the next zero, five at most. For
        // example, "blksize", 0, "1024", 0 after the opcode sets the block size to 1024.
        if (!CodecUtilities.EqualsIgnoreCase(CodecUtilities.DecodeUtf8Range( receiveBuffer, 2, 7), BlockSizeOption))
        {
          this.OnError(UnknownOptionError, "Unknown blocksize ack package.");
          return;
        }
        byte[] sizeBytes = new byte[5];
        int sizeLength = 0;
        for (int index = 0; index < sizeBytes.Length; index++)
        {
          if (receiveBuffer[10 + index] == 0)
          {
            break;
          }
          sizeLength++;
          sizeBytes[index] = receiveBuffer[10 + index];
        }

        try
        {
          // SetBlockSize throws for values outside 8 to 65464, so an unusable size is reported the
          // same way as an unparsable one.
          int num = int.Parse(CodecUtilities.DecodeUtf8Range(sizeBytes, 0, sizeLength));
          this.SetBlockSize(num);
        }
        catch (System.Exception )
        {
          this.OnError(UnknownOptionError, "Unknown blocksize number.");
          return;
        }

      }

      // _mNc(false) and PulseAll on _Jlb happen only for the awaited reply; other packets leave
      // the sender waiting.
      if (responseReceived)
      {
        this._mNc(false);
        SystemUtil.PulseAll(_Jlb);
       }
    }


    public virtual void OnStartTransfer(int direction)
    {
      if (notifier != null)
        notifier.FireStartTransfer(direction);
    }

    public virtual void OnTransfer(int direction, int bytesTransferred, int percentDone, byte[] text)
    {
      if (notifier != null)
        notifier.FireTransfer(direction, bytesTransferred, percentDone, text);
    }

    public virtual void OnEndTransfer(int direction)
    {
      if (notifier != null)
        notifier.FireEndTransfer(direction);
    }

    public override void OnError(int errorCode, string description)
    {
      if (notifier != null)
        notifier.FireError(errorCode, description);
    }


  public int GetBlockSize()
  {
    return blockSize;
  }


  /// <summary>
  /// Values outside 8 to 65464 throw and leave the block size unchanged.
  /// </summary>
  public void SetBlockSize(int value)
  {
    if(value > MaxBlockSize || value < MinBlockSize)
    {
      throw new MailException("Block size must be between "+ MinBlockSize+" and "+MaxBlockSize+" .");
    }
    blockSize = value;
  }

  public int GetRolloverNumber()
  {
    return rolloverNumber;
  }


  public void SetRolloverNumber(int value)
  {
    if(value != 0 && value != 1)
    {
      throw new MailException("RollOverNumber must be 1 or 0 ");
    }
    rolloverNumber = value;
  }


  public bool IsSendRolloverOption()
  {
    return sendRolloverOption;
  }


  public void SetSendRolloverOption(bool value)
  {
    sendRolloverOption = value;
  }

  } // end: TftpClient
} // Asn1Codec
