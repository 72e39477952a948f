using System.Windows.Forms;

namespace EVTARA.FIT.DotNetCommons.Native
{
    /// <summary>
    /// A delegate representing a WndProc callback method
    /// </summary>
    public delegate void WndProc(ref Message m);
}
