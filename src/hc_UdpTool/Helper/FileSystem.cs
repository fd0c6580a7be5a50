/*
 * Wraps the Windows Forms folder dialog. OpenFolder returns the picked path, or the given fallback
 * when the dialog does not end with OK, and OpenFile reuses it to pick one file.
 */
using Microsoft.Win32;
using System.IO;

namespace hc_UdpTool.Helper
{
    class FileSystem
    {
        public static string OpenFolder(string oldFolder = "")
        {
            string strReturn;
            using System.Windows.Forms.FolderBrowserDialog fbd = new System.Windows.Forms.FolderBrowserDialog();
            fbd.ShowNewFolderButton = true;
            System.Windows.Forms.DialogResult ans = fbd.ShowDialog();
            if (ans == System.Windows.Forms.DialogResult.OK)
            {
                strReturn = fbd.SelectedPath;
            }
            else
            {
                strReturn = oldFolder;
            }
            return strReturn;
        }
        public static string OpenFile(string oldFile, string filter = "")
        {
            var folder =  OpenFolder(oldFile);
            if (folder == oldFile)
                return folder;

            var files = Directory.GetFiles(folder,filter);
            // GetFiles searches only the chosen folder for the pattern. The last array entry is
            // taken, and an empty result returns the folder path.
            if (files.Length >= 1)
                return files[files.Length - 1];

            return folder;
        }
    }
}
