/*
 * Four alarm actions, numbered 0 to 3 in declaration order.
 */
namespace nsoftware.IPWorks {
public enum Actions {
  aNoAlarm
, aAudio
, aDisplay
, aEmail
}
}
