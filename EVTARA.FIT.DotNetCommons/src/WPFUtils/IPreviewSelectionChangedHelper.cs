using System;
using System.Windows;


namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// An interface for classes that will encapsulate the behavior of raising the PreviewSelectionChanged
    /// event when necessary.
    /// </summary>
    public interface IPreviewSelectionChangedHelper
    {
        /// <summary>
        /// This event is raised when a selection is about to take place in a UI element, but hasn't yet.
        /// </summary>
        event EventHandler<PreviewSelectionChangedEventArgs> PreviewSelectionChanged;

        /// <summary>
        /// Raises the PreviewSelectionChanged event if subscribers exist.
        /// Assumes the sender is the UI element that the command is in context of.
        /// </summary>
        /// <param name="sender">The UI element that the command is in context of.</param>
        /// <param name="args">The event arguments to be passed to the event</param>
        void RaisePreviewSelectionChangedEvent(Object sender, PreviewSelectionChangedEventArgs args);
    }
}
