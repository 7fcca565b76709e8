/*
 * Eight mechanisms in the same order and values as the mailer enums.
 */
namespace nsoftware.IPWorks {
public enum ImapAuthMechanisms {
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
