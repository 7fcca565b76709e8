/*
 * Holds the fields of a calendar alarm and of a simple calendar property, and converts an alarm
 * between XML and the text of a VALARM component. ReadFrom fills an alarm from property elements
 * under a given XML path and maps the ACTION text onto the integer action codes. BuildComponent
 * checks the fields and writes them back through CalDavClient's property writers, in BEGIN to END
 * order. Both classes have copy helpers and a field-by-field equality test in which a null
 * argument counts as a freshly reset instance.
 */
using System;
using System.Security;
using Asn1Codec;
using Support;

namespace Asn1Codec
{
	internal class CalendarAlarm
	{
		/// <summary>
		/// These are the codes stored in the action field. ReadFrom maps the ACTION text AUDIO,
		/// DISPLAY and EMAIL onto codes 1 to 3, and any other text onto 0.
		/// </summary>
		const int ActionNone = 0;
		const int ActionAudio = 1;
		const int ActionDisplay = 2;
		const int ActionEmail = 3;
		const int ActionProcedure = 4;

		private string attachment;
		private string attachmentFormat;
		private string duration;
		private string description;
		private string attendee;
		private string summary;
		private string trigger;
		private int action;
		private int repeat;

		public CalendarAlarm(){
			ResetFields();
		}

		/// <summary>
		/// Chains to the parameterless constructor, so every other field starts reset before the
		/// trigger and action are applied. An action outside 0 to 3 throws from SetAction.
		/// </summary>
		public CalendarAlarm(string trigger, int action) : this() {
			this.SetTrigger(trigger);
			this.SetAction(action);
		}

		/// <summary>
		/// Strings are set to empty rather than null, so BuildComponent's Length checks and
		/// AreEqual's Equals calls work on a reset alarm. Action 0 is ActionNone.
		/// </summary>
		public void ResetFields() {
		
			this.attachment = "";
			this.attachmentFormat = "";
			this.duration = "";
			this.description = "";
			this.attendee = "";
			this.summary = "";
			this.trigger = "";
			this.action = 0;
			this.repeat = 0;
		}

		/// <summary>
		/// Accepts only 0 through 3. Any other value throws MailException 222 and leaves the
		/// current action unchanged.
		/// </summary>
		public void SetAction(int value) {
			if(value < 0 || value >= 4) {
				throw new MailException(222, "Invalid value for AlarmAction.");
			}

			this.action = value;
		}

		public void SetAttachment(string value) {
			this.attachment = value;
		}

		public void SetAttachmentFormat(string value) {
			this.attachmentFormat = value;
		}

		public void SetDuration(string value) {
			this.duration = value;
		}

		public void SetDescription(string value) {
            this.description = value;
		}

		public void SetAttendee(string value) {
			this.attendee = value;
		}

		public void SetSummary(string value) {
			this.summary = value;
		}

		public void SetTrigger(string value) {
			this.trigger = value;
		}

		public void SetRepeat(int value) {
			this.repeat = value;
		}

		public int GetAction() {
			return action;
		}

		public string GetAttachment() {
			return attachment;
		}

		public string GetAttachmentFormat() {
			return attachmentFormat;
		}

		public string GetDuration() {
			return duration;
		}

		public string GetDescription() {
			return description;
		}

		public string GetAttendee() {
			return attendee;
		}

		public string GetSummary() {
			return summary;
		}

		public string GetTrigger() {
			return trigger;
		}

		public int GetRepeat() {
			return repeat;
		}

