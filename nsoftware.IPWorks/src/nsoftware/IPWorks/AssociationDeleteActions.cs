/*
 * Four delete behaviours; implicit values run 0 to 3, with daNone first.
 */
namespace nsoftware.IPWorks {
public enum AssociationDeleteActions {
  daNone
, daCascade
, daSetNull
, daSetDefault
}
}
