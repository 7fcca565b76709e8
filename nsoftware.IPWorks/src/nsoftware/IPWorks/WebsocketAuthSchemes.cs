/*
 * Seven auth schemes, numbered 0 through 6.
 */
namespace nsoftware.IPWorks {
public enum WebsocketAuthSchemes {
  authBasic
, authDigest
, authProprietary
, authNone
, authNtlm
, authNegotiate
, authOAuth
}
}
