/*
 * Lists the registered medical devices and reports which one the user wants to configure. The
 * control is its own DataContext so the XAML can bind to MedDevices. Each config button carries
 * its device in Tag, and a click passes that device to whatever handler is assigned to
 * OnConfigItem. CConverterDeviceForeground picks a device's text colour from its connection flag.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;

namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlConfigDevices.xaml
    /// </summary>
    public partial class ctlConfigDevices : UserControl
    {
        #region Init

        public ctlConfigDevices()
        {
            InitializeComponent();

            // Makes MedDevices bindable from the control's own XAML.
            this.DataContext = this;
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {

        }
        #endregion

        public void Save()
        {
        }

        public ObservableCollection<IMedDevice> MedDevices
        {
            get
            {
                // Returns the shared collection itself, so changes to it show up in the list.
                return CMedDevices.MedDevices;
            }
        }

        public Action<IMedDevice> OnConfigItem { get; set; }
        public void Raise_OnConfigItem(IMedDevice medDevice)
        {
            if (OnConfigItem != null)
            {
                // With no handler assigned, the click has no effect.
                OnConfigItem(medDevice);
            }
        }

        private void ConfigItem(object sender)
        {
            Button button = sender as Button;
            if (button != null)
            {
                // Buttons whose Tag is not an IMedDevice are ignored.
                IMedDevice medDevice = button.Tag as IMedDevice;

                if (medDevice != null)
                {
                    this.Raise_OnConfigItem(medDevice);
                }
            }
        }

        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // The click is marked handled so it does not bubble to parent elements.
            e.Handled = true;
            this.ConfigItem(sender);
        }
    }

    public class CConverterDeviceForeground : System.Windows.Data.IMultiValueConverter
    {
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool? IsConnected = null;
            try
            {
                // Green only when the first bound value is boolean true. Null, missing or false
                // values give Black, and a non-boolean value makes the cast throw, which is caught
                // and also gives Black.
                IsConnected = 
                    ((values != null) 
                    && (values.Length >=1)
                    && (values[0] != null)
                    && ((bool)values[0]));
            }
            catch 
            {
            }

            if (IsConnected == true)
            {
                return System.Windows.Media.Brushes.Green;
            }

            return System.Windows.Media.Brushes.Black;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter: converting back is not supported.
            throw new NotSupportedException();
        }
    }
}
