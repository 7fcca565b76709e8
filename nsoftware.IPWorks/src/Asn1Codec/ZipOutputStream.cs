/*
 * Presents ZipOutputCore as a StreamAdapter and ICommandBuffer, writing through a ZipSinkStream
 * that sends output to a stream, an optional IArchiveComponent, or both. Register starts an entry,
 * WriteBytes adds data, Start closes the entry, Stop writes the directory, and Close finishes and
 * truncates the sink.
 */
using System;
using Support;
namespace  Asn1Codec {
internal class ZipOutputStream : StreamAdapter , ICommandBuffer
 {
protected internal ZipOutputCore Core ;
/// <summary>
/// Leaves Core null; any member that uses Core throws NullReferenceException until Core is set.
/// </summary>
public ZipOutputStream(  )
 {
 }
public void WriteLong( long value )
 {
  Core.SetArchiveOffset( value ) ;
 }
public ZipOutputStream( StreamAdapter stream, EncoderBase encoder, String charset, IArchiveComponent handler )
 {
Core = new ZipOutputCore( ( IConnectionBuffer )new ZipSinkStream( stream, handler ), encoder, charset ) ;
 }
public ZipOutputStream( StreamAdapter stream, String charset, IArchiveComponent handler )
 {
Core = new ZipOutputCore( ( IConnectionBuffer )new ZipSinkStream( stream, handler ), charset ) ;
 }
public void WriteFlag( bool enabled )
 {
Core.SetZip64( enabled ) ;
 }
public void WriteInt( int value )
 {
Core.SetCompressionLevel( value ) ;
 }
public void SetEnabled( bool enabled )
 {
Core.GetSink(  ).SetBlocking( enabled ) ;
 }
public void Register( ZipEntryData entry )
 {
  Core.WriteLocalHeader( entry ) ;
 }
public void Start(  )
{
  Core.CloseCurrentEntry(  ) ;
 }
public override void WriteBytes( byte[] buffer, int offset, int count )
 {
  Core.WriteInput( buffer, offset, count ) ;
 }
/// <summary>
/// Writes the low byte of value as one byte of entry data.
/// </summary>
public override void SetCount( int value )
 {
byte[] single = new byte[ 1 ] ;
single[0] = ( byte )value ;
WriteBytes( single, 0, 1 ) ;
 }
public void Stop(  )
{
  Core.FinishBlocks(  ) ;
 }
public override void Close(  )
{
  Core.CloseSink(  ) ;
 }
public void WriteText( String text )
 {
  Core.SetComment( text ) ;
 }
 }
 }
