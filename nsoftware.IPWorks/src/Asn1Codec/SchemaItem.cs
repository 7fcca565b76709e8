/*
 * Base for schema entries: it stores the owner name, the element's Name attribute, the schema
 * version and, for versions before 2, documentation text. All of these are read from the reader's
 * current element. Subclass constructors run afterward and read further attributes from that same
 * element.
 */
using System;
namespace Asn1Codec {

internal abstract class SchemaItem : CloneableBase {
	/* Version Constants */
	public const int LatestVersionCode = 903;
	
	/* Schema Version Constants */
	public const int VersionOne = 0;
	public const int VersionOnePointOne = 1;
	public const int VersionTwo = 2;

	/* Delete Action Constants */
	public const int DeleteNone = 0;
	public const int DeleteCascade = 1;
	public const int DeleteSetNull = 2;
	public const int DeleteSetDefault = 3;

	private String ownerName = "";
	private String name = "";
	protected internal int schemaVersion = 1;
	private String longDescription = "";
	private String summary = "";

	public SchemaItem() {
	}
	public SchemaItem(String conName, LenientXmlReader t, int valiVersion) {
		ownerName = conName;
		name = t.GetAttribute("Name");
		// Documentation lookups move the reader, so its path is saved and restored. Without the
		// final MoveTo, subclass constructors would read attributes from the wrong element.
		if (valiVersion < 2) {
			String oldPath = t.GetPath();
			if (t.TryMoveTo(oldPath + "/Documentation/Summary"))
				summary = t.GetInnerText();

			if (t.TryMoveTo(oldPath + "/Documentation/LongDescription"))
				longDescription = t.GetInnerText();

			t.MoveTo(oldPath);
		}
		schemaVersion = valiVersion;
	}

	public String OwnerName() {
		return ownerName;
	}
	public String Name() {
		return name;
	}
	public void SetName(String o) {
		name = o;
	}
	
	public String LongDescription() {
		return longDescription;
	}
	public void SetLongDescription(String o) {
		longDescription = o;
	}
	
	public String Summary() {
		return summary;
	}
	public void SetSummary(String o) {
		summary = o;
	}

	protected internal String StripOwnerPrefix(String prefix)  {
        if (!DataServiceClient.IsBlank(prefix) && prefix.StartsWith(ownerName, System.StringComparison.Ordinal)) {
			// The cut index skips the owner name and the one character after it, so owner "NS" and
			// "NS.Rel" give "Rel". Blank names, or names without that prefix, are returned
			// unchanged.
			prefix = CodecUtilities.SubstringFrom(prefix, ownerName.Length + 1);
        }
        return prefix;
	}
}

} // Asn1Codec
