/*
 * Holds one relationship read from a relationship part: its id, type, target and whether the
 * target is external. The target is stored as a path resolved against the folder that owns the
 * relationship part, while external targets keep their text as written. The content type is not
 * read from XML; PackageManager fills it in after looking up the target.
 */
using System;

using Support;

namespace Asn1Codec {
	// Stores information about a relationship
	internal class PackageRelationship {
		private String relationshipId; //rid
		private String relationshipType; //type
		private String targetUri; //target relative path
		private String contentType; // content type of the target
		private bool external;

		public PackageRelationship() {
		}
		
		/// <summary>
		/// Attributes are matched by local name in any order, and the base path is added only after
		/// the loop, when TargetMode is known. With base "/word/" an internal "styles.xml" becomes
		/// "/word/styles.xml".
		/// </summary>
		internal PackageRelationship(XPathNode node, String basePath) {
		    for (int i = 0; i < node.Attributes.GetCount(); i++) {
		    	PrefixedAttribute attribute = ((PrefixedAttribute) node.Attributes.GetItem(i));
		    	
		        if (attribute.localName.Equals("Id")) {
		            relationshipId = attribute.value;
		        }
		        else if (attribute.localName.Equals("Type")) {
		            relationshipType = attribute.value;
		        }
		        else if (attribute.localName.Equals("Target")) {
		            targetUri = attribute.value;
		        }
		        else if (attribute.localName.Equals("TargetMode")) {
		            // Only the exact, case-sensitive value "External" marks the target external;
		            // any other value leaves it internal.
		            external = attribute.value.Equals("External");
		        }
		    }
		    
		    // A missing or empty Target stays as it is and gets no base path.
		    if (!CodecUtilities.IsNullOrEmpty(targetUri)) {
		        targetUri = (external ? "" : basePath) + targetUri;
			}
		}
		
		public String GetContentType() {
			return this.contentType;
		}

		public void SetContentType(String value) {
			this.contentType = value;
		}

		public String GetRelationshipId() {
			return this.relationshipId;
		}

		public void SetRelationshipId(String value) {
			this.relationshipId = value;
		}

		public String GetTargetUri() {
			return this.targetUri;
		}

		public void SetTargetUri(String value) {
			this.targetUri = value;
		}

		public String GetRelationshipType() {
			return this.relationshipType;
		}

		public void SetRelationshipType(String value) {
			this.relationshipType = value;
		}

		/// <summary>
		/// The external flag is copied through the field because it has no setter.
		/// </summary>
		public object Clone() {
			PackageRelationship copy = new PackageRelationship();
			copy.SetContentType(contentType);
			copy.SetRelationshipId(relationshipId);
			copy.SetTargetUri(targetUri);
			copy.SetRelationshipType(relationshipType);
			copy.external = external;
			return copy;
		}

	    public bool IsExternal() {
	        return this.external;
		}
	}
}
