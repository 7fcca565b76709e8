using System;
using System.Globalization;

namespace Asn1Codec
{
	/// <summary>
	/// One configuration request, "Name=Value" to set or "Name" to query. The name may carry an
	/// index or connection id in brackets, as in "MaxLineLength[3]=80". Names match without regard
	/// to case.
	/// </summary>
	internal class PropertyRequest
	{
		private readonly string name;
		private readonly string value;
		private readonly string key;
		private readonly bool isQuery;

		public PropertyRequest(string request)
		{
			if (request == null)
			{
				request = "";
			}
			int eq = request.IndexOf('=');
			isQuery = eq < 0;
			string left = isQuery ? request : request.Substring(0, eq);
			value = isQuery ? "" : request.Substring(eq + 1);
			left = left.Trim();
			int open = left.IndexOf('[');
			int close = left.LastIndexOf(']');
			if (open >= 0 && close > open)
			{
				key = left.Substring(open + 1, close - open - 1).Trim();
				name = left.Substring(0, open).Trim();
			}
			else
			{
				key = "";
				name = left;
			}
		}

		public bool IsQuery()
		{
			return isQuery;
		}

		public bool Matches(string other)
		{
			return string.Equals(name, other, StringComparison.OrdinalIgnoreCase);
		}

		public string GetName()
		{
			return name;
		}

		/// <summary>
		/// The text inside the brackets after the name, or "" when there is none.
		/// </summary>
		public string GetConnectionId()
		{
			return key;
		}

		/// <summary>
		/// The bracketed index as a number; 0 when none is given.
		/// </summary>
		public int GetIndex()
		{
			int index;
			return int.TryParse(key, NumberStyles.Integer, CultureInfo.InvariantCulture, out index) ? index : 0;
		}

		public string GetValue()
		{
			return value;
		}

		/// <summary>
		/// "true", "yes", "on" and any non-zero number are true.
		/// </summary>
		public bool GetBool()
		{
			string v = value.Trim();
			if (v.Equals("true", StringComparison.OrdinalIgnoreCase) || v.Equals("yes", StringComparison.OrdinalIgnoreCase) || v.Equals("on", StringComparison.OrdinalIgnoreCase))
			{
				return true;
			}
			long number;
			return long.TryParse(v, NumberStyles.Integer, CultureInfo.InvariantCulture, out number) && number != 0;
		}

		public int GetInt()
		{
			return (int) GetLongValue();
		}

		public long GetLongValue()
		{
			long number;
			if (!long.TryParse(value.Trim(), NumberStyles.Integer, CultureInfo.InvariantCulture, out number))
			{
				throw new MailException(MailException.InvalidInput, "Invalid value for " + name + ": " + value);
			}
			return number;
		}
	}
}