		/// <summary>
		/// Each property is read from path plus a suffix: for a path p, the trigger comes from p +
		/// "/TRIGGER". The action text is compared case-sensitively, so "audio" falls through to
		/// ActionNone, and BuildComponent then returns an empty string.
		/// </summary>
		public void ReadFrom(LenientXmlReader xml, string path) {
			XmlValueReader reader = new XmlValueReader();
			string actionText = reader.GetPropertyValue(xml, path, "/ACTION");
			this.SetDuration(reader.GetPropertyValue(xml, path, "/DURATION"));
			this.SetDescription(reader.GetPropertyValue(xml, path, "/DESCRIPTION"));
			this.SetAttendee(reader.GetPropertyValue(xml, path, "/ATTENDEE"));
			this.SetSummary(reader.GetPropertyValue(xml, path, "/SUMMARY"));
			this.SetTrigger(reader.GetPropertyValue(xml, path, "/TRIGGER"));
			this.SetAttachment(reader.GetPropertyValue(xml, path, "/ATTACH"));

			// The REPEAT text goes through ParseInt before it is stored.
			this.SetRepeat(reader.ParseInt(reader.GetPropertyValue(xml, path, "/REPEAT")));

			if (actionText.Equals("AUDIO")) {
				this.SetAction(ActionAudio);
			}
			else if (actionText.Equals("DISPLAY")) {
				this.SetAction(ActionDisplay);
			}
			else if (actionText.Equals("EMAIL")) {
				this.SetAction(ActionEmail);
			}
			else {
				this.SetAction(ActionNone);
			}

			// The action text variable is reused here to hold the attachment element's path.
			actionText = path + "/ATTACH";
			try {
				// The attachment format is read as the FMTTYPE attribute at the attachment path;
				// a missing attribute raises MailException, which is ignored so the format keeps
				// its earlier value.
				xml.SetXPath(actionText);

				this.SetAttachmentFormat(xml.GetAttribute("FMTTYPE"));
			}
			catch (MailException) {
			}
		}

		/// <summary>
		/// Returns the alarm as VALARM text. When the action is ActionNone it returns an empty
		/// string, and none of the checks below run.
		/// </summary>
		public string BuildComponent() {
			TextBuilder2 builder = new TextBuilder2();

			if (this.GetAction() == ActionNone) {
				return "";

			}

			if (this.trigger.Length == 0) {
				throw new MailException(702, "A Trigger is required for each alarm.");
			}

			// Duration and repeat must be set together. A duration of "PT5M" with repeat 0 throws
			// 703 here, and repeat 2 with an empty duration throws 703 below.
			if (this.duration.Length > 0 && this.repeat == 0) {
				throw new MailException(703, "Alarm Duration and Repeat must both have a value, or both be 0.");
			}

			if (this.duration.Length == 0 && this.repeat > 0) {
				throw new MailException(703, "Alarm Duration and Repeat must both have a value, or both be 0.");
			}

			string parameters = "";

			// The trimmed format becomes the ATTACH parameter list, so " image/png " gives
			// "FMTTYPE=image/png". With no format, ATTACH is written with empty parameters.
			if (this.GetAttachmentFormat().Length > 0) {
				parameters = "FMTTYPE=" + this.GetAttachmentFormat().Trim();
			}

			// TRIGGER, DURATION and REPEAT are written for every action. The action-specific
			// properties follow, and END closes the component.
			CalDavClient.WriteProperty(builder, "BEGIN", "VALARM");
			CalDavClient.WriteProperty(builder, "TRIGGER", this.GetTrigger());
			CalDavClient.WriteProperty(builder, "DURATION", this.GetDuration());
			CalDavClient.WriteIntProperty(builder, "REPEAT", this.GetRepeat());

			// AUDIO adds only the attachment and DISPLAY only the description. EMAIL writes the
			// summary, description, attendee and attachment.
			switch (this.GetAction()) {
				case ActionAudio:
					CalDavClient.WriteProperty(builder, "ACTION", "AUDIO");
					CalDavClient.WriteIcalProperty(builder, "ATTACH", this.GetAttachment(), parameters);
					break;
				case ActionDisplay:
					CalDavClient.WriteProperty(builder, "ACTION", "DISPLAY");
					CalDavClient.WriteProperty(builder, "DESCRIPTION", this.GetDescription());
					break;
				case ActionEmail:
					CalDavClient.WriteProperty(builder, "ACTION", "EMAIL");
					CalDavClient.WriteProperty(builder, "SUMMARY", this.GetSummary());
					CalDavClient.WriteProperty(builder, "DESCRIPTION", this.GetDescription());
					CalDavClient.WriteProperty(builder, "ATTENDEE", this.GetAttendee());
					CalDavClient.WriteIcalProperty(builder, "ATTACH", this.GetAttachment(), parameters);
					break;
				default:
					throw new MailException(222, "Invalid action encountered when building an alarm.");
			}
			CalDavClient.WriteProperty(builder, "END", "VALARM");

			return builder.GetText();
		}

