/*
 * Abstract base for a connected medical device: it holds a string config dictionary, a device
 * stream, a list of modules, status values and a background thread that keeps the link alive.
 * Callers Open with a config (defaults when null) and then OpenDevStream from it. Close works in
 * reverse: it powers modules off, mutes, stops the thread and then closes the stream. Config edits
 * go through a copied dictionary so a cancelled dialog changes nothing, and saved edits or newly
 * assigned configs set IsConfigDirtry until RefreshConfig clears it. Subclasses plug into the
 * thread through ThreadDoIt and ThreadSleep_mSec.
 */
using System;
using System.Collections.Generic;
using System.Threading;

using lorsadex.scope.Properties;
using lorsadex.data.common;
using lorsadex.data.scope;
using lorsadex.data.scope.wave;

using drabetia.share.email;
using drabetia.share.utils;
using drabetia.share.devstream;
using System.Windows.Controls;
using System.Windows;
using System.Net.NetworkInformation;

namespace lorsadex.scope
{
    public abstract class CMedDevice : CNotifyPropertyChanged, IMedDevice
    {
        /// <summary>
        /// Backing value for frozen; SetRunFreeze only stores it, so any effect of freezing lies
        /// with code that reads frozen.
        /// </summary>
        protected bool _frozen = false;

        //--------------------------------------------------------------------------
        // Data members

        //--------------------------------------------------------------------------
        // Device Connection Stream
        private CDevStream _devStream = null;

        // Config Keys
        public const string configKeyActive = "active";
        public const string configKeyNameUnique = "nameUnique";
        public const string configKeyName = "name";

        // Instance (config) properties
        private Dictionary<string, string> _config;

        public abstract string deviceName { get; }
        public abstract string deviceNameManufacturedBy { get; }

        public string deviceNameUnique
        {
            get
            {
                // Runtime type name, so each concrete subclass gets a distinct value even when
                // deviceName matches; ConfigDefault stores it under configKeyNameUnique.
                return GetType().FullName;  // fully qualified typename - unique
            }
        }

        //--------------------------------------------------------------------------
        // Config management

        public virtual string deviceNameConfigList
        {
            get
            {
                // String.Format writes null arguments as empty text, so with no Model set the
                // result ends in a trailing space, e.g. "Maker - Probe ".
                return string.Format("{0} - {1} {2}", deviceNameManufacturedBy, deviceName, Model);
            }
        }

        public bool frozen
        {
            get
            {
                return _frozen;
            }
        }

        protected CDevStream devStream
        {
            get
            {
                return _devStream;
            }

            private set
            {
                _devStream = value;
            }
        }

        protected bool devStreamIsOpen
        {
            get
            {
                // A stream can still be assigned yet closed; ThreadFunc notices that case and
                // nulls it through CloseDevStream.
                return devStream != null && devStream.IsOpen;
            }
        }

        /// <summary>
        /// The getter returns the live dictionary; changing its entries directly does not set
        /// IsConfigDirtry, only assigning through the setter or accepting the config dialog does.
        /// </summary>
        public Dictionary<string, string> config
        {
            get
            {
                return _config;
            }

            protected set
            {
                // Any assignment, even of the same dictionary, marks the config dirty.
                _config = value;
                IsConfigDirtry = true;
            }
        }

        /// <summary>
        /// IsConfigDirtry flag to indicate that a device's config has changed
        /// and service may need hot swapping and CMedDevices config needing to be resaved
        /// </summary>
        public bool IsConfigDirtry { get; private set; }

        /// <summary>
        /// the calling application (scope) implements all watching of devStream and changes that require stuff like a hot swap.
        /// so, after a hotswap, the app can here know that config has been refreshed.
        /// </summary>
        public virtual void RefreshConfig()
        {
            // Only clears the dirty flag; the config contents are left as they are.
            IsConfigDirtry = false;
        }

        public virtual UserControl ctlConfigScope
        {
            get { return null; }
        }

