/*
 * Adds Telnet protocol handling to a TransferSession. Outgoing helpers frame commands, option
 * negotiation and subnegotiations behind the 0xFF command byte. RaiseDataIn runs incoming bytes
 * through a state machine that separates plain data from commands. The state and buffer fields
 * persist across RaiseDataIn calls, so a sequence split over two reads is still decoded. Decoded
 * pieces go to the On* methods, which forward them to the owner only when it implements
 * ITelnetEvents and otherwise drop them.
 */
namespace Asn1Codec
{
  using Support;

  internal class TelnetClient : TransferSession
  {

  #region Constants
  internal const int    BufferSize            = 4000;
  public const int    MaxOptionCode            = 191;
  public const int    InvalidResponseError           = 4001;

  const byte CmdIac             = (byte)255;
  const byte CmdDo            = (byte)0xFD;
  const byte CmdDont            = (byte)0xFE;
  const byte CmdWill            = (byte)0xFB;
  const byte CmdWont            = (byte)0xFC;
  const byte CmdSubOption            = (byte)0xFA;
  const byte CmdSubOptionEnd            = (byte)0xF0;

  /// <summary>
  /// Decoder states: StateIac follows a 0xFF, the Do to Wont states wait for the option byte, and
  /// the two SubOption states collect a subnegotiation.
  /// </summary>
  const int StateData          = 1;
  const int StateIac          = 2;
  const int StateSubOption          = 3;
  const int StateSubOptionIac        = 4;
  const int StateDo     = 5;
  const int StateDont        = 6;
  const int StateWill       = 7;
  const int StateWont       = 8;

  internal const int InitialOption     = 23;
  internal const int MaxDataLength     = 992;

  #endregion
  #region Private Fields

    bool paused = false;

    ITelnetEvents events;

    int state = StateData;
    /// <summary>
    /// Shared by plain data and subnegotiation payloads. Data is flushed on every command byte, so
    /// a subnegotiation always starts with the buffer empty.
    /// </summary>
    ByteBuffer buffer = new ByteBuffer();
  #endregion

    public TelnetClient(object owner, object socket) : base(owner, socket)
    {
      if (owner is ITelnetEvents)
      {
        events = (ITelnetEvents)owner;
      }
      this.ResetState();
    }

    public override void Reset()
    {
    this.ResetState();
    }

  /// <summary>
  /// Called from the constructor and from Reset, and clears the decoder state and the paused flag.
  /// A MailException from SetRemotePort is ignored so that construction does not fail.
  /// </summary>
  private void ResetState()
  {
    state = StateData;
    paused = false;
    buffer = new ByteBuffer();

    try
    {
    this.SetRemotePort(InitialOption);
    }
    catch( MailException)
    {}

    DefaultMode        = InitialOption;
  }

    public void SendText(string host)
    {
      this.SetRemoteHost(host);
      this.ConnectInternal(true);
    }

    internal override void ResetSession()
    {
      base.ResetSession();
      this.RestorePreviousThread();
    }

    /// <summary>
    /// A zero from GetSslMode is stored as 1; any other value is kept.
    /// </summary>
    internal override void UpdateState()
    {
    sslModeResolved = this.GetSslMode();
    if (sslModeResolved == 0)
    {
      sslModeResolved = 1;
    }
  }

  public void WriteRange(byte[] data, int offset, int len)
  {
    this.WriteBytes(data, offset, len);
  }

  /// <summary>
  /// Sends three bytes: 0xFF, the command and the option. SendDo, SendDont, SendWill and SendWont
  /// differ only in the command byte they pass.
  /// </summary>
  public void SendOptionCommand(byte cmd, byte param)
  {
    byte[] packet = new byte[] { (byte)0xFF, cmd, param };
    this.SendBytesChecked(packet);
  }


  public void SetPaused(bool newState)
  {
    paused = newState;
  }

  public bool IsPaused()
  {
    return paused;
  }

  public void SendBytes2(byte[] newMessage)
  {
    this.WriteRange(newMessage, 0, newMessage.Length);
  }


  public void SendCommand(int message)
  {
    byte[] packet = new byte[] { (byte)0xFF, (byte)message };
    this.SendBytesChecked(packet);
  }

  /// <summary>
  /// The cast keeps only the low eight bits, so 280 goes out as 24.
  /// </summary>
  public void SendDo(int optioncode)
  {
    this.SendOptionCommand(0xFD,  (byte)optioncode);
  }

  public void SendDont(int optioncode)
  {
    this.SendOptionCommand(0xFE, (byte)optioncode);
  }


  public void SendWill(int optioncode)
  {
    this.SendOptionCommand(0xFB, (byte)optioncode);
  }

  public void SendWont(int optioncode)
  {
    this.SendOptionCommand(0xFC, (byte)optioncode);
  }


  public void SendSubnegotiation(byte[] aoption)
  {
    SendSubnegotiationRange(aoption, 0, aoption.Length);
  }

  /// <summary>
  /// The payload is written unchanged between 0xFF 0xFA and 0xFF 0xF0; no doubling of 0xFF bytes is
  /// done here.
  /// </summary>
  public void SendSubnegotiationRange(byte[] aoption, int offset, int length)
  {
    byte[] header = new byte[] { (byte)0xFF, (byte)0xFA };
    this.SendBytesChecked(header);
    this.WriteBytes(aoption, offset, length);
    byte[] trailer = new byte[] { (byte)0xFF, (byte)0xF0 };
    this.SendBytesChecked(trailer);
  }

