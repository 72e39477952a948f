using System;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// An interface that represents a transition animation between children of a TransitionPanel.
    /// </summary>
    public interface ITransition
    {
        /// <summary>
        /// Starts the desired transition animation.
        /// </summary>
        /// <param name="parent">The TransitionPanel to begin the transition on.</param>
        /// <param name="oldChild">The child that was in the TransitionPanel before the transition began.  May be null.</param>
        /// <param name="newChild">The child that is entering the TransitionPanel to begin the transition.</param>
        void BeginAnimation(TransitionPanel parent, UIElement oldChild, UIElement newChild);

        /// <summary>
        /// Indicates when the transition has been completed.
        /// </summary>
        event EventHandler AnimationCompleted;

        /// <summary>
        /// Indicates whether the child element being transitioned to a location should be in front of (over)
        /// the current element then the transition is finished.
        /// </summary>
        Boolean NewChildOverOld { get; }
    }
}
