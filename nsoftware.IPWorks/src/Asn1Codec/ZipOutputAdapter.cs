/*
 * Maps the generic ICommandBuffer calls onto ZipOutputCore. WriteFlag selects Zip64, WriteLong
 * sets the archive offset and WriteInt the compression level. Register starts an entry, WriteBytes
 * feeds its data and Start closes it. Stop writes the central directory, and Close finishes and
 * truncates the sink. The file constructor writes through a NonSeekableZipSink, which supports
 * restore points; the stream constructor uses a ZipSinkStream with no handler.
 */
using System;
using Support;
namespace  Asn1Codec {
internal class ZipOutputAdapter : ICommandBuffer
 {
private ZipOutputCore  writer ;
public void RegisterEntries( ZipEntryData[] list ) {
  writer.RegisterEntries( list ) ;
 }
public void WriteFlag( bool enabled ) {
  writer.SetZip64( enabled ) ;
 }
public void WriteLong( long value ) {
  writer.SetArchiveOffset( value ) ;
 }
public void WriteInt( int value ) {
  writer.SetCompressionLevel( value ) ;
 }
public void SetEnabled( bool enabled )
 {
  writer.GetSink(  ).SetBlocking( enabled ) ;
 }
public ZipOutputAdapter( FileStreamOpener file, EncoderBase encoder, String charset )
 {
  writer = new ZipOutputCore( ( IConnectionBuffer )new NonSeekableZipSink( file ), encoder, charset ) ;
 }
public ZipOutputAdapter( StreamAdapter stream, EncoderBase encoder, String charset )
 {
  writer = new ZipOutputCore( ( IConnectionBuffer )new ZipSinkStream( stream, null ), encoder, charset ) ;
 }
public void Register( ZipEntryData entry )
 {
  writer.WriteLocalHeader( entry ) ;
 }
public void WriteDataDescriptor(  )
 {
  writer.WriteDataDescriptor(  ) ;
 }
public void Start(  )
 {
  writer.CloseCurrentEntry(  ) ;
 }
public void WriteBytes( byte[] buffer, int offset, int count )
{
  writer.WriteInput( buffer, offset, count ) ;
 }
/// <summary>
/// Writes the low byte of value as one byte of entry data.
/// </summary>
public void SetCount( int value )
 {
byte[] single = new byte[ 1 ] ;
single[0] = ( byte )value ;
WriteBytes( single, 0, 1 ) ;
 }
public void Stop(  )
{
  writer.FinishBlocks(  ) ;
 }
public void Close(  )
{
  writer.CloseSink(  ) ;
 }
public void WriteText( String text )
 {
  writer.SetComment( text ) ;
 }
/// <summary>
/// Restore points work only with the file-backed sink; with the stream sink, marking does nothing
/// and rolling back throws.
/// </summary>
public void MarkRestorePoint(  )
{
  writer.MarkRestorePoint(  ) ;
 }
public void RollbackToRestorePoint(  )
{
  writer.RollbackToRestorePoint(  ) ;
 }
 }
 }
