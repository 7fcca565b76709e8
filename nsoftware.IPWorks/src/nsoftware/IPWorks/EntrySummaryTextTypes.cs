/*
 * Summary text formats, with three members numbered 0 to 2.
 */
namespace nsoftware.IPWorks {
public enum EntrySummaryTextTypes {
  ttText
, ttHTML
, ttXHTML
}
}
