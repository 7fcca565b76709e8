/*
 * Four component kinds valued 0 to 3, followed by vtAll at 4.
 */
namespace nsoftware.IPWorks {
public enum VEventTypes {
  vtEvent
, vtTodo
, vtJournal
, vtFreeBusy
, vtAll
}
}
