/*
 * Lets the user pick a host audio device or the native option. Init stores the current device,
 * shows Native in green when none is chosen, and loads the host devices for the bound list. Native
 * sets AudioDevice to null, while a device button carries its MMDevice in Tag and sets that.
 * Either choice closes with DialogResult true, and the caller reads ViewModel.AudioDevice as the
 * result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using lorsadex.data.common;
using lorsadex.scope;

namespace lorsadex.dialogs
{
    public partial class dlgSelectAudioDevice : Window
    {
        public dlgSelectAudioDevice()
        {
            InitializeComponent();
        }
        public dlgSelectAudioDeviceVM ViewModel { get { return this.DataContext as dlgSelectAudioDeviceVM; } set { this.DataContext = value; } }
        public void Init(Window Owner, NAudio.CoreAudioApi.MMDevice AudioDevice)
        {
            ViewModel = new dlgSelectAudioDeviceVM();
            this.Owner = Owner;
            ViewModel.AudioDevice = AudioDevice;

            if (AudioDevice == null)
            {
                btnNative.Foreground = Brushes.Green;
            }
            // The list is fetched after the current device is set, so binding shows the selection
            // together with the choices.
            ViewModel.AudioDevices = CMedDevices.GetHostAudioDevices();

        }
        private void btnNative_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.AudioDevice = null;
            this.DialogResult = true;
        }
        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // A button whose Tag is not an MMDevice does nothing, and the dialog stays open.
                NAudio.CoreAudioApi.MMDevice mmDevice = button.Tag as NAudio.CoreAudioApi.MMDevice;
                if (mmDevice != null)
                {
                    ViewModel.AudioDevice = mmDevice;
                    this.DialogResult = true;
                }
            }

        }
    }

    /// <summary>
    /// Bindable state for the audio device dialog: the chosen device, which is null for native, and
    /// the list of host devices.
    /// </summary>
    public class dlgSelectAudioDeviceVM : CNotifyPropertyChanged
    {
        private NAudio.CoreAudioApi.MMDevice audioDevice;
        private NAudio.CoreAudioApi.MMDeviceCollection audioDevices;
        public NAudio.CoreAudioApi.MMDevice AudioDevice { get { return audioDevice; } set { SetProperty(ref audioDevice, value); } }
        public NAudio.CoreAudioApi.MMDeviceCollection AudioDevices { get { return audioDevices; } set { SetProperty(ref audioDevices, value); } }
    }
}
