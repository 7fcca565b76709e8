/*
 * Four sensitivity levels valued 0 to 3 as declared.
 */
namespace nsoftware.IPWorks {
public enum SmtpSensitivities {
  esUnspecified
, esPersonal
, esPrivate
, esCompanyConfidential
}
}
