/*
 * Eight auth mechanisms numbered 0 to 7, where amXOAUTH2 is 7.
 */
namespace nsoftware.IPWorks {
public enum FilemailerAuthMechanisms {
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
