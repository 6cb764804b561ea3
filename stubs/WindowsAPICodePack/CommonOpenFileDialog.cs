// Stand-in for the WindowsAPICodePack package (not served here): the folder and file picker that
// 001_DordeDor's MainWindow uses, handed on to WPF's OpenFolderDialog and OpenFileDialog.
using Microsoft.Win32;

namespace Microsoft.WindowsAPICodePack.Dialogs
{
    public enum CommonFileDialogResult
    {
        Ok = 1,
        Cancel = 2
    }

    public class CommonOpenFileDialog
    {
        public string InitialDirectory { get; set; }
        public bool IsFolderPicker { get; set; }
        public string Title { get; set; }
        public string DefaultFileName { get; set; }
        public string DefaultExtension { get; set; }
        public string FileName { get; private set; }

        /// <summary>
        /// A picked file need not exist yet, so an export can name a new destination.
        /// </summary>
        public CommonFileDialogResult ShowDialog()
        {
            if (IsFolderPicker)
            {
                var folderDialog = new OpenFolderDialog { InitialDirectory = InitialDirectory, Title = Title };
                FileName = folderDialog.ShowDialog() == true ? folderDialog.FolderName : null;
            }
            else
            {
                var fileDialog = new OpenFileDialog
                {
                    InitialDirectory = InitialDirectory,
                    Title = Title,
                    FileName = DefaultFileName,
                    DefaultExt = DefaultExtension,
                    CheckFileExists = false
                };
                FileName = fileDialog.ShowDialog() == true ? fileDialog.FileName : null;
            }

            return FileName != null ? CommonFileDialogResult.Ok : CommonFileDialogResult.Cancel;
        }
    }
}
