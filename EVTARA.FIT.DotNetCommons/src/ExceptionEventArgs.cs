/*
 * Carries an exception together with the object it came from, plus a settable Handled flag that
 * handlers can use to report back to whoever raised the event.
 */
using System;
using System.Threading;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Event args class for capturing exception events
    /// </summary>
    public class ExceptionEventArgs : ThreadExceptionEventArgs
    {
        public ExceptionEventArgs(Exception exception, object source)
            : base(exception)
        {
            Source = source;
        }

        public ExceptionEventArgs(Exception exception)
            : this(exception, null)
        { }

        public bool Handled { get; set; }
        public object Source { get; private set; }
    }
}
