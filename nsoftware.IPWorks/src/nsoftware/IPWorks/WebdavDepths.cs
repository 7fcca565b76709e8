/*
 * Same four depths and values as CaldavDepths, where dpInfinity is 3.
 */
namespace nsoftware.IPWorks {
public enum WebdavDepths {
  dpUnspecified
, dpResourceOnly
, dpImmediateChildren
, dpInfinity
}
}
