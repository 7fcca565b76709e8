/*
 * Passes every input byte to a BlockEncoder, which is given this object as its IArchiveComponent.
 * Encode itself always returns 0 and puts nothing in the bit buffer. Bytes arriving through OnData
 * are forwarded to the chained handler and counted in totalBytes.
 */
using System;
using Support;

namespace Asn1Codec {
internal class TransformEncoder : EncoderBase, IChainedHandler, IArchiveComponent {
  private BlockEncoder encoder;
  private int blockSize = 16;
  private IArchiveComponent next;
  public TransformEncoder ( int size )
  {
    blockSize = size;
    mode = ModeIdle;
    bitWriter = new BitOutputBuffer ();
    ResetEncoder ();
  }

  public override int Encode ( byte[] buffer, int offset, int length )
  {
    try
    {
      switch ( mode )
      {
      case ModeIdle: 
        mode = ModeFlush;
        // The first call creates the BlockEncoder, using 4096 as the size when the output length
        // is 0.
        encoder = new BlockEncoder ( null, blockSize, this, length > 0 ? length : 4096 );
        goto case ModeFlush;
      case ModeFlush: 
        if ( !IsInputConsumed () )
        {
          int value;
          // All remaining input is read in one call, so IsInputConsumed holds afterwards and
          // DeflateEngine.WriteInput accepts the 0 return.
          while ( ( value = ReadInputByte () ) != -1 )
          {
            encoder._tJc ( value );
          }
        }
        return 0;
      case ModeInit: 
        if ( encoder == null )
        {
          encoder = new BlockEncoder ( null, blockSize, this, length );
        }
        // On finish, a BlockEncoder is created if none exists yet, _G7B is called on it, and mode
        // becomes ModeFinish.
        encoder._G7B ();
        mode = ModeFinish;
        break;
      }
      return 0;
    }
    catch ( Exception )
    {
      throw new MailException ( 104, "Error encoding data." );
    }
  }

  public void Chain ( IArchiveComponent handler )
  {
    next = handler;
  }

  public void OnData ( byte[] buffer, int offset, int length )
  {
    if ( next != null )
    {
      try
      {
        next.OnData ( buffer, offset, length );
      }
      catch ( Exception )
      {
        throw;
      }
    }
    // totalBytes grows even when no handler is chained.
    totalBytes += length;
  }
}
}