    /// <summary>
    /// Delivers the buffered bytes as one data event and then empties the buffer; nothing is raised
    /// when the buffer is empty.
    /// </summary>
    private void FlushData()
    {
      if (buffer.GetLength()>0)
      {
        this.OnDataReceived(buffer.ToArray());
        buffer.Clear();
      }
    }

    public override void RaiseDataIn(byte[] data, bool last)
    {
      for (int index=0;index< data.Length; index++)
      {
        // While paused, the rest of the chunk is delivered as data without Telnet decoding, and
        // the decoder state is left as it was.
        if (paused)
        {
          buffer.Append(data, index, data.Length-index);
          this.FlushData();
          return;
        }
        byte current = (byte)data[index];

        switch(state)
        {
          case StateData:
            // Example: the bytes 'a', 0xFF, 0xFD, 0x18 buffer 'a', flush it when the command
            // arrives, then raise OnDoReceived(24).
            if (current == 0xFF)
            {
              state = StateIac;
            }
            else
           {
              buffer.Append(current);
            }
          break;
          case StateIac:
            // 0xFF 0xFF is an escaped data byte and yields one 0xFF.
            if (current == 0xFF)
            {
              buffer.Append(0xff);
              state = StateData;
              break;
            }
            this.FlushData();
            if (current == 0xFD)
            {
              state = StateDo;
            }
            else if (current == 0xFE)
            {
              state = StateDont;
            }
            else if (current == 0xFB)
            {
              state = StateWill;
            }
            else if (current == 0xFC)
            {
              state = StateWont;
            }
            else if (current == 0xFA)
            {
              state = StateSubOption;
            }
            else
            {
              // Any other byte after 0xFF is a two-byte command and is passed on as its value.
              this.OnCommandReceived((int)current);
              state = StateData;
            }
          break;
          case StateDo:
            this.OnDoReceived(current);
            state = StateData;
          break;
          case StateDont:
            this.OnDontReceived(current);
            state = StateData;
          break;
          case StateWill:
            this.OnWillReceived(current);
            state = StateData;
          break;
          case StateWont:
            this.OnWontReceived(current);
            state = StateData;
          break;
          case StateSubOption:
            if (current == 0xFF)
            {
              state = StateSubOptionIac;
            }
            else
            {
              buffer.Append(current);
            }
            break;
          case StateSubOptionIac:
          // Inside a subnegotiation, 0xFF 0xFF stands for one 0xFF byte and 0xFF 0xF0 ends the
          // subnegotiation. The collected payload is raised only if it is not empty.
          if (current == 0xFF)
          {
            buffer.Append(0xff);
            state = StateSubOption;
          }
          else if (current == 0xF0)
          {
            if (buffer.GetLength() > 0)
            {
              this.OnSubOptionReceived(buffer.ToArray());
              buffer.Clear();
            }
            state =  StateData;
          }
          else
          {
            // Any other byte after 0xFF here is reported as an error, and the rest of this chunk
            // is discarded with the state still at StateSubOptionIac.
            this.ReportInboundError(new MailException( InvalidResponseError, "Invalid server response."));
            return;
          }
            break;
        } // switch
      } // for

      // Leftover data is flushed at the end of each chunk, except in the middle of a
      // subnegotiation, where the bytes must stay in the buffer for the next call.
      if (state != StateSubOption && state != StateSubOptionIac)
      {
        this.FlushData();
      }
    }


    public virtual void OnCommandReceived(int command)
    {
      if(events != null)
        events.FireCommand(command);
    }

    public override void RaiseConnected(int statusCode, string description)
    {
      if(events != null)
        events.FireConnected(statusCode, description);
    }

    /// <summary>
    /// Only the event name, status code and description are forwarded; the parameters argument is
    /// not passed on.
    /// </summary>
    public override void RaiseConnectionStatus(string connectionevent, int statusCode, string description, string parameters)
    {
      if(events != null)
        events.FireConnectionStatus(connectionevent, statusCode, description);
    }

    public override void RaiseDisconnected(int statusCode, string description)
    {
      if(events != null)
        events.FireDisconnected(statusCode, description);
    }

    public virtual void OnDataReceived(byte[] newMessage)
    {
      if(events != null)
        events.FireDataIn(newMessage);
    }

    public virtual void OnDoReceived(int cmdVal)
    {
      if(events != null)
        events.FireDo(cmdVal);
    }

    public virtual void OnDontReceived(int cmdVal)
    {
      if(events != null)
        events.FireDont(cmdVal);
    }

    public override void OnStatus(int errorCode, string description)
    {
      if(events != null)
        events.FireError(errorCode, description);
    }

    /// <summary>
    /// The base handling runs before the owner is notified.
    /// </summary>
    public override void RaiseReadyToSend()
    {
      base.RaiseReadyToSend();
      if(events != null)
        events.FireReadyToSend();
    }

    public virtual void OnSubOptionReceived(byte[] message)
    {
      if(events != null)
        events.FireSubOption(message);
    }

    public virtual void OnWillReceived(int cmdVal)
    {
      if(events != null)
        events.FireWill(cmdVal);
    }

    public virtual void OnWontReceived(int cmdVal)
    {
      if(events != null)
        events.FireWont(cmdVal);
    }

  } // end: TelnetClient

}
