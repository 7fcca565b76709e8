/*
 * Holds one document property parsed from a node of a properties part, with its name, namespace,
 * uri, type and value, plus format id and property id for custom properties. The constructor
 * decides between the custom-property shape and the plain shape from the node's own fields.
 * PackageManager matches entries by name and uri when a property value is requested.
 */
using System;

using Support;

namespace Asn1Codec {
	// Stores information about a document property
	internal class PropertyEntry {
		private String entryName; //name 
		private String entryNamespace;
		private String entryType; //type
		private String entryUri; //schema
		private String entryValue; //value
		private String formatId; // fmtid (custom property)
		private String propertyId; // pid (custom property)
		    		
		public PropertyEntry() {
		}
		
		/// <summary>
		/// Custom properties are recognised by an entryName of "property" and an entryUri equal to
		/// the custom-properties namespace. For them entryUri is cleared, the name comes from the
		/// "name" attribute, and the type and value come from the first child. Any other node keeps
		/// its own fields, takes its type from a "type" attribute, and "" if there is none.
		/// </summary>
		internal PropertyEntry(XPathNode node) {
			entryName = node.GetBaseUri();
			entryNamespace = node.GetNamespaceUri();
			entryUri = node.GetLocalName();
			entryType = "";
			propertyId = "";
			formatId = "";

		    if (entryName.Equals("property") && PropertyNamespaces.CustomPropertiesNamespace.Equals(entryUri)) {
		    	entryUri = "";
		        
		    	for (int i = 0; i < node.Attributes.GetCount(); i++) {
		    		PrefixedAttribute attribute = ((PrefixedAttribute) node.Attributes.GetItem(i));
		    		if (attribute.GetLocalName().Equals("fmtid")) {
						formatId = attribute.GetValue();
					}
					else if(attribute.GetLocalName().Equals("pid")) {
						propertyId = attribute.GetValue();
					}
					else if(attribute.GetLocalName().Equals("name")) {
						entryName = attribute.GetValue();
					}
		    	}

		        XPathNode valueNode = node.GetFirstChild();
		        entryType = valueNode.GetBaseUri();
		        this.entryValue = ReadValue(valueNode);
		    }
		    else {
		        for (int i = 0; i < node.Attributes.GetCount(); i++) {
		        	PrefixedAttribute attribute = ((PrefixedAttribute) node.Attributes.GetItem(i));
		            if (attribute.GetLocalName().Equals("type")) {
		                entryType = attribute.GetValue();
		            }
		        }
		        this.entryValue = ReadValue(node);
		    }
	    }

		public String GetEntryType() {
			return this.entryType;
		}

		public void SetEntryType(String value) {
			this.entryType = value;
		}

		public String GetEntryName() {
			return this.entryName;
		}

		public void SetEntryName(String value) {
			this.entryName = value;
		}

		public String GetEntryNamespace() {
			return this.entryNamespace;
		}

		public void SetEntryNamespace(String value) {
			this.entryNamespace = value;
		}

		public String GetEntryUri() {
			return this.entryUri;
		}

		public void SetEntryUri(String value) {
			this.entryUri = value;
		}

		public String GetEntryValue() {
			return this.entryValue;
		}

		public void SetEntryValue(String value) {
			this.entryValue = value;
		}

		public String GetFormatId() {
			return this.formatId;
		}

		public void SetFormatId(String value) {
			this.formatId = value;
		}

		public String GetPropertyId() {
			return this.propertyId;
		}

		public void SetPropertyId(String value) {
			this.propertyId = value;
		}

		public object Clone() {
			PropertyEntry copy = new PropertyEntry();
			copy.SetEntryType(entryType);
			copy.SetEntryName(entryName);
			copy.SetEntryNamespace(entryNamespace);
			copy.SetEntryUri(entryUri);
			copy.SetEntryValue(entryValue);
			copy.SetPropertyId(propertyId);
			copy.SetFormatId(formatId);
			return copy;
		}

	    /// <summary>
	    /// When the node has no text of its own, text is extracted from its first child. Any error
	    /// there is ignored and the empty or null text is returned.
	    /// </summary>
	    private static String ReadValue(XPathNode node) {
	        String text = node.GetText();
	        if (text == null || text.Length == 0) {
	            try {
	                text = TextExtractor.ExtractText(node.GetFirstChild());
	            }
	            catch (Exception) {
	            }
	        }
	        return text;
	    }
	}
}
