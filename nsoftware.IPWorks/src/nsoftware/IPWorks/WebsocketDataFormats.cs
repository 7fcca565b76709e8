/*
 * dfAutomatic to dfBinary are 0 to 2, then dfPing is 9 and dfPong is 10.
 */
namespace nsoftware.IPWorks {
public enum WebsocketDataFormats {
  dfAutomatic
, dfText
, dfBinary
, dfPing = 9
, dfPong
}
}
