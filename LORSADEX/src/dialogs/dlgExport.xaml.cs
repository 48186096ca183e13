using System.IO;
using System.Windows;
using lorsadex.data.study;

namespace lorsadex.dialogs
{
    public partial class dlgExport : Window
    {
        public dlgExport()
        {
            InitializeComponent();
        }

        public dlgExportVM ViewModel
        {
            get => DataContext as dlgExportVM;
            set => DataContext = value;
        }

        /// <summary>
        /// Initialize ViewModel when you open dialog.
        /// </summary>
        /// <param name="Owner"></param>
        public void Init(Window Owner, string dstPath, bool showPHI, bool includePHI)
        {
            this.ViewModel = new dlgExportVM();
            this.Owner = Owner;
            //  Specify optional destination Folder for Test, since tests are held in an encoded sub-folder.
            //  This string must be empty, nothing or defined.
            this.ViewModel.DstPath = dstPath;

            //  Initialize Dialog Values.
            this.ViewModel.Drives = DriveInfo.GetDrives();
            //  Initialize Selection of Default Drive
            if (!SelectedDrive(DriveType.Removable))
            {
                SelectedDrive(DriveType.Network);
            }

            //  PHI - Protected Health Information PHI can be included or excluded and change export.
            ctlExportPHI.Init(showPHI, includePHI);
            this.ViewModel.ShowExportType = showPHI;

            this.ViewModel.IsCheckedJSON = false;
        }

        /// <summary>
        /// Selects the first drive of this type, in DriveInfo.GetDrives order.
        /// </summary>
        bool SelectedDrive(DriveType driveType)
        {
            //  Is this driveType defined on this device? 
            //  Remove, Network etc then set SelectedDrive to that type if its defined and return true
            foreach (var drive in this.ViewModel.Drives)
            {
                if (drive.DriveType == driveType)
                {
                    this.ViewModel.SelectedDrive = drive;
                    return true;
                }
            }
            //  Else return false
            return false;
        }

        /// <summary>
        /// make a windows path string
        /// </summary>
        /// <returns>"The full name including drive and directory"</returns>
        public string DstPath()
        {
            // Returns null when no drive is selected, so callers must check before use.
            if (this.ViewModel == null || this.ViewModel.SelectedDrive == null)
                return null;

            var root = this.ViewModel.SelectedDrive.RootDirectory.ToString();
            if (string.IsNullOrWhiteSpace(root))
                return null;

            // For example, root "E:\" with "Tests\A" gives "E:\Tests\A". A rooted DstPath replaces
            // the drive root entirely.
            root = Path.Combine(root, this.ViewModel.DstPath ?? string.Empty);
            return root;
        }

        public bool IncludePHI()
        {
            // Returns false when the PHI control or its view model is missing.
            return ctlExportPHI?.ViewModel?.IEPHI == controls.ctlExportPHIVM.eIncludeExclude.Include;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            // A guard in addition to the disabled OK button, in case the selection is cleared.
            if (this.ViewModel.SelectedDrive == null)
            {
                this.DialogResult = false;
                return;
            }

            this.DialogResult = true;
        }
    }
}
