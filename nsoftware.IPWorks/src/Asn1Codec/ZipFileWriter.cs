/*
 * Opens an existing ZIP file for reading and writing, reads its central directory, and appends new
 * entries through a ZipOutputAdapter that writes to the same file. The existing entries are handed
 * to the adapter so that the rewritten directory still lists them. The first Register call cuts
 * off the old central directory, continues writing from its offset and marks a restore point,
 * which Rollback returns to. The remaining methods forward to the adapter.
 */
using System;
using Support;
namespace Asn1Codec {
internal class ZipFileWriter : ZipArchiveFile , ICommandBuffer {
internal ZipOutputAdapter Adapter;
internal FileStreamOpener FileStream;
public ZipFileWriter( String path, EncoderBase encoder, String encoding, IMessageSink sink ) : base ( sink ) {
FilePath = path ;
EncodingName = encoding ;
Support.FilePath file = new Support.FilePath( path ) ;
if ( ! file.Exists(  ) ) {
throw new System.IO.IOException( "File " + path + " does not exist or has been deleted." ) ;
 }
Reader = new ArchiveStream( path, "rw" ) ;
try {
FileStream = Reader.GetFileStream(  ) ;
Adapter = new ZipOutputAdapter( FileStream, encoder, encoding ) ;
ReadCentralDirectory(  ) ;
// Zip64 mode is taken from the base class's UseZip64 after the directory has been read and before
// the entries are registered.
Adapter.WriteFlag( UseZip64 ) ;
Adapter.RegisterEntries( Entries ) ;
 }
catch ( MailException ex ) {
// On a MailException the reader is closed before rethrowing, and any error from that close is
// ignored.
try {
Reader.Close(  ) ;
 }
catch ( Exception  ) {
}
throw ex ;
 }
 }
public void WriteFlag( bool enabled ) {
Adapter.WriteFlag( enabled ) ;
 }
public void SetEnabled( bool enabled ) {
Adapter.SetEnabled( enabled ) ;
 }
public override void Close(  ) {
base.Close(  ) ;
Adapter.Close(  ) ;
 }
public void Register( ZipEntryData entry ) {
// CentralDirectoryOffset is set to 0 afterwards, so the truncation and the restore mark happen
// only on the first new entry.
if ( CentralDirectoryOffset != 0 ) {
Reader.Seek( CentralDirectoryOffset ) ;
// Removes the old central directory. New local headers start at its offset, and the adapter's
// archive offset is set to the same value.
FileStream.SetLength( CentralDirectoryOffset ) ;
Adapter.WriteLong( CentralDirectoryOffset ) ;
Adapter.MarkRestorePoint(  ) ;
CentralDirectoryOffset = 0 ;
 }
Adapter.Register( entry ) ;
 }
public void Rollback(  ) {
Adapter.RollbackToRestorePoint(  ) ;
 }
public void WriteBytes( byte[] buffer, int offset, int count ) {
Adapter.WriteBytes( buffer, offset, count ) ;
 }
public void SetCount( int value ) {
Adapter.SetCount( value ) ;
 }
public void WriteInt( int value ) {
Adapter.WriteInt( value ) ;
 }
public void Start(  ) {
Adapter.Start(  ) ;
 }
public void Stop(  ) {
Adapter.Stop(  ) ;
 }
public void WriteText( String text ) {
Adapter.WriteText( text ) ;
 }
public void WriteLong( long value ) {
Adapter.WriteLong( value ) ;
 }
 }
 }
