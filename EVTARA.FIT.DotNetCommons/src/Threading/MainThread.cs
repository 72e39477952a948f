using System;
using System.Threading;
using System.Globalization;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// A central repository for the main thread, which is brought about by the main application
    /// </summary>
    public static class MainThread
    {
        /// <summary>
        /// Null until Set is called; Set(null) returns to that state.
        /// </summary>
        private static Thread _Main;

        /// <summary>
        /// Returns the main thread that was given to Set(), or null if none has been set.  This "thread" is exposed for applications that need to be sure code flows in the
        /// same thread as the app gui or command shell.  Some persistence tasks need to use this to avoid threading issues
        /// </summary>
        public static Thread Get()
        {
            return _Main;
        }

        /// <summary>
        /// This method will set the main thread to be be the given thread.
        /// The main thread is exposed for applications that need to be sure code flows in the
        /// same thread that the app is run from.  Some persistence tasks need to use this to avoid threading issues
        /// </summary>
        /// <param name="thread">The thread to set the main thread to.</param>
        public static void Set(Thread thread)
        {
            _Main = thread;
        }

        /// <summary>
        /// Until Set is called, both culture properties fall back to the calling thread's culture,
        /// so the result can differ from thread to thread.
        /// </summary>
        public static CultureInfo CurrentCulture
        {
            get
            {
                if (_Main != null)
                {
                    return _Main.CurrentCulture;
                }
                else
                {
                    return Thread.CurrentThread.CurrentCulture;
                }
            }
        }

        public static CultureInfo CurrentUICulture
        {
            get
            {
                if (_Main != null)
                {
                    return _Main.CurrentUICulture;
                }
                else
                {
                    return Thread.CurrentThread.CurrentUICulture;
                }
            }
        }

        /// <summary>
        /// Always false while no main thread is set, since the current thread is never null.
        /// </summary>
        public static bool IsCurrentThread
        {
            get
            {
                return Thread.CurrentThread == _Main;
            }
        }
    }

    /// <summary>
    /// An exception raised by a background thread and marshalled back to the main thread.
    /// </summary>
    public class ThreadException : Exception
    {
        public ThreadException(string message, Exception threadException)
            : base(message, threadException)
        {
        }

        /// <summary>
        /// The original exception becomes InnerException, so its stack trace survives the move to
        /// another thread.
        /// </summary>
        public ThreadException(Exception threadException)
            : this("An exception occurred on a background thread.", threadException)
        {
        }
    }
}
