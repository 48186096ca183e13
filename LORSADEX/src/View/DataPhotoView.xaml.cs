/*
 * Code-behind for the photo data user control. On load it shows the view model's preview image in
 * imgCameraPreview. Each insert or remove button carries its PhotoCache item in Tag, and a click
 * hands that item to MovePhotoFromAvailableToSelected or MovePhotoFromSelectedToAvailable on the
 * view model. Preview key presses go to ViewHelper.PreviewKeyDown_Enter.
 */
using lorsadex.data.common;
using lorsadex.ViewModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorsadex.View
{
    /// <summary>
    /// Interaction logic for DataPhotoView.xaml
    /// </summary>
    public partial class DataPhotoView : UserControl
    {
        public DataPhotoView()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Return ViewModel for this UserControl
        /// It type cast DataContext to the right ViewModel
        /// Set DataContext to given ViewModel
        public DataPhotoVM ViewModel
        {
            get => DataContext as DataPhotoVM;
            set => DataContext = value;
        }

        #region Events
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // The null-conditional leaves the image without a source when no DataPhotoVM is set.
            // The field is read once at load, so a later reassignment of _previewImage is not
            // shown here.
            imgCameraPreview.Source = ViewModel?._previewImage;

            SetFocus();
        }

        public void SetFocus()
        {
            //Nothing to Focus on yet
        }

        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            ViewHelper.PreviewKeyDown_Enter(sender, e); 
        }
        private void btnInsert_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                // A Tag that is not a PhotoCache becomes null before it reaches the view model.
                PhotoCache photo = button.Tag as PhotoCache;
                ViewModel.MovePhotoFromAvailableToSelected(photo);
            }
        }
        private void btnRemove_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button button)
            {
                PhotoCache photo = button.Tag as PhotoCache;
                ViewModel.MovePhotoFromSelectedToAvailable(photo);
            }
        }
        private void UserControl_Loaded_1(object sender, RoutedEventArgs e)
        {

        }
        #endregion
    }
}
