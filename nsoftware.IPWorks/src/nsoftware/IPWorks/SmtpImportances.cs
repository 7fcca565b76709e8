/*
 * Importances 0 to 3; miHigh, at 1, is numerically below miLow, at 3.
 */
namespace nsoftware.IPWorks {
public enum SmtpImportances {
  miUnspecified
, miHigh
, miNormal
, miLow
}
}
