/*
 * odV2 is 0, not 2, and odAuto follows at 3.
 */
namespace nsoftware.IPWorks {
public enum OdataODataVersions {
  odV2
, odV3
, odV4
, odAuto
}
}
