/*
 * Content text formats, running from ttText at 0 through ttXHTML at 2.
 */
namespace nsoftware.IPWorks {
public enum EntryContentTextTypes {
  ttText
, ttHTML
, ttXHTML
}
}
