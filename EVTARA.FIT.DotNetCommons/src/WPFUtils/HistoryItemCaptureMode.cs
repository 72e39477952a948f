namespace EVTARA.FIT.DotNetCommons.WPFUtils
{
    /// <summary>
    /// The conditions under which a HistoryItem should be captured
    /// </summary>
    public enum HistoryItemCaptureMode
    {
        /// <summary>
        /// Capture the item when the user hits the enter key
        /// (AcceptsReturn must be false for the TextBox).
        /// </summary>
        OnEnterKey,
        /// <summary>
        /// Capture the item when it loses focus.
        /// </summary>
        OnLostFocus,
        /// <summary>
        /// Capture the item under explicit terms.
        /// (Called via the CaptureCurrentValue method).
        /// </summary>
        Explicit
    }
}
