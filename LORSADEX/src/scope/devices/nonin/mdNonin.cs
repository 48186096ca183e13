using lorsadex.scope.winWave;
using System.Collections.Generic;
using drabetia.share.devstream;

namespace lorsadex.scope.devices.nonin
{
    class mdNonin : CMedDevice
    {
        // Members
        CModPPG _modulePPG;
        CSyncStreamNonin _syncStream;

        // Called by base class ctor
        public override Dictionary<string, string> ConfigDefault()
        {
            // Starts from the base defaults and replaces only the stream type and the serial port
            // settings.
            Dictionary<string, string> config = base.ConfigDefault();
            config["CDevStream"] = nameof(CDevSerial);
            config[CDevSerial.FormatKeyName(nameof(CDevSerial.PortName))] = "COM3";
            config[CDevSerial.FormatKeyName(nameof(CDevSerial.BaudRate))] = "9600";
            return config;
        }

        // base
        public override System.Windows.Window GetConfigDlg()
        {
            return new dlgConfigure();
        }

        // Called from MedDeviceCtlContainer
        public override void Open(Dictionary<string, string> config)
        {
            // The order matters here. The stream is opened first, the sync stream wraps it, and
            // the PPG module is registered before the reader thread starts, so the thread never
            // sees a null module.
            base.Open(config);
            OpenDevStream();
            _syncStream = new CSyncStreamNonin(devStream);
            // Drops modalities from a previous Open so a reopen does not register the PPG module
            // twice.
            ClearModalities();
            _modulePPG = new CModPPG(this, _syncStream);
            AddModality(_modulePPG);
            CreateThread();
        }

        // Called from base.TurnOffDevices()
        public override void SetModeSafe()
        {
            // Stop sending

            // stream used to be passed in, but base.devStream may need to be closed and re-open if the configuration changes
            // so pass base.devStream at runtime
            if (devStream != null)
                devStream.Write(new byte[] { 0x09 });
        }

        // overload
        public override string deviceName
        {
            get
            {
                return "PPG";
            }
        }

        public override string deviceNameManufacturedBy
        {
            get
            {
                return "Nonin";
            }
        }

        // Called from thread
        protected override void ThreadDoIt()
        {
            // Stops as soon as Read returns 0 or the buffer does not yet hold a synced frame.
            // NextFrame must follow each processed frame, or the same frame would be decoded
            // again.
            while (_syncStream.Read() > 0 && _syncStream.IsFrameSynced())
            {
                _modulePPG.ProcessFrame();

                _syncStream.NextFrame();
            }

            // Runs once per pass, even when no frame was processed.
            _modulePPG.EnqueueEnd();
        }

    }
}
