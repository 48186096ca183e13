/*
 * Holds the state behind the remote device's configuration control, and converts a remote model
 * into the path of the picture to show for it. Each property setter goes through SetProperty from
 * the CNotifyPropertyChanged base, so bound controls can follow changes. The constructor fills
 * RemoteModels with every value of eRemoteModel, which gives a list control something to bind to.
 * The converter maps UIR2 to its own image and every other value to the default image.
 */
using System.Windows;
using System.Globalization;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using System.Windows.Media.Effects;
using System;
using System.Collections.Generic;

using drabetia.share.devstream;
using drabetia.share.utils;
using lorsadex.data.common;

namespace lorsadex.scope.devices.lorsadexRemote
{
    /// <summary>
    /// This is the View Model class for ctlConfig control (User Control).
    /// </summary>
    public class ctlConfigVM : CNotifyPropertyChanged
    {
        // This ViewModel, since it is being used in a UserControl, needs a reference to its Host Device (For Config, Params, Functions, etc.)
        private IMedDevice medDeviceParent;
        /// <summary>
        /// Host device reference, so that bound controls and commands can reach the device's
        /// configuration and functions.
        /// </summary>
        public IMedDevice MedDeviceParent
        { get { return medDeviceParent; } set { SetProperty(ref medDeviceParent, value); } }

        // The current device Configuration
        private System.Collections.Generic.Dictionary<string, string> config;
        public System.Collections.Generic.Dictionary<string, string> Config
        {
            get 
            { 
                return config; 
            } 
            set 
            { 
                SetProperty(ref config, value);
                SetTextTransport();
            }
        }

        // Transport Text for the controls Text Transport button label.
        private string textTransport;
        public string TextTransport
        { get { return textTransport; } set { SetProperty(ref textTransport, value); } }

        public void SetTextTransport()
        {
        }

        public string TextProtocolID
        {
            // Computed each time the binding reads it, from ProtocolIDold; for example, 5 gives
            // "Protocol ID (5):".
            get { return string.Format("Protocol ID ({0}):", this.ProtocolIDold); }
        }

        private int protocolIDold;
        public int ProtocolIDold
        { get { return protocolIDold; } set { SetProperty(ref protocolIDold, value); } }

        private string protocolIDnew;
        /// <summary>
        /// Kept as a string so that whatever the user types can be held before anyone parses or
        /// range-checks it.
        /// </summary>
        public string ProtocolIDnew
        { get { return protocolIDnew; } set { SetProperty(ref protocolIDnew, value); } }

        private System.Windows.Media.Brush protocolIDforeground;
        public System.Windows.Media.Brush ProtocolIDforeground
        { get { return protocolIDforeground; } set { SetProperty(ref protocolIDforeground, value); } }

        private string _FTDI_Model;
        public string FTDI_Model
        { get { return _FTDI_Model; } set { SetProperty(ref _FTDI_Model, value); } }

        private string _FTDI_Version;
        public string FTDI_Version
        { get { return _FTDI_Version; } set { SetProperty(ref _FTDI_Version, value); } }

        private string _FTDI_Serial;
        public string FTDI_Serial
        { get { return _FTDI_Serial; } set { SetProperty(ref _FTDI_Serial, value); } }

        private mdRemote.eRemoteModel remoteModel;
        public mdRemote.eRemoteModel RemoteModel
        { get { return remoteModel; } set { SetProperty(ref remoteModel, value); } }

        private List<mdRemote.eRemoteModel> remoteModels;
        public List<mdRemote.eRemoteModel> RemoteModels
        { get { return remoteModels; } set { SetProperty(ref remoteModels, value); } }

        public ctlConfigVM()
        {
            // Enum.GetValues returns the members in order of their underlying value, so the list
            // reads UIR1, UIR2, UIR3.
            RemoteModels = new List<mdRemote.eRemoteModel>();
            foreach (var e in Enum.GetValues(typeof(mdRemote.eRemoteModel)))
            {
                RemoteModels.Add((mdRemote.eRemoteModel)e);
            }
        }        

        /// <summary>
        /// Starts as an empty string, so the bound label shows blank until the first key arrives.
        /// </summary>
        private string _RemoteKeyPressed = "";
        public string RemoteKeyPressed { get { return _RemoteKeyPressed; } set { SetProperty(ref _RemoteKeyPressed, value); } }
    }

    /// <summary>
    /// One-way binding converter from an eRemoteModel value to a pack URI string for an image
    /// source.
    /// </summary>
    public class ctlConfigImagePathConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            try
            {
                // The type test runs before the cast, so null or a value of another type falls
                // through to the default image.
                if ((value is mdRemote.eRemoteModel) && ((mdRemote.eRemoteModel)value == mdRemote.eRemoteModel.UIR2))
                {
                    // Pack URIs into the lorsadex.scope assembly, so both images must be built as
                    // resources there.
                    return @"/lorsadex.scope;component/resources/remote-UIR2.png";
                }
            }
            catch (Exception e)
            {
                // A conversion error is logged and then treated like any other value, so the
                // default image is returned.
                CLogger.Log.Error(e);
            }
            // Reached for UIR1, UIR3, null and any other input.
            return @"/lorsadex.scope;component/resources/remote.png";
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Converting back is not supported, so the binding target never writes a value back to
            // the source.
            return DependencyProperty.UnsetValue;
        }
    }
}
