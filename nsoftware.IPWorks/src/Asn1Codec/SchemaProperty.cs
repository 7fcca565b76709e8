/*
 * Schema property built from every attribute of the current element: it records them all as text
 * and picks out Type and Nullable.
 */
using System;
namespace Asn1Codec {

internal class SchemaProperty : SchemaItem {
	private String attributeText = "";
	private bool nullable = true;
	private String typeName = "";

	public SchemaProperty() {
	}

	public String AttributeText() {
		return attributeText;
	}
	public bool IsNullable() {
		return nullable;
	}
	public String TypeName() {
		return typeName;
	}
	public bool IsNonEdmType() {
		// An empty typeName also counts as non-Edm.
		return !(typeName.StartsWith("Edm.", System.StringComparison.Ordinal));
	}

	public SchemaProperty(String conName, LenientXmlReader t, int valiVersion) : base (conName, t, valiVersion) {
		int n = t.AttributeCount();
		for (int i = 0; i < n; i++) {
			String an = t.AttributeName(i);
			String av = t.AttributeValue(i);
			// Pairs are joined by single spaces, so Name="Id" Type="Edm.Int32" gives exactly that
			// text.
			attributeText += an + "=\"" + av + "\"";
			if (i < n - 1) attributeText += " ";
			if (DataServiceClient.EqualsIgnoreCase(an, "Type")) {                            
				typeName = av;
			} else if (DataServiceClient.EqualsIgnoreCase(an, "Nullable")) {
				// Only a case-insensitive "true" keeps nullable true, and any other value makes it
				// false. A missing attribute leaves the default of true.
				nullable = DataServiceClient.EqualsIgnoreCase(av, "true");
			}
		}
	}

	public override Object Clone() {
		return MemberwiseClone();
	}
}

} // Asn1Codec
