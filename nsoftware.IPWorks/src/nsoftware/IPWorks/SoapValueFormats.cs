/*
 * Three value formats: vfText is 0, vfXML is 1 and vfFullXML is 2.
 */
namespace nsoftware.IPWorks {
public enum SoapValueFormats {
  vfText
, vfXML
, vfFullXML
}
}
