using System;
using System.Globalization;
using System.IO;
using log4net.Layout.Pattern;
using log4net.Core;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
	/// <summary>
	/// This pattern converter renders the elapsed time property, which is added
	/// by the CustomPropertiesAppender.
	/// </summary>
	public class ElapsedTimeConverter : PatternLayoutConverter
	{
		/// <summary>
		/// The PatternLayout will call this Convert method each time it encounters
		/// a %elapsed% pattern in the conversion pattern
		/// </summary>
		/// <param name="writer"></param>
		/// <param name="loggingEvent"></param>
		protected override void Convert(TextWriter writer, LoggingEvent loggingEvent)
		{
			// Calculate the elapsed time based on process start time
			if (loggingEvent.Properties.Contains("ElapsedTime"))
			{
				TimeSpan elapsed = (TimeSpan)loggingEvent.Properties["ElapsedTime"];
				// The span is added to MinValue so that DateTime format strings work. Example:
				// 1:02:03.5 elapsed with Option "HH:mm:ss.fff" gives "01:02:03.500". A span of 24
				// hours or more shows only in the day part.
				DateTime elapsedDateTime = DateTime.MinValue + elapsed;

				// Honor the time format specified in the pattern
				if (!string.IsNullOrEmpty(Option))
				{
					writer.Write(elapsedDateTime.ToString(Option, CultureInfo.InvariantCulture));
				}
				else
				{
					writer.Write(elapsedDateTime.ToString(CultureInfo.InvariantCulture));
				}
			}
		}
	}
}
