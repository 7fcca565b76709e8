/*
 * Skips a gzip member header fed in arbitrary chunks, as a state machine driven by
 * StreamDecoder.Process. Each Emit receives the byte count requested by the previous SetPending
 * and chooses the next state from the flag byte. Pending is set to 0 once the header is complete.
 * The optional fields are visited in gzip order (extra field, name, comment, header CRC), and any
 * field whose flag bit is clear is skipped.
 */
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class GzipHeaderDecoder : StreamDecoder {

  internal const int StateStart = 100;
  internal const int StateReadFlags = 110;
  internal const int StateDispatchFlags = 120;
  internal const int StateExtraLength = 130;
  internal const int StateExtraData = 131;
  internal const int StateName = 140;
  internal const int StateComment = 150;
  internal const int StateHeaderCrc = 160;
  internal int flags;
  internal int currentState = StateStart;
  internal TextBuilder2 scratchWindow = new TextBuilder2 ();
  public GzipHeaderDecoder () : base ()
  {
    // The first three bytes, magic and method, are taken together and not checked.
    SetPending ( 3 );
    currentState = StateStart;
  }

  public override void Emit ( byte[] data, int offset, int length )
  {
    switch ( currentState )
    {
    case StateStart: 
      currentState = StateReadFlags;
      SetPending ( 1 );
      break;
    case StateReadFlags: 
      flags = data [ offset ];
      currentState = StateDispatchFlags;
      // Six bytes follow the flags: four modification-time bytes, extra flags and OS.
      SetPending ( 6 );
      break;
    case StateDispatchFlags: 
      // Flag bits: 4 is the extra field, 8 the name, 16 the comment and 2 the header CRC.
      if ( ( flags & 4 ) != 0 )
      {
        currentState = StateExtraLength;
        SetPending ( 2 );
      }
      else if ( ( flags & 8 ) != 0 )
      {
        currentState = StateName;
        SetPending ( 1 );
      }
      else if ( ( flags & 16 ) != 0 )
      {
        currentState = StateComment;
        SetPending ( 1 );
      }
      else if ( ( flags & 2 ) != 0 )
      {
        currentState = StateHeaderCrc;
        SetPending ( 2 );
      }
      else
      {
        SetPending ( 0 );
      }
      break;
    case StateExtraLength: 
      int low = data [ offset ] & 255;
      int high = data [ offset + 1 ] & 255;
      // Two-byte little-endian length: bytes 0x10 and 0x01 give 272 bytes of extra data to skip.
      int extraLength = low + ( high << 8 );
      if ( extraLength > 0 )
      {
        currentState = StateExtraData;
        SetPending ( extraLength );
      }
      else if ( ( flags & 8 ) != 0 )
      {
        currentState = StateName;
        SetPending ( 1 );
      }
      else if ( ( flags & 16 ) != 0 )
      {
        currentState = StateComment;
        SetPending ( 1 );
      }
      else if ( ( flags & 2 ) != 0 )
      {
        currentState = StateHeaderCrc;
        SetPending ( 2 );
      }
      else
      {
        SetPending ( 0 );
      }
      break;
    case StateExtraData: 
      SetPending ( 0 );
      if ( ( flags & 8 ) != 0 )
      {
        currentState = StateName;
        SetPending ( 1 );
      }
      else if ( ( flags & 16 ) != 0 )
      {
        currentState = StateComment;
        SetPending ( 1 );
      }
      else if ( ( flags & 2 ) != 0 )
      {
        currentState = StateHeaderCrc;
        SetPending ( 2 );
      }
      else
      {
        SetPending ( 0 );
      }
      break;
    case StateName: 
      // Name and comment are consumed one byte per Emit, staying in the same state until the zero
      // terminator arrives.
      if ( ( byte ) ( data [ offset ] & 255 ) == 0 )
      {
        if ( ( flags & 16 ) != 0 )
        {
          currentState = StateComment;
          SetPending ( 1 );
        }
        else if ( ( flags & 2 ) != 0 )
        {
          currentState = StateHeaderCrc;
          SetPending ( 2 );
        }
        else
        {
          SetPending ( 0 );
        }
      }
      break;
    case StateComment: 
      if ( ( byte ) ( data [ offset ] & 255 ) == 0 )
      {
        if ( ( flags & 2 ) != 0 )
        {
          currentState = StateHeaderCrc;
          SetPending ( 2 );
        }
        else
        {
          SetPending ( 0 );
        }
      }
      break;
    case StateHeaderCrc: 
      // The two CRC bytes are the last header field, so the header is complete.
      SetPending ( 0 );
      break;
    }
  }

}
}
