using System;
using System.Windows.Input;
using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// An interface that represents Commands that act as selection command for a UI element.
    /// This type of command imposes additional requirements to act as wrapper for command that
    /// call delete, paste operations to a UI element.
    /// </summary>
    public interface ISelectionCommand : ICommand
    {
        /// <summary>
        /// Indicates whether the CommandBinding or other UI element that is the target of the Command should do any UI selection
        /// effects when this command executes.  In most cases it should, but it could be that the Command being executed 
        /// will result in the selection be changed (and would impose double logic).
        /// </summary>
        Boolean HandleUISelection { get; }
    }
}
