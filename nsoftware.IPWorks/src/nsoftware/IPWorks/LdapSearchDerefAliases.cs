/*
 * Alias dereferencing choices, running from sdaNever at 0 through sdaAlways at 3.
 */
namespace nsoftware.IPWorks {
public enum LdapSearchDerefAliases {
  sdaNever
, sdaInSearching
, sdaFindingBaseObject
, sdaAlways
}
}
