/*
 * Static, stateless helpers for Unix-time conversion and default XML writer settings.
 */
using System;
using System.Security.Cryptography;
using System.Text;
using System.Xml;
using System.Xml.XPath;

namespace Simbox
{
	public class Util
	{
		public static string GetZipPassword()
		{
			return "ZIP_PASSWORD_PLACEHOLDER";
		}

		/// <summary>
		/// Converts datetime to Unix standard time
		/// </summary>
		public static long DateTimeToUnixTime(DateTime datetime)
		{
			// The input's Kind is ignored, and the cast truncates fractional seconds, so 1.9
			// seconds past the epoch gives 1.
			return (long)(datetime - (new DateTime(1970, 1, 1))).TotalSeconds;
		}

		public static DateTime UnixTimeToDateTime(long unixtime)
		{
			TimeSpan lTimeSpan = new TimeSpan(unixtime * TimeSpan.TicksPerSecond);

			// The result is always marked Utc.
			return DateTime.SpecifyKind(new DateTime(1970, 1, 1) + lTimeSpan, DateTimeKind.Utc);
		}

	    public static XmlWriterSettings DefaultXmlWriterSettings
	    {
	        get
	        {
                // Each get builds a new instance, so callers can change it freely.
                return new XmlWriterSettings
                {
                    Encoding = Encoding.UTF8,
                    Indent = true,
                    IndentChars = "\t"
                };
            }
	    }
	}
}
