/*
 * Runs a device whose stream type defaults to CDevUSB. Config helpers fill in or overwrite the
 * port, host-audio and MPI-port-mask entries. Open builds one CSyncStreamVL, registers modalities
 * that all share it, and starts the worker thread. Each ThreadDoIt pass either tries to bring up a
 * missing stream through firmware-update startup, or services a pending hard reset, firmware work,
 * command commit and frame reading; each synced frame is offered to the modalities in registration
 * order until one accepts it. Close cancels self-test, powers each modality off and requests a
 * hard reset.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Threading.Tasks;

using drabetia.share.utils;
using drabetia.share.winusb;
using drabetia.share.devstream;

using lorsadex.data.scope.wave;
using lorsadex.data;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    public class mdVL4000 : CMedDevice
    {
        public const string paramHostAudioOn = "HostAudioOn";
        public const string paramHostAudioOnDefault = "false";

        public const string paramMpiPortMask = "MpiPortMask";
        public const string paramMpiPortMaskDefault = "0x3f";

        public const string paramPort_USB_GUID_DFU_Rev1 = "{6E45736A-2B1B-4078-B772-B3AF2B6FDE1C}";
        public const string paramPort_USB_GUID_DFU_Rev2 = "{9317A43A-2A73-40F5-A9DF-34B8713257BC}";
        public const string paramPort_USB_GUID_3400 = "{29849A19-850B-46FA-9C2E-B4B73C43BBA1}";
        public const string paramPort_USB_GUID_20000 = "{0F40D4AC-0B10-4880-B47F-FA6B823AE66F}";
        public const string paramPort_USB_GUID_RevD7_20000 = "{D1B5C8FC-ECBB-43C8-BC13-91022134BE0E}";

        public enum eModelDevice
        {
            NotDefined = 0,
            RevD = 1,
            RevD4 = 2,
            RevD5 = 3,
            RevD7 = 4,
        }

        private static bool forceDFU = true;

        private CModSys _modSys;
        private CModDoppler _moduleDoppler;
        private CModPPG _modulePPG;
        private CModPVR _modulePVR;
        private CModInflator _moduleInflator;
        private CModRaw _modRaw;
        private LORSADEX.scope.devices.lorsadexVL4000.CModRemote _modRemote;

        private CSyncStreamVL _syncStream;

        private CSelfTest SelfTest;

        public mdVL4000() : base()
        {
            Model = "VL40xx";
        }

        /// <summary>
        /// Writes the USB Port key with the paramPort_USB_GUID_20000 GUID; without force an
        /// existing entry is kept, and a null dictionary is ignored.
        /// </summary>
        internal static void SetDefaultUsbPort(Dictionary<string, string> config, bool force = false)
        {
            string key = CDevUSB.FormatKeyName("Port");
            if (config == null || (!force && config.ContainsKey(key))) return;
            config[key] = paramPort_USB_GUID_20000;
        }

        internal static void SetDefaultHostAudioOn(Dictionary<string, string> config, bool force = false)
        {
            if (config == null || (!force && config.ContainsKey(paramHostAudioOn))) return;
            SetHostAudioOn(config, paramHostAudioOnDefault);
        }

        internal static void SetDefaultMpiPortMask(Dictionary<string, string> config, bool force = false)
        {
            if (config == null || (!force && config.ContainsKey(paramMpiPortMask))) return;
            SetMpiPortMask(config, paramMpiPortMaskDefault);
        }

        /// <summary>
        /// Starts from the base defaults and overwrites the device entries with force = true, so
        /// the result does not depend on what the base put there.
        /// </summary>
        public override Dictionary<string, string> ConfigDefault()
        {
            Dictionary<string, string> config = base.ConfigDefault();

            config[configKeyActive] = true.ToString();
            config["CDevStream"] = typeof(CDevUSB).Name;
            config[CDevTCP.FormatKeyName("IP")] = "localhost";
            config[CDevTCP.FormatKeyName("Port")] = "4000";

            SetDefaultUsbPort(config, true);

            SetDefaultHostAudioOn(config, true);
            SetDefaultMpiPortMask(config, true);

            return config;
        }

        /// <summary>
        /// Unlike ConfigDefault, this fills in only missing entries and leaves existing values as
        /// they are.
        /// </summary>
        public override void ConfigVerify(Dictionary<string, string> config)
        {
            base.ConfigVerify(config);
            SetDefaultUsbPort(config, false);
            SetDefaultHostAudioOn(config, false);
            SetDefaultMpiPortMask(config, false);
        }

        public override Window GetConfigDlg()
        {
            return new dlgConfigure();
        }

        public override UserControl ctlConfigScope
        {
            get 
            {
                return new ctlConfigScope();
            }
        }


        /// <summary>
        /// Convert.ToBoolean accepts "true" or "false" in any letter case and throws on other text;
        /// unlike ParseMpiPortMask, there is no fallback here.
        /// </summary>
        public static bool ParseHostAudioOn(Dictionary<string, string> config)
        {
            return Convert.ToBoolean(CMedDevice.ParseConfigParam(config, paramHostAudioOn, paramHostAudioOnDefault.ToString()));
        }


        public static void SetHostAudioOn(Dictionary<string, string> config, string configParam)
        {
            config[paramHostAudioOn] = configParam;
        }

        /// <summary>
        /// Convert.ToByte with base 16 accepts an optional 0x prefix, so the default "0x3f" reads
        /// as 63. Text that is not hex, or is above 0xff, makes the catch return that same 0x3f.
        /// </summary>
        public static byte ParseMpiPortMask(Dictionary<string, string> config)
        {
            try
            {
                string mpiPortMask = CMedDevice.ParseConfigParam(config, paramMpiPortMask, paramMpiPortMaskDefault.ToString());
                return Convert.ToByte(mpiPortMask, 16);
            }
            catch
            {
                return 0x3f;
            }
        }

        public static void SetMpiPortMask(Dictionary<string, string> config, string configParam)
        {
            config[paramMpiPortMask] = configParam;
        }

        /// <summary>
        /// Stores the byte as 0x followed by two lowercase hex digits; for example, 5 becomes
        /// "0x05", a form ParseMpiPortMask reads back.
        /// </summary>
        public static void SetMpiPortMask(Dictionary<string, string> config, byte configParam)
        {
            SetMpiPortMask(config, string.Format("0x{0}", configParam.ToString("x2")));
        }

        public override void Open(Dictionary<string, string> config)
        {
            IsHardResetRequest = false;
            // The port is reset to the default GUID on every open; dfuStartup may later replace it
            // with the GUID the device reports.
            SetDefaultUsbPort(config, true);
            base.Open(config);

            _syncStream = new CSyncStreamVL();

            RefreshConfig();

            // Registration order matters: ThreadDoIt offers each frame to the modalities in this
            // order and stops at the first one that accepts it, so _modSys sees every frame first.
            ClearModalities();

            _modSys = new CModSys(this, _syncStream);
            AddModality(_modSys);

            // Host audio is read only at construction here, so later config changes do not reach
            // this Doppler module until the next Open.
            _moduleDoppler = new CModDoppler(this, _syncStream, ParseHostAudioOn(this.config));
            AddModality(_moduleDoppler);

            _modulePPG = new CModPPG(this, _syncStream);
            AddModality(_modulePPG);

            _modulePVR = new CModPVR(this, _syncStream);
            AddModality(_modulePVR);

            _moduleInflator = new CModInflator(this, _syncStream);
            AddModality(_moduleInflator);

            _modRaw = new CModRaw(this, _syncStream);
            AddModality(_modRaw);

            _modRemote = new LORSADEX.scope.devices.lorsadexVL4000.CModRemote(this, _syncStream);
            AddModality(_modRemote);

            SelfTest = new CSelfTest(this);

            // The thread is created before the interval is set to 1000 ms; ThreadDoIt lowers it to
            // 20 ms once dfuStartup queues a request.
            CreateThread();

            ThreadSleep_mSec = 1000;
        }

        public override void Close()
        {
            // Self-test is cancelled before the modules are powered off.
            if (SelfTest != null) SelfTest.RequestSelfTest(CSelfTest.eVL4000SelfTestRequest.Cancel);
            if (_modalities != null)
            {
                foreach (var mod in _modalities)
                {
                    // This hard cast throws InvalidCastException for any registered modality that
                    // does not implement IModVL4000, as does the typed loop in ThreadDoIt.
                    var modVL = (IModVL4000)mod;
                    modVL.Power(ePower.Off);
                }
            }
            // HardReset runs the base reset and then sets IsHardResetRequest, which a later
            // ThreadDoIt pass consumes.
            HardReset();
            System.Threading.Thread.Sleep(40);

            base.Close();
        }

        public eModelDevice ModelDevice { get; set; }

        /// <summary>
        /// Set by HardReset and cleared by Open or HardResetDoIt; while it is set, the next
        /// ThreadDoIt pass logs, clears it and does nothing else.
        /// </summary>
        private bool IsHardResetRequest { get; set; }

        private void HardResetDoIt()
        {
            IsHardResetRequest = false;
        }
        
        public override void HardReset()
        {
            base.HardReset();
            IsHardResetRequest = true;
        }


        public override string deviceName { get { return "BraroRio"; } }
        public override string deviceNameManufacturedBy { get { return "Example Instruments"; } }

        public override bool IsPrimary { get { return true; } }


        public override ICtlDeviceConfig GetConfigControl()
        {
            return new ctlConfig();
        }

        public override ICtlRaw GetRawControl()
        {
            return new ctlRaw();
        }

        public override ICtlRaw GetCalibrationControl()
        {
            return new ctlCalibrate();
        }

        public override void SelfTestStart(SelfTestEventHandler eventHandler)
        {
            base.SelfTestStart(eventHandler);
            if (SelfTest != null) SelfTest.RequestSelfTest(CSelfTest.eVL4000SelfTestRequest.Start);
        }

        public override void SelfTestStop(SelfTestEventHandler eventHandler)
        {
            if (SelfTest != null) SelfTest.RequestSelfTest(CSelfTest.eVL4000SelfTestRequest.Cancel);
            base.SelfTestStop(eventHandler);
        }

        /// <summary>
        /// Fills the outputs only when the stream is a CDevUSB whose serial number contains the DFU
        /// Rev2 GUID. Otherwise it returns address 0, model "not defined", an empty GUID and debug
        /// false, and dfuStartup treats the empty GUID as no device.
        /// </summary>
        protected void GetAddressModelGuid(out uint addressFirmware, out string model, out string winUsbGuidString, out bool isDebug)
        {
            addressFirmware = 0;
            model = "not defined";
            winUsbGuidString = "";
            isDebug = false;

            CDevUSB usbDevice = devStream as CDevUSB;

            bool isBoot = false;
            string serialNumber = usbDevice?.GetSerialNumber;
            if (!string.IsNullOrWhiteSpace(serialNumber))
            {
                if (serialNumber.Contains(paramPort_USB_GUID_DFU_Rev2))
                {
                    System.Threading.Thread.Sleep(100);

                    usbDevice.InitStringTable(); 
                    List<string> tableString = usbDevice?.GetStringTable; 
                    if (tableString != null && tableString.Count() > 0) 
                    {
                        foreach (string item in tableString)
                        {
                            if (!string.IsNullOrEmpty(item))
                            {
                                // String-table entries are matched by content: "debug:" and
                                // "boot:" set their flags when the entry also contains ":y", and a
                                // "revGUID:" entry supplies the WinUSB GUID.
                                if (item.Contains("debug:"))
                                {
                                    isDebug = item.Contains(":y");
                                }
                                else if (item.Contains("boot:"))
                                {
                                    isBoot = item.Contains(":y");
                                }
                                else
                                {
                                    // Length of "revGUID:", so Substring(8) of "revGUID:{...}"
                                    // yields the GUID text when the prefix sits at the start of
                                    // the entry.
                                    const int revGuidSize = 8;

                                    if (item.Contains("revGUID:"))
                                    {
                                        winUsbGuidString = item.Substring(revGuidSize);
                                    }
                                }
                            }
                        }
                    }

                    // An unrecognised GUID leaves address 0 and model "not defined" but keeps the
                    // GUID, so dfuStartup still stores it and carries on.
                    switch (winUsbGuidString)
                    {
                        case paramPort_USB_GUID_3400:
                            addressFirmware = 0x3400;
                            model = "VL4000-3400";
                            break;
                        case paramPort_USB_GUID_20000:
                            addressFirmware = 0x20000;
                            model = "VL4000-20000";
                            // In boot mode the 20000 models hand back the DFU Rev2 GUID as the
                            // port to use.
                            if (isBoot) winUsbGuidString = paramPort_USB_GUID_DFU_Rev2;
                            break;
                        case paramPort_USB_GUID_RevD7_20000:
                            addressFirmware = 0x20000;
                            model = "VL4050-20000";
                            if (isBoot) winUsbGuidString = paramPort_USB_GUID_DFU_Rev2;
                            break;
                    }
                    CLogger.Log.Info($"addressFirmware: {addressFirmware}, isBoot: {isBoot}");
                }
            }
        }

        protected Task<int> taskVerifyFirmwareTI;


        protected Task<int> VerifyFirmwareTI_Async()
        {
            try
            {
                var device = new ClmDFU();
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            return taskVerifyFirmwareTI;
        }

        /// <summary>
        /// Returns the ClmDFU.VerifyFirmware result for the fixed vid and pid, using the firmware
        /// set on CmdDfu, or -1 if anything throws.
        /// </summary>
        protected int VerifyFirmwareTI()
        {
            try
            {
                ClmDFU DfuDevice = new ClmDFU();
                const ushort vid = 0x1cbe; const ushort pid = 0x148;
                return DfuDevice.VerifyFirmware((ushort)vid, (ushort)pid, _syncStream.CmdDfu.Firmware);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            return -1;
        }

        /// <summary>
        /// Used after dfuStartup returns 0: loads the first VL4000_3400 resource (null if there is
        /// none) at address 0x3400 and runs verification. It returns only 0 or -1, never a positive
        /// value, so ThreadDoIt always ends the pass after it and keeps the 1000 ms interval.
        /// </summary>
        protected int dfuStartupTI()
        {
            CloseDevStream();
            var firmwares = CMedDevices.GetResourceNames("VL4000_3400", "");
            _syncStream.CmdDfu.SetFirmware(firmwares == null || firmwares.Count < 1 ? null : firmwares[0], 0x3400, false);
            int result = VerifyFirmwareTI();
            if (result < 0)
            {
                CLogger.LogEcho.Error("dfuStartupTI: {0}, result: {1}", deviceName, result);
                return -1;
            }
            else
                switch (result)
                {
                    // Results 1, 3 and 4 break out to the second close and return 0; result 0
                    // returns 0 without that close; 2 and any unlisted value return -1.
                    case 0:
                        return 0;
                    case 1:
                        CLogger.LogEcho.Info("dfuStartupTI found device ready to run: {0}", deviceName);
                        break;
                    case 2:
                        CLogger.LogEcho.Info("dfuStartupTI found waiting for firmware: {0}", deviceName);
                        return -1;
                    case 3:
                        CLogger.LogEcho.Info("dfuStartupTI verified Firmware on Device: {0}", deviceName);
                        break;
                    case 4:
                        CLogger.LogEcho.Warn("dfuStartupTI updated Firmware on Device: {0}", deviceName);
                        break;
                    default:
                        CLogger.LogEcho.Trace("dfuStartupTI: {0}, result: {1}", deviceName, result);
                        return -1;
                }

            CloseDevStream();
            return 0;
        }

        /// <summary>
        /// Returns 1 only when the device reports a GUID and a DFU request is queued; it returns 0
        /// when no stream opens or no GUID is found.
        /// </summary>
        protected int dfuStartup()
        {
            // int.ToString writes decimal text, so the Pid entry becomes "328".
            config[CDevUSB.FormatKeyName("Vid")] = 0x1cbe.ToString();
            config[CDevUSB.FormatKeyName("Pid")] = 0x148.ToString();

            CloseDevStream();
            OpenDevStream();
            if (devStream == null)
            {
                return 0;
            }
            // _syncStream now uses the newly opened stream; if this method returns 0 below,
            // ThreadDoIt calls dfuStartupTI, which closes that stream again.
            _syncStream.SetStream(devStream);

            uint addressFirmware;
            string model;
            string winUsbGuidString;
            bool isDebug;
            GetAddressModelGuid(out addressFirmware, out model, out winUsbGuidString, out isDebug);
            if (string.IsNullOrWhiteSpace(winUsbGuidString)) return 0;
            // The device-reported GUID replaces the port entry in the live config.
            config[CDevUSB.FormatKeyName("Port")] = winUsbGuidString;

            List<string> firmwares = CMedDevices.GetResourceNames(model, "");
            _syncStream.CmdDfu.SetFirmware(firmwares == null || firmwares.Count < 1 ? null : firmwares[0], addressFirmware, isDebug);

            // Queues the DFU request; ThreadDoIt passes it through CmdDfu.dfuStartupAsync on later
            // passes.
            _syncStream.CmdDfu.StateDFU = CSyncStreamVL.tCmdDfu.EStateDFU.RequestDFU;
            CLogger.LogEcho.Debug("DFU OpenDevStream Rev2: {0}", deviceName);
            return 1;
        }

        /// <summary>
        /// Order per pass: refresh config, bring up a missing stream, handle a hard-reset request,
        /// let pending firmware work run, commit queued commands, then read and dispatch frames.
        /// Any earlier step that returns ends the pass.
        /// </summary>
        protected override void ThreadDoIt()
        {
            if (IsConfigDirtry) RefreshConfig();

            if (devStream == null)
            {
                // Without a stream the interval is held at 1000 ms or more between startup
                // attempts.
                if (ThreadSleep_mSec < 1000) ThreadSleep_mSec = 1000;
                CloseDevStream();
                _syncStream.SetStream(null);

                int dfuStartupResult = dfuStartup();
                if (dfuStartupResult <= 0)
                {
                    dfuStartupResult = dfuStartupTI();
                }
                if (dfuStartupResult <= 0)
                {
                    return;
                }

                // A queued DFU request switches to 20 ms passes; the stream is serviced from the
                // next pass on.
                ThreadSleep_mSec = 20;
                return;
            }

            if (IsHardResetRequest)
            {
                CLogger.LogEcho.Debug("IsHardResetRequest: {0}", deviceName);
                HardResetDoIt();
                return;
            }

            // A non-zero result means firmware work is still in progress, so nothing is committed
            // or read on this pass.
            if (_syncStream.CmdDfu.dfuStartupAsync(_syncStream) != 0)
            {
                return;
            }

            if (!_syncStream.CommitToDevice())
            {
                CLogger.Log.Error("Closing _syncStream because CommitToDevice() failed.");
                CloseDevStream();
                return;
            }

            ((IModRaw)_modRaw).CommitToDevice();
            int read;
            // The loop ends at the first read that returns no bytes or the first buffer in which
            // no frame can be synced.
            while ((read = _syncStream.Read()) > 0 && _syncStream.IsFrameSynced())
            {
                int result = -1;
                try
                {
                    // The first modality returning 0 or more takes the frame; ParseBegin is called
                    // before each attempt, not once per frame.
                    foreach (IModVL4000 mod in _modalities)
                    {
                        _syncStream.ParseBegin();
                        result = mod.ProcessFrame();
                        if (result >= 0) break;
                    }
                }
                catch (Exception ex)
                {
                    if (CLogger.Log != null) CLogger.LogEcho.Error(ex);
                }
                // The frame is cleared whether a modality took it, none did, or one threw.
                _syncStream.ClearFrameBuffer();
            }
            // Queued data is closed off once per pass for these five modules; _modSys and
            // _modRemote are not included.
            _moduleDoppler.EnqueueEnd();
            _modulePPG.EnqueueEnd();
            _modulePVR.EnqueueEnd();
            _moduleInflator.EnqueueEnd();
            _modRaw.EnqueueEnd();
            // The raw module is switched back on during any pass that finds it off.
            if (_modRaw.power == ePower.Off)
            {
                _modRaw.Power(ePower.On);
            }
        }

        public override void SetVolume(int volume)
        {
            if (_moduleDoppler != null)
            {
                _moduleDoppler.SetVolume(volume);
            }
        }

        public override void SetPvrPressure(int pressure)
        {
            // The unchecked byte cast keeps the low 8 bits, so a pressure of 300 becomes 44.
            _syncStream.CmdInf.Preset = (byte)pressure;
        }

        public override void SetBleedRate(int bleedRate)
        {
            base.SetBleedRate(bleedRate);
            // Uses the same 8-bit cast as the preset, applied after the base call.
            _syncStream.CmdInf.BleedRate = (byte)bleedRate;
        }
    }
}