        public virtual Dictionary<string, string> ConfigDefault()
        {
            return new Dictionary<string, string>
            {
                // these 3 keys are common to all med devices and are therefore the minumum config data required
                {configKeyNameUnique, deviceNameUnique},
                {configKeyName, deviceNameConfigList},
                {configKeyActive, false.ToString()},
	        };
        }

        public virtual void ConfigVerify(Dictionary<string, string> config)
        {
            if (config == null)
            {
                return;
            }
            // Overwrites the stored display name with the current deviceNameConfigList, so a saved
            // config picks up a changed Model; a null config is left alone.
            config[configKeyName] = deviceNameConfigList;
        }

        public static string ParseConfigParam(Dictionary<string, string> config, string param, string defaultParam)
        {
            // A null config, an empty key or a missing key all yield the default, so callers get
            // no KeyNotFoundException; a present key whose value is null returns null.
            if (config != null && !string.IsNullOrEmpty(param) && config.ContainsKey(param))
            {
                return config[param];
            }
            return defaultParam;
        }

        public static string ParseConfig_Name(Dictionary<string, string> config)
        {
            return ParseConfigParam(config, configKeyName, "");
        }
        public static string ParseConfig_NameUnique(Dictionary<string, string> config)
        {
            return ParseConfigParam(config, configKeyNameUnique, "");
        }

        public static string ParseConfig_Active(Dictionary<string, string> config)
        {
            // The value is text: ConfigDefault stores false.ToString(), which is "False", while
            // this default is "false".
            return ParseConfigParam(config, configKeyActive, "false");
        }

        public virtual void Config(Window dlg, ICtlDeviceConfig ctlDeviceConfig)
        {
            // Verifying first means the dialog starts from the refreshed display name.
            ConfigVerify(config);

            if (ctlDeviceConfig != null)
            {
                // copy the config data for the dialog so it is easy to cancel if user does that...
                Dictionary<string, string> dlgConfig = new Dictionary<string, string>();
                CopyConfig(config, dlgConfig);

                ctlDeviceConfig.Init(dlg, this, dlgConfig);
                // ShowDialog blocks until the modal window closes; only an explicit true counts as
                // accept, so false or null discards dlgConfig and the live config is untouched.
                bool? rslt = dlg.ShowDialog();
                if (rslt == true)
                {
                    // Order matters: the control saves first, then dlgConfig's contents replace
                    // the live config's, the device is marked dirty and CMedDevices saves the
                    // configs.
                    ctlDeviceConfig.Save();
                    CopyConfig(dlgConfig, config);
                    IsConfigDirtry = true;
                    // this CMedDevices should not be in the CMedDevice class...
                    CMedDevices.ConfigSave(null);
                }
            }
        }

        public static void CopyConfig(Dictionary<string, string> src, Dictionary<string, string> dst)
        {
            if (src == null || dst == null)
            {
                return;
            }
            // dst is cleared first, so keys absent from src vanish and dst ends with exactly src's
            // pairs; the dst object itself is kept, so anything else holding it sees the new
            // contents.
            dst.Clear();
            foreach (string key in src.Keys)
            {
                dst[key] = src[key];
            }
        }

        public virtual Window GetConfigDlg()
        {
            return null;
        }

        public virtual void Open(Dictionary<string, string> config)
        {
            ConfigVerify(config);
            // ConfigVerify ignores null, so a null argument is replaced by ConfigDefault, which
            // already carries the current name.
            this.config = (config == null) ? ConfigDefault() : config;
        }

        public virtual void OpenDevStream()
        {
            // There is nothing to connect with until Open has supplied a config.
            if (config == null)
            {
                return;
            }
            string errString;
            // devStream takes whatever OpenDevStream returns, and only a non-null stream triggers
            // the status notification.
            devStream = CDevStream.OpenDevStream(config, out errString);
            if (devStream != null)
            {
                NotifyDeviceChange();	// So the toolbar Status and Write Process show the device is connected / ready
            }
        }

        public virtual void Close()
        {
            // Modules are powered off and the volume set to zero while the stream is still open;
            // then the thread is stopped so ThreadFunc no longer touches devStream, and only after
            // that is the stream closed.
            SetModeSafe();
            SetVolume(0);
            KillThread();
            CloseDevStream();
        }

