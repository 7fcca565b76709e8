/*
 * Three multiplicity choices, valued 0, 1 and 2 as declared.
 */
namespace nsoftware.IPWorks {
public enum AssociationMultiplicities {
  nmZeroOne
, nmOne
, nmMany
}
}
