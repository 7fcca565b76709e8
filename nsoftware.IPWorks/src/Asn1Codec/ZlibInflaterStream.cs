/*
 * Decompresses a zlib-wrapped deflate stream. It checks the two-byte zlib header, inflates through
 * DecoderStream, keeps an Adler-32 of every byte it returns, and at the end of the stream compares
 * that checksum with the 4-byte trailer. The header is read in the constructor unless that is
 * turned off, in which case it is read on the first Read; SetHeaderRead(true) skips it.
 */
using System.Text;
using System.IO;
using Support;
namespace  Asn1Codec {
internal class ZlibInflaterStream : DecoderStream {
private bool headerRead ;
private Adler32Checksum adler ;
public ZlibInflaterStream( StreamAdapter source ) : this ( source, true ) {
 }
public ZlibInflaterStream( StreamAdapter source, bool readHeader ) : base ( source, new DecoderBase(), 4096 ) {
adler = new Adler32Checksum(  ) ;
if ( readHeader ) {
ReadZlibHeader(  ) ;
 }
 }
public void ReadZlibHeader(  )
{
int cmf = UnderlyingStream.ReadByte(  ) ;
if ( cmf == - 1 ) {
throw new IOException( "The ZLIB header is invalid." ) ;
}
int flags = UnderlyingStream.ReadByte(  ) ;
if ( flags == - 1 ) {
throw new IOException( "The ZLIB header is invalid." ) ;
}
// The low 4 bits of the first byte must be 8 (deflate), and the byte must be at most 127, which
// means a window field of 7 or less.
if ( ( checked( cmf & 15 ) ) != 8 ) {
throw new IOException( "Unsupported compression algorithm, or stream is not in zlib format." ) ;
}
if ( cmf > 127 ) {
throw new IOException( "Unsupported LZ77 window size." ) ;
}
if ( ( checked( flags & 32 ) == 32 ) ) {
throw new IOException( "Dictionaries are not supported." ) ;
}
// The two bytes read as a big-endian number must divide by 31; for example, 0x78 0x9C gives 30876
// = 31 × 996.
if ( ( ( checked( ( checked( cmf << 8 ) ) + flags ) ) % 31 ) != 0 ) {
throw new IOException( "FCHECK value is incorrect." ) ;
}
checked {
// Counts the two header bytes, which were read directly from the underlying stream.
BytesConsumed += 2;
headerRead = true ;
 }
 }
public void SetHeaderRead( bool value ) {
 headerRead = value ;
 }
public override int Read( byte[] buffer, int offset, int count )
{
if ( ! headerRead ) {
ReadZlibHeader(  ) ;
 }
int read = base.Read( buffer, offset, count ) ;
if ( read > 0 ) {
adler.Update( buffer, offset, read ) ;
 }
return read ;
 }
/// <summary>
/// Each of the 4 trailer bytes must match the Adler-32 byte in the same position, and the first
/// difference throws.
/// </summary>
protected internal override void OnEndOfStream(  )
{
byte[] expected = ReadFooter( FooterLength ) ;
byte[] actual = adler.GetBytes(  ) ;
for ( int i = 0 ;
i < expected.Length ;
i = checked( i + 1 ) ) {
if ( expected[i] != actual[i] ) {
throw new MailException( 127, "The Adler-32 checksum is incorrect." ) ;
}
 }
 }
private static int FooterLength = 4 ;
 }
 }
