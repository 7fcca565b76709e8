/*
 * Three transfer modes; tmDefault is 0, followed by tmASCII and tmBinary.
 */
namespace nsoftware.IPWorks {
public enum FtpTransferModes {
  tmDefault
, tmASCII
, tmBinary
}
}
