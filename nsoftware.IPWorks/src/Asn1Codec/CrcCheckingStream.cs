/*
 * Wraps a stream and, when verification is on, runs every byte returned by Read through a
 * ByteBuffer2 checksum, then compares the result with the expected CRC when Close is called.
 */
using System.Linq;
using System.IO;
using Support;
namespace Asn1Codec {
internal class CrcCheckingStream : StreamAdapter {
internal StreamAdapter BaseStream;
internal ByteBuffer2 Checksum;
internal int ExpectedCrc;
public CrcCheckingStream( StreamAdapter source, int expectedCrc, bool verify ) {
BaseStream = source ;
if ( verify ) {
Checksum = new ByteBuffer2(  ) ;
ExpectedCrc = expectedCrc ;
 }
 }
public override int Available(  ) {
throw new IOException( "Method not supported" ) ;
 }
public override int ReadByte(  ) {
throw new IOException( "Method not supported" ) ;
 }
public override long Skip( long count ) {
return BaseStream.Skip( count ) ;
 }
public override int Read( byte[] buffer, int offset, int count ) {
int read = BaseStream.Read( buffer, offset, count ) ;
// Checksum is null when verification is off, so reads pass through unchanged; bytes passed over by
// Skip are never checksummed.
if ( Checksum != null ) {
Checksum.Update( buffer, offset, read ) ;
 }
return read ;
 }
public override void Close(  ) {
BaseStream.Close(  ) ;
// The base stream is closed before the comparison, so it is closed even when the check fails. The
// expected value is compared as unsigned.
if ( Checksum != null && ( uint )ExpectedCrc != Checksum.GetValue(  ) ) {
throw new MailException( 127, "The CRC checksum is incorrect." ) ;
 }
 }
 }
 }
