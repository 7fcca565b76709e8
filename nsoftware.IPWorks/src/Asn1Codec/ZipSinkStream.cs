/*
 * Collects single bytes from SetMaxSize in a 1000-byte buffer and sends all output to a
 * StreamAdapter, an IArchiveComponent handler, or both. Buffered bytes are written before each
 * WriteSegment's data, which keeps the byte order, and WriteSegment(null, 0, 0) serves as a plain
 * flush. Marks and seeking back work only with a seekable stream and no handler, and IsOpen
 * returns true in every other case.
 */
using System;
using System.IO;
using Support;
namespace  Asn1Codec {
internal class ZipSinkStream : IConnectionBuffer {
internal long MarkedPosition ;
private StreamAdapter stream ;
private IArchiveComponent handler ;
internal int BufferedCount ;
internal ObjectList MarkNames = new ObjectList(  ) ;
internal ObjectList MarkPositions = new ObjectList(  ) ;
internal byte[] Buffer = new byte[ 1000 ] ;
private bool closeOnTruncate ;
public void SetBlocking( bool enabled ) {
  closeOnTruncate = enabled ;
 }
public ZipSinkStream( StreamAdapter target, IArchiveComponent listener )
 {
stream = target ;
handler = listener ;
 }
public void WriteSegment( byte[] data, int offset, int count )
 {
if ( BufferedCount != 0 ) {
if ( stream != null )
 {
 stream.WriteBytes( Buffer, 0, BufferedCount ) ;
 }
if ( handler != null )
 {
 handler.OnData( Buffer, 0, BufferedCount ) ;
 }
BufferedCount = 0 ;
 }
if ( count != 0 ) {
if ( stream != null )
 {
 stream.WriteBytes( data, offset, count ) ;
 }
if ( handler != null )
 {
 handler.OnData( data, offset, count ) ;
 }
 }
 }
public void SetMaxSize( int value )
 {
// The buffer is written out only when full, before the new byte is stored; for example, the 1001st
// byte triggers a 1000-byte write and becomes the first byte of the emptied buffer.
if ( BufferedCount == Buffer.Length ) {
if ( stream != null )
 {
 stream.WriteBytes( Buffer, 0, Buffer.Length ) ;
 }
if ( handler != null )
 {
 handler.OnData( Buffer, 0, Buffer.Length ) ;
 }
BufferedCount = 0 ;
 }
Buffer[checked( BufferedCount++ )] = ( byte )value ;
 }
public void Rewind(  )
{
WriteSegment( null, 0, 0 ) ;
if ( stream != null ) {
stream.Flush(  ) ;
 }
 }
/// <summary>
/// Writes out buffered bytes and closes the stream only if SetBlocking(true) was called.
/// </summary>
public void Truncate(  )
{
WriteSegment( null, 0, 0 ) ;
if ( stream != null ) {
if ( closeOnTruncate ) {
stream.Close(  ) ;
 }
 }
 }
public void Prepare( String name )
 {
if ( stream != null && handler == null ) {
// Buffered bytes are written first so that the recorded position includes them.
WriteSegment( null, 0, 0 ) ;
MarkNames.Add( name ) ;
MarkPositions.Add( stream.BaseStream.Position ) ;
 }
 }
public bool IsBusy( String name )
{
if ( handler != null || stream == null || ! stream.BaseStream.CanSeek ) {
return false ;
 }
// Buffered bytes are written first; MarkedPosition then records the end of the output so Sync can
// return there after a patch.
WriteSegment( null, 0, 0 ) ;
MarkedPosition = stream.BaseStream.Position ;
for ( int i = MarkNames.GetCount(  ) - 1 ;
i >= 0 ;
i = checked( i + - 1 ) ) {
if ( name.Equals( ( String )MarkNames.GetItem( i ) ) ) {
stream.BaseStream.Seek( ( long )MarkPositions.GetItem( i ), System.IO.SeekOrigin.Begin  ) ;
return true ;
 }
 }
return false ;
 }
public void Sync(  )
 {
if ( handler != null || stream == null || ! stream.BaseStream.CanSeek ) {
return ;
 }
WriteSegment( null, 0, 0 ) ;
stream.BaseStream.Seek( MarkedPosition, System.IO.SeekOrigin.Begin  ) ;
 }
public bool IsOpen(  )
 {
if ( handler == null && stream != null && stream.BaseStream.CanSeek ) {
return false ;
 }
return true ;
 }
 }
 }
