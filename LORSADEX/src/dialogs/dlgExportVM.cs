using System.IO;
using lorsadex.data.common;
using lorsadex.data.study;

namespace lorsadex.dialogs
{
    /// <summary>
    /// SetProperty raises change notifications, so OK's IsEnabled and the path text follow
    /// SelectedDrive and DstPath.
    /// </summary>
    public class dlgExportVM : CNotifyPropertyChanged
    {
        private DriveInfo[] drives;
        private DriveInfo selectedDrive;
        private string dstPath;
        private bool showExportType;
        private bool isCheckedJSON;

        /// <summary>
        /// This is a snapshot taken in Init, so drives attached later do not appear until the
        /// dialog reopens.
        /// </summary>
        public DriveInfo[] Drives
        {
            get => drives;
            set => SetProperty(ref drives, value);
        }

        public DriveInfo SelectedDrive
        {
            get => selectedDrive;
            set => SetProperty(ref selectedDrive, value);
        }

        public string DstPath
        {
            get => dstPath;
            set => SetProperty(ref dstPath, value);
        }

        /// <summary>
        /// Do not show Export Radio Buttons if that data is not possible. No WAV = no Excel and No JSON. WAV is PHI excludable.
        /// </summary>
        public bool ShowExportType
        {
            get => showExportType;
            set => SetProperty(ref showExportType, value);
        }

        /// <summary>
        /// True = JSON, False = Excel
        /// </summary>
        public bool IsCheckedJSON
        {
            get => isCheckedJSON;
            set => SetProperty(ref isCheckedJSON, value);
        }
    }
}
