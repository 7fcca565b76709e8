/*
 * Six element kinds, running from etObject at 0 through etNull at 5.
 */
namespace nsoftware.IPWorks {
public enum JsonXElementTypes {
  etObject
, etArray
, etString
, etNumber
, etBool
, etNull
}
}
