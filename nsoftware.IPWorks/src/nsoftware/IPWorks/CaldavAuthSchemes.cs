/*
 * Same seven schemes in the same order as AtomAuthSchemes, so the values match.
 */
namespace nsoftware.IPWorks {
public enum CaldavAuthSchemes {
  authBasic
, authDigest
, authProprietary
, authNone
, authNtlm
, authNegotiate
, authOAuth
}
}
