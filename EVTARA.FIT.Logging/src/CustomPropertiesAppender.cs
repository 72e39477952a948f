using System;
using log4net.Appender;
using log4net.Core;
using log4net.Util;

namespace EVTARA.FIT.Logging
{
	/// <summary>
	/// This appender adds custom properties to the logging events, which aren't available
	/// via pattern converters. It also keeps track of the last time any event was logged
	/// from the application's main thread.
	/// </summary>
	public class CustomPropertiesAppender : IAppender
	{
		/// <summary>
		/// Static, so only the first event seen by any instance in the process gets the
		/// IsFirstLoggingEvent mark.
		/// </summary>
		private static bool _IsFirstLoggingEvent = true;

		private DateTime _lastMainThreadLogTime;

		public void Close()
		{
		}

		public void DoAppend(LoggingEvent loggingEvent)
		{
			// Mark the first logging event with a special custom logging property,
			// so we can process the start-up sequence on the server
			if (_IsFirstLoggingEvent)
			{
				// FITBinaryFormatter reads this key back when it serializes the event.
				loggingEvent.Properties["IsFirstLoggingEvent"] = true;
				_IsFirstLoggingEvent = false;
			}

			// Add a custom elapsed time property (TimeStamp - a class level
			// variable that is only initialized once), which can be used
			// by an elapsed time pattern layout converter
			loggingEvent.Properties["ElapsedTime"] = loggingEvent.TimeStamp - SystemInfo.ProcessStartTime;

			// Track the time of the most recent logging event based on the main thread,
			// so we can tell when a program has hung.
			if (loggingEvent.ThreadName == MainThreadName)
			{
				// Local clock time of the append, not the event's TimeStamp. It stays
				// DateTime.MinValue until the main thread logs.
				_lastMainThreadLogTime = DateTime.Now;
			}
		}

		public string Name { get; set; }
		public string MainThreadName { get; set; }

		/// <summary>
		/// The timestamp of the most recent logging event called from the main thread.
		/// </summary>
		public DateTime LastMainThreadLogTime
		{
			get
			{
				return _lastMainThreadLogTime;
			}
		}
	}
}
