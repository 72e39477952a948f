using System;
using log4net.Appender;
using log4net.Core;

namespace EVTARA.FIT.Logging
{
	/// <summary>
	/// This appender raises the LoggingEventLogged event for each appended log.
	/// </summary>
	public class CallbackAppender : AppenderSkeleton
	{
		/// <summary>
		/// Called by the logging framework, providing the event to be logged.
		/// Through the Append method, we fire an event so a subscriber can retrieve
		/// a log "internally", where the log has not necessarily been persisted to a file
		/// </summary>
		/// <param name="loggingEvent"></param>
		protected override void Append(LoggingEvent loggingEvent)
		{
			// Raised on the thread that logs; with no subscribers the event is dropped.
			if (LoggingEventLogged != null)
				LoggingEventLogged(this, loggingEvent);
		}

		/// <summary>
		/// Handlers get the live LoggingEvent, so changes they make can be seen by appenders that
		/// run after this one.
		/// </summary>
		public event EventHandler<LoggingEvent> LoggingEventLogged;
	}
}
