/*
 * Three redirect policies; frNever is 0, the enum's default value.
 */
namespace nsoftware.IPWorks {
public enum AtomFollowRedirects {
  frNever
, frAlways
, frSameScheme
}
}
