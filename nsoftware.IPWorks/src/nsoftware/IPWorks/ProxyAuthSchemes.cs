/*
 * Six schemes valued 0 to 5; unlike the other auth enums, there is no authOAuth member.
 */
namespace nsoftware.IPWorks {
public enum ProxyAuthSchemes {
  authBasic
, authDigest
, authProprietary
, authNone
, authNtlm
, authNegotiate
}
}
