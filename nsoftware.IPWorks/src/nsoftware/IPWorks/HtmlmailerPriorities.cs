/*
 * Priorities valued 0 to 3; epUrgent is 2, which is not the largest.
 */
namespace nsoftware.IPWorks {
public enum HtmlmailerPriorities {
  epUnspecified
, epNormal
, epUrgent
, epNonUrgent
}
}
