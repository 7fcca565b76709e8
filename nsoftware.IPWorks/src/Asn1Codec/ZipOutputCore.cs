/*
 * Writes a ZIP archive on top of DeflateEngine. WriteLocalHeader emits a local header with zeroed
 * CRC and size fields and marks their position. WriteInput feeds entry data as stored, chunked or
 * deflated output. CloseCurrentEntry finishes the entry and patches or appends its sizes.
 * FinishBlocks writes the central directory and end records. ArchiveOffset tracks where the next
 * local header starts and is written as each entry's relative offset and as the directory offset.
 * Encryption either wraps outputSink in an AesEncryptionStream or sets cipher for the traditional
 * scheme.
 */
using System;
using System.Text;
using Support;
using System.IO;
using System.Security.Cryptography;
namespace  Asn1Codec {
internal class ZipOutputCore : DeflateEngine , IArchiveComponent {
public const int  FlagEncrypted = 1 ;
public const int  FlagMaximumCompression = 2 ;
public const int  FlagFastCompression = 4 ;
/// <summary>
/// GetGeneralPurposeFlags sets this bit when the sink's IsOpen returns true.
/// </summary>
public const int  FlagStreamedSizes = 8 ;
public const int  FlagUtf8 = 2048 ;
private bool zip64 ;
private AesExtraData aesData ;
internal byte[] EncryptionHeader ;
private ZipEntryData currentEntry ;
/// <summary>
/// Counts the uncompressed bytes passed to WriteInput for the current entry; WriteDataDescriptor
/// reloads it from the entry.
/// </summary>
internal long EntryBytesWritten ;
public void SetComment( String text ) {
  comment = text ;
 }
public void SetZip64( bool enabled ) {
  zip64 = enabled ;
 }
/// <summary>
/// Builds the 12-byte encryption header from random bytes. The last bytes are replaced with check
/// bytes: bits 8-15 of dosTime when sizes are streamed, otherwise the top two bytes of crcValue.
/// Each byte is then encrypted. Example: crcValue 0x12345678 sets bytes 10 and 11 to 0x34 and 0x12
/// before encryption.
/// </summary>
private void InitTraditionalEncryption( byte[] password, long crcValue, int dosTime, bool streamed ) {
 cipher = new CryptoKeys( password ) ;
EncryptionHeader = new byte[ 12 ] ;
using ( RandomNumberGenerator rng = RandomNumberGenerator.Create(  ) ) {
rng.GetBytes( EncryptionHeader ) ;
 }
if ( streamed ) {
EncryptionHeader[11] = ( byte )( dosTime >> 8 ) ;
 }
else {
EncryptionHeader[10] = ( byte )( crcValue >> 16 ) ;
EncryptionHeader[11] = ( byte )( crcValue >> 24 ) ;
 }
for ( int i = 0 ;
i < 12 ;
i = checked( i + 1 ) ) {
// The key-stream byte is taken before UpdateKeys, and UpdateKeys must see the plaintext byte;
// swapping the two calls changes the output.
byte encrypted = ( byte )( EncryptionHeader[i] ^ cipher.NextKeyByte(  ) ) ;
cipher.UpdateKeys( EncryptionHeader[i] ) ;
EncryptionHeader[i] = encrypted ;
 }
 }
private String comment = "";
internal long ArchiveOffset ;
private ObjectList entries = new ObjectList(  ) ;
private ByteBuffer2 entryCrc = new ByteBuffer2(  ) ;
internal String CharsetName = "" ;
public ZipOutputCore( IConnectionBuffer sink, String charset ) : base( sink ) {
CharsetName = charset ;
 }
public ZipOutputCore( IConnectionBuffer sink, EncoderBase encoder, String charset ) : base( sink, encoder ) {
CharsetName = charset ;
// An encoder implementing IChainedHandler is handed this object through Chain; OnData below is the
// callback this object provides.
if ( encoder is IChainedHandler )
{
 ( (IChainedHandler)encoder ).Chain(  this ) ;
 }
 }
public void RegisterEntries( ZipEntryData[] list ) {
for ( int i = 0 ;
i < list.Length ;
i = checked( i + 1 ) ) {
entries.Add( list[i] ) ;
 }
 }
public void SetArchiveOffset( long offset ) {
ArchiveOffset = offset ;
 }
/// <summary>
/// A disk number other than -1 on the entry is returned as the whole flags value. Otherwise bits
/// are OR-ed together: 1 for encryption, 8 when the sink's IsOpen is true, 2048 for a UTF-8 charset
/// name, and, for methods 8 and 9, level 1 gives 6, level 2 gives 4 and level 6 gives 2. Example:
/// an encrypted level-2 entry, IsOpen false and charset "utf-8" gives 1|4|2048 = 2053.
/// </summary>
private int GetGeneralPurposeFlags( ZipEntryData entry ) {
if ( entry.GetDiskNumber(  ) != - 1 ) {
return entry.GetDiskNumber(  ) ;
 }
int flags = 0 ;
if ( entry.IsEncrypted(  ) ) {
flags |= 1 ;
 }
if ( outputSink.IsOpen(  ) ) {
flags |= 8 ;
 }
if ( ! CodecUtilities.IsNullOrEmpty( CharsetName ) ) {
if ( CharsetName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals( "UTF8" ) || CharsetName.ToUpper(System.Globalization.CultureInfo.InvariantCulture).Equals( "UTF-8" ) ) {
flags |= FlagUtf8 ;
 }
 }
if ( entry.GetCompressionMethod(  ) == 8 || entry.GetCompressionMethod(  ) == 9 ) {
if ( entry.GetCompressionLevel(  ) == 1 ) {
flags |= 6 ;
 }
else if ( entry.GetCompressionLevel(  ) == 2 ) {
flags |= 4 ;
 }
else if ( entry.GetCompressionLevel(  ) == 6 ) {
flags |= 2 ;
 }
 }
return flags ;
 }
private int restoreEntryCount ;
private long restoreArchiveOffset ;
/// <summary>
/// Records the sink position, the entry count and ArchiveOffset together, so a rollback restores
/// all three consistently. With any other sink type nothing is recorded.
/// </summary>
public void MarkRestorePoint(  ) {
if ( outputSink is NonSeekableZipSink )
{
 ( (NonSeekableZipSink)outputSink ).Prepare( "restore" ) ;
restoreEntryCount = entries == null ? 0 : entries.GetCount(  ) ;
restoreArchiveOffset = ArchiveOffset ;
 }
 }
/// <summary>
/// Clears currentEntry so FinishBlocks does not close the entry in progress. It then seeks the file
/// back to the mark, truncates there, keeps only the entries registered before the mark and
/// restores ArchiveOffset. FinishBlocks then writes a fresh directory at that point, after which
/// the archive is finished.
/// </summary>
public void RollbackToRestorePoint(  ) {
currentEntry = null ;
if ( outputSink is NonSeekableZipSink )
{
if ( !( (NonSeekableZipSink)outputSink ).IsBusy( "restore" ) ) {
throw new MailException( 199 , "Unable to restore file." ) ;
 }
( (NonSeekableZipSink)outputSink ).CommitRestore(  ) ;
if ( entries != null ) {
ObjectList kept = new ObjectList(  ) ;
for ( int i = 0 ;
i < restoreEntryCount ;
i = checked( i + 1 ) ) {
kept.Add( entries.GetItem( i ) ) ;
 }
entries = kept ;
 }
ArchiveOffset = restoreArchiveOffset ;
FinishBlocks(  ) ;
 }
else
{
throw new MailException( 199 , "No restore point marked." ) ;
}
 }
public void WriteLocalHeader( ZipEntryData entry ) {
// entries becomes null in FinishBlocks, which is how a finished archive refuses new entries.
if ( entries == null ) {
throw new MailException( 199 , "Can't put another zip entry -- stream was finished!" ) ;
 }
int method = entry.GetCompressionMethod(  ) ;
// For stored entries, the Offset value, which is later read as the stored size, starts out as the
// declared uncompressed size.
if ( method == 0 ) {
entry.SetOffset( entry.GetUncompressedSize(  ) ) ;
 }
// Starting a new entry closes the previous one first, so callers need not close entries themselves
// between entries.
if ( currentEntry != null ) {
CloseCurrentEntry(  ) ;
 }
entry.SetRelativeOffset( ArchiveOffset ) ;
entry.SetCompressionMethod( method ) ;
WriteInt32( 67324752 ) ;
WriteInt16( entry.GetVersionNeeded(  ) ) ;
WriteInt16( GetGeneralPurposeFlags( entry ) ) ;
WriteInt16( entry.GetEffectiveCompressionMethod(  ) ) ;
WriteInt32( entry.GetDosTime(  ) ) ;
// Marks the three 32-bit fields written as zeros below. WriteDataDescriptor can then seek back and
// fill them with the GetCompressedSize value, the stored size and the uncompressed size.
outputSink.Prepare( "descriptor" ) ;
WriteInt32( 0 ) ;
WriteInt32( 0 ) ;
WriteInt32( 0 ) ;
byte[] name = EncodeName( entry.GetEntryName(  ) ) ;
if ( entry.IsAesEncrypted(  ) ) {
entry.AppendAesExtraData(  ) ;
 }
int extraLength = entry.GetExtraData(  ).Length ;
// Zip64 entries reserve 20 more extra bytes, which are written as zeros and marked as
// "zip64header" so the real sizes can be patched in later.
int zip64Length = entry.IsZip64Enabled(  ) ? 20 : 0 ;
WriteInt16( name.Length ) ;
WriteInt16( checked( extraLength + zip64Length ) ) ;
outputSink.WriteSegment( name, 0, name.Length ) ;
if ( entry.IsZip64Enabled(  ) ) {
outputSink.Prepare( "zip64header" ) ;
WriteInt32( 0 ) ;
WriteInt64( 0 ) ;
WriteInt64( 0 ) ;
 }
outputSink.WriteSegment( entry.GetExtraData(  ), 0, extraLength ) ;
EntryBytesWritten = 0 ;
currentEntry = entry ;
entryCrc.Reset(  ) ;
// Methods 8, 98 and 12 go through the codec, whose encoder is reset for each entry; other methods
// bypass it.
switch ( method ) {
case 8 :
case 98 :
case 12 :
codec.ResetEncoder(  ) ;
break ;
}
if ( entry.IsEncrypted(  ) ) {
if ( entry.IsAesEncrypted(  ) ) {
// A single AesExtraData is created for the first AES entry and reused for the later ones.
if ( aesData == null ) {
aesData = new AesExtraData(  ) ;
aesData.SetGenerateKeys(  ! entry.IsDirectory(  ) ) ;
 }
if ( entry.GetPasswordVerifier(  ) != null && entry.GetPasswordVerifier(  ).Length != 0 ) {
aesData.PresetVerifier = entry.GetPasswordVerifier(  ) ;
aesData.SetGenerateKeys( true ) ;
 }
// From here the entry's output goes through the AES stream until CloseCurrentEntry unwraps it.
// cipher is cleared so traditional encryption is not applied as well.
outputSink = new AesEncryptionStream( outputSink, entry.GetEncryptionStrength(  ), entry.GetKeyMaterial(  ), aesData ) ;
cipher = null ;
 }
else {
// The entry's GetCompressedSize value is used as the CRC for the check bytes. The 12-byte header
// goes out before any data and is added to the entry size in CloseCurrentEntry.
InitTraditionalEncryption( entry.GetKeyMaterial(  ), entry.GetCompressedSize(  ), entry.GetDosTime(  ), entry.IsStreamed(  ) ) ;
outputSink.WriteSegment( EncryptionHeader, 0, EncryptionHeader.Length ) ;
 }
 }
else
cipher = null ;
 }
/// <summary>
/// Size is the codec's total output for compressed methods or the raw byte count otherwise.
/// Traditional encryption adds its 12-byte header, and AES adds the salt, verifier and code bytes.
/// ArchiveOffset then grows by that size plus the local header: 30 bytes, the encoded name, the
/// extra data and 20 bytes for Zip64. Example: a 100-byte stored, unencrypted entry with a 5-byte
/// name moves it by 100+30+5 = 135, before any data descriptor.
/// </summary>
public void CloseCurrentEntry(  ) {
if ( currentEntry == null ) {
throw new MailException( 199 , "current entry is null" ) ;
 }
if ( currentEntry.GetCompressionMethod(  ) == 8 || currentEntry.GetCompressionMethod(  ) == 98 || currentEntry.GetCompressionMethod(  ) == 12 ) {
base.FinishBlocks(  ) ;
 }
long size = ( currentEntry.GetCompressionMethod(  ) == 8 || currentEntry.GetCompressionMethod(  ) == 98 || currentEntry.GetCompressionMethod(  ) == 12 ) ? codec.GetTotalBytes(  ) : EntryBytesWritten ;
if ( currentEntry.GetKeyMaterial(  ).Length != 0 && currentEntry.IsEncrypted(  ) ) {
if ( ! currentEntry.IsAesEncrypted(  ) ) {
// Streamed traditional entries store their CRC now. Non-streamed ones keep the value already on
// the entry, which is the one the encryption header's check bytes came from.
if ( currentEntry.IsStreamed(  ) ) {
currentEntry.SetCompressedSize( entryCrc.GetValue(  ) ) ;
 }
size = checked( size + EncryptionHeader.Length ) ;
 }
else {
AesEncryptionStream aesStream = ( AesEncryptionStream )outputSink ;
// Unwrapping writes the AES final block and authentication code, and later writes go to the
// underlying sink again.
outputSink = aesStream.FinishAndGetOutput(  ) ;
size = checked( size + aesStream.GetBytesWritten(  ) ) ;
currentEntry.SetCompressedSize( 0 ) ;
 }
 }
else {
currentEntry.SetCompressedSize( entryCrc.GetValue(  ) ) ;
 }
currentEntry.SetUncompressedSize( EntryBytesWritten ) ;
currentEntry.SetOffset( size ) ;
ArchiveOffset = checked( ArchiveOffset + size ) ;
ArchiveOffset = checked( ( ( ( ArchiveOffset + ZipConstants.LocalHeaderSize ) + EncodeName( currentEntry.GetEntryName(  ) ).Length ) + currentEntry.GetExtraData(  ).Length ) + ( currentEntry.IsZip64Enabled(  ) ? ZipConstants.Zip64ExtraSize : 0 ) ) ;
// This must run before currentEntry is cleared, because WriteDataDescriptor reads it.
WriteDataDescriptor(  ) ;
entries.Add( currentEntry ) ;
currentEntry = null ;
 }
/// <summary>
/// IsBusy seeks back to the "descriptor" mark when the sink can, and reports whether it did.
/// Streamed entries, or a sink that cannot seek, get a descriptor appended after the data (16
/// bytes, or 24 with zip64), and ArchiveOffset grows to match. Otherwise the zeroed header fields
/// are overwritten in place and Sync returns to the end of the data.
/// </summary>
public void WriteDataDescriptor(  ) {
bool patchable = outputSink.IsBusy( "descriptor" ) ;
long storedSize = currentEntry.GetOffset(  ) ;
EntryBytesWritten = currentEntry.GetUncompressedSize(  ) ;
if ( currentEntry.IsStreamed(  ) || ! patchable ) {
// If the sink did seek back, Sync first returns to the end of the data so the descriptor is
// appended there.
if ( patchable ) {
outputSink.Sync(  ) ;
 }
WriteInt32( 134695760 ) ;
WriteInt32( ( int )currentEntry.GetCompressedSize(  ) ) ;
if ( zip64 ) {
WriteInt64( storedSize ) ;
WriteInt64( EntryBytesWritten ) ;
 }
else {
WriteInt32( ( int )storedSize ) ;
WriteInt32( ( int )EntryBytesWritten ) ;
 }
ArchiveOffset = checked( ArchiveOffset + 16 ) ;
if ( zip64 ) {
ArchiveOffset = checked( ArchiveOffset + 8 ) ;
 }
outputSink.Rewind(  ) ;
// Records the descriptor's length, 24 bytes with zip64 and 16 without, in the entry's internal
// attributes.
currentEntry.SetInternalAttributes( zip64 ? 24 : 16 ) ;
return ;
 }
if ( patchable ) {
WriteInt32( ( int )currentEntry.GetCompressedSize(  ) ) ;
if ( ! currentEntry.IsZip64Enabled(  ) ) {
WriteInt32( ( int )storedSize ) ;
WriteInt32( ( int )( EntryBytesWritten ) ) ;
 }
else {
WriteInt32( - 1 ) ;
WriteInt32( - 1 ) ;
// Returning to the end first makes the next IsBusy save that end position again, so the final Sync
// lands after the data rather than at the first patch point.
outputSink.Sync(  ) ;
outputSink.IsBusy( "zip64header" ) ;
WriteInt16( 1 ) ;
WriteInt16( 16 ) ;
WriteInt64( EntryBytesWritten ) ;
WriteInt64( storedSize ) ;
 }
outputSink.Sync(  ) ;
 }
 }
/// <summary>
/// The running CRC covers the plaintext only for unencrypted or streamed entries. Stored entries
/// pending encryption are encrypted in place in the caller's buffer, so the caller's bytes change.
/// Method 12 goes through CompressChunked and other methods through DeflateEngine.
/// EntryBytesWritten advances by count on every path.
/// </summary>
public override void WriteInput( byte[] buffer, int offset, int count ) {
if ( currentEntry == null ) {
throw new MailException( 199 , "current entry is null" ) ;
 }
if ( currentEntry.GetKeyMaterial(  ).Length == 0 || currentEntry.IsStreamed(  ) ) {
entryCrc.Update( buffer, offset, count ) ;
 }
if ( currentEntry.GetCompressionMethod(  ) == 0 ) {
if ( currentEntry.IsPendingEncryption(  ) ) {
for ( int i = offset ;
i < offset + count ;
i = checked( i + 1 ) ) {
byte encrypted = ( byte )( buffer[i] ^ cipher.NextKeyByte(  ) ) ;
cipher.UpdateKeys( buffer[i] ) ;
buffer[i] = encrypted ;
 }
 }
outputSink.WriteSegment( buffer, offset, count ) ;
 }
else if ( currentEntry.GetCompressionMethod(  ) == 12 ) {
CompressChunked( buffer, offset, count ) ;
 }
else
base.WriteInput( buffer, offset, count ) ;
EntryBytesWritten = checked( EntryBytesWritten + count ) ;
 }
/// <summary>
/// Feeds the codec at most 1000 bytes per call; for example, 2500 bytes go in as 1000, 1000 and
/// 500.
/// </summary>
private void CompressChunked( byte[] buffer, int offset, int count ) {
while ( count > 0 ) {
int chunk = count < 1000 ? count : 1000 ;
codec.SetInputRange( buffer, offset, chunk ) ;
codec.Encode( null, 0, 0 ) ;
offset = checked( offset + chunk ) ;
count = checked( count - chunk ) ;
 }
 }
public void OnData( byte[] buffer, int offset, int count ) {
try {
ApplyCipherAndWrite( buffer, count ) ;
 }
catch ( Exception ) {
throw ;
 }
 }
/// <summary>
/// An empty CharsetName means UTF-8; a charset that cannot be used surfaces as an IOException
/// naming it.
/// </summary>
private byte[] EncodeName( String text ) {
try {
if ( CharsetName.Equals( "" ) ) {
return CodecUtilities.EncodeUtf8Bytes( text ) ;
 }
return CodecUtilities.EncodeWithCharset( text, CharsetName ) ;
 }
catch ( MailException ) {
throw new IOException( "Invalid encoding " + CharsetName + "." ) ;
}
 }
/// <summary>
/// Both the entry and the archive must be in Zip64 mode before a 32-bit field may be replaced by
/// -1.
/// </summary>
private void EnsureZip64( ZipEntryData entry ) {
if ( ! entry.IsZip64Enabled(  ) ) {
throw new IOException( "Expected to be writing Zip64 format archive." ) ;
}
if ( ! zip64 ) {
throw new IOException( "Expected to be writing Zip64 format archive." ) ;
}
 }
/// <summary>
/// Writes the Zip64 end record followed by its locator. ArchiveOffset must still be the directory's
/// start, so the locator's target ArchiveOffset + directorySize is where this record begins, just
/// after the central headers.
/// </summary>
public void WriteZip64EndRecord( int count, int directorySize ) {
WriteInt32( ( int )ZipConstants.Zip64EndRecordSignature ) ;
WriteInt64( 44 ) ;
WriteInt16( 45 ) ;
WriteInt16( 45 ) ;
WriteInt64( 0 ) ;
WriteInt64( count ) ;
WriteInt64( count ) ;
WriteInt64( directorySize ) ;
WriteInt64( ArchiveOffset ) ;
WriteInt32( ( int )ZipConstants.Zip64LocatorSignature ) ;
WriteInt32( 0 ) ;
WriteInt64( checked( ArchiveOffset + directorySize ) ) ;
WriteInt32( 1 ) ;
 }
/// <summary>
/// Closes any open entry, then writes one central header per entry in order, optional Zip64 records
/// and the end record, and flushes with Rewind. Each size or offset above Zip32SizeLimit is written
/// as -1 and adds 8 bytes to a Zip64 extra field, plus 4 bytes for its header. Example: only a
/// 5,000,000,000-byte uncompressed size gives zip64Length 12 and a data length of 12 - 4 = 8.
/// </summary>
public override void FinishBlocks(  ) {
if ( entries == null ) {
return ;
 }
if ( currentEntry != null ) {
CloseCurrentEntry(  ) ;
 }
byte[] commentBytes = EncodeName( comment ) ;
int directorySize = 0 ;
int entryCount, endOffset ;
for ( int i = 0 ;
i < entries.GetCount( ) ;
i = checked( i + 1 ) ) {
ZipEntryData entry = ( ZipEntryData )entries.GetItem( i ) ;
int zip64Length = 0 ;
int method = entry.GetEffectiveCompressionMethod(  ) ;
WriteInt32( ( int )ZipConstants.CentralHeaderSignature ) ;
WriteInt16( entry.GetVersionNeeded(  ) ) ;
WriteInt16( entry.GetVersionNeeded(  ) ) ;
WriteInt16( GetGeneralPurposeFlags( entry ) ) ;
WriteInt16( ( short )method ) ;
WriteInt32( entry.GetDosTime(  ) ) ;
WriteInt32( ( int )entry.GetCompressedSize(  ) ) ;
long storedSize = entry.GetOffset(  ) ;
if ( storedSize > ZipConstants.Zip32SizeLimit ) {
EnsureZip64( entry ) ;
WriteInt32( - 1 ) ;
zip64Length = checked( zip64Length + ZipConstants.DeflateMethod ) ;
 }
else {
WriteInt32( ( int )storedSize ) ;
 }
long originalSize = entry.GetUncompressedSize(  ) ;
if ( originalSize > ZipConstants.Zip32SizeLimit ) {
EnsureZip64( entry ) ;
WriteInt32( - 1 ) ;
zip64Length = checked( zip64Length + ZipConstants.DeflateMethod ) ;
 }
else {
WriteInt32( ( int )originalSize ) ;
 }
long headerOffset = entry.GetRelativeOffset(  ) ;
if ( headerOffset > ZipConstants.Zip32SizeLimit ) {
EnsureZip64( entry ) ;
zip64Length = checked( zip64Length + ZipConstants.DeflateMethod ) ;
 }
if ( zip64Length > 0 ) {
zip64Length = checked( zip64Length + 4 ) ;
 }
byte[] name = EncodeName( entry.GetEntryName(  ) ) ;
WriteInt16( name.Length ) ;
byte[] extra = entry.GetExtraData(  ) ;
WriteInt16( checked( extra.Length + zip64Length ) ) ;
byte[] entryComment = EncodeName( entry.GetComment(  ) ) ;
WriteInt16( entryComment.Length ) ;
WriteInt16( 0 ) ;
WriteInt16( entry.IsTextFile(  ) ? 1 : 0 ) ;
// A name ending in "/" must carry attribute bit 16; otherwise the entry is rejected.
if ( entry.GetEntryName(  ).EndsWith( "/", System.StringComparison.Ordinal ) && ( entry.GetAttributes(  ) & 16 ) == 0 ) {
throw new IOException( "Mismatch in directory attribute." ) ;
}
WriteInt32( entry.GetAttributes(  ) ) ;
if ( headerOffset > ZipConstants.Zip32SizeLimit ) {
WriteInt32( - 1 ) ;
 }
else {
WriteInt32( ( int )headerOffset ) ;
 }
outputSink.WriteSegment( name, 0, name.Length ) ;
if ( zip64Length > 0 ) {
WriteInt16( ZipConstants.EncryptedFlag ) ;
WriteInt16( checked( zip64Length - ZipConstants.VersionNeeded ) ) ;
if ( originalSize > ZipConstants.Zip32SizeLimit ) {
WriteInt64( originalSize ) ;
 }
if ( storedSize > ZipConstants.Zip32SizeLimit ) {
WriteInt64( storedSize ) ;
 }
if ( headerOffset > ZipConstants.Zip32SizeLimit ) {
WriteInt64( headerOffset ) ;
 }
 }
outputSink.WriteSegment( extra, 0, extra.Length ) ;
outputSink.WriteSegment( entryComment, 0, entryComment.Length ) ;
// Adds exactly the bytes written for this header, so directorySize matches the span the end
// records describe.
directorySize = checked( directorySize + ZipConstants.CentralHeaderFixedSize + name.Length + zip64Length + extra.Length + entryComment.Length ) ;
 }
if ( zip64 ) {
WriteZip64EndRecord( entries.GetCount(  ), directorySize ) ;
 }
WriteInt32( ( int )ZipConstants.EndOfCentralSignature ) ;
WriteInt16( 0 ) ;
WriteInt16( 0 ) ;
// Counts of 65534 or more are written as -1, which appears as 0xFFFF in the 16-bit field.
entryCount = entries.GetCount(  ) >= ZipConstants.Zip32EntryLimit ? - 1 : entries.GetCount(  ) ;
WriteInt16( ( short )entryCount ) ;
WriteInt16( ( short )entryCount ) ;
WriteInt32( directorySize ) ;
endOffset = ArchiveOffset > ZipConstants.SafeOffsetLimit ? - 1 : ( int )ArchiveOffset ;
WriteInt32( endOffset ) ;
WriteInt16( commentBytes.Length ) ;
outputSink.WriteSegment( commentBytes, 0, commentBytes.Length ) ;
outputSink.Rewind(  ) ;
// With entries set to null, later FinishBlocks calls return at once and WriteLocalHeader throws.
entries = null ;
 }
/// <summary>
/// Truncate runs even if finishing throws, so the sink's final flush and optional close still
/// happen.
/// </summary>
public override void CloseSink(  ) {
try {
FinishBlocks(  ) ;
 }
finally {
outputSink.Truncate(  ) ;
 }
 }
 }
 }
