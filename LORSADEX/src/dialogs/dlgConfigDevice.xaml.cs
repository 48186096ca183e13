/*
 * Hosts a device's own configuration control inside a modal window. Init asks the device for its
 * control and exposes it through the view model for binding. It then passes the window and that
 * control to the device's Config method.
 */
using System.Windows;
using System.Windows.Controls;
using System.Linq.Expressions;

using lorsadex.scope;
using drabetia.share.win32;
using lorsadex.data.common;

namespace lorsadex.dialogs
{
    public partial class dlgConfigDevice : Window
    {
        public dlgConfigDevice()
        {
            this.InitializeComponent();
        }

        public dlgConfigDeviceVM ViewModel
        {
            get { return DataContext as dlgConfigDeviceVM; }
            set { DataContext = value; }
        }

        public void Init(Window Owner, IMedDevice medDevice)
        {
            // With no device, the view model stays unset and nothing is bound.
            if (medDevice == null)
                return;

            this.ViewModel = new dlgConfigDeviceVM();

            this.Owner = Owner;
            this.ViewModel.ConfigControl = medDevice.GetConfigControl();
            // This is the same object as ConfigControl, typed for the content binding. It is null
            // if the control is not a UserControl.
            this.ViewModel.ConfigView = this.ViewModel.ConfigControl as UserControl;

            medDevice.Config(this, this.ViewModel.ConfigControl);
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            btnOK.Focus();
        }

        private void btnOK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }
    }

    /// <summary>
    /// SetProperty raises the change notice, so bound content follows each assignment.
    /// </summary>
    public class dlgConfigDeviceVM : CNotifyPropertyChanged
    {
        private ICtlDeviceConfig configControl;
        public ICtlDeviceConfig ConfigControl { get { return configControl; } set { SetProperty<ICtlDeviceConfig> (ref configControl, value); } }
        
        private UserControl configView;
        public UserControl ConfigView { get { return configView; } set { SetProperty<UserControl> (ref configView, value); } }
    }
}
