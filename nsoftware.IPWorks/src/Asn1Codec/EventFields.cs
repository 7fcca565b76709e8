/*
 * Stores six text fields of a calendar event, each starting as an empty string. FromObject and
 * AreEqual take untyped objects and treat null specially. FromObject maps null to null but turns
 * any object that is not an EventFields into a blank instance. AreEqual compares null as if it
 * were a blank instance.
 */
using System;

namespace Asn1Codec {

	internal class EventFields {
		private string uid = "";
		private string summary = "";
		private string description = "";
		private string category = "";
		private string organizer = "";
		private string url = "";

		public EventFields() {
			Reset();
		}

		public void Reset() {
			uid = "";
			description = "";
			summary = "";
			category = "";
			organizer = "";
			url = "";
		}

		public void SetUid(string value) {
			uid = value;
		}

		public void SetSummary(string value) {
			summary = value;
		}

		public void SetDescription(string value) {
			description = value;
		}

		public void SetCategory(string value) {
			category = value;
		}

		public void SetOrganizer(string value) {
			organizer = value;
		}

		public void SetUrl(string value) {
			url = value;
		}

		public string GetUid() {
			return uid;
		}

		public string GetSummary() {
			return summary;
		}

		public string GetDescription() {
			return description;
		}

		public string GetCategory() {
			return category;
		}

		public string GetOrganizer() {
			return organizer;
		}

		public string GetUrl() {
			return url;
		}

		public object Copy() {
			return MemberwiseClone();
		}

		/// <summary>
		/// Builds a new instance rather than returning the source, so setters called on the result
		/// leave the source unchanged; only the string references are carried over.
		/// </summary>
		public static EventFields FromObject(object source) {
			if (source == null) {
				return null;
			}
			EventFields result = new EventFields();
            if (source is EventFields other) {
				result.uid = other.uid;
				result.summary = other.summary;
				result.description = other.description;
				result.category = other.category;
				result.organizer = other.organizer;
				result.url = other.url;
			}
			return result;
		}

		/// <summary>
		/// Example: AreEqual(null, new EventFields()) is true because both sides end up holding six
		/// empty strings. A non-null argument of another type makes the cast throw
		/// InvalidCastException. The string comparisons are ordinal and case-sensitive.
		/// </summary>
		public static bool AreEqual(object left, object right) {
			EventFields first = left == null ? new EventFields() : (EventFields)left;
			EventFields second = right == null ? new EventFields() : (EventFields)right;
			return first.uid.Equals(second.uid) && first.summary.Equals(second.summary) && first.description.Equals(second.description) && first.category.Equals(second.category) && first.organizer.Equals(second.organizer) && first.url.Equals(second.url);
		}
	}
}
