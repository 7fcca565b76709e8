/*
 * Holds one VTIMEZONE as plain strings, with separate field groups for its STANDARD and DAYLIGHT
 * sub-blocks. Parse fills the fields from an XML view of a calendar, and ToText writes them back
 * out as VTIMEZONE text through CalDavClient.WriteProperty. Reset gives every field a non-null
 * value, which HasData, ToText and AreEqual need because they call Length and Equals on each
 * field. Copy makes a shallow clone, while FromObject builds a new instance field by field; since
 * every field is an immutable string, both give independent copies.
 */
using System;

namespace Asn1Codec {

	internal class TimeZoneComponent {
		private string tzid;
		private string version;
		private string lastModified;
		private string url;
		private string standardStart;
		private string standardRule;
		private string standardOffsetFrom;
		private string standardOffsetTo;
		private string standardName;
		private string daylightStart;
		private string daylightRule;
		private string daylightOffsetFrom;
		private string daylightOffsetTo;
		private string daylightName;
		/// <summary>
		/// Parse captures this text at the VTIMEZONE node. It counts toward HasData and AreEqual,
		/// but ToText never writes it.
		/// </summary>
		private string rawText;

		public TimeZoneComponent() {
			// Calling Reset here means no field is null before the first Length or Equals call.
			Reset();
		}

		/// <summary>
		/// The new instances made by FromObject and AreEqual also start from this state, with
		/// version "2.0" and every other field empty.
		/// </summary>
		public void Reset() {
			tzid = "";
			version = "2.0";
			lastModified = "";
			url = "";
			standardStart = "";
			standardRule = "";
			standardOffsetFrom = "";
			standardOffsetTo = "";
			standardName = "";
			daylightStart = "";
			daylightRule = "";
			daylightOffsetFrom = "";
			daylightOffsetTo = "";
			daylightName = "";
			rawText = "";
		}

		/// <summary>
		/// The version field is not checked, because Reset always sets it to "2.0", and that
		/// default alone does not count as data.
		/// </summary>
		internal bool HasData() {
			// Any single non-empty field is enough. For example, with only daylightName set to
			// "PDT", this returns true, and ToText writes the header lines plus a DAYLIGHT
			// sub-block and no STANDARD one.
			return tzid.Length > 0 || lastModified.Length > 0 || url.Length > 0 || rawText.Length > 0 || standardStart.Length > 0 || standardRule.Length > 0 || standardOffsetFrom.Length > 0 || standardOffsetTo.Length > 0 || standardName.Length > 0 || daylightStart.Length > 0 || daylightRule.Length > 0 || daylightName.Length > 0 || daylightOffsetTo.Length > 0 || daylightOffsetFrom.Length > 0;
		}

		/// <summary>
		/// Returns an empty string when HasData is false, so a blank time zone writes no VTIMEZONE
		/// block. The url and version fields are never written here.
		/// </summary>
		public string ToText() {
			if (!HasData()) {
				return "";
			}
			TextBuilder2 builder = new TextBuilder2();
			// The order of these calls fixes the order of the output lines: the header properties,
			// then STANDARD, then DAYLIGHT, then the closing END.
			CalDavClient.WriteProperty(builder, "BEGIN", "VTIMEZONE");
			CalDavClient.WriteProperty(builder, "TZID", tzid);
			CalDavClient.WriteProperty(builder, "LAST-MODIFIED", lastModified);
			// A STANDARD sub-block is written only when at least one of its five fields is set;
			// the same rule applies to DAYLIGHT below.
			if (standardStart.Length > 0 || standardRule.Length > 0 || standardOffsetFrom.Length > 0 || standardOffsetTo.Length > 0 || standardName.Length > 0) {
				CalDavClient.WriteProperty(builder, "BEGIN", "STANDARD");
				CalDavClient.WriteProperty(builder, "DTSTART", standardStart);
				CalDavClient.WriteProperty(builder, "RRULE", standardRule);
				CalDavClient.WriteProperty(builder, "TZOFFSETFROM", standardOffsetFrom);
				CalDavClient.WriteProperty(builder, "TZOFFSETTO", standardOffsetTo);
				CalDavClient.WriteProperty(builder, "TZNAME", standardName);
				CalDavClient.WriteProperty(builder, "END", "STANDARD");
			}
			if (daylightStart.Length > 0 || daylightRule.Length > 0 || daylightOffsetFrom.Length > 0 || daylightOffsetTo.Length > 0 || daylightName.Length > 0) {
				CalDavClient.WriteProperty(builder, "BEGIN", "DAYLIGHT");
				CalDavClient.WriteProperty(builder, "DTSTART", daylightStart);
				CalDavClient.WriteProperty(builder, "RRULE", daylightRule);
				CalDavClient.WriteProperty(builder, "TZOFFSETFROM", daylightOffsetFrom);
				CalDavClient.WriteProperty(builder, "TZOFFSETTO", daylightOffsetTo);
				CalDavClient.WriteProperty(builder, "TZNAME", daylightName);
				CalDavClient.WriteProperty(builder, "END", "DAYLIGHT");
			}
			CalDavClient.WriteProperty(builder, "END", "VTIMEZONE");
			return builder.GetText();
		}

