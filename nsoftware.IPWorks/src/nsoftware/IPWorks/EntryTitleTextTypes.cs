/*
 * Title text formats; the zero value, ttText, is the default.
 */
namespace nsoftware.IPWorks {
public enum EntryTitleTextTypes {
  ttText
, ttHTML
, ttXHTML
}
}
