/*
 * Priority values run epUnspecified 0, epNormal 1, epUrgent 2 and epNonUrgent 3.
 */
namespace nsoftware.IPWorks {
public enum FilemailerPriorities {
  epUnspecified
, epNormal
, epUrgent
, epNonUrgent
}
}
