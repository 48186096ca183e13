/*
 * A user control exposing its DataContext as a DataHistoryVM. When it loads, focus moves to the
 * answer field of ctlPrimaryIndication. Its key previews go to ViewHelper's Enter handling.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorsadex.View
{
    /// <summary>
    /// Interaction logic for DataHistoryView.xaml
    /// </summary>
    public partial class DataHistoryView : UserControl
    {
        public DataHistoryView()
        {
            InitializeComponent();
        }

        public lorsadex.ViewModel.DataHistoryVM ViewModel
        {
            set
            {
                this.DataContext = value;
            }

            get
            {
                // Returns null if the DataContext is not a DataHistoryVM.
                return this.DataContext as lorsadex.ViewModel.DataHistoryVM;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        /// <summary>
        /// Public so callers can move focus back to the answer field after the control has loaded.
        /// </summary>
        public void SetFocus()
        {
            ctlPrimaryIndication.FocusAnswer();
        }

        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ViewHelper.PreviewKeyDown_Enter(sender, e);
        }
    }
}
