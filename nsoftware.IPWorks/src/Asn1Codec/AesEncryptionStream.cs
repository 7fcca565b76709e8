/*
 * Encrypts bytes written to it with an AES counter-mode transform in 16-byte blocks, feeds the
 * ciphertext to an HMAC-SHA1 and writes the ciphertext to a wrapped IConnectionBuffer. The
 * constructor derives the keys through AesExtraData and at once writes the salt and password
 * verifier to the output. WriteSegment then holds any tail shorter than a block in BlockBuffer.
 * Finish flushes that tail and appends the first 10 bytes of the HMAC. After Finish, further
 * writes throw, and FinishAndGetOutput hands back the wrapped buffer so the caller can write to it
 * directly again.
 */
using System;
using System.IO;
using Support;
using System.Security.Cryptography;
namespace  Asn1Codec {
internal class AesEncryptionStream : IConnectionBuffer {
public const int  BlockSize = 16 ;
internal IConnectionBuffer Output ;
internal byte[] EncryptionKey ;
internal byte[] AuthenticationKey ;
internal byte[] Salt ;
internal byte[] PasswordVerifier ;
internal AesCtrTransform CtrTransform ;
internal KeyedHashAlgorithm HmacAlgorithm ;
/// <summary>
/// Counts only the salt, the verifier and the 10-byte authentication code, not the encrypted data;
/// callers add the data length themselves.
/// </summary>
internal int BytesWritten ;
internal bool IsFinished ;
/// <summary>
/// Number of plaintext bytes held in BlockBuffer waiting for a full block; it stays within 0..15
/// between calls.
/// </summary>
internal int PendingCount ;
/// <summary>
/// Key derivation runs first so that Salt, both keys and the verifier are set before the transform
/// and the HMAC are built from them. Any failure is rethrown as an IOException.
/// </summary>
private void InitializeKeys( int strength, byte[] password, AesExtraData aesData ) {
KeyDerivationSettings settings = new KeyDerivationSettings( strength ) ;
aesData.DeriveKeys( password, settings ) ;
Salt = aesData.GetSalt(  ) ;
EncryptionKey = aesData.GetEncryptionKey(  ) ;
AuthenticationKey = aesData.GetAuthenticationKey(  ) ;
PasswordVerifier = aesData.GetPasswordVerifier(  ) ;
try {
CtrTransform = new AesCtrTransform( EncryptionKey ) ;
HmacAlgorithm = CryptoHelper.CreateKeyedHashAlgorithm( "hmacsha1" ) ;
CryptoHelper.SetKeyedHashKey( HmacAlgorithm, AuthenticationKey ) ;
HmacAlgorithm.Initialize(  ) ;
 }
catch ( Exception ex ) {
throw new IOException( MailException.GetMessageText( ex ) ) ;
}
 }
internal byte[] BlockBuffer = new byte[ BlockSize ] ;
public AesEncryptionStream( IConnectionBuffer output, int strength, byte[] password, AesExtraData aesData ) {
Output = output ;
try {
InitializeKeys( strength, password, aesData ) ;
}
catch ( Exception ex ) {
throw new IOException( MailException.GetMessageText( ex ) ) ;
}
// Salt and verifier are written before any ciphertext, so they sit ahead of the entry data in the
// output.
output.WriteSegment( Salt, 0, Salt.Length ) ;
output.WriteSegment( PasswordVerifier, 0, PasswordVerifier.Length ) ;
BytesWritten = checked( BytesWritten + Salt.Length + PasswordVerifier.Length ) ;
 }
public int GetBytesWritten(  ) {
return BytesWritten ;
 }
public void SetBlocking( bool enabled ) {
 }
/// <summary>
/// Example: with PendingCount 10 and count 40, 6 bytes complete the held block, which is encrypted,
/// hashed and written. Of the remaining 34 bytes, 32 are handled as two whole blocks, and the last
/// 2 stay in BlockBuffer with PendingCount 2.
/// </summary>
public void WriteSegment( byte[] buffer, int offset, int count ) {
if ( IsFinished ) {
throw new IOException( "Zip AES output was already finished." ) ;
 }
try {
checked {
if ( PendingCount > 0 ) {
int fill = 0 ;
fill = BlockSize - PendingCount ;
// Input too short to complete the block only tops it up, and the block stays pending.
if ( count < fill ) {
fill = count ;
 }
ArrayUtil.Copy( buffer, offset, BlockBuffer, PendingCount, fill ) ;
PendingCount = checked( PendingCount + fill ) ;
if ( PendingCount == BlockSize ) {
CtrTransform.Transform( BlockBuffer ) ;
byte[] scratch = new byte[ BlockBuffer.Length ] ;
HmacAlgorithm.TransformBlock( BlockBuffer, 0, BlockBuffer.Length, scratch, 0 ) ;
Output.WriteSegment( BlockBuffer, 0, BlockSize ) ;
PendingCount = 0 ;
 }
offset = checked( offset + fill ) ;
count = checked( count - fill ) ;
 }
if ( count > 0 ) {
// Rounds count down to a multiple of BlockSize, so only whole blocks are encrypted here.
int whole = count - count % BlockSize ;
if ( whole > 0 ) {
byte[] blocks = CodecUtilities.SliceBytes( buffer, offset, whole ) ;
CtrTransform.Transform( blocks ) ;
HmacAlgorithm.TransformBlock( blocks, 0, blocks.Length, blocks, 0 ) ;
Output.WriteSegment( blocks, 0, blocks.Length ) ;
 }
// The remainder, under one block, starts a new pending block at index 0. This relies on
// PendingCount being 0 here, which the branch above ensures whenever count is still positive.
ArrayUtil.Copy( buffer, checked( offset + whole ), BlockBuffer, 0, count % BlockSize ) ;
PendingCount = count % BlockSize ;
 }
}
 }
catch ( Exception ex ) {
throw new IOException( MailException.GetMessageText( ex ) ) ;
}
 }
/// <summary>
/// Writes only the low 8 bits of value as one plaintext byte; for example, 0x141 goes out as 0x41.
/// </summary>
public void SetMaxSize( int value ) {
byte[] single = new byte[ 1 ] ;
single[0] = ( byte )value ;
WriteSegment( single, 0, 1 ) ;
 }
public IConnectionBuffer FinishAndGetOutput(  ) {
if ( ! IsFinished ) {
Finish(  ) ;
 }
return Output ;
 }
/// <summary>
/// A partial last block goes through the counter transform whole, but only PendingCount bytes are
/// hashed and written, so the ciphertext is as long as the plaintext. The HMAC is then finalised
/// and cut to 10 bytes.
/// </summary>
private void Finish(  ) {
try {
if ( PendingCount > 0 ) {
CtrTransform.Transform( BlockBuffer ) ;
HmacAlgorithm.TransformBlock( BlockBuffer, 0, PendingCount, BlockBuffer, 0 ) ;
Output.WriteSegment( BlockBuffer, 0, PendingCount ) ;
 }
HmacAlgorithm.TransformFinalBlock( EmptyBytes.Value, 0, 0 ) ;
byte[] authCode = CryptoHelper.GetHashValue( HmacAlgorithm ) ;
Output.WriteSegment( authCode, 0, 10 ) ;
BytesWritten = checked( BytesWritten + 10 ) ;
IsFinished = true ;
 }
catch ( Exception ex ) {
throw new IOException( MailException.GetMessageText( ex ) ) ;
}
 }
/// <summary>
/// Finishes the stream the first time it is called and throws on any later call, whereas
/// FinishAndGetOutput can be called repeatedly.
/// </summary>
public void Rewind(  ) {
if ( !IsFinished ) {
Finish(  ) ;
 }
else {
throw new IOException( "Zip AES output was already finished." ) ;
}
 }
public void Truncate(  ) {
Output.Truncate(  ) ;
 }
public void Prepare( String name ) {
throw new IOException( "Not supported." ) ;
}
public bool IsBusy( String name ) {
throw new IOException( "Not supported." ) ;
 }
public void Sync(  ) {
throw new IOException( "Not supported." ) ;
}
public bool IsOpen(  ) {
return false ;
 }
}
 }
