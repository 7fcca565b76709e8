/*
 * Rights text formats that share member names and values with EntryContentTextTypes.
 */
namespace nsoftware.IPWorks {
public enum EntryRightsTextTypes {
  ttText
, ttHTML
, ttXHTML
}
}
