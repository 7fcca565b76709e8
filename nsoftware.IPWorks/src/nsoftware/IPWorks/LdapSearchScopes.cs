/*
 * Three search scopes: base is 0, single level is 1 and subtree is 2.
 */
namespace nsoftware.IPWorks {
public enum LdapSearchScopes {
  ssBaseObject
, ssSingleLevel
, ssWholeSubtree
}
}
