using lorsadex.Controller;
using lorsadex.View;
using System.Windows.Controls;


namespace lorsadex.ViewModel
{
    /// <summary>
    /// Holds the screen views and the one currently displayed.
    /// </summary>
    public class PrimaryVM : BaseVM
    {
        public PrimaryVM(PrimaryController Controller) : base(Controller)
        {
        }

        // Property using the background color assigned to the institution
        public string AppBackground
        {
            // Yields null when the model, its settings or the colour entry is missing. No change
            // notification is raised, so a later config change won't reach the binding.
            get { return this.Model?.ConfigSettings?.ConfigAppColor?.AppBackground; }
        }

        // Initially displayed view
        private UserControl activeView;
        public UserControl ActiveView
        {
            get => activeView;
            // Assigning a view notifies the binding, which swaps the displayed screen.
            set => SetProperty(ref activeView, value);
        }

        // Property to store the Study View
        private StudyView studyView;
        public StudyView StudyView
        {
            get { return studyView; }
            set { SetProperty(ref studyView, value); }
        }

        // Property to store the Data View
        private DataView dataView;
        public DataView DataView
        {
            get { return dataView; }
            set { SetProperty(ref dataView, value); }
        }

        // Property to store the Report View
        private ReportView reportView;
        public ReportView ReportView
        {
            get { return reportView; }
            set { SetProperty(ref reportView, value); }
        }
    }
}