        public virtual void CloseDevStream()
        {
            // The local copy keeps this working if another thread nulls devStream meanwhile.
            // Locking the stream waits for any Write holding the same lock, and nulling devStream
            // inside the lock makes later Write calls return false instead of using a closed
            // stream.
            CDevStream stream = devStream;
            if (stream != null)
            {
                lock (stream)
                {
                    devStream = null;
                    stream.Close();
                }
            }

            // Status is reset even when no stream was open; the setters notify only if the value
            // was not already 0.
            Battery = 0;
            Charger = 0;
            NotifyDeviceChange();	// Tell toolbar device is no more
        }

        public virtual void HardReset()
        {
        }
        public virtual void SetModeSafe()
        {
            // Every module is told ePower.Off; a device with no modules does nothing.
            List<IModule> modalities = GetModalities();
            if (modalities != null)
            {
                foreach (IModule module in modalities)
                {
                    module.Power(ePower.Off);
                }
            }
        }

        public virtual void SetVolume(int volume)
        {
            // for now this is a NOP unless implemented in dervived device class...
        }

        public virtual void SetPvrPressure(int pressure)
        {
            // for now this is a NOP unless implemented in dervived device class...
        }

        public virtual void SetBleedRate(int bleedRate)
        {
            // for now this is a NOP unless implemented in dervived device class...
        }

        public virtual void Power(eModule ModuleType, ePower power)
        {
            if (_modalities != null)
            {
                // Every module whose type equals ModuleType is powered, so several modules of one
                // type all change together.
                foreach (CModule modality in _modalities)
                {
                    if (modality.module == ModuleType)
                    {
                        modality.Power(power);
                    }
                }
            }
        }

        public virtual void SetRunFreeze(bool frozen)
        {
            _frozen = frozen;
        }

        public virtual void SetSides(int right, int left)
        {
            if (_modalities != null)
            {
                foreach (IModule module in _modalities)
                {
                    ((CModule)module).SetSides(right, left);
                }
            }
        }

        //------------------------------------------------------------------
        // Parsing support to keep in sync with parsed ePackets enum

        internal int WaveBufSizeSeconds
        {
            get
            {
                // Fixed at 60 seconds for every device.
                return 60;
            }
        }

        //------------------------------------------------------------------
        // Modalities
        public List<IModule> GetModalities()
        {
            // Returns the live list, not a copy. It is null until AddModality has run once;
            // ClearModalities empties it but leaves it non-null.
            return _modalities;
        }

        protected void AddModality(IModule modality)
        {
            if (_modalities == null)
            {
                _modalities = new List<IModule>();
            }
            _modalities.Add(modality);
        }

        protected void ClearModalities()
        {
            if (_modalities != null)
            {
                _modalities.Clear();
            }
        }

        //------------------------------------------------------------------
        // Data
        protected List<IModule> _modalities;
        private string serial;
        private string serialInternal;

        private ulong deviceFlags;
        float _Battery;
        float _Charger;
        bool isCalibratedInflator;

        protected static void NotifyDeviceChange()
        {
            // The static raise passes only the kind of change, not which device changed.
            CMedDevices.RaiseOnMedDevicesChanged(eMedDevicesChanged.Status);
        }
        protected static void NotifyDeviceChangeBattery()
        {
            CMedDevices.RaiseOnMedDevicesChanged(eMedDevicesChanged.StatusBattery);
        }
        protected static void NotifyDeviceChangeInflatorCalibration()
        {
            CMedDevices.RaiseOnMedDevicesChanged(eMedDevicesChanged.StatusInflatorCalibration);
        }

        public virtual bool IsPrimary
        {
            get
            {
                return false;
            }
        }
        public virtual bool IsActive
        {
            get
            {
                return devStreamIsOpen;
            }
        }
        public string Version
        {
            get;
            set;
        }
        public string Model
        {
            get;
            set;
        }