		/// <summary>
		/// When no VTIMEZONE node exists, this returns early and leaves every field as it was, not
		/// reset. When the node does exist, every field is overwritten, and missing entries become
		/// empty.
		/// </summary>
		public void Parse(LenientXmlReader reader) {
			XmlValueReader values = new XmlValueReader();
			if (!reader._aYB("/VCALENDAR/VTIMEZONE")) {
				return;
			}
			// The reader must be positioned on the VTIMEZONE node before the raw text is captured.
			reader.SetXPath("/VCALENDAR/VTIMEZONE");
			rawText = reader._6E();
			// Version is never read here, so it keeps whatever value it held before, such as "2.0"
			// after Reset or a value stored by SetVersion.
			tzid = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/TZID");
			lastModified = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/LAST-MODIFIED");
			url = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/URL");
			standardStart = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/STANDARD/DTSTART");
			standardRule = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/STANDARD/RRULE");
			standardOffsetFrom = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/STANDARD/TZOFFSETFROM");
			standardOffsetTo = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/STANDARD/TZOFFSETTO");
			standardName = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/STANDARD/TZNAME");
			daylightStart = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/DAYLIGHT/DTSTART");
			daylightRule = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/DAYLIGHT/RRULE");
			daylightOffsetFrom = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZOFFSETFROM");
			daylightOffsetTo = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZOFFSETTO");
			daylightName = values.GetValueOrEmpty(reader, "/VCALENDAR/VTIMEZONE/DAYLIGHT/TZNAME");
		}

		public void SetTzid(string value) {
			tzid = value;
		}

		/// <summary>
		/// The stored version is compared by AreEqual, but HasData and ToText ignore it, so
		/// changing it alone does not change the written text.
		/// </summary>
		public void SetVersion(string value) {
			version = value;
		}

		public void SetLastModified(string value) {
			lastModified = value;
		}

		public void SetUrl(string value) {
			url = value;
		}

		public void SetStandardStart(string value) {
			standardStart = value;
		}

		public void SetStandardRule(string value) {
			standardRule = value;
		}

		public void SetStandardOffsetFrom(string value) {
			standardOffsetFrom = value;
		}

		public void SetStandardOffsetTo(string value) {
			standardOffsetTo = value;
		}

		public void SetStandardName(string value) {
			standardName = value;
		}

		public void SetDaylightStart(string value) {
			daylightStart = value;
		}

		public void SetDaylightRule(string value) {
			daylightRule = value;
		}

		public void SetDaylightOffsetFrom(string value) {
			daylightOffsetFrom = value;
		}

		public void SetDaylightOffsetTo(string value) {
			daylightOffsetTo = value;
		}

		public void SetDaylightName(string value) {
			daylightName = value;
		}

		/// <summary>
		/// A non-empty raw text alone makes HasData true. ToText then writes a VTIMEZONE block
		/// containing only TZID and LAST-MODIFIED, because the raw text itself is not written.
		/// </summary>
		public void SetRawText(string value) {
			rawText = value;
		}

