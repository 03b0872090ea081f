using System.Windows.Forms;

namespace IE_WPF_WinForms
{
    /// <summary>
    /// Folder picker of the jobs that start from a CDM folder; WinForms' FolderBrowserDialog does
    /// the work.
    /// </summary>
    class VistaFolderBrowserDialog
    {
        public string SelectedPath { get; set; }

        /// <summary>
        /// True when the user chose a folder; SelectedPath then holds it.
        /// </summary>
        public bool ShowDialog()
        {
            using (FolderBrowserDialog dialog = new FolderBrowserDialog())
            {
                dialog.SelectedPath = SelectedPath;
                if (dialog.ShowDialog() != DialogResult.OK)
                {
                    return false;
                }
                SelectedPath = dialog.SelectedPath;
                return true;
            }
        }
    }
}
