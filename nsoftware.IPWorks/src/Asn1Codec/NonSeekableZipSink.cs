/*
 * Writes ZIP output straight to a FileStreamOpener and supports named marks. Prepare records the
 * current position under a name. IsBusy saves the current position and seeks back to the latest
 * mark with that name. Sync returns to the saved position. Together these let header fields be
 * patched after the data is written.
 */
using System;
using Support;
namespace  Asn1Codec {
internal class NonSeekableZipSink : IConnectionBuffer {
internal ObjectList MarkNames = new ObjectList(  ) ;
internal ObjectList MarkPositions = new ObjectList(  ) ;
private bool closeOnTruncate ;
internal long LastSeekPosition ;
private FileStreamOpener file ;
public void SetBlocking( bool enabled ) {
  // When enabled, Truncate also closes the file.
  closeOnTruncate = enabled ;
 }
public NonSeekableZipSink( FileStreamOpener target ) {
file = target ;
 }
public void WriteSegment( byte[] buffer, int offset, int count )
 {
  file.Write( buffer, offset, count ) ;
 }
public void SetMaxSize( int value )
 {
  file.WriteByte( value ) ;
 }
public void Rewind(  )
{
 }
public void Truncate(  )
 {
checked {
try {
// Cuts the file at the current position, so any older bytes past it are dropped.
file.SetLength( file.GetPosition(  ) ) ;
}
finally {
if ( closeOnTruncate ) {
file.Close(  ) ;
 }
 }
 }
 }
public void Prepare( String name )
 {
checked {
MarkNames.Add( name ) ;
MarkPositions.Add( file.GetPosition(  ) ) ;
 }
 }
public bool IsBusy( String name )
 {
LastSeekPosition = file.GetPosition(  ) ;
// Searches from the newest mark, so a name reused for every entry finds the most recent one.
for ( int i = MarkNames.GetCount(  ) - 1 ;
i >= 0 ;
i = checked( i + - 1 ) ) {
if ( name.Equals( ( String )MarkNames.GetItem( i ) ) ) {
file.Seek( ( long )MarkPositions.GetItem( i ) ) ;
return true ;
 }
 }
return false ;
 }
/// <summary>
/// Truncates at the position IsBusy seeked to, discarding everything written after that mark.
/// </summary>
public void CommitRestore(  )
{
file.SetLength( file.GetPosition(  ) ) ;
 }
public void Sync(  )
 {
file.Seek( LastSeekPosition ) ;
 }
public bool IsOpen(  )
{
return false ;
 }
 }
 }
