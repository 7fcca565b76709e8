/*
 * Exposes the window [start, start+length) of an ArchiveStream as a StreamAdapter. It keeps its
 * own position and seeks the source before each read, so the source's own position does not matter
 * between calls.
 */
using Support;
namespace Asn1Codec {
internal class SliceStream : StreamAdapter {
internal ArchiveStream Source;
internal long CurrentPosition;
internal long EndPosition;
public SliceStream( ArchiveStream source, long start, long length ) {
Source = source ;
CurrentPosition = start ;
EndPosition = start + length ;
 }
public SliceStream( FileStreamOpener file, long start, long length ) {
Source = new ArchiveStream( file ) ;
CurrentPosition = start ;
EndPosition = start + length ;
 }
public override int Available(  ) {
return ( int )( EndPosition - CurrentPosition ) ;
 }
public override int ReadByte(  ) {
// Returns -1 at the end of the window; otherwise it returns the byte masked to 0..255.
if ( CurrentPosition == EndPosition ) {
return - 1 ;
 }
long position = CurrentPosition ;
CurrentPosition = position + 1 ;
Source.Seek( position ) ;
return ( Source.ReadByte(  ) & 255 ) ;
 }
public override int Read( byte[] buffer, int offset, int count ) {
// Clamps the request to the window. A clamped count of 0 means the slice is exhausted and returns
// -1, not 0.
if ( count > EndPosition - CurrentPosition ) {
count = ( int )( EndPosition - CurrentPosition ) ;
if ( count == 0 ) {
return - 1 ;
 }
 }
Source.Seek( CurrentPosition ) ;
int read = Source.Read( buffer, offset, count ) ;
if ( read > 0 ) {
// Advances by the bytes actually read, so a short read leaves the rest
// of that range for the next call.
CurrentPosition = checked( CurrentPosition + read ) ;
 }
return read ;
 }
public override long Skip( long count ) {
// Negative counts skip nothing, and larger counts stop at the end of the window. The return value
// is the amount actually skipped; for example, 10 bytes remaining and a count of 25 returns 10.
// The source is not touched.
if ( count < 0 ) {
return 0 ;
 }
else if ( count > EndPosition - CurrentPosition ) {
count = checked( EndPosition - CurrentPosition ) ;
 }
CurrentPosition = checked( CurrentPosition + count ) ;
return count ;
 }
 }
 }
