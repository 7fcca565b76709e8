/*
 * Four depth choices; dpUnspecified is 0 and so is the default.
 */
namespace nsoftware.IPWorks {
public enum CaldavDepths {
  dpUnspecified
, dpResourceOnly
, dpImmediateChildren
, dpInfinity
}
}
