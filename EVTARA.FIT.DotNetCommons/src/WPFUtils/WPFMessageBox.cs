using System.Windows;

namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// Shows message boxes owned by a WPF window, so they stay in front of it and centered on it.
    /// </summary>
    public static class WPFMessageBox
    {
        /// <summary>
        /// Shows the text with an OK button and no caption. A null owner shows an unowned box.
        /// </summary>
        public static MessageBoxResult Show(string messageText, Window owner)
        {
            return Show(messageText, "", MessageBoxButton.OK, MessageBoxImage.None, owner);
        }

        public static MessageBoxResult Show(string messageText, string caption, MessageBoxButton button, MessageBoxImage icon, Window owner)
        {
            if (owner == null)
            {
                return MessageBox.Show(messageText, caption, button, icon);
            }
            return MessageBox.Show(owner, messageText, caption, button, icon);
        }
    }
}
