/*
 * Constant strings for the three properties relationship types (core, extended, custom) and the
 * three matching XML namespaces. PropertyEntry uses CustomPropertiesNamespace to spot custom
 * properties, and PackageManager compares relationship types against the same three
 * relationship-type values.
 */
using System;

namespace Asn1Codec {
	// Package Constants
	internal class PropertyNamespaces {
		public const String CorePropertiesRelType = "http://schemas.openxmlformats.org/package/2006/relationships/metadata/core-properties";
		public const String ExtendedPropertiesRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/extended-properties";
		public const String CustomPropertiesRelType = "http://schemas.openxmlformats.org/officeDocument/2006/relationships/custom-properties";
		public const String CorePropertiesNamespace = "http://schemas.openxmlformats.org/package/2006/metadata/core-properties";
		public const String ExtendedPropertiesNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/extended-properties";
		public const String CustomPropertiesNamespace = "http://schemas.openxmlformats.org/officeDocument/2006/custom-properties";
	}
}
