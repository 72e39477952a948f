/*
 * Shows the standard open, save and folder dialogs modally and stores the chosen path or paths in
 * static properties, which callers read after a call returns true. Each dialog is created on first
 * use and then reused, so its settings and last selection carry over between calls.
 */
using System.Windows.Forms;

namespace EVTARA.FIT.DotNetCommons
{
    /// <summary>
    /// Static class to hold wrappers for standard file dialogs
    /// </summary>
    public static class FileDialogs
    {
        private static OpenFileDialog _openDialog;
        private static SaveFileDialog _saveDialog;
        private static FolderBrowserDialog _folderDialog;

        public static string SelectedPath
        { get; private set; }

        public static string[] SelectedPaths
        { get; private set; }

        public static bool OpenFile()
        {
            return OpenFile(false);
        }

        public static bool OpenFile(bool multiSelect)
        {
            if (_openDialog == null)
            {
                _openDialog = new OpenFileDialog();
            }

            _openDialog.Multiselect = multiSelect;
            DialogResult result = _openDialog.ShowDialog();

            // The paths are copied even when the result is not OK, so read them only after a true
            // return. SelectedPath is shared by all three dialogs, so the most recent dialog of
            // any kind wins.
            SelectedPath = _openDialog.FileName;
            SelectedPaths = _openDialog.FileNames;

            return (result == DialogResult.OK);
        }

        public static bool SaveFile()
        {
            if (_saveDialog == null)
            {
                _saveDialog = new SaveFileDialog();
            }

            DialogResult result = _saveDialog.ShowDialog();

            SelectedPath = _saveDialog.FileName;

            return (result == DialogResult.OK);
        }

        public static bool BrowseFolder()
        {
            if (_folderDialog == null)
            {
                _folderDialog = new FolderBrowserDialog();
            }

            DialogResult result = _folderDialog.ShowDialog();

            SelectedPath = _folderDialog.SelectedPath;

            return (result == DialogResult.OK);
        }
    }
}
