/*
 * Redirect policies: frNever is 0, frAlways is 1 and frSameScheme is 2.
 */
namespace nsoftware.IPWorks {
public enum HttpFollowRedirects {
  frNever
, frAlways
, frSameScheme
}
}
