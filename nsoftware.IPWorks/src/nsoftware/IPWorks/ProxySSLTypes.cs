/*
 * Four proxy SSL choices, running from psAutomatic at 0 through psTunnel at 3.
 */
namespace nsoftware.IPWorks {
public enum ProxySSLTypes {
  psAutomatic
, psAlways
, psNever
, psTunnel
}
}
