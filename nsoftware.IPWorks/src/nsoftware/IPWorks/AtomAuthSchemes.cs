/*
 * Seven auth schemes numbered 0 to 6, where authNone is value 3.
 */
namespace nsoftware.IPWorks {
public enum AtomAuthSchemes {
  authBasic
, authDigest
, authProprietary
, authNone
, authNtlm
, authNegotiate
, authOAuth
}
}
