/*
 * Three modify operations: amoAdd is 0, amoDelete is 1 and amoReplace is 2.
 */
namespace nsoftware.IPWorks {
public enum LDAPAttributeModOps {
  amoAdd
, amoDelete
, amoReplace
}
}
