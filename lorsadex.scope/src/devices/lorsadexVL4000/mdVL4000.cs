/*
 * Drives the device over a USB device stream and exposes it as a CMedDevice. Static helpers read
 * and write the HostAudioOn and MpiPortMask entries of a config dictionary and fill in defaults.
 * Open builds one CSyncStreamVL, registers six modality objects on it and starts the worker
 * thread. Each ThreadDoIt tick does one of four things: it probes for a device and its firmware
 * when no stream is open, clears a pending hard reset, steps the DFU command, or commits commands
 * and hands each synced frame to the first modality that claims it. ThreadDoIt and the pressure
 * and bleed setters use _syncStream, which exists only after Open.
 */
using System.Collections.Generic;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using drabetia.share.devstream;
using drabetia.share.winusb;
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using System;
using System.Linq;


namespace lorsadex.scope.devices.lorsadexVL4000
	{
	public class mdVL4000 : CMedDevice
		{
		#region !Config Params
		public const string paramHostAudioOn				= "HostAudioOn";			//! 'True/False'
		public const string paramHostAudioOnDefault			= "false";

		public const string paramMpiPortMask				= "MpiPortMask";			//! 0x00 - 0x3f
		/// <summary>
		/// 0x3f sets all six bits, 0x01 through 0x20, so every MPI site is enabled by default.
		/// </summary>
		public const string paramMpiPortMaskDefault			= "0x3f";

		
		public const string paramPort_USB_GUID_DFU_Rev1		= "{6E45736A-2B1B-4078-B772-B3AF2B6FDE1C}";
		public const string paramPort_USB_GUID_DFU_Rev2		= "{9317A43A-2A73-40F5-A9DF-34B8713257BC}";
		public const string paramPort_USB_GUID_3400			= "{29849A19-850B-46FA-9C2E-B4B73C43BBA1}";
		public const string paramPort_USB_GUID_20000		= "{0F40D4AC-0B10-4880-B47F-FA6B823AE66F}";
		public const string paramPort_USB_GUID_RevD7_20000	= "{D1B5C8FC-ECBB-43C8-BC13-91022134BE0E}";

        /// <summary>
        /// Each SetDefault helper does nothing for a null config. With force false it only fills a
        /// missing key; with force true it overwrites. ConfigDefault forces, ConfigVerify does not,
        /// and Open forces the USB port.
        /// </summary>
        internal static void SetDefaultUsbPort(Dictionary<string, string> config, bool force = false)
            {
            const string key = "Port";
            string tkey = CDevUSB.FormatKeyName(key);
            if (config == null || (!force && config.ContainsKey(tkey))) return;
            config[tkey] = paramPort_USB_GUID_20000;
            }
        internal static void SetDefaultHostAudioOn(Dictionary<string,string> config, bool force = false)
            {
            if (config == null || (!force && config.ContainsKey(paramHostAudioOn))) return;
			SetHostAudioOn(config, paramHostAudioOnDefault);
            }
        internal static void SetDefaultMpiPortMask(Dictionary<string,string> config, bool force = false)
            {
            if (config == null || (!force && config.ContainsKey(paramMpiPortMask))) return;
			SetMpiPortMask(config, paramMpiPortMaskDefault);
            }
		#endregion
		#region Fields
		/// <summary>
		/// Modality objects created in Open, all sharing _syncStream; they are also held in
		/// _modalities, whose order decides which one sees a frame first.
		/// </summary>
		private CModSys _modSys;
		private CModDoppler _moduleDoppler;
		private CModPPG _modulePPG;
		private CModPVR _modulePVR;
		private CModInflator _moduleInflator;
		private CModRaw _modRaw;
		/// <summary>
		/// One framed stream wrapper shared by every modality; SetStream swaps its underlying
		/// device stream when the stream is dropped or reopened.
		/// </summary>
		private CSyncStreamVL _syncStream;
		private CSelfTest SelfTest;
		private Task<int> taskVerifyFirmwareTI;
		#endregion
        #region Constructors
		public mdVL4000()
			{
			Model = "VL40xx";
			}

		public override Dictionary<string, string> ConfigDefault()
			{
			// Starts from the base defaults, selects USB as the stream type while still filling a
			// TCP address and port, then force-writes the three device keys.
			Dictionary<string, string> config = base.ConfigDefault();
			config[configKeyActive] = true.ToString();
			config["CDevStream"] = typeof(CDevUSB).Name;
			config[CDevTCP.FormatKeyName("IP")] = "localhost";
			config[CDevTCP.FormatKeyName("Port")] = "4000";

            // specific configs
            SetDefaultUsbPort(config, true);
            SetDefaultHostAudioOn(config, true);
            SetDefaultMpiPortMask(config, true);

            return config;
			}

        public override void ConfigVerify(Dictionary<string, string> config)
            {
			// The base checks run first; the device keys are then filled only where they are
			// missing, so values already in the config are kept.
			base.ConfigVerify(config);

            // specific configs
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
			get { return new ctlConfigScope(); }
			}

		public static bool ParseHostAudioOn(Dictionary<string, string> config)
			{
			string param = CMedDevice.ParseConfigParam(config, paramHostAudioOn, paramHostAudioOnDefault.ToString());
			return Convert.ToBoolean(param);
			}
		public static void SetHostAudioOn(Dictionary<string, string> config, string configParam)
			{
			config[paramHostAudioOn] = configParam;
			}

		public static byte ParseMpiPortMask(Dictionary<string, string> config)
			{
			try
				{
				// Convert.ToByte with base 16 accepts an optional 0x prefix, so "0x3f" gives 63;
				// text that is not hex or exceeds 0xff lands in the catch and yields 0x3f.
				string param = CMedDevice.ParseConfigParam(config, paramMpiPortMask, paramMpiPortMaskDefault.ToString());
				return Convert.ToByte(param, 16);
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
		public static void SetMpiPortMask(Dictionary<string, string> config, byte configParam)
			{
			// Formats as lowercase two-digit hex with a 0x prefix, e.g. 5 becomes "0x05", which
			// ParseMpiPortMask reads back.
			SetMpiPortMask(config, string.Format("0x{0}", configParam.ToString("x2")));
			}
		#endregion
		#region Methods

		public override void Open(Dictionary<string, string> config)
			{
			IsHardResetRequest = false;

            // Forced, so the config handed to base.Open carries the default USB GUID as Port and
            // any earlier value is replaced.
            SetDefaultUsbPort(config, true);

			base.Open(config);								//! This creates the devStream
			// Created after base.Open and before the modalities, which all take this instance.
			_syncStream = new CSyncStreamVL();
			RefreshConfig();

			// The order of AddModality is the order in which ThreadDoIt offers each frame,
			// stopping at the first module that returns an id of 0 or more.
			ClearModalities();
			_modSys = new CModSys(this, _syncStream);
			AddModality(_modSys);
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

			SelfTest = new CSelfTest(this);

			// The thread is created only once every modality and SelfTest exist.
			CreateThread();
			ThreadSleep_mSec = 1000;
			}
		public override void Close()
			{
			if (SelfTest != null)
				SelfTest.RequestSelfTest(csVL4000.SelfTestCommand.eSelfTestOff);

			// Each registered modality is cast to IModVL4000 to be powered off, so any module
			// added in Open must implement it.
			if (_modalities != null)
				foreach (IModule module in _modalities)
					((IModVL4000)module).Power(ePower.off);

			// HardReset only sets the request flag, which ThreadDoIt consumes on a tick that has
			// an open stream.
			HardReset();
			Thread.Sleep(40);
			base.Close();
			}
        private bool IsHardResetRequest { get; set; }
        /// <summary>
        /// Only clears the request; the tick that calls it does no DFU step and reads no frames.
        /// </summary>
        private void HardResetDoIt()
            {
            IsHardResetRequest = false;
            }
        public override void HardReset()											//! This is a package method
            {
            // After the base reset, the flag makes the next tick with a stream take the reset
            // branch instead of the DFU or frame branches.
            base.HardReset();
            IsHardResetRequest = true;
            }

		public override string deviceName { get { return "BraroRio"; } }
		public override string deviceNameManufacturedBy { get { return "Example Instruments"; } }

		public override bool IsPrimary { get { return true; } }
		public override ICtlDeviceConfig GetConfigControl() { return new ctlConfig(); }
		public override ICtlRaw GetRawControl() { return new ctlRaw(); }
		public override ICtlRaw GetCalibrationControl() { return new ctlCalibrate(); }

		//! Self-Test:  Actually called from dlg when button is click
		public override void SelfTestStart(SelfTestEventHandler eventHandler)
			{
			// The base call runs before the factory test is requested; SelfTestStop mirrors this
			// by switching the test off before calling the base.
			base.SelfTestStart(eventHandler);
			if (SelfTest != null)
				SelfTest.RequestSelfTest(eSelfTestType.RequestFactoryTest);
			}
		public override void SelfTestStop(SelfTestEventHandler eventHandler)
			{
			if (SelfTest != null)
				SelfTest.RequestSelfTest(csVL4000.SelfTestCommand.eSelfTestOff);
			base.SelfTestStop(eventHandler);
			}


		private static bool forceDFU = true;


		/// <summary>
		/// Every output starts neutral, so callers get address 0, model "not defined" and an empty
		/// GUID unless the USB serial number contains the DFU Rev2 GUID.
		/// </summary>
		protected void GetAddressModelGuid(out uint addressFirmware, out string model, out string winUsbGuidString, out bool isDebug)
			{
			addressFirmware = 0;
			model = "not defined";
			winUsbGuidString = "";
			isDebug = false;
			bool isBoot = false;

			CDevUSB dusb = devStream as CDevUSB;
			string revGUIDs = dusb?.GetSerialNumber;
			if (!string.IsNullOrWhiteSpace(revGUIDs))
				{
				if (revGUIDs.Contains(paramPort_USB_GUID_DFU_Rev2))
					{
					Thread.Sleep(100);
					dusb.InitStringTable();
					var stringTable = dusb?.GetStringTable;
					// Entries are matched by text. "debug:" sets isDebug and "boot:" sets isBoot,
					// each true only if ":y" also appears. "revGUID:" supplies the GUID by
					// dropping the first eight characters, the length of that prefix.
					if (stringTable != null && stringTable.Count() > 0)
						{
						foreach (string str in stringTable)	//! Rev2 specific
							{
							if (!string.IsNullOrEmpty(str))
								{
								if (str.Contains("debug:")) isDebug = str.Contains(":y");
								else if (str.Contains("boot:")) isBoot = str.Contains(":y");
								else if (str.Contains("revGUID:")) winUsbGuidString = str.Substring(8);
								}
							}
						}

					if (winUsbGuidString != null)
						{
						// The GUID picks the firmware address and the model name used to find
						// firmware. For the two 0x20000 GUIDs a set boot flag swaps the returned
						// GUID to the DFU Rev2 one. An unknown GUID keeps address 0 and "not
						// defined" but is still returned.
						switch (winUsbGuidString)
							{
							case paramPort_USB_GUID_3400:
								addressFirmware = 0x3400;
								model = "VL4000_3400";
								break;
							case paramPort_USB_GUID_20000:
								addressFirmware = 0x20000;
								model = "VL4000_20000";
								if (isBoot)
									winUsbGuidString = paramPort_USB_GUID_DFU_Rev2;
								break;
							case paramPort_USB_GUID_RevD7_20000:
								addressFirmware = 0x20000;
								model = "VL4050_20000";
								if (isBoot)
									winUsbGuidString = paramPort_USB_GUID_DFU_Rev2;
								break;
							default:
								break;
							}
						}

					CLogger.Log.Info($"addressFirmware: {addressFirmware}, isBoot: {isBoot}");
					}
				}
			}
		protected Task<int> VerifyFirmwareTI()
			{
			try
				{
				ClmDFU lmDFU = new ClmDFU();
				uint vid = 7358;
				uint pid = 328;
				// The vid and pid match those written in dfuStartup. If the call throws, the field
				// is set to a completed task with result -1, which dfuStartupTI treats as an error.
				taskVerifyFirmwareTI = Task.Run(() => lmDFU.VerifyFirmware((ushort)vid, (ushort)pid, _syncStream.CmdDfu.Firmware));
				}
			catch (Exception e)
				{
				CLogger.Log.Error(e);
				taskVerifyFirmwareTI = Task.FromResult(-1);
				}
			return taskVerifyFirmwareTI;
			}

		protected int dfuStartupTI()
			{
			base.CloseDevStream();

			// Uses the first resource found for VL4000_3400 at address 0x3400 without debug; with
			// no resource the firmware is set to null.
			List<string> firmwares = CMedDevices.GetResourceNames("VL4000_3400", "");
			_syncStream.CmdDfu.SetFirmware(((firmwares != null) && (firmwares.Count >= 1)) ? firmwares[0] : null, 0x3400, false);
			Task<int> task = VerifyFirmwareTI();
			// Blocks the worker thread until verification ends.
			task.Wait();
			int response = task.Result;

			// Only 0 or -1 comes back. Code 0 returns at once, codes 1, 3 and 4 fall through to
			// close the stream and return 0, and 2, any other code and negatives return -1.
			if (response < 0)
				{
				CLogger.LogEcho.Error("dfuStartupTI: {0}, result: {1}", deviceName, response);
				return -1;
				}

			switch (response)
				{
				case 0: //! OK_NoAction: device is already active and no firmware update is needed 
					return 0;
				case 1://! OK_FirmwareStarted: device is already active and is starting with new firmware running
					CLogger.LogEcho.Info("dfuStartupTI found device ready to run: {0}", deviceName);
					break;
				case 2://! OK_StillIdle: device is not active, firmware update will be attempted on next connection
					CLogger.LogEcho.Info("dfuStartupTI found waiting for firmware: {0}", deviceName);
					return -1;
				case 3://! OK_FirmwareVerified: the device is updated and verified successfully
					CLogger.LogEcho.Info("dfuStartupTI verified Firmware on Device: {0}", deviceName);
					break;
				case 4://! OK_FirmwareUpdated: the device was sucessfully upgraded
					CLogger.LogEcho.Warn("dfuStartupTI updated Firmware on Device: {0}", deviceName);
					break;
				default:
					CLogger.LogEcho.Trace("dfuStartupTI: {0}, result: {1}", deviceName, response);
					return -1;
				}

			base.CloseDevStream();
			return 0;
			}

		protected int dfuStartup()	//! Rev2
			{
			//! for support 20000 / 3400+TI
			config[CDevUSB.FormatKeyName("Vid")] = 7358.ToString();   //! VL   //! 0x1cbe=7358
			config[CDevUSB.FormatKeyName("Pid")] = 328.ToString();   //! DFU

			// Vid and Pid are written into the config before the stream is closed and reopened. If
			// no stream results, or no GUID is read, this returns 0 and ThreadDoIt falls back to
			// dfuStartupTI.
			base.CloseDevStream();
			base.OpenDevStream();
			if (devStream == null)
				return 0;

			// The sync stream gets the new device stream before the serial number and string table
			// are read.
			_syncStream.SetStream(devStream);

			GetAddressModelGuid(out uint firmwareAddress, out string model, out string winUsbGuidString, out bool isDebug);

			if (string.IsNullOrWhiteSpace(winUsbGuidString))
				return 0;

			config[CDevUSB.FormatKeyName("Port")] = winUsbGuidString;				//! Add this  because it is not part of config as a form a input on the Add New Config form - need to set it before getting the resource package (above doesn't work, it and guid are in 'serial number)


			List<string> firmwares = CMedDevices.GetResourceNames(model, "");
			// Firmware is chosen by model name, so an unknown GUID searches the resources under
			// "not defined".
			_syncStream.CmdDfu.SetFirmware(((firmwares != null) && (firmwares.Count >= 1)) ? firmwares[0] : null, firmwareAddress, isDebug);
			// Returning 1 lets ThreadDoIt shorten its sleep; later ticks step this request through
			// dfuStartupAsync.
			_syncStream.CmdDfu.StateDFU = CSyncStreamVL.tCmdDfu.EStateDFU.RequestDFU;

			CLogger.LogEcho.Debug("DFU OpenDevStream Rev2: {0}", deviceName);
			return 1;
			}
		/// <summary>
		/// Runs once per worker-thread cycle and takes one branch: probe when devStream is null,
		/// the pending hard reset, a DFU step while dfuStartupAsync reports non-zero, or normal
		/// frame processing.
		/// </summary>
		protected override void ThreadDoIt()
			{
			//! Requested Config Changes
			if (IsConfigDirtry)
				RefreshConfig();

			if (devStream == null)	//! devStream->Usb->Winusb->Connect->Open->Winusb->SerialNumber->Winusb->uint64-d6-guid (valid connection)
				{
				if (ThreadSleep_mSec < 1000)
					ThreadSleep_mSec = 1000;		//! This will be called on start-up and any time a serial comm error pops

				base.CloseDevStream();
				_syncStream.SetStream(null);	//! This stream is dead - on change or open

				int response = dfuStartup();
				// dfuStartupTI returns only 0 or -1, so when dfuStartup gives 0 or less the tick
				// ends here and probing repeats on the next cycle.
				if (response <= 0)
					response = dfuStartupTI();
				if (response <= 0)
					return;

				ThreadSleep_mSec = 20;	//! Give it a chance to boot after a firmware update
				}

			//! HARD RESET
			else if (IsHardResetRequest)
				{
				CLogger.LogEcho.Debug("IsHardResetRequest: {0}", deviceName);
				HardResetDoIt();
				}

			//! DFU
			else if (_syncStream.CmdDfu.dfuStartupAsync(_syncStream) != 0)
				return;

			//! Device Application
			else
				{
				// A failed commit closes the device stream and ends the tick before any frame is
				// read.
				if (!_syncStream.CommitToDevice())	{ CLogger.Log.Error("Closing _syncStream because CommitToDevice() failed."); CloseDevStream(); return; }
				((IModRaw)_modRaw).CommitToDevice();

				while (_syncStream.Read() > 0 && _syncStream.IsFrameSynced())	//! Need while because with fast small packages we need to process these as they arive and don't wait for the next read to arrive
					{
					int id = -1;
					try
						{
						// ParseBegin runs before each modality, so every attempt parses the frame
						// from its start. Example: if _modSys returns -1 and _moduleDoppler
						// returns 3, the other four modalities never see that frame.
						foreach (IModVL4000 modality in _modalities)
							{
							//! Process Frame
							_syncStream.ParseBegin();
							id = modality.ProcessFrame();
							if (id >= 0) break;   //! VL only has 1 modality per frame
							}
						}
					catch (Exception e)
						{
						if (CLogger.Log != null)
							CLogger.LogEcho.Error(e);
						}
					// Cleared after each frame even when a modality threw, so a bad frame is not
					// parsed again.
					_syncStream.ClearFrameBuffer();
					}

				//! Per Packet Update
				_moduleDoppler.EnqueueEnd();
				// With the Doppler call above, EnqueueEnd runs once per tick for the five data
				// modules, after all frames read in this tick; _modSys is not included.
				_modulePPG.EnqueueEnd();
				_modulePVR.EnqueueEnd();
				_moduleInflator.EnqueueEnd();
				_modRaw.EnqueueEnd();

				// The raw module is switched on again on any tick where it reads as off.
				if (_modRaw.power == ePower.off)
					_modRaw.Power(ePower.on);
				}
			}
		public override void SetVolume(int volume)
			{
			// Before Open there is no Doppler module, so the volume is dropped.
			if (_moduleDoppler != null)
				_moduleDoppler.SetVolume(volume);
			}
		public override void SetPvrPressure(int pressure)
			{
			// The byte cast keeps the low eight bits: 120 stays 120, while 300 becomes 44.
			_syncStream.CmdInf.Preset = (byte)pressure;
			}
		public override void SetBleedRate(int bleedRate)
			{
			base.SetBleedRate(bleedRate);			//! Set in CMedDevice
			// The base call stores the value first; the inflator command then gets the same byte
			// truncation as the pressure preset.
			_syncStream.CmdInf.BleedRate = (byte)bleedRate;
			}
		#endregion
		}
	}
