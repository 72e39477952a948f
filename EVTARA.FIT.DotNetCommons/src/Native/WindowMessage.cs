namespace EVTARA.FIT.DotNetCommons.Native
{
    /// <summary>
    /// Window message numbers (WM_*).
    /// </summary>
    public enum WindowMessage
    {
        CLOSE = 0x0010,
        SHOWWINDOW = 0x0018,
        WINDOWPOSCHANGING = 0x0046,
    }
}
