/*
 * Six part encodings; pe7Bit is 0 and peUUEncode is 5.
 */
namespace nsoftware.IPWorks {
public enum MIMEPartEncodings {
  pe7Bit
, peQuotedPrintable
, peBase64
, pe8Bit
, peBinary
, peUUEncode
}
}
