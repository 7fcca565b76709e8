/*
 * Collects the fixed numbers used to write ZIP archives: record signatures, header sizes and field
 * offsets, flag bits, and the limits beyond which ZipOutputCore writes -1 placeholders and Zip64
 * fields.
 */
namespace  Asn1Codec {
internal class ZipConstants {
public const int LocalHeaderSize =  30 ;
public const int LocalHeaderSignature =  67324752 ;
public const int VersionNeeded =  4 ;
public const int DeflateFastestFlags =  6 ;
public const int CrcOffset =  14 ;
public const int NameLengthOffset =  26 ;
public const int LocalHeaderFixedSize =  30 ;
/// <summary>
/// ZipOutputCore also writes this value as the header ID of the Zip64 extra field.
/// </summary>
public const int EncryptedFlag =  1 ;
public const int AesExtraFieldId =  39169 ;
public const int ExtraFieldMaxLength =  23 ;
public const int DataDescriptorSignature =  134695760 ;
public const int AesKeySizeBytes =  16 ;
public const int Zip64EndRecordSignature =  101075792 ;
public const int Zip64LocatorSignature =  117853008 ;
public const int Zip64ExtraMinVersion =  20 ;
public const int CentralHeaderSignature =  33639248 ;
public const int CentralHeaderFixedSize =  46 ;
public const int DeflateSuperFastFlags =  6 ;
/// <summary>
/// ZipOutputCore also adds this value as the 8-byte width of each 64-bit value in a Zip64 extra
/// field.
/// </summary>
public const int DeflateMethod =  8 ;
public const int AuthCodeLength =  10 ;
public const int ExtraLengthOffset =  28 ;
public const int ZipHeaderBaseSize =  30 ;
public const int CentralCommentOffset =  32 ;
public const int LocalOffsetFieldOffset =  42 ;
public const int EndOfCentralSignature =  101010256 ;
public const int EndRecordFixedSize =  22 ;
public const int AesVerifierSize =  10 ;
public const int AesSaltMaxLength =  16 ;
public const int Zip64ExtraSize =  20 ;
public const int Utf8FlagBit =  2048 ;
public const int MaxCommentSearchLength =  65557 ;
/// <summary>
/// ZipOutputCore writes -1 as the end record's directory offset once ArchiveOffset exceeds this
/// value; this limit is lower than Zip32SizeLimit.
/// </summary>
public const long SafeOffsetLimit =  4200000000L ;
/// <summary>
/// Sizes and offsets above this value are written as -1 in the central header, and the real value
/// moves into the Zip64 extra field.
/// </summary>
public const long Zip32SizeLimit =  4294967294L ;
/// <summary>
/// An entry count at or above this value is written as -1 in the end record.
/// </summary>
public const int Zip32EntryLimit =  65534 ;
 }
 }