		public string GetTzid() {
			return tzid;
		}

		public string GetVersion() {
			return version;
		}

		public string GetLastModified() {
			return lastModified;
		}

		public string GetUrl() {
			return url;
		}

		public string GetStandardStart() {
			return standardStart;
		}

		public string GetStandardRule() {
			return standardRule;
		}

		public string GetStandardOffsetFrom() {
			return standardOffsetFrom;
		}

		public string GetStandardOffsetTo() {
			return standardOffsetTo;
		}

		public string GetStandardName() {
			return standardName;
		}

		public string GetDaylightStart() {
			return daylightStart;
		}

		public string GetDaylightRule() {
			return daylightRule;
		}

		public string GetDaylightOffsetFrom() {
			return daylightOffsetFrom;
		}

		public string GetDaylightOffsetTo() {
			return daylightOffsetTo;
		}

		public string GetDaylightName() {
			return daylightName;
		}

		public string GetRawText() {
			return rawText;
		}

		/// <summary>
		/// The fields are all strings, so the shallow clone shares nothing that can be changed in
		/// place.
		/// </summary>
		public object Copy() {
			return MemberwiseClone();
		}

		/// <summary>
		/// A null source returns null here. AreEqual instead treats null as a reset instance.
		/// </summary>
		public static TimeZoneComponent FromObject(object source) {
			if (source == null) {
				return null;
			}
			// A non-null object of another type gives a freshly reset instance, with version "2.0"
			// and every other field empty.
			TimeZoneComponent result = new TimeZoneComponent();
            if (source is TimeZoneComponent other) {
				// All 15 fields are copied one by one. A new field must be added here as well as
				// in Reset, HasData and AreEqual, or copies and comparisons will drop it.
				result.tzid = other.tzid;
				result.version = other.version;
				result.lastModified = other.lastModified;
				result.url = other.url;
				result.standardStart = other.standardStart;
				result.standardRule = other.standardRule;
				result.standardOffsetFrom = other.standardOffsetFrom;
				result.standardOffsetTo = other.standardOffsetTo;
				result.standardName = other.standardName;
				result.daylightStart = other.daylightStart;
				result.daylightRule = other.daylightRule;
				result.daylightOffsetFrom = other.daylightOffsetFrom;
				result.daylightOffsetTo = other.daylightOffsetTo;
				result.daylightName = other.daylightName;
				result.rawText = other.rawText;
			}
			return result;
		}

		/// <summary>
		/// Null compares as a reset instance, so a component holding only version "2.0" equals
		/// null. Every field, including rawText, must match.
		/// </summary>
		public static bool AreEqual(object left, object right) {
			// Each non-null argument is cast directly, so an object of another type throws
			// InvalidCastException. FromObject handles the same input by returning a reset
			// instance.
			TimeZoneComponent first = left == null ? new TimeZoneComponent() : (TimeZoneComponent)left;
			TimeZoneComponent second = right == null ? new TimeZoneComponent() : (TimeZoneComponent)right;
			// String.Equals compares ordinally and is case-sensitive, so a TZID of "utc" does not
			// equal "UTC". Two components that differ only in rawText are also unequal, even
			// though ToText produces the same text for both.
			return first.tzid.Equals(second.tzid) && first.version.Equals(second.version) && first.lastModified.Equals(second.lastModified) && first.url.Equals(second.url) && first.standardStart.Equals(second.standardStart) && first.standardRule.Equals(second.standardRule) && first.standardOffsetFrom.Equals(second.standardOffsetFrom) && first.standardOffsetTo.Equals(second.standardOffsetTo) && first.standardName.Equals(second.standardName) && first.daylightStart.Equals(second.daylightStart) && first.daylightRule.Equals(second.daylightRule) && first.daylightOffsetFrom.Equals(second.daylightOffsetFrom) && first.daylightOffsetTo.Equals(second.daylightOffsetTo) && first.daylightName.Equals(second.daylightName) && first.rawText.Equals(second.rawText);
		}
	}
}
