using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;
using EVTARA.FIT.DotNetCommons.WPFUtils;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// This class provides functionality to marshal work back to the main thread from a background thread.
    /// This design provides work to be done in a direct, blocking, and asynchronous manner
    /// </summary>
  public class ThreadMarshallerService
  {
    /// <summary>
    /// Both implementations are created on first need and then reused.
    /// </summary>
    private static PassThroughThreadMarshaller _passThroughImpl;
    private static IThreadMarshaller _overrideThreadMarsaller;
    private static WPFThreadMarshaller _dispatcherImpl;

    /// <summary>
    /// This method allows the user to override the default ThreadMarshaller behavior.  This can
    /// be used in the case where there is a PassThroughThreadMarshaller Situation.
    /// 
    /// Usage Guidelines: This method should be called at the very begining of a program, since the
    /// framework will infer the correct ThreadMarshaller.  A way to think about it is to override this
    /// call when you are sure there is not a WPF framework running.  Calling it when there is a
    /// WPF application running would negate it's behavior outside of the wpf framework.
    /// 
    /// </summary>
    /// <param name="threadMarshaller">The ThreadMarshaller to use.</param>
    public static void SetThreadMarshaller(IThreadMarshaller threadMarshaller)
    {
      // Passing null restores automatic selection on the next GetThreadMarshaller call.
      _overrideThreadMarsaller = threadMarshaller;
    }
    /// <summary>
    /// This method will return the appropriate ThreadMarshaller for the application to utilize.  The
    /// method will look for the first available ThreadMarshaller in the following order: The overriden
    /// ThreadMarshaller, the Windows WPF Dispatcher Implementation, a Pass Through Implementation.
    /// </summary>
    /// <returns>Returns an instsance of a ThreadMarshaller.</returns>
    public static IThreadMarshaller GetThreadMarshaller()
    {
      //The user has supplied an override ThreadMarshaller so we will use it.
      if (_overrideThreadMarsaller != null)
      {
        return _overrideThreadMarsaller;
      }
      //If the current thread has a Dispatcher, or the application has a Dispatcher, we will use it.
      Dispatcher dispatcher = Dispatcher.FromThread(Thread.CurrentThread);
      if (dispatcher == null && Application.Current != null)
      {
        dispatcher = Application.Current.Dispatcher;
      }
      // In a Windows Forms message loop with no WPF dispatcher, Dispatcher.CurrentDispatcher
      // creates one for the calling thread.
      if (dispatcher == null && System.Windows.Forms.Application.MessageLoop)
      {
          dispatcher = Dispatcher.CurrentDispatcher;
      }

      if (dispatcher != null)
      {
        // The first dispatcher found is kept. Later calls return the same marshaller even from a
        // thread with a different dispatcher.
        if (_dispatcherImpl == null)
        {
          _dispatcherImpl = new WPFThreadMarshaller(dispatcher);
        }
        return _dispatcherImpl;
      }
      else
      {
        //The system cannot find a valid ThreadMarshaller so it will return a PassThrough Marshaller
        if (_passThroughImpl == null)
        {
          _passThroughImpl = new PassThroughThreadMarshaller();
        }
        return _passThroughImpl;
      }
    }
  }

  /// <summary>
  /// PseudoWaitHandle is a WaitHandle that does not block the thread but allows
  /// messages to be pumped.  Note that WaitOne() must be called from the same thread
  /// that the PseudoWaitHandle was created on.  This class prefers to used local
  /// variables that are out of scope when the call to WaitOne() is made.  This prevents
  /// WaitOne() from being called twice on the same thread.
  /// <example>
  /// PseudoWaitHandle h = new PseudoWaitHandle();
  /// ThreadPool.QueueUserWorkItem(delegate()
  ///    // DO LOTS OF WORK...
  ///    h.Set();
  /// });
  /// h.WaitOne();
  /// 
  /// Better yet, try:
  /// PseudoWaitHandle.RunAndWait(delagate()
  /// {
  ///    // DO LOTS OF WORK...
  /// });
  /// </example>
  /// </summary>
  public class PseudoWaitHandle
  {
    private bool m_signaled;
    private DispatcherFrame m_frame;

    /// <summary>
    /// Constructor
    /// </summary>
    public PseudoWaitHandle()
    {
      // A DispatcherFrame belongs to the creating thread's dispatcher, which is why WaitOne must
      // run on that thread.
      m_frame = new DispatcherFrame();
    }

    /// <summary>
    /// Sets the wait handle and allows a waiting thread to proceed
    /// </summary>
    public void Set()
    {
      // Callable from any thread. Setting Continue to false makes the nested loop in WaitOne exit.
      // The lock keeps m_signaled and the frame consistent with Reset.
      lock (lockObject)
      {
        m_signaled = true;
        m_frame.Continue = false;
      }
    }

    private object lockObject = new object();
      
    private bool PrivateSet()
    {
      bool result = false;
      lock (lockObject)
      {
        result = m_signaled;
        m_signaled = true;
        m_frame.Continue = false;
      }
      return result;
    }

    /// <summary>
    /// Resets the wait handle to the unsignaled state.
    /// </summary>
    public void Reset()
    {
      lock (lockObject)
      {
        // Only a frame already told to stop is replaced, so a WaitOne still pumping the current
        // frame keeps waiting. Pushing a stopped frame again would return at once, so a fresh
        // frame is needed.
        if (!m_frame.Continue)
        {
          m_frame = new DispatcherFrame();
          m_signaled = false;
        }
      }
    }

    /// <summary>
    /// Waits for the wait handle to be signaled but keeps the thread alive by pumping messages.
    /// Note that WaitOne() must be called from the same thread that the PseudoWaitHandle was created
    /// on and may not be reentrant on the same thread.
    /// </summary>
    public bool WaitOne()
    {
      if (m_frame.Dispatcher.Thread != Thread.CurrentThread)
      {
        throw new InvalidOperationException("Cannot call WaitOne() on a thread other than the one that created this PseudoWaitHandle.");
      }
      if (!m_signaled)
      {
        // Runs a nested message loop, so input, timers and other dispatcher work, including
        // reentrant calls, keep running until Set is called.
        Dispatcher.PushFrame(m_frame);
      }
      return m_signaled;
    }

    /// <summary>
    /// Waits for the wait handle to be signaled but keeps the thread alive by pumping messages.
    /// Note that WaitOne() must be called from the same thread that the PseudoWaitHandle was created
    /// on and may not be reentrant on the same thread.
    /// </summary>
    /// <param name="timeoutMS">The number of milliseconds to wait before returning.</param>
    public bool WaitOne(int timeoutMS)
    {
        if (m_frame.Dispatcher.Thread != Thread.CurrentThread)
        {
            throw new InvalidOperationException("Cannot call WaitOne() on a thread other than the one that created this PseudoWaitHandle.");
        }

        if (m_signaled)
            return true;

        bool timedOut = false;
        // The timeout callback is dispatched on this same thread, so it can only fire while the
        // frame is pumping.
        var timer = m_frame.Dispatcher.DelayInvoke(() =>
        {
            timedOut = true;
            Set();
        }, timeoutMS);

        Dispatcher.PushFrame(m_frame);
        // Stopped so a late tick cannot Set a handle that was already signaled normally.
        timer.Stop();

        // On timeout the callback has called Set, so m_signaled stays true and only timedOut makes
        // the result false. A later WaitOne returns true at once unless Reset is called.
        return m_signaled && !timedOut;
    }

    /// <summary>
    /// Sleeps the thread for the specified number of milliseconds without blocking 
    /// messages from being pumped.
    /// </summary>
    /// <param name="timeoutMS">The number of milliseconds to sleep.</param>
    public static void Sleep(int timeoutMS)
    {
      // Nothing else sets h, so this always waits the full timeoutMS while pumping messages.
      PseudoWaitHandle h = new PseudoWaitHandle();
      h.WaitOne(timeoutMS);
    }

    /// <summary>
    /// This is a convenience method for performing a background action synchronously but allowing messages to
    /// be pumped while waiting for the process to complete.  This is often preferrable over blocking 
    /// a thread using Thread.Join() since such a thread will effectively cause the GUI 
    /// to freeze, which could be confusing to the user.
    /// </summary>
    /// <param name="backgroundAction">The action to be performed on a background thread.</param>
    /// <returns>False if an exception occurred while running backgroundAction.</returns>
    public static bool RunAndWait(Action backgroundAction)
    {
      return RunAndWait(backgroundAction, -1, true);
    }

    /// <summary>
    /// This is a convenience method for performing a background action synchronously but allowing messages to
    /// be pumped while waiting for the process to complete.  This is often preferrable over blocking 
    /// a thread using Thread.Join() since such a thread will effectively cause the GUI 
    /// to freeze, which could be confusing to the user.  The call will return if it times out.
    /// </summary>
    /// <param name="backgroundAction">The action to be performed on a background thread.</param>
    /// <param name="timeout">The amount of time to wait before timing out.</param>
    /// <returns>False if an exception occurred while running backgroundAction.</returns>
    public static bool RunAndWait(Action backgroundAction, int timeout)
    {
      return RunAndWait(backgroundAction, timeout, true);
    }

    private static bool RunAndWait(Action backgroundAction, int timeout, bool throwAsync)
    {
      PseudoWaitHandle h = new PseudoWaitHandle();
      Exception ex = null;
      // The action runs on a pool thread while the caller pumps messages.
      ThreadPool.QueueUserWorkItem(delegate
      {
        try
        {
          backgroundAction();
        }
        catch (Exception e)
        {
          ex = e;
          // The ThreadException is posted to the waiting thread's dispatcher, so it surfaces from
          // a later message rather than from this call.
          if (throwAsync)
            h.m_frame.Dispatcher.BeginInvoke((Action<Exception>)RethrowException, e);
        }
        // Set after the catch, so the wait ends whether or not the action threw.
        h.Set();
      });
      bool result;
      // A negative timeout waits without limit.
      if (timeout < 0)
      {
        result = h.WaitOne();
      }
      else
      {
        result = h.WaitOne(timeout);
      }

      // For RunAndWaitThrow, the exception is rethrown here, wrapped in ThreadException, once the
      // wait is over.
      if (ex != null && !throwAsync)
        throw new ThreadException(ex);

      return result && ex == null;
    }

    private static void RethrowException(Exception e)
    {
        throw new ThreadException(e);
    }

    /// <summary>
    /// Idential to RunAndWait, but rethrow any exception thrown on the child thread
    /// (instead of alerting the main thread when the thread completes)
    /// </summary>
    public static bool RunAndWaitThrow(Action backgroundAction)
    {
      return RunAndWait(backgroundAction, -1, false);
    }

    /// <summary>
    /// Idential to RunAndWait, but rethrow any exception thrown on the child thread
    /// (instead of alerting the main thread when the thread completes)
    /// </summary>
    public static bool RunAndWaitThrow(Action backgroundAction, int timeout)
    {
      return RunAndWait(backgroundAction, timeout, false);
    }
  }
}
