/*
 * Schema entity set entry: the base constructor reads the name and documentation, and this
 * constructor adds the element's EntityType attribute.
 */
using System;
namespace Asn1Codec {

internal class EntitySet : SchemaItem {
	private String entityType = "";

	public EntitySet() {
	}

	public EntitySet(String conName, LenientXmlReader t, int valiVersion) : base (conName, t, valiVersion) {
		entityType = t.GetAttribute("EntityType");
	}

	public String EntityType() {
		return entityType;
	}

	public override Object Clone() {
		return MemberwiseClone();
	}
}

} // Asn1Codec
