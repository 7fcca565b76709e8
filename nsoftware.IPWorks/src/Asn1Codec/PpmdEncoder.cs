/*
 * Writes a two-byte PPMd parameter header, then lets a PpmdModel encode the input window into the
 * bit buffer. Encode moves from idle to flush, where each call encodes the available input and
 * drains output. It moves on to finish when the model reports status 1 or when BeginStream
 * requests the final pass. The started flag ensures the header is written only once.
 */
using System;
using Support;
using Asn1Codec;

namespace Asn1Codec {
internal class PpmdEncoder : EncoderBase {
  private bool started;
  private PpmdModel model;
  private int order = 16;
  private int memorySize = 64;
  public PpmdEncoder ( int modelOrder, int modelMemory )
  {
    order = modelOrder;
    memorySize = modelMemory;
    bitWriter = new BitOutputBuffer ();
    mode = ModeIdle;
    totalBytes = 0L;
    outputBuffer = new byte[SixteenBitMask];
    primaryIndex = secondaryIndex = 0;
    ResetEncoder ();
  }

  public override int Encode ( byte[] buffer, int offset, int length )
  {
    try
    {
      switch ( mode )
      {
      case ModeIdle: 
        // Packs order-1 into the low four bits and memorySize-1 above them. Order 16 and memory 64
        // give 15 | 1008 = 0x03FF, written as 0xFF then 0x03.
        int header = SixteenBitMask & ( order - 1 | ( memorySize - 1 << 4 ) );
        bitWriter.WriteBits ( header & 255, 8 );
        bitWriter.WriteBits ( header >> 8 & 255, 8 );
        model = new PpmdModel ( order, memorySize );
        if ( !model.Allocate ( 0L ) )
        {
          throw new MailException ( 153, "Memory allocation for PPMd failed!" );
        }
        mode = ModeFlush;
        goto case ModeFlush;
      case ModeFlush: 
        started = true;
        PpmdModel.EncoderInput source = new PpmdModel.EncoderInput ( ( EncoderBase ) this );
        int status = model.EncodeFrom ( source, bitWriter );
        int written = DrainOutput ( buffer, offset, length );
        if ( status == 1 )
        {
          mode = ModeFinish;
        }
        return written;
      case ModeInit: 
        if ( !started )
        {
          int finalHeader = SixteenBitMask & ( order - 1 | ( memorySize - 1 << 4 ) );
          bitWriter.WriteBits ( finalHeader & 255, 8 );
          bitWriter.WriteBits ( finalHeader >> 8 & 255, 8 );
        }
        if ( model == null )
        {
          model = new PpmdModel ( order, memorySize );
          if ( !model.Allocate ( 0L ) )
          {
            throw new MailException ( 153, "Memory allocation for PPMd failed!" );
          }
        }
        // The final pass encodes from an empty source, then drains what the model wrote.
        PpmdModel.EncoderInput emptySource = new PpmdModel.EncoderInput ();
        model.EncodeFrom ( emptySource, bitWriter );
        int finalWritten = DrainOutput ( buffer, offset, length );
        mode = ModeFinish;
        started = false;
        return finalWritten;
      }
      return 0;
    }
    catch ( Exception )
    {
      throw new MailException ( 101, "Error encoding data." );
    }
  }
}
}
