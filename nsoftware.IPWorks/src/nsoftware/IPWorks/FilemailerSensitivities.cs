/*
 * Four sensitivity markings numbered 0 to 3, with esUnspecified first.
 */
namespace nsoftware.IPWorks {
public enum FilemailerSensitivities {
  esUnspecified
, esPersonal
, esPrivate
, esCompanyConfidential
}
}
