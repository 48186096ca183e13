/*
 * Export option control: Init gives it a fresh ctlExportPHIVM as DataContext and maps includePHI
 * true/false to Include/Exclude.
 */
using System.Windows.Controls;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlExportPHI.xaml
    /// </summary>
    public partial class ctlExportPHI : UserControl
    {
        public ctlExportPHI()
        {
            InitializeComponent();
        }

        public ctlExportPHIVM ViewModel
        {
            // Returns null if DataContext holds anything other than a ctlExportPHIVM.
            get { return this.DataContext as ctlExportPHIVM; }
            set { this.DataContext = value; }
        }
        public void Init(bool showPHI, bool includePHI)
        {
            // Each Init replaces any earlier view model rather than updating it.
            this.ViewModel = new ctlExportPHIVM();
            this.ViewModel.ShowPHI  = showPHI;
            this.ViewModel.IEPHI = includePHI? ctlExportPHIVM.eIncludeExclude.Include : ctlExportPHIVM.eIncludeExclude.Exclude;
        }

    }
}
