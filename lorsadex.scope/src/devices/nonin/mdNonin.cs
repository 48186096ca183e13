using System.Collections.Generic;
using drabetia.share.devstream;

namespace lorsadex.scope.devices.nonin
{
    internal class mdNonin : CMedDevice
    {
        #region private members

        private CModPPG _modulePPG = null;
        private CSyncStreamNonin _syncStream = null;
        #endregion

        #region base class overrides


        // Get Default Config, for each parameter, use the leaf-most parsed value, not the default value, in case
        //  the non-default value has been loaded and overrided the default
        public override Dictionary<string, string> ConfigDefault()
        {
            Dictionary<string, string> Config = base.ConfigDefault();

            Config["CDevStream"] = "CDevSerial";

            // The port is fixed here, with no FTDI auto-detection.
            Config[CDevSerial.FormatKeyName("PortName")] = "COM8";
            Config[CDevSerial.FormatKeyName("BaudRate")] = "9600";

            return Config;
        }

        public override System.Windows.Window GetConfigDlg()
        {
            return new dlgConfigure();
        }

        public override void Open(Dictionary<string, string> config)
        {
            base.Open(config);

            // base.Open must come first, because the sync stream is handed devStream as it stands
            // afterwards.
            _syncStream = new CSyncStreamNonin(devStream);

            // Clearing first keeps a repeated Open from adding a second PPG module.
            ClearModalities();
            _modulePPG = new CModPPG(this, _syncStream);
            AddModality(_modulePPG);

            CreateThread();
        }

        public override void SetModeSafe()
        {
            devStream?.Write(new byte[] { 0x09 });
        }

        public override string deviceName { get { return "PPG"; } }

        public override string deviceNameManufacturedBy { get { return "Nonin"; } }

        #endregion

        #region thread methods

        protected override void ThreadDoIt()
        {
            // The port is opened here, as the other devices do, and retried once a second until
            // it opens; the sync stream reads from it from then on.
            if (devStream == null)
            {
                ThreadSleep_mSec = 1000;
                OpenDevStream();
                if (devStream == null)
                    return;
                _syncStream.SetStream(devStream);
                ThreadSleep_mSec = 20;
            }

            // This drains every complete, synced frame in one cycle and stops at the first partial
            // or unsynced one.
            while (_syncStream.Read() > 0 && _syncStream.IsFrameSynced())
            {
                _modulePPG.ProcessFrame();

                _syncStream.NextFrame();
            }

            // This runs once per cycle, even when no frame was processed.
            _modulePPG.EnqueueEnd();
        }

        #endregion

    }
}