        private void HotSwap()
        {
            // HotSwap and HotCycle forward to every module; SetSerial chooses between them.
            if (_modalities != null)
            {
                foreach (IModule modality in _modalities)
                {
                    modality.HotSwap();
                }
            }
        }
        private void HotCycle()
        {
            if (_modalities != null)
            {
                foreach (IModule modality in _modalities)
                {
                    modality.HotCycle();
                }
            }
        }


        // these should be able to go...and be replaced with Version and Model
        public void SetSerial(string serial, string serialInternal)
        {
            // A new serial or internal serial stores both, notifies status for the primary device
            // and hot-swaps the modules, while the same pair only hot-cycles them. Example: on the
            // first call Serial is null, so "A".Equals(null) is false and a swap follows.
            if (!serial.Equals(Serial) || !serialInternal.Equals(SerialInternal))
            {
                Serial = serial;
                SerialInternal = serialInternal;
                if (IsPrimary)
                {
                    NotifyDeviceChange();
                }
                HotSwap();
            }
            else
            {
                HotCycle();
            }
        }
        public string Serial
        {
            get
            {
                return serial;
            }
            set
            {
                SetProperty(ref serial, value, "Serial");
            }
        }
        public string SerialInternal
        {
            get
            {
                return serialInternal;
            }
            set
            {
                SetProperty(ref serialInternal, value, "SerialInternal");
            }
        }
        
        public ulong DeviceFlags
        {
            get
            {
                return deviceFlags;
            }
            set
            {
                deviceFlags = value;
                // Every set notifies for the primary device, even when the value is unchanged.
                if (IsPrimary)
                {
                    NotifyDeviceChange();
                }
            }
        }
        public float Battery
        {
            get { return _Battery; }
            internal set
            {
                // Notifies only on a real change; Battery and Charger both raise StatusBattery.
                if (_Battery != value)
                {
                    _Battery = value;
                    NotifyDeviceChangeBattery();
                }
            }
        }
        public float Charger
        {
            get { return _Charger; }
            internal set
            {
                if (_Charger != value)
                {
                    _Charger = value;
                    NotifyDeviceChangeBattery();
                }
            }
        }
        public bool IsCalibratedInflator
        {
            get { return isCalibratedInflator; }
            internal set
            {
                // The calibration notification is raised only when the value actually differs.
                if (!Equals(isCalibratedInflator, value))
                {
                    SetProperty(ref isCalibratedInflator, value, "IsCalibratedInflator");
                    NotifyDeviceChangeInflatorCalibration();
                }
            }
        }
        public void DebugFilters(bool on)
        {
            if (_modalities != null)
            {
                foreach (IModule modality in _modalities)
                {
                    ((CModule)modality).DebugFilters(on);
                }
            }
        }

        public virtual ICtlDeviceConfig GetConfigControl()
        {
            return null;
        }
        public virtual ICtlRaw GetRawControl()
        {
            return null;
        }
        public virtual ICtlRaw GetSelfTestControl()
        {
            return null;
        }
        public virtual ICtlRaw GetCalibrationControl()
        {
            return null;
        }

        public int ErrorCountPacketCRC { get; set; }
        public int ErrorCountPacketSequence { get; set; }

        //------------------------------------------------------------------
        // Device SelfTest capability
        //
        // app subscribes to status events with this:
        // scope.device.EventAddSelfTest(scopeDevice_EventHandlerSelfTest);
        // scope.device.EventDelSelfTest(scopeDevice_EventHandlerSelfTest);

        // selftest events
        public class CSelfTestEventArgs : EventArgs
        {
            /// <summary>
            /// The args carry codes as plain int, so these values are compared by casting.
            /// </summary>
            public enum eCodes { start = 1, finish = 2, pass = 3, fail = 4, blank = 5, info = 6 };

            public int code;
            public string msg;

            public CSelfTestEventArgs(int code, string msg)
            {
                this.code = code;
                this.msg = msg;
            }

