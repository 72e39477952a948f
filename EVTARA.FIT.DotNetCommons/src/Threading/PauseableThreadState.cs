namespace EVTARA.FIT.DotNetCommons.Threading
{
    /// <summary>
    /// The state that a thread is currently in.
    /// </summary>
    public enum PauseableThreadState
    {
        /// <summary>
        /// Thread has not yet been started.
        /// </summary>
        NotStarted,
        /// <summary>
        /// Thread is currently running.
        /// </summary>
        Running,
        /// <summary>
        /// Thread has been paused.
        /// </summary>
        Paused,
        /// <summary>
        /// Thread run has terminated.
        /// </summary>
        Terminated,
        /// <summary>
        /// Thread is in the process of terminating.
        /// </summary>
        Terminating
    }
}
