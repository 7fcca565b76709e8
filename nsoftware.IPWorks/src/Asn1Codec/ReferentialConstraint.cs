/*
 * Pairs a property name with the name of the property it references; one instance is built per
 * ReferentialConstraint element, and Clone copies it shallowly.
 */
using System;
namespace Asn1Codec {

internal class ReferentialConstraint : CloneableBase {
	private String propertyName = "";
	private String referencedPropertyName = "";

	public ReferentialConstraint(String prop, String refProp) {
		propertyName = prop;
		referencedPropertyName = refProp;
	}

	public String PropertyName() {
		return propertyName;
	}
	public String ReferencedPropertyName() {
		return referencedPropertyName;
	}

	public override Object Clone() {
		return MemberwiseClone();
	}
}

} // Asn1Codec
