namespace EVTARA.FIT.DotNetCommons.Native
{
    /// <summary>
    /// Control IDs of the children of a common file dialog.
    /// </summary>
    public enum CommonDialogChildID
    {
        OK = 1,                 // IDOK
        Cancel = 2,             // IDCANCEL
        FileNameCmbBx = 0x047C, // cmb13, the file name combo box
    }
}