            /// <summary>
            /// cooked selects display text: start, finish and info get a leading tab, pass becomes
            /// empty, fail is always "assert" and blank is empty. An unknown code is printed as its
            /// number, e.g. 9 gives "9".
            /// </summary>
            public string codeToString(bool cooked = false)
            {
                switch (code)
                {
                    case (int)CSelfTestEventArgs.eCodes.start: return !cooked ? "start" : "\tstart";
                    case (int)CSelfTestEventArgs.eCodes.finish: return !cooked ? "finish" : "\tfinish";
                    case (int)CSelfTestEventArgs.eCodes.pass: return !cooked ? "pass" : "";
                    case (int)CSelfTestEventArgs.eCodes.fail: return "assert";
                    case (int)CSelfTestEventArgs.eCodes.blank: return "";
                    case (int)CSelfTestEventArgs.eCodes.info: return !cooked ? "info" : "\tinfo";
                }
                return code.ToString();
            }
        }
        /// <summary>
        /// Start and stop only add or remove the handler; running a test is left to overrides.
        /// </summary>
        public virtual void SelfTestStart(SelfTestEventHandler eventHandler)
        {
            EventAddSelfTest(eventHandler);
        }
        public virtual void SelfTestStop(SelfTestEventHandler eventHandler)
        {
            EventDelSelfTest(eventHandler);
        }

