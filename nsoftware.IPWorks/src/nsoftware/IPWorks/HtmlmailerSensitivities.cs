/*
 * Sensitivities 0 to 3; esCompanyConfidential is last, at value 3.
 */
namespace nsoftware.IPWorks {
public enum HtmlmailerSensitivities {
  esUnspecified
, esPersonal
, esPrivate
, esCompanyConfidential
}
}
