/*
 * rssVersionUndefined is 0, and rssVersion200 is 3, not 200.
 */
namespace nsoftware.IPWorks {
public enum RssRSSVersions {
  rssVersionUndefined
, rssVersion091
, rssVersion092
, rssVersion200
}
}
