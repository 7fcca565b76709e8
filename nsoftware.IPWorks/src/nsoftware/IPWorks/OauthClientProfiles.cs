/*
 * Seven client profiles numbered 0 to 6, where cfJWT is 5.
 */
namespace nsoftware.IPWorks {
public enum OauthClientProfiles {
  cfApplication
, cfWebServer
, cfDevice
, cfMobile
, cfBrowser
, cfJWT
, cfMicrosoft365AdminConsent
}
}
