/*
 * Seven auth schemes valued 0 to 6 in declared order.
 */
namespace nsoftware.IPWorks {
public enum RestAuthSchemes {
  authBasic
, authDigest
, authProprietary
, authNone
, authNtlm
, authNegotiate
, authOAuth
}
}
