/*
 * Holds one association read from a schema element, filled in one of two shapes chosen by the
 * version passed to the constructor. Version 2 reads the type, partner, nullability, containment,
 * an optional delete action and a numbered list of referential constraints. Other versions read
 * only the relationship name and its two roles. Setters let other code fill in role details
 * afterward, and childIndex acts as a cursor that CurrentPropertyName and
 * CurrentReferencedPropertyName read the constraint list through.
 */
using System;
namespace Asn1Codec {

internal class Association2 : SchemaItem {
	private String relationship = "";
	private int fromMultiplicity;
	private int deleteAction;
	private String fromRole = "";
	private String fromRoleType = "";
	private String toRoleType = "";
	private String toRoleLabel = "";
	private String toRole = "";
	private String fromRoleLabel = "";
	private String fromRoleName = "";
	private int toMultiplicity;
	private String toRoleName = "";
	private bool containsTarget;
	private bool nullable = true;
	private String partner = "";
	private Support.ObjectList constraints = new Support.ObjectList();
	private int childIndex;
	private String typeName = "";

	public Association2() {
	}

	public String FromRole() { return fromRole; }
	public String FromRoleType() { return fromRoleType; }
	public void SetFromRoleType(String o) {
		fromRoleType = o;
	}
	public String ToRoleType() { return toRoleType; }
	public void SetToRoleType(String o) {
		toRoleType = o;
	}
	public int FromMultiplicity() { return fromMultiplicity; }
	public void SetFromMultiplicity(int o) {
		fromMultiplicity = o;
	}
	public String ToRoleLabel() { return toRoleLabel; }
	public void SetToRoleLabel(String o) {
		toRoleLabel = o;
	}
	public int DeleteAction() { return deleteAction; }
	public void SetDeleteAction(int o) {
		deleteAction = o;
	}
	/// <summary>
	/// Relationship with the owner prefix removed by StripOwnerPrefix; Relationship() returns the
	/// raw value.
	/// </summary>
	public String RelationshipName() { return StripOwnerPrefix(relationship); }
	public String ToRole() { return toRole; }
	public String FromRoleLabel() { return fromRoleLabel; }
	public void SetFromRoleLabel(String o) {
		fromRoleLabel = o;
	}
	public String FromRoleName() { return fromRoleName; }
	public void SetFromRoleName(String o) {
		fromRoleName = o;
	}
	public int ToMultiplicity() { return toMultiplicity; }
	public void SetToMultiplicity(int o) {
		toMultiplicity = o;
	}
	public String ToRoleName() { return toRoleName; }
	public void SetToRoleName(String o) {
		toRoleName = o;
	}
	public bool ContainsTarget() { return containsTarget; }
	public bool IsNullable() { return nullable; }
	public String Partner() { return partner; }
	public int ConstraintCount() { return constraints.GetCount(); }
	public int ChildIndex() { return childIndex; }
	public void SetChildIndex(int o) {
		childIndex = o;
	}
	public String CurrentPropertyName() {
		// A cursor at or past the constraint count yields an empty string instead of failing.
		if (childIndex >= constraints.GetCount()) {
			return "";
		}
		ReferentialConstraint o = (ReferentialConstraint)(constraints.GetItem(childIndex));
		return o.PropertyName();
	}
	public String CurrentReferencedPropertyName() {
		if (childIndex >= constraints.GetCount()) {
			return "";
		}
		ReferentialConstraint o = (ReferentialConstraint)(constraints.GetItem(childIndex));
		return o.ReferencedPropertyName();
	}
	public String TypeName() { return typeName; }
	public Association2(String conName, LenientXmlReader t, int valiVersion) : base (conName, t, valiVersion) {
		if (valiVersion == 2) {
			typeName = t.GetAttribute("Type");
			partner = t.GetAttribute("Partner");
			// Nullable stays true unless the attribute is exactly "false" (case-sensitive), and
			// ContainsTarget is true only for exactly "true".
			nullable = !(t.GetAttribute("Nullable").Equals("false"));
			containsTarget = t.GetAttribute("ContainsTarget").Equals("true");
			// OnDelete is optional. When it is present, Action is matched case-insensitively, any
			// unknown value falls back to DeleteNone, and the reader then steps back to the
			// parent.
			if (t.TryEnter("OnDelete")) {
				String c = t.GetAttribute("Action");
				if (DataServiceClient.EqualsIgnoreCase(c, "Cascade")) {
					deleteAction = DeleteCascade;
				} else if (DataServiceClient.EqualsIgnoreCase(c, "SetNull")) {
					deleteAction = DeleteSetNull;
				} else if (DataServiceClient.EqualsIgnoreCase(c, "SetDefault")) {
					deleteAction = DeleteSetDefault;
				} else {
					deleteAction = DeleteNone;
				}
				t.MoveTo("..");
			}
			constraints.Clear();
			// Constraints are addressed by 1-based position: x++ yields [1], [2] and so on, and
			// the loop stops at the first index TryEnter cannot enter. MoveTo("..") returns to the
			// association element, so each lookup is relative to it.
			int x = 1;
			while (t.TryEnter("ReferentialConstraint[" + (x++) + "]")) {
				ReferentialConstraint o = new ReferentialConstraint(t.GetAttribute("Property"), t.GetAttribute("ReferencedProperty"));
				constraints.Add(o);
				t.MoveTo("..");
			}
		} else {
			// Pre-version-2 schemas name the relationship and roles here; the type, partner and
			// constraint fields keep their defaults.
			relationship = t.GetAttribute("Relationship");
			fromRole = t.GetAttribute("FromRole");
			toRole = t.GetAttribute("ToRole");
		}
	}

	public String Relationship() { return relationship; }
	public override Object Clone() {
		// Shallow copy: the clone shares the constraints list object with the original.
		return MemberwiseClone();
	}
}

} // Asn1Codec
