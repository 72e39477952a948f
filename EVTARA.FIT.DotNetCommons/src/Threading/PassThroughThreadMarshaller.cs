using System;

namespace EVTARA.FIT.DotNetCommons.Threading
{
  /// <summary>
  /// This class provides straight pass through implementation of the IThreadMarshaller Interface.
  /// Used for programs with no UI thread or where the main thread is set to be the calling thread.
  /// </summary>
  public class PassThroughThreadMarshaller : IThreadMarshaller
  {
    /// <summary>
    /// Always returns false since in this scenario it will always be on the proper thread.
    /// </summary>
    /// <returns>Always returns false.</returns>
    public bool IsInvokeRequired()
    {
      // Every call runs inline on the caller's thread, so there is never a thread to switch to.
      return false;
    }

    /// <summary>
    /// This method will pass the Invocation of the passed in delegate with the required Args and return
    /// the results.  The passed in timeout is not used.
    /// </summary>
    /// <param name="del">The delegate method to perform the operation.</param>
    /// <param name="timeOut">The timeout to wait for a response. (unused).</param>
    /// <param name="args">An array of arguments to the delegate method.</param>
    /// <returns>The result of the delegate method.</returns>
    public object Invoke(System.Delegate del, TimeSpan timeOut, params object[] args)
    {
      // DynamicInvoke wraps anything the delegate throws in TargetInvocationException, so callers
      // see that instead of the original. The timeout is ignored because the call completes before
      // returning.
      return del.DynamicInvoke(args);
    }

    /// <summary>
    /// This method is a pass through to Dynamically Invoke the passed in delegate method.
    /// </summary>
    /// <param name="del">The delegate command to invoke.</param>
    /// <param name="args">The required arguments to the delegate command.</param>
    /// <returns>The result of the delegate command.</returns>
    public object Invoke(System.Delegate del, params object[] args)
    {
      return del.DynamicInvoke(args);
    }

    /// <summary>
    ///This method is a pass through to Dynamically Invoke the passed in delegate method.
    ///Since it is running on the passthrough implementation it will operate in a synchronous manner.
    /// </summary>
    /// <param name="del">The delegate command to invoke.</param>
    /// <param name="args">The required arguments to the delegate command.</param>
    public void InvokeAsync(System.Delegate del, params object[] args)
    {
      // Runs synchronously and blocks the caller until the delegate returns, so exceptions reach
      // the caller rather than another thread.
      del.DynamicInvoke(args);
    }
 
    /// <summary>
    /// Invokes the passed in delegate immediately; the delay is not used.
    /// </summary>
    /// <param name="del">The delegate command to invoke.</param>
    /// <param name="delay">The delay (unused).</param>
    public void DelayInvoke(Action del, TimeSpan delay)
    {
        // No delay at all: the action runs before this method returns. It is called directly, so
        // its exceptions are not wrapped.
        del();
    }

    /// <summary>
    /// This method is a pass through to Dynamically Invoke the passed in delegate method.
    /// </summary>
    /// <param name="del">The delegate command to invoke.</param>
    /// <param name="args">The required arguments to the delegate command.</param>
    public void DispatcherBeginInvoke(Delegate del, params object[] args)
    {
        del.DynamicInvoke(args);
    }
  }
}
