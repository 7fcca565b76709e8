/*
 * Wraps a single DateTime value and converts between it and text in a fixed set of patterns,
 * always through en-US format info so month and day names are English whatever the current
 * culture. Parsing goes through ParseDateWithFormats, which first tries the patterns as they are.
 * It then retries after replacing a trailing time-zone abbreviation with a numeric offset, and
 * reports failure as MailException 202. Formatting goes through FormatDate, which also removes the
 * colon from numeric offsets. The Add methods change the stored value in place and return the same
 * instance for chaining.
 */
using System;
using System.Globalization;
using Asn1Codec;

namespace Asn1Codec
{
	internal class DateTimeHelper
	{
		public const string UsFormat = "MM/dd/yyyy HH:mm:ss";
		public const string RfcShortYearFormat = "ddd, d MMM yy HH:mm:ss zzz";
		public const string RfcFormat = "ddd, d MMM yyyy HH:mm:ss zzz";
		public const string ShortYearFormat = "d MMM yy HH:mm:ss zzz";
		public const string LongYearFormat = "d MMM yyyy HH:mm:ss zzz";
		public const string DashedFormat = "dd-MMM-yyyy HH:mm:ss";
		public const string CompactFormat = "yyyyMMddHHmmssffff";
		public const string IsoFormat = "yyyy-MM-ddTHH:mm:ss.fffZ";
		
		/// <summary>
		/// A single exact attempt with no time-zone abbreviation retry; it returns a boxed
		/// DateTime, or null on any failure instead of throwing.
		/// </summary>
		internal static object ParseOrNull(string text)
		{
			try
			{
				return DateTime.ParseExact(text, SupportedFormats, formatInfo, DateTimeStyles.AllowWhiteSpaces);
			}
			catch
			{
				return null;
			}
		}
		
		private static bool IsEmptyDate(DateTime date)
		{
			// The empty date has zero ticks, which is also default(DateTime), so an unset date
			// counts as empty.
			return date == emptyDate;
		}
		public static string FormatNowUs()
		{
			return FormatNow(UsFormat);
		}
		public static string FormatNow(string format)
		{
			// Formats the current local time through a throwaway instance.
			return new DateTimeHelper().FormatAs(format);
		}
		internal static DateTime ParseDate(string text)
		{
			return ParseDateLenient(text, true);
		}
		internal static DateTime ParseDateLenient(string text, bool lenient)
		{
			return ParseDateWithFormats(text, SupportedFormats, lenient);
		}
		internal static DateTime ParseDateWithFormats(string text, string[] formats, bool lenient)
		{
			// The outer catch turns every failure into MailException 202, including a second
			// failed parse and the rethrown first error.
			try
			{
				DateTime result;
				try
				{
					result = DateTime.ParseExact(text, formats, formatInfo, DateTimeStyles.AllowWhiteSpaces);
				}
				catch (Exception error)
				{
					// Pairs of abbreviation and offset: even index is the name, the next index its
					// offset. The first name that is a suffix of the text wins, so order decides
					// overlaps; "ADT", "AST", "AT", "EST" and "Z" end longer names such as "CAST"
					// or "MEST", so they come last and the longer names match first.
					string[] zones = new string[]
						{
							"ACDT",
							"+10:30",
							"ACST",
							"+09:30",
							"AEDT",
							"+11:00",
							"AEST",
							"+10:00",
							"AHDT",
							"-09:00",
							"AHST",
							"-10:00",
							"AWDT",
							"+09:00",
							"AWST",
							"+08:00",
							"BAT",
							"+03:00",
							"BDST",
							"+02:00",
							"BET",
							"-11:00",
							"BST",
							"-03:00",
							"BT",
							"+03:00",
							"BZT2",
							"-03:00",
							"CADT",
							"+10:30",
							"CAST",
							"+09:30",
							"CAT",
							"-10:00",
							"CCT",
							"+08:00",
							"CDT",
							"-05:00",
							"CED",
							"+02:00",
							"CET",
							"+01:00",
							"CEST",
							"+02:00",
							"CST",
							"-06:00",
							"EAST",
							"+10:00",
							"EDT",
							"-04:00",
							"EED",
							"+03:00",
							"EET",
							"+02:00",
							"EEST",
							"+03:00",
							"FST",
							"+02:00",
							"FWT",
							"+01:00",
							"GMT",
							"+00:00",
							"GST",
							"+10:00",
							"HDT",
							"-09:00",
							"HST",
							"-10:00",
							"IDLE",
							"+12:00",
							"IDLW",
							"-12:00",
							"IST",
							"+05:30",
							"IT",
							"+03:30",
							"JST",
							"+09:00",
							"JT",
							"+07:00",
							"MDT",
							"-06:00",
							"MED",
							"+02:00",
							"MET",
							"+01:00",
							"MEST",
							"+02:00",
							"MEWT",
							"+01:00",
							"MST",
							"-07:00",
							"MT",
							"+08:00",
							"NDT",
							"-02:30",
							"NFT",
							"-03:30",
							"NT",
							"-11:00",
							"NST",
							"+06:30",
							"NZ",
							"+11:00",
							"NZST",
							"+12:00",
							"NZDT",
							"+13:00",
							"NZT",
							"+12:00",
							"PDT",
							"-07:00",
							"PST",
							"-08:00",
							"ROK",
							"+09:00",
							"SAD",
							"+10:00",
							"SAST",
							"+09:00",
							"SAT",
							"+09:00",
							"SDT",
							"+10:00",
							"SST",
							"+02:00",
							"SWT",
							"+01:00",
							"USZ3",
							"+04:00",
							"USZ4",
							"+05:00",
							"USZ5",
							"+06:00",
							"USZ6",
							"+07:00",
							"UT",
							"-00:00",
							"UTC",
							"-00:00",
							"UZ10",
							"+11:00",
							"WAT",
							"-01:00",
							"WET",
							"-00:00",
							"WST",
							"+08:00",
							"YDT",
							"-08:00",
							"YST",
							"-09:00",
							"ZP4",
							"+04:00",
							"ZP5",
							"+05:00",
							"ZP6",
							"+06:00",
							"ADT",
							"-03:00",
							"AST",
							"-04:00",
							"AT",
							"-02:00",
							"EST",
							"-05:00",
							"Z",
							"+00:00"
						};
					bool found = false;
					int index = 0;
					// The suffix test runs on an upper-cased copy, so "pst" also matches; the
					// replacement keeps the original text before the suffix. Example: a string
					// ending "15:04:05 PST" becomes one ending "15:04:05 -08:00", which the "zzz"
					// patterns accept.
					for (index = 0; index < zones.Length; index += 2)
					{
						if (text.ToUpper().EndsWith(zones[index], StringComparison.Ordinal))
						{
							found = true;
							break;
						}
					}
					if (found)
					{
						text = text.Substring(0, text.Length - zones[index].Length) + zones[index + 1];
						result = DateTime.ParseExact(text, formats, formatInfo, DateTimeStyles.AllowWhiteSpaces);
					}
					else
					{
						// With no known suffix, the original parse error goes on to the outer
						// catch.
						throw error;
					}
				}
				return result;
			}
			catch (Exception)
			{
			}
			throw new MailException(202, "Date string is in an unknown format.");
		}
		
