/*
 * Matches FilemailerAuthMechanisms member for member, with values 0 to 7.
 */
namespace nsoftware.IPWorks {
public enum HtmlmailerAuthMechanisms {
  amUserPassword
, amCRAMMD5
, amNTLM
, amAPOP
, amSASLPlain
, amSASLDigestMD5
, amKerberos
, amXOAUTH2
}
}
