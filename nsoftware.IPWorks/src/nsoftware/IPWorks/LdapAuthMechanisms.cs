/*
 * Values run 0 to 2, then lamKerberos is 6; no member takes 3, 4 or 5.
 */
namespace nsoftware.IPWorks {
public enum LdapAuthMechanisms {
  lamSimple
, lamDigestMD5
, lamNegotiate
, lamKerberos = 6
}
}
