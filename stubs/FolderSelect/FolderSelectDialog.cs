// Stand-in for the FolderSelect library's dialog (not a rebuild): the members QuanoDex calls, shown
// through Windows Forms' folder browser.
using System;
using System.Windows.Forms;

namespace FolderSelect
{
    public class FolderSelectDialog
    {
        public string Title { get; set; } = "";
        public string InitialDirectory { get; set; } = "";
        /// <summary>The chosen folder, without a trailing separator.</summary>
        public string FileName { get; private set; } = "";

        /// <summary>True when a folder was chosen; owner may be IntPtr.Zero for no owner window.</summary>
        public bool ShowDialog(IntPtr owner)
        {
            using (var dialog = new FolderBrowserDialog { Description = Title, SelectedPath = InitialDirectory ?? "" })
            {
                DialogResult result = owner == IntPtr.Zero ? dialog.ShowDialog() : dialog.ShowDialog(new OwnerWindow(owner));
                if (result != DialogResult.OK)
                    return false;
                FileName = dialog.SelectedPath.TrimEnd('\\', '/');
                return true;
            }
        }

        private sealed class OwnerWindow : IWin32Window
        {
            public OwnerWindow(IntPtr handle) { Handle = handle; }
            public IntPtr Handle { get; }
        }
    }
}
