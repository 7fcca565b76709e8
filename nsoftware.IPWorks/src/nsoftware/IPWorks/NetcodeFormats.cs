/*
 * Seventeen encoding and hash formats, running from fmtUUEncode at 0 through fmtPunycode at 16.
 */
namespace nsoftware.IPWorks {
public enum NetcodeFormats {
  fmtUUEncode
, fmtBase64
, fmtQP
, fmtURL
, fmtJIS
, fmtYEncode
, fmtMD5Hash
, fmtSHA1Hash
, fmtHex
, fmtHTML
, fmtHMAC
, fmtUTF8
, fmtUTF7
, fmtBase32
, fmtBase64URL
, fmtSHA256Hash
, fmtPunycode
}
}
