/*
 * Four SSL start modes, with sslNone last at value 3.
 */
namespace nsoftware.IPWorks {
public enum SnppSSLStartModes {
  sslAutomatic
, sslImplicit
, sslExplicit
, sslNone
}
}
