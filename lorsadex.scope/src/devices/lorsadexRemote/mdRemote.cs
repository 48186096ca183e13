/*
 * Drives a remote-control receiver reached through an FTDI serial stream and turns its frames into
 * remote commands. Open creates the sync stream, pushes the protocol filter and model settings
 * into it and starts the polling thread. ThreadDoIt then opens the port on demand, reads frames,
 * and forwards each recognized key with its repeat flag to CMedDevices.Remote. A stopwatch,
 * restarted on each key and on each port open, lets the thread close the port after a long idle
 * spell; a later cycle reopens it. CaptureKeysStart and CaptureKeysStop set or clear a direct key
 * handler on the same sync stream.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Windows;
using drabetia.share.devstream;
using drabetia.share.utils;

namespace lorsadex.scope.devices.lorsadexRemote
{
    public class mdRemote : CMedDevice,IModRemote
    {
        #region private properties
        private CSyncStreamRemote _syncStream;
        /// <summary>
        /// Idle timer for the port: restarted when the stream opens and when a key is pressed, and
        /// read at the end of every thread cycle.
        /// </summary>
        private Stopwatch stopWatch = new Stopwatch();
        #endregion

        #region Enums

        public enum eRemoteModel
        {
            UIR1 = 1,
            UIR2 = 2
        }

        #endregion

        #region public properties

        public const String paramProtocolFilter = "ProtocolFilter";
        public const String paramRemoteModel = "RemoteModel";

        #endregion

        #region Constructor, Destructor, Open

        public mdRemote()
        {
            // Model text shown until a stream opens, when it is replaced with the FTDI port
            // description and COM port.
            Model = "RCV3000";
        }

        // Get Default Config, for each parameter, use the leaf-most parsed value, not the default value, in case
        //  the non-default value has been loaded and overrided the default
        public override Dictionary<string, string> ConfigDefault()
        {
            Dictionary<string, string> Config = base.ConfigDefault();

            // Inclusion Condition
            Config[configKeyActive] = true.ToString();

            Config["CDevStream"] = "CDevFTDI";
            Config[CDevFTDI.FormatKeyName("PortDescription")] = "RCV3000";
            Config[CDevSerial.FormatKeyName("PortName")] = "AUTO FTDI Chip";
            Config[CDevSerial.FormatKeyName("PortNameAutoFTDI")] = "RCV3000";
            Config[CDevSerial.FormatKeyName("BaudRate")] = "9600";

            // parameter specific to Remote
            Config[paramProtocolFilter] = CSyncStreamRemote.ProtocolFilterDefault.ToString();
            Config[paramRemoteModel] = CSyncStreamRemote.RemoteModelDefault.ToString();

            return Config;
        }

        public override Window GetConfigDlg()
        {
            return new dlgConfigure();
        }

        public override void RefreshConfig()
        {
            base.RefreshConfig();

            // Until Open builds the sync stream there is nothing to push the remote settings into;
            // Open calls RefreshConfig again right after creating it.
            if (_syncStream == null)
                return;

            // Missing keys fall back to the CSyncStreamRemote defaults; a stored value that is not
            // an integer makes Convert.ToInt32 throw.
            _syncStream.ProtocolFilter = Convert.ToInt32(ParseConfigParam(config, paramProtocolFilter, CSyncStreamRemote.ProtocolFilterDefault.ToString()));
            _syncStream.RemoteModel = Convert.ToInt32(ParseConfigParam(config, paramRemoteModel, CSyncStreamRemote.RemoteModelDefault.ToString()));
        }

        public override void Open(Dictionary<string, string> config)
        {
            base.Open(config);

            // always called on the main UI thread, and only called once when the mdRemote is first
            //  specified
            _syncStream = new CSyncStreamRemote();
            RefreshConfig();

            CreateThread();
            // Poll once a second until ThreadDoIt gets the port open, after which it drops to 20
            // ms.
            ThreadSleep_mSec = 1000;
        }

        public override string deviceName { get { return "Remote"; } }

        public override string deviceNameManufacturedBy { get { return "Example Medical"; } }

        #endregion

        #region ICtlDeviceConfig support

        public override ICtlDeviceConfig GetConfigControl()
        {
            return new ctlConfig();
        }
        #endregion

        #region IModRemote support

        public void CaptureKeysStart(Action<eRemoteCommand> keyPressedHandler)
        {
            // Before Open there is no sync stream, and the handler is dropped, not stored for
            // later.
            if (_syncStream == null)
                return;

            _syncStream.OnKeyPressedHandler = keyPressedHandler;
        }

        public void CaptureKeysStop()
        {
            // Passing null clears the handler on the sync stream.
            CaptureKeysStart(null);
        }

        #endregion

        #region thread methods

        protected override void ThreadDoIt()
        {
            // if we have an IsConfigDirty() then load the config
            if (IsConfigDirtry)
                // on parameter change, and before the Open device open, update any device specific config parameters
                //  on this following thread cycle
                RefreshConfig();

            if (devStream == null)
            {
                // Detach the sync stream from any previous stream before reopening, so it holds
                // nothing while the port is closed.
                _syncStream.SetStream(null);
                OpenDevStream();

                // if the stream isn't open, wait longer, lower cpu utilization
                if (devStream == null)
                {
                    ThreadSleep_mSec = 1000;
                    return;
                }

                _syncStream.SetStream(devStream);
                ThreadSleep_mSec = 20;

                // Restarting here gives a freshly opened port the full idle period before it can
                // be closed again.
                stopWatch.Restart();

                if (devStream is CDevSerial)
                {
                    Model = String.Format("{0}, {1}", ((CDevSerial)devStream).FTDI_PortDescription, ((CDevSerial)devStream).FTDI_COMPort);
                    Version = String.Format("{0}, {1}", ((CDevSerial)devStream).FTDI_DriverVersion, ((CDevSerial)devStream).FTDI_LibraryVersion);
                    Serial = ((CDevSerial)devStream).FTDI_SerialNumber;
                }
                else if (devStream is CDevFTDI)
                {
                    Model = String.Format("{0}, {1}", ((CDevFTDI)devStream).FTDI_PortDescription, ((CDevFTDI)devStream).FTDI_COMPort);
                    Version = String.Format("{0}, {1}", ((CDevFTDI)devStream).FTDI_DriverVersion, ((CDevFTDI)devStream).FTDI_LibraryVersion);
                    Serial = ((CDevFTDI)devStream).FTDI_SerialNumber;
                }

                CLogger.Log.Info("Remote Model: {0}, Version: {1}, Serial: {2}", Model, Version, Serial);
            }

            _syncStream.NoKeyPressedCheck();

            // try to read available frames
            if (_syncStream.Read() > 0)
            {
                // Only a synced frame is decoded. The frame buffer is cleared after decoding
                // whether or not ProcessKey threw, so a bad frame is dropped, not retried on the
                // next cycle.
                if (_syncStream.IsFrameSynced())
                {
                    try
                    {
                        _syncStream.ProcessKey();

                        if (_syncStream.KeyPressed())
                        {
                            stopWatch.Restart();
                            // MappedKey and IsRepeat describe the frame just processed, and the
                            // repeat flag travels with the command.
                            CMedDevices.Remote.SendRemoteCommand(_syncStream.MappedKey(), _syncStream.IsRepeat);
                        }
                    }
                    catch (Exception ex)
                    {
                        if (CLogger.Log != null) CLogger.Log.Error(ex);
                    }

                    _syncStream.ClearFrameBuffer();
                }
            }


            // after 30 minutes of no valid remote command, close and release the comport,
            //  by calling CloseDevStream
            if (stopWatch.Elapsed.Minutes > 30)
                CloseDevStream();
        }

        #endregion
    }
}
