/*
 * Importance levels 0 to 3, where miLow has the highest number.
 */
namespace nsoftware.IPWorks {
public enum HtmlmailerImportances {
  miUnspecified
, miHigh
, miNormal
, miLow
}
}