		/// <summary>
		/// Makes a shallow copy of all fields. The fields are strings and ints, so the copy holds
		/// no mutable object shared with the original.
		/// </summary>
		public object Clone() {
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Returns null for null and a copy of every field for a CalendarAlarm. Any other object
		/// type gives a new reset alarm.
		/// </summary>
		public static CalendarAlarm CloneFrom(object value) {
			if (value == null) {
				return null;
			}
			else
			{
				CalendarAlarm arm = new CalendarAlarm();

				if (value is CalendarAlarm)
				{
					CalendarAlarm o = (CalendarAlarm) value;

					arm.attachment = o.attachment;
					arm.attachmentFormat = o.attachmentFormat;
					arm.duration = o.duration;
					arm.description = o.description;
					arm.attendee = o.attendee;
					arm.summary = o.summary;
					arm.trigger = o.trigger;

					arm.action = o.action;
					arm.repeat = o.repeat;

				}

				return arm;
			}
		}

		/// <summary>
		/// A null argument compares as a reset alarm, so AreEqual(null, new CalendarAlarm()) is
		/// true. A non-null argument of another type throws InvalidCastException at the cast.
		/// </summary>
		public static bool AreEqual(Object first, Object second)
		{
			CalendarAlarm p1 = (first == null) ? new CalendarAlarm() : (CalendarAlarm) first;
			CalendarAlarm p2 = (second == null) ? new CalendarAlarm() : (CalendarAlarm) second;
			return p1.attachment.Equals(p2.attachment) && p1.attachmentFormat.Equals(p2.attachmentFormat) && p1.duration.Equals(p2.duration) && p1.description.Equals(p2.description) && p1.attendee.Equals(p2.attendee) && p1.summary.Equals(p2.summary) && p1.trigger.Equals(p2.trigger) && p1.action == p2.action && p1.repeat == p2.repeat;
				}
	}

	/// <summary>
	/// Holds the name, value and parameter string of one calendar property. All three default to
	/// empty strings.
	/// </summary>
	internal class CalendarProperty
	{
		private string name;
		private string value;
		private string parameters;
		public CalendarProperty() : this("", "", "") {
		}

		public CalendarProperty(string name, string value) : this(name, value, "") {
		}

		public CalendarProperty(string name, string value, string parameters) {
			this.name = name;
			this.value = value;
			this.parameters = parameters;
		}

		public string GetName() {
			return name;
		}

		public string GetValue() {
			return value;
		}

		public string GetParameters() {
			return parameters;
		}

		public void SetName(string value) {
			this.name = value;
		}

		public void SetValue(string value) {
			this.value = value;
		}

		public void SetParameters(string value) {
			this.parameters = value;
		}

		public object Clone() {
			return this.MemberwiseClone();
		}

		/// <summary>
		/// Follows the same rules as CalendarAlarm.CloneFrom: null gives null, and another object
		/// type gives an empty property.
		/// </summary>
		public static CalendarProperty CloneFrom(object source) {
			if (source == null) {
				return null;
			}
			else
			{
				CalendarProperty o = new CalendarProperty();

				if (source is CalendarProperty)
				{
					CalendarProperty p = (CalendarProperty) source;

					o.name = p.name;
					o.value = p.value;
					o.parameters = p.parameters;
				}

				return o;
			}
		}

		/// <summary>
		/// Null counts as an empty property. All three strings are compared ordinally and
		/// case-sensitively.
		/// </summary>
		public static bool AreEqual(object first, object second)
		{
			CalendarProperty p1 = (first == null) ? new CalendarProperty() : (CalendarProperty) first;
			CalendarProperty p2 = (second == null) ? new CalendarProperty() : (CalendarProperty) second;
			return p1.name.Equals(p2.name) && p1.value.Equals(p2.value) && p1.parameters.Equals(p2.parameters);
		}
	}

}