		internal static string FormatDate(DateTime date, string format)
		{
			try
			{
				// Numeric offsets lose their colon after formatting, so "+05:30" in the output
				// becomes "+0530". The regex needs a sign, then two digits, a colon and two more
				// digits.
				return PatternMatcher.ReplacePattern(date.ToString(format, formatInfo), "([+-]\\d\\d):(\\d\\d)", "$1$2");
			}
			catch (Exception)
			{
			}
			throw new MailException(202, "Could not understand date format string.");
		}

		internal static string ConvertToLocalUsFormat(string text)
		{
			// Drops the first parenthesised part, such as a trailing "(PST)", and keeps the text
			// around it; AllowWhiteSpaces tolerates the spaces left behind. If ")" is missing or
			// comes before "(", the text is left unchanged.
			int open = text.IndexOf('(');
			int close = text.IndexOf(')');
			if (open > -1 && close > open)
			{
				text = CodecUtilities.SubstringRange(text, 0, open) + CodecUtilities.SubstringFrom(text, close + 1);
			}
			DateTime date = ParseDate(text);
			// The parsed value is shifted to the local zone before being written in the US
			// pattern.
			date = date.ToLocalTime();
			return FormatDate(date, UsFormat);
		}
		public static string FormatNowRfc()
		{
			return FormatNow(RfcFormat);
		}
		public static string FormatNowWith(string format)
		{
			return FormatNow(format);
		}
		public static int GetUtcOffsetHours(DateTime date)
		{
			// Uses the local zone's offset at the given date, or at the current time when the date
			// is empty. .Hours truncates, so a +05:30 zone gives 5 and the minutes are lost.
			return TimeZoneInfo.Local.GetUtcOffset(IsEmptyDate(date) ? DateTime.Now : date).Hours;
		}
		public static DateTimeHelper CreateNow()
		{
			return new DateTimeHelper();
		}
		public DateTimeHelper() : this(DateTime.Now) { }
		public DateTimeHelper(DateTime date)
		{
			value = date;
		}
		public DateTimeHelper(string text) : this(ParseDate(text)) { }
		/// <summary>
		/// The milliseconds count from the Unix epoch in UTC, and the result is stored as local
		/// time.
		/// </summary>
		public DateTimeHelper(long milliseconds)
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			epoch = epoch.AddMilliseconds((double) milliseconds);
			value = epoch.ToLocalTime();
		}
		public DateTimeHelper(string text, string format) : this(ParseDateWithFormats(text, new string[] {format}, false)) { }
		public override string ToString()
		{
			return FormatAs(UsFormat);
		}
		public string FormatAs(string format)
		{
			return FormatDate(GetDateTime(), format);
		}
		public DateTime GetDateTime()
		{
			return value;
		}
		public long ToUnixMilliseconds()
		{
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc);
			// The value is converted to UTC before subtracting, so a local value is shifted by the
			// zone offset first.
			return (long) (value.ToUniversalTime() - epoch).TotalMilliseconds;
		}
		public long ToUnixMillisecondsLocal()
		{
			// Subtracts an epoch of unspecified kind without any conversion, so the result treats
			// the stored wall-clock reading as if it were UTC. For local values it differs from
			// ToUnixMilliseconds by the local offset.
			DateTime epoch = new DateTime(1970, 1, 1, 0, 0, 0);
			return (long) (value - epoch).TotalMilliseconds;
		}
		public string FormatUtc(string format)
		{
			return FormatDate(value.ToUniversalTime(), format);
		}
		public int GetOffsetHours()
		{
			return GetUtcOffsetHours(GetDateTime());
		}
		/// <summary>
		/// Builds "+hh:00" or "-hh:00" from the whole-hour offset: -5 gives "-05:00", -11 gives
		/// "-11:00", 0 gives "+00:00" and 9 gives "+09:00".
		/// </summary>
		public string GetOffsetString()
		{
			int hours = GetOffsetHours();
			string text;
			if (hours <= 0)
			{
				text = string.Concat((-hours)) ?? "";
			}
			else
			{
				text = string.Concat((hours)) ?? "";
			}
			string digits = text;
			if (hours <= -10)
			{
				return "-" + digits + ":00";
			}
			if (hours < 0)
			{
				return "-0" + digits + ":00";
			}
			if (hours < 10)
			{
				return "+0" + digits + ":00";
			}
			return "+" + digits + ":00";
		}
		public int GetDay()
		{
			return value.Day;
		}
		public int GetDayOfWeek()
		{
			return (int) value.DayOfWeek;
		}
		public int GetDayOfYear()
		{
			return value.DayOfYear;
		}
		public int GetHour()
		{
			return value.Hour;
		}
		public int GetHourOfDay()
		{
			return value.Hour;
		}
		public int GetMillisecond()
		{
			return value.Millisecond;
		}
		public int GetMinute()
		{
			return value.Minute;
		}
		public int GetMonth()
		{
			return value.Month;
		}
		public int GetSecond()
		{
			return value.Second;
		}
		public int GetYear()
		{
			return value.Year;
		}
		/// <summary>
		/// Mutates this instance and returns it, so chained calls, and any other holder of the same
		/// instance, see the change.
		/// </summary>
		public DateTimeHelper AddDays(int days)
		{
			value = value.AddDays((double) days);
			return this;
		}
		public DateTimeHelper AddHours(int hours)
		{
			value = value.AddHours((double) hours);
			return this;
		}
		public DateTimeHelper AddMilliseconds(long milliseconds)
		{
			value = value.AddMilliseconds((double) milliseconds);
			return this;
		}
		public DateTimeHelper AddMinutes(int minutes)
		{
			value = value.AddMinutes((double) minutes);
			return this;
		}
		public DateTimeHelper AddMonths(int months)
		{
			value = value.AddMonths(months);
			return this;
		}
		public DateTimeHelper AddSeconds(int seconds)
		{
			value = value.AddSeconds((double) seconds);
			return this;
		}
		public DateTimeHelper AddYears(int years)
		{
			value = value.AddYears(years);
			return this;
		}

		public int CompareDates(DateTimeHelper other)
		{
			// DateTime.CompareTo compares ticks only and ignores Kind, so a local value and a UTC
			// value with the same ticks compare equal.
			return GetDateTime().CompareTo(other.GetDateTime());
		}
		private DateTime value;

		/// <summary>
		/// ParseExact accepts text that matches any one of these patterns. The one-letter entries
		/// are .NET standard patterns, read through the en-US format info. The array is public, and
		/// the ParseDate path reads it on every call.
		/// </summary>
		public static string[] SupportedFormats = new string[]{"ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "d MMM yy HH:mm:ss zzz", "d MMM yyyy HH:mm:ss zzz", "MM/dd/yyyy HH:mm:ss", "ddd, d MMM yy HH:mm:ss zz", "ddd, d MMM yyyy HH:mm:ss zz", "ddd, d MMM yy HH:mm:ss zzz", "ddd, d MMM yyyy HH:mm:ss zzz", "ddd, d MMM yy HH:mm:ss z", "ddd, d MMM yyyy HH:mm:ss z", "ddd, dd MMM yyyy HH:mm:ss 'GMT'", "dddd, MMMM dd, yyyy h:mm:ss tt", "dddd, MMMM dd yyyy h:mm tt", "R", "s", "U", "u", "G", "g", "F", "f", "yyMMddHHmmssZ", "yyyyMMddHHmmssZ", "yyMMddHHmmsszzzz", "yyyyMMddHHmmsszzzz", "yyyyMMddHHmmssffff", "dd-MMM-yyyy HH:mm:ss"};
		/// <summary>
		/// en-US names and patterns keep parsing and formatting independent of the machine culture.
		/// </summary>
		private static System.Globalization.DateTimeFormatInfo formatInfo = new CultureInfo("en-US").DateTimeFormat;
		private static DateTime emptyDate = new DateTime((long) (0));
	}
}
