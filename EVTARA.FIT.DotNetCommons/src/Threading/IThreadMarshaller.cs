using System;

namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// An object that can do Thread Marshalling.
    /// </summary>
    public interface IThreadMarshaller
    {
        /// <summary>
        /// Indicates whether the current thread is the same as the one the Thread Marshaller is on
        /// </summary>
        bool IsInvokeRequired();

        /// <summary>
        /// Allows you to invoke the given operation on the Thread Marshaller.
        /// </summary>
        /// <param name="args">The arguments to pass into delegate upon invocation (think SendMessage, or Control.Invoke)</param>
        /// <param name="timeOut">The maximum amount of time to wait for the delegate to finish executing before 
        /// returning to caller.  (Think SendMessageTimeout.
        /// Setting timeout to 0 allows infinite wait.</param>
        /// <param name="del">The delegate to invoke.</param>
        object Invoke(Delegate del, TimeSpan timeOut, params object[] args);

        /// <summary>
        /// Allows you to invoke the given operation on the Thread Marshaller.
        /// <param name="args">The arguments to pass into delegate upon invocation (think SendMessage, or Control.Invoke)</param>
        /// </summary>
        /// <param name="del">The delegate to invoke.</param>
        object Invoke(Delegate del, params object[] args);

        /// <summary>
        /// Allows you to invoke the given operation on the Thread Marshaller (asynchronously).
        /// <param name="args">The arguments to pass into delegate upon invocation (think SendMessage, or Control.Invoke)</param>
        /// </summary>
        /// <param name="del">The delegate to invoke.</param>
        void InvokeAsync(Delegate del, params object[] args);

        /// <summary>
        /// Allows you to invoke the given operation (Action) on the Thread Marshaller after a delay.
        /// </summary>
        /// <param name="del">The action to invoke.</param>
        /// <param name="delay">The amount of time to wait before invoking the action.</param>
        void DelayInvoke(Action del, TimeSpan delay);

        /// <summary>
        /// Allows you to begin invoke the given operation on the Thread Marshaller.  (Thread will not
        /// wait for method to begin executing.  Assumes that the object is, in fact, a dispatcher object).
        /// </summary>
        /// <param name="del">The delegate to invoke.</param>
        /// <param name="args">The arguments to pass into delegate upon invocation (think SendMessage, or Control.Invoke)</param>
        void DispatcherBeginInvoke(Delegate del, params object[] args);
    }
}
