/*
 * Keeps five calendar values that live either in local fields or on an attached CalDavClient.
 * Until Attach is called, setters and getters use only the fields. Attach pushes the stored values
 * onto the client. After that, every setter writes both the client and the field, and every getter
 * reads from the client alone.
 */
namespace Asn1Codec {
	internal class CalendarComponentBinding {
		private CalDavClient client;
		private string title;
		private string location;
		private string startTime;
		private string endTime;
		private int priority;

		public CalendarComponentBinding() {
			title = location = startTime = endTime = "";
			priority = 0;
		}

		/// <summary>
		/// Call this after any setters meant to seed the client, since it copies each field into
		/// its matching client property; passing null throws on the first client call.
		/// </summary>
		public void Attach(CalDavClient value) {
			client = value;
			client.SetLockOwner(startTime);
			client.SetLockScope(location);
			client.SetTimeout2(priority);
			client.SetLockToken(title);
			client.SetLockType(endTime);
		}

		public CalDavClient GetComponent() {
			return client;
		}

		public void SetTitle(string value) {
			if (client != null) {
				client.SetLockToken(value);
			}
			title = value;
		}

		public void SetLocation(string value) {
			if (client != null) {
				client.SetLockScope(value);
			}
			location = value;
		}

		public void SetStartTime(string value) {
			if (client != null) {
				client.SetLockOwner(value);
			}
			startTime = value;
		}

		public void SetEndTime(string value) {
			if (client != null) {
				client.SetLockType(value);
			}
			endTime = value;
		}

		public void SetPriority(int value) {
			if (client != null) {
				client.SetTimeout2(value);
			}
			priority = value;
		}

		public string GetTitle() {
			if (client != null) {
				return client.GetLockToken();
			}
			return title;
		}

		public string GetLocation() {
			if (client != null) {
				return client.GetLockScope();
			}
			return location;
		}

		public string GetStartTime() {
			if (client != null) {
				return client.GetLockOwner();
			}
			return startTime;
		}

		public string GetEndTime() {
			if (client != null) {
				return client.GetLockType();
			}
			return endTime;
		}

		public int GetPriority() {
			if (client != null) {
				return client.GetTimeoutSeconds();
			}
			return priority;
		}

		/// <summary>
		/// Shallow copy: the copy refers to the same CalDavClient as the original.
		/// </summary>
		public object Copy() {
			return MemberwiseClone();
		}
	}
}
