/*
 * Holds one extended calendar property: a name and value, descriptive text fields, an enabled flag
 * that defaults to true, and an event type limited to the five codes declared at the top.
 * ParseParameters turns the comma-separated parameter text into two parallel lists, Names and
 * Values, which stay null until it is first called.
 */
using System;

namespace Asn1Codec {

	internal class ExtendedProperty {
		/// <summary>
		/// Error code carried by the MailException that SetEventType throws for an out-of-range
		/// type.
		/// </summary>
		public const int InvalidEventTypeCode = 222;
		public const int Created = 0;
		public const int Updated = 1;
		public const int Deleted = 2;
		public const int Moved = 3;
		public const int Renamed = 4;
		public const int EventTypeCount = 5;
		private int eventType;
		private string name = "";
		private string value = "";
		private string summary = "";
		private string description = "";
		private string location = "";
		private string url = "";
		private string parameterText = "";
		private string category = "";
		private string organizer = "";
		private bool enabled = true;
		/// <summary>
		/// Names[i] and Values[i] describe the same parameter; each ParseParameters call replaces
		/// both lists rather than appending to them.
		/// </summary>
		public Support.ObjectList Names;
		public Support.ObjectList Values;

		public ExtendedProperty() {
			eventType = 0;
			enabled = true;
		}

		public void SetEnabled(bool value) {
			enabled = value;
		}

		public void SetName(string value) {
			name = value;
		}

		public void SetValue(string value) {
			this.value = value;
		}

		public void SetSummary(string value) {
			summary = value;
		}

		public void SetDescription(string value) {
			description = value;
		}

		public void SetLocation(string value) {
			location = value;
		}

		public void SetUrl(string value) {
			url = value;
		}

		public void SetParameterText(string value) {
			parameterText = value;
		}

		public void SetCategory(string value) {
			category = value;
		}

		public void SetOrganizer(string value) {
			organizer = value;
		}

		public void SetEventType(int value) {
			// Accepts only 0 through 4; the literal 5 matches EventTypeCount, so adding a type
			// means changing both.
			if (value < 0 || value >= 5) {
				throw new MailException(InvalidEventTypeCode, "Invalid EventType enumeration.");
			}
			eventType = value;
		}

		public bool IsEnabled() {
			return enabled;
		}

		public string GetName() {
			return name;
		}

		public string GetValue() {
			return value;
		}

		public string GetSummary() {
			return summary;
		}

		public string GetDescription() {
			return description;
		}

		public string GetLocation() {
			return location;
		}

		public string GetUrl() {
			return url;
		}

		public string GetParameterText() {
			return parameterText;
		}

		public string GetCategory() {
			return category;
		}

		public string GetOrganizer() {
			return organizer;
		}

		public int GetEventType() {
			return eventType;
		}

		public void ParseParameters() {
			Names = new Support.ObjectList();
			Values = new Support.ObjectList();
			Support.StringTokenizer tokenizer = new Support.StringTokenizer(parameterText, ",", false);
			while (tokenizer.HasMoreTokens()) {
				string token = tokenizer.NextToken();
				// Splitting at the first '=' keeps any later '=' in the value. For example, "a=1,
				// b ,c=x=y" yields names a, b, c and values 1, empty, x=y, each trimmed.
				int separator = token.IndexOf("=", StringComparison.Ordinal);
				if (separator == -1) {
					Names.Add(token.Trim());
					Values.Add("");
				} else {
					Names.Add(CodecUtilities.SubstringRange(token, 0, separator).Trim());
					Values.Add(CodecUtilities.SubstringFrom(token, separator + 1).Trim());
				}
			}
		}

		/// <summary>
		/// Shallow copy: the copy shares the Names and Values lists with the original.
		/// </summary>
		public object Copy() {
			return MemberwiseClone();
		}
	}
}
