using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Diagnostics;

using drabetia.share.utils;
using drabetia.share.devstream;
using lorsadex.data;

namespace lorsadex.scope.devices.lorsadexRemote
{
    /// <summary>
    /// The device driver for the remote receiver. ConfigDefault selects an FTDI stream with serial
    /// port settings, plus the protocol filter and remote model. Open creates the sync stream,
    /// applies the configuration and starts the worker thread. Each ThreadDoIt cycle reloads a
    /// changed configuration and reopens a missing stream, retrying every second, then polling
    /// every 20 ms. It then reads bytes, processes a key when a frame is synced, and closes the
    /// stream after a long time with no key. CaptureKeysStart routes decoded keys to a caller's
    /// handler.
    /// </summary>
    public class mdRemote : CMedDevice, IModRemote
    {
        /// <summary>
        /// Available Remote Models or audible playback sounds for the Remote.
        /// </summary>
        public enum eRemoteModel { UIR1 = 1, UIR2 = 2, UIR3 = 3 }
        /// <summary>
        /// The same key text is used as the literal "ProtocolFilter" in dlgConfigure.
        /// </summary>
        public const string paramProtocolFilter = "ProtocolFilter";
        public const string paramRemoteModel = "RemoteModel";

        #region CMedDevice implementation
        /// <summary>
        /// Device Name
        /// </summary>
        public override string deviceName
        {
            get { return "Remote"; }
        }
        /// <summary>
        /// Device Maker
        /// </summary>
        public override string deviceNameManufacturedBy
        {
            get { return "Example Instruments Ltd"; }
        }

        public mdRemote() : base()
        {
            Model = "RCV3000";
        }

        /// <summary>
        /// Get Default Configuration
        /// </summary>
        /// <returns></returns>
        public override Dictionary<string, string> ConfigDefault()
        {
            // Starts from the base defaults and then overrides the entries for this device.
            var cfg = base.ConfigDefault();
            cfg[CMedDevice.configKeyActive] = bool.TrueString;
            // Names the stream class that the base uses to open the device.
            cfg["CDevStream"] = typeof(CDevFTDI).Name;

            cfg[CDevFTDI.FormatKeyName("PortDescription")] = "RCV3000";
            cfg[CDevSerial.FormatKeyName("PortName")] = "AUTO FTDI Chip";
            cfg[CDevSerial.FormatKeyName("PortNameAutoFTDI")] = "RCV3000";
            cfg[CDevSerial.FormatKeyName("BaudRate")] = "9600";

            cfg[mdRemote.paramProtocolFilter] = CSyncStreamRemote.ProtocolFilterDefault.ToString();
            cfg[mdRemote.paramRemoteModel] = CSyncStreamRemote.RemoteModelDefault.ToString();
            return cfg;
        }

        /// <summary>
        /// Get DeviceConfig dialog
        /// </summary>
        /// <returns></returns>
        public override Window GetConfigDlg()
        {
            return new dlgConfigure();
        }
        /// <summary>
        /// Refresh the Config parameters
        /// </summary>
        public override void RefreshConfig()
        {
            base.RefreshConfig();
            // _syncStream is null before Open, so a refresh before Open only applies the base
            // settings.
            if (_syncStream != null)
            {
                // Convert.ToInt32 throws if the stored text is not numeric.
                _syncStream.ProtocolFilter = System.Convert.ToInt32(ParseConfigParam(config, paramProtocolFilter, CSyncStreamRemote.ProtocolFilterDefault.ToString()));
                _syncStream.RemoteModel = System.Convert.ToInt32(ParseConfigParam(config, paramRemoteModel, CSyncStreamRemote.RemoteModelDefault.ToString()));
            }
        }

        private CSyncStreamRemote _syncStream;
        private Stopwatch stopWatch = new Stopwatch();

        /// <summary>
        /// Open
        /// </summary>
        public override void Open(Dictionary<string, string> config)
        {
            base.Open(config);
            // The sync stream exists before RefreshConfig, so the filter and model are applied to
            // it. It exists before CreateThread, so ThreadDoIt finds it non-null.
            _syncStream = new CSyncStreamRemote();
            RefreshConfig();
            CreateThread();
            // The first poll interval is one second, which matches the retry interval when no
            // stream is open.
            ThreadSleep_mSec = 1000;
        }

        /// <summary>
        /// Get ConfigControl.
        /// </summary>
        /// <returns></returns>
        public override ICtlDeviceConfig GetConfigControl()
        {
            return new ctlConfig();
        }

        public void CaptureKeysStart(Action<eRemoteCommand> keyPressedHandler)
        {
            // Does nothing before Open. Passing null removes the handler, which is how
            // CaptureKeysStop works.
            if (_syncStream != null)
                _syncStream.OnKeyPressedHandler = keyPressedHandler;
        }

        public void CaptureKeysStop()
        {
            CaptureKeysStart(null);
        }

        protected override void ThreadDoIt()
        {
            if (base.IsConfigDirtry)
                RefreshConfig();
            if (devStream == null)
            {
                // Detaches the sync stream from the old stream before the base tries to reopen it.
                _syncStream.SetStream(null);
                base.OpenDevStream();
                if (devStream == null)
                {
                    // Opening failed, so try again in one second.
                    ThreadSleep_mSec = 1000;
                    return;
                }
                _syncStream.SetStream(devStream);
                // Poll every 20 ms while connected. The idle timer restarts so the timeout counts
                // from the connection.
                ThreadSleep_mSec = 20;
                stopWatch.Restart();
                // Copies the port, driver and serial details from whichever stream type was
                // opened, for the configuration dialog and the log.
                if (devStream is CDevSerial)
                {
                    this.Model = string.Format("{0}, {1}", (devStream as CDevSerial).FTDI_PortDescription, (devStream as CDevSerial).FTDI_COMPort);
                    this.Version = string.Format("{0}, {1}", (devStream as CDevSerial).FTDI_DriverVersion, (devStream as CDevSerial).FTDI_LibraryVersion);
                    this.Serial = (devStream as CDevSerial).FTDI_SerialNumber;
                }
                else if (devStream is CDevFTDI)
                {
                    this.Model = string.Format("{0}, {1}", (devStream as CDevFTDI).FTDI_PortDescription, (devStream as CDevFTDI).FTDI_COMPort);
                    this.Version = string.Format("{0}, {1}", (devStream as CDevFTDI).FTDI_DriverVersion, (devStream as CDevFTDI).FTDI_LibraryVersion);
                    this.Serial = (devStream as CDevFTDI).FTDI_SerialNumber;
                }
                CLogger.Log.Info("Remote Model: {0}, Version: {1}, Serial: {2}", this.Model, this.Version, this.Serial);
            }
            // Runs on every cycle, including cycles with no new bytes.
            _syncStream.NoKeyPressedCheck();
            if (_syncStream.Read() > 0)
            {
                if (_syncStream.IsFrameSynced())
                {
                    try 
                    {
                        _syncStream.ProcessKey();
                        if (_syncStream.KeyPressed())
                        {
                            stopWatch.Restart();
                        }
                    }
                    catch (Exception e)
                    {
                        if (CLogger.Log != null)
                            CLogger.Log.Error(e);
                    }
                    // Cleared after each synced frame, whether or not processing threw.
                    _syncStream.ClearFrameBuffer();
                }
            }
            // Elapsed is reset on connection and on each key press, so this closes the stream once
            // the minutes component of the idle time passes 30. The stream-is-null branch then
            // reopens it on a later cycle.
            if (stopWatch.Elapsed.Minutes > 30)
                CloseDevStream();
        }

        #endregion
    }
}
