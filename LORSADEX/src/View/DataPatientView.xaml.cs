/*
 * Code-behind for the patient data user control. It exposes DataContext as a DataPatientVM and
 * moves keyboard focus to the first usable field when the control loads. It opens a combo box
 * drop-down as soon as the box gets focus, and passes preview key presses to
 * ViewHelper.PreviewKeyDown_Enter.
 */
using lorsadex.data.config;
using lorsadex.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorsadex.View
{
    /// <summary>
    /// Interaction logic for DataPatientView.xaml
    /// </summary>
    public partial class DataPatientView : UserControl
    {
        public DataPatientView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Return ViewModel for this UserControl
        /// It type cast DataContext to the right ViewModel
        /// Set DataContext to given ViewModel
        public DataPatientVM ViewModel
        {
            // Uses as rather than a cast, so this yields null when DataContext is unset or holds
            // another type.
            get => DataContext as DataPatientVM;
            set => DataContext = value;
        }

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        /// <summary>
        /// Focuses fields in a fixed priority order: LastName when it is enabled, otherwise the
        /// first visible one of ExamBy1, ReadBy1, RefBy1, RefBy2, Description and Room. If none
        /// qualifies, focus is left where it was.
        /// </summary>
        public void SetFocus()
        {
            if (LastName.IsEnabled)
            {
                LastName.Focus();
            }
            else if (ExamBy1.Visibility == Visibility.Visible)
            {
                ExamBy1.Focus();
            }
            else if (ReadBy1.Visibility == Visibility.Visible)
            {
                ReadBy1.Focus();
            }
            else if (RefBy1.Visibility == Visibility.Visible)
            {
                RefBy1.Focus();
            }
            else if (RefBy2.Visibility == Visibility.Visible)
            {
                RefBy2.Focus();
            }
            else if (Description.Visibility == Visibility.Visible)
            {
                Description.Focus();
            }
            else if (Room.Visibility == Visibility.Visible)
            {
                Room.Focus();
            }
        }

        /// <summary>
        /// Opens the drop-down as soon as the box gets focus, so the user can pick an answer right
        /// after tabbing in; a sender that is not a ComboBox is ignored.
        /// </summary>
        private void ctlAnswer_GotFocus(object sender, RoutedEventArgs e)
        {
            if (sender is ComboBox combo)
            {
                combo.IsDropDownOpen = true;
            }
        }

        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ViewHelper.PreviewKeyDown_Enter(sender, e);
        }

        #endregion

    }
}