        public delegate void SelfTestEventHandler(Object sender, CSelfTestEventArgs args);
        private event SelfTestEventHandler eventHandlerSelfTest;
        public void EventAddSelfTest(SelfTestEventHandler eventHandler)
        {
            eventHandlerSelfTest += eventHandler;
        }
        public void EventDelSelfTest(SelfTestEventHandler eventHandler)
        {
            eventHandlerSelfTest -= eventHandler;
        }
        internal virtual void EventRaiseSelfTest(int code, string msg)
        {
            // A throwing handler is logged instead of propagated, so the device code that raised
            // the event carries on; handlers later in the chain are skipped for that event.
            try
            {
                if (eventHandlerSelfTest != null)
                {
                    eventHandlerSelfTest(this, new CSelfTestEventArgs(code, msg));
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        //------------------------------------------------------------------
        //------------------------------------------------------------------
        // Low-level stuff to turn class into submember

        public bool Write(params byte[] buffer)
        {
            // This uses the same local-copy-and-lock pattern as CloseDevStream, so a write and a
            // close never overlap. False means no stream or a null buffer; otherwise the stream's
            // own result is returned.
            CDevStream stream = devStream;
            if (stream != null && buffer != null)
            {
                lock (stream)
                    return stream.Write(buffer, 0, buffer.Length);
            }
            return false;
        }
        internal bool Write(string strBuffer)
        {
            CDevStream stream = devStream;
            if (stream != null)
            {
                lock (stream)
                    return stream.Write(strBuffer);
            }
            return false;
        }

        //------------------------------------------------------------------
        // Thread to keep device alive

        // Access: private member functions
        protected void CreateThread()
        {
            // Setting the period also resets the loop counters, and _threadRunning is set before
            // Start so the loop does not see false and exit at once.
            ThreadSleep_mSec = 20;		// ms, initial delay
            _thread = new Thread(ThreadFunc);
            _thread.Name = deviceName;
            _threadRunning = true;	    // Thread stops when equals false
            _thread.Start();
            // Priority is raised only after the thread has started.
            _thread.Priority = ThreadPriority.AboveNormal;
        }
        protected void KillThread()
        {
            if (_thread != null && _threadRunning)
            {
                CLogger.LogEcho.Debug("KillThread request: {0}", _thread.Name);
                _threadRunning = false;		// Stop Thread
                // Waits one full period plus a second, e.g. 11000 ms at the 10000 ms maximum;
                // _thread is dropped even if the join times out.
                _thread.Join(1000 + ThreadSleep_mSec);		// Wait for Thread to die
                _thread = null;
            }
        }

        // Thread function - loop waiting for adjustment reading
        // Don't use Thread.Abort(), thread dies but can't free resources properly
        protected virtual void ThreadFunc()
        {
            int ThreadSleep_mult = 1;
            // Checked once per sleep slice of at most 100 ms, so KillThread is noticed quickly
            // even with long periods.
            while (_threadRunning)		// Stop thread via KillThread()
            {
                try
                {
                    ThreadSleep();		// Controlled via ThreadSleep_mSec property

                    // If devstream is closed for our own reasons, set it to null
                    if (devStream != null && !devStream.IsOpen)
                    {
                        CloseDevStream();
                    }

                    _ThreadSleep_LoopCount++;
                    // ThreadDoIt runs once every _ThreadSleep_Loop slices. Example: a period of
                    // 1000 ms gives ten 100 ms slices between calls.
                    if (_ThreadSleep_LoopCount >= _ThreadSleep_Loop)
                    {
                        _ThreadSleep_LoopCount = 0;
                        ThreadDoIt();

                        ThreadSleep_mult++;
                        if (ThreadSleep_mult * ThreadSleep_mSec >= ThreadSleep_mSec_Max)
                        {
                            ThreadSleep_mult = 1;
                        }
                    }
                }
                catch (Exception ex)
                {
                    CLogger.LogEcho.Error(ex);
                    CLogger.LogEcho.Debug("Killing DevStream on Thread: {0}", Thread.CurrentThread.Name);
                    try
                    {
                        CloseDevStream();
                    }
                    catch (Exception ex2)
                    {
                        CLogger.LogEcho.Error(ex2);
                    }
                    // After a failure the period backs off: the primary device retries every 1000
                    // ms and others every 10000 ms; setting it also resets the counters.
                    ThreadSleep_mSec = ThreadSleep_mSec_Max / (IsPrimary ? 10 : 1);
                }
            }
            CLogger.LogEcho.Debug("Thread exit: {0}", Thread.CurrentThread.Name);
        }

        // Selectable operations inside thread loop
        protected virtual void ThreadDoIt()
        {
        }

        protected int ThreadSleep_mSec_Max
        {
            get { return 10000; }           // Even a lockup in the scope will try to reconnect after 10 seconds
        }
        protected int ThreadSleep_mSec
        {
            // Reports the effective period, which integer division can shorten: setting 250 stores
            // a 100 ms slice and 2 loops, so 200 is read back.
            get { return _ThreadSleep_mSec * _ThreadSleep_Loop; }
            set
            {
                _ThreadSleep_mSec = value;

                // The value is clamped to 0..ThreadSleep_mSec_Max, then split into slices of at
                // most 100 ms.
                if (_ThreadSleep_mSec < 0)
                {
                    _ThreadSleep_mSec = 0;
                }
                else if (_ThreadSleep_mSec > ThreadSleep_mSec_Max)
                {
                    _ThreadSleep_mSec = ThreadSleep_mSec_Max;
                }

                if (_ThreadSleep_mSec > 100)
                {
                    _ThreadSleep_Loop = _ThreadSleep_mSec / 100;
                    _ThreadSleep_mSec = 100;
                }
                else
                {
                    _ThreadSleep_Loop = 1;
                }
                _ThreadSleep_LoopCount = 0;
            }
        }
        protected void ThreadSleep()
        {
            // With a period of 0 the loop runs without pausing.
            if (_ThreadSleep_mSec > 0)
            {
                Thread.Sleep(_ThreadSleep_mSec);
            }
        }

        //------------------------------------------------------------------
        // Device Instance Internals

        // The Device Thread
        private Thread _thread = null;          // Thread to keep comms alive
        private bool _threadRunning = false;

        // Thread control parameters
        private int _ThreadSleep_LoopCount = 0;
        /// <summary>
        /// Zero until ThreadSleep_mSec is first set, which makes every pass call ThreadDoIt.
        /// </summary>
        private int _ThreadSleep_Loop = 0;
        private int _ThreadSleep_mSec = 0;

    }

    //------------------------------------------------------------------
    [Serializable]
    public class CMedDeviceException : ApplicationException
    {
        /// <summary>
        /// The parameterless form supplies a generic message.
        /// </summary>
        public CMedDeviceException() : this("Unknown Exception in CMedDevice") { }
        public CMedDeviceException(string message) : base(message) { }
        public CMedDeviceException(string message, Exception inner) : base(message, inner) { }
    }
}
