/*
 * Eight auth mechanisms matching the other mailer enums, valued 0 to 7.
 */
namespace nsoftware.IPWorks {
public enum SmtpAuthMechanisms {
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
