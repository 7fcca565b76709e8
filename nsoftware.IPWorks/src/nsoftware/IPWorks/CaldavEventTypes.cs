/*
 * Four component kinds valued 0 to 3, with no all-kinds member as VEventTypes has.
 */
namespace nsoftware.IPWorks {
public enum CaldavEventTypes {
  vEvent
, vTodo
, vJournal
, vFreeBusy
}
}
