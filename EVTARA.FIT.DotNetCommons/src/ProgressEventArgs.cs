using System;

namespace EVTARA.FIT.DotNetCommons
{
    public class ProgressEventArgs : EventArgs
    {
        /// <summary>
        /// Progress is stored as given and is not checked against Current/Target.
        /// </summary>
        public ProgressEventArgs(int current, int target, double progress)
        {
            Current = current;
            Target = target;
            Progress = progress;
        }

        /// <summary>
        /// Progress is NaN here, so check double.IsNaN before using it.
        /// </summary>
        public ProgressEventArgs(int current, int target)
			: this(current, target, double.NaN){}

        /// <summary>
        /// Curent progress (in terms of target units)
        /// </summary>
        public int Current { get; private set; }
        /// <summary>
        /// Target progress
        /// </summary>
        public int Target { get; private set; }
        /// <summary>
        /// Value between 0.0 and 1.0 indicating percent progress;
        /// it should be calculated as Current/Target
        /// </summary>
        public double Progress { get; private set; }
    }
}
