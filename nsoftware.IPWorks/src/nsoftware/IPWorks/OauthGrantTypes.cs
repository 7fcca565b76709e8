/*
 * Four grant types, from authorization code at 0 up to client credentials at 3.
 */
namespace nsoftware.IPWorks {
public enum OauthGrantTypes {
  ogtAuthorizationCode
, ogtImplicit
, ogtPassword
, ogtClientCredentials
}
}
