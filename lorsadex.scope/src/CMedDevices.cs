/*
 * Holds the process-wide set of medical devices and fans each user control (volume, mute, freeze,
 * pressure, bleed rate, sides, power, safe mode) out to every device in the list, while keeping
 * the audio volume and per-device config dictionaries in a serialized settings object. Init must
 * run first: it records the settings folder and loads MedDevices.bin, whose verify callback
 * installs the settings object that Volume and the config map read and write through. Open then
 * passes each device its stored config, and ConfigSave writes the current configs back. Query
 * helpers walk devices and their modules to find modules by type and to map a flat channel index
 * onto a module's own waves. CModule and CModuleDoppler give modules their power state, wave
 * storage and Doppler-specific settings.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Resources;
using System.Text;
using NAudio.CoreAudioApi;
using lorsadex.data.scope.wave;
using lorsadex.scope.devices.exergenLXTA;
using lorsadex.scope.devices.lorsadexRemote;
using lorsadex.scope.devices.lorsadexVL4000;
using drabetia.share.utils;

namespace lorsadex.scope {
    #region CMedDevices
    /// <summary>
    /// Everything is static, so all callers share one device list, one mute/freeze state and one
    /// settings object for the whole process.
    /// </summary>
    public static class CMedDevices {

        private static int gridSizeHeightMM;

        /// <summary>
        /// The host audio endpoint chosen through SetAudioDevice; it is null until one is chosen.
        /// </summary>
        private static MMDevice audioDevice;

        public static readonly CRemote Remote;

        /// <summary>
        /// Builds the device list once, before any member is used, with exactly three devices in a
        /// fixed order (VL4000, remote, LXTA); every loop in this class visits them in that order,
        /// so first-match lookups prefer the earlier device.
        /// </summary>
        static CMedDevices() {
            Remote = new CRemote();

            MedDevices = new ObservableCollection<IMedDevice>();
            MedDevices.Add(new mdVL4000() as IMedDevice);
            MedDevices.Add(new mdRemote() as IMedDevice);
            MedDevices.Add(new mdLXTA() as IMedDevice);
        }

        public static Action<eMedDevicesChanged> OnMedDevicesChanged { get; set; }

        /// <summary>
        /// Invokes the handler only when one is set, so raising with no subscriber does nothing.
        /// </summary>
        public static void RaiseOnMedDevicesChanged(eMedDevicesChanged MedDevicesChanged) {
            if (OnMedDevicesChanged != null) {
                OnMedDevicesChanged(MedDevicesChanged);
            }
        }

        #region Properties

        public static int GridSizeHeightMM {
            get {
                return gridSizeHeightMM;
            }
            set {
                gridSizeHeightMM = value;
            }
        }

        public static bool Frozen {
            get;
            private set;
        }

        public static bool Mute {
            get;
            private set;
        }

        /// <summary>
        /// Reads and writes go through the loaded settings object: before ConfigLoad has installed
        /// it the getter returns 0 and the setter is ignored, so a volume set before Init is lost.
        /// </summary>
        public static int Volume {
            get {
                return thisSerializable != null ? thisSerializable.Volume : 0;
            }

            // Writes only when the value differs, so setting the same volume again leaves the
            // settings object untouched.
            private set {
                if (thisSerializable != null && thisSerializable.Volume != value) {
                    thisSerializable.Volume = value;
                }
            }
        }

        public static MMDeviceCollection GetHostAudioDevices() {
            return WaveProvider32.InitialiseWasapiControls();
        }

        /// <summary>
        /// Order matters: the device is cleared and every module is sent volume 0 before the new
        /// endpoint is stored, then SetVolume re-applies the stored volume and, through
        /// SetMute(false), unmutes, so the switch never plays at the old level on the new device.
        /// </summary>
        public static void SetAudioDevice(MMDevice audioDevice) {
            AudioDevice = null;

            SetMute(true);
            AudioDevice = audioDevice;
            SetVolume(Volume);
        }

        public static MMDevice AudioDevice {
            get {
                return audioDevice;
            }

            private set {
                audioDevice = value;
            }
        }

        public static ObservableCollection<IMedDevice> MedDevices {
            get; private set;
        }

        #region Config File

        /// <summary>
        /// The folder given to Init; ConfigSave and ConfigLoad fall back to it when called without
        /// a file name.
        /// </summary>
        public static string pathGlobalSettings { get; private set; }

        /// <summary>
        /// Maps each device's unique name to its key/value config. Like Volume it lives in the
        /// settings object, so it reads as null and ignores writes until a load has succeeded.
        /// </summary>
        private static Dictionary<string, Dictionary<string, string>> medDevicesConfig {
            get {
                return thisSerializable != null ? thisSerializable.medDevicesConfig : null;
            }

            set {
                if (thisSerializable != null && thisSerializable.medDevicesConfig != value) {
                    thisSerializable.medDevicesConfig = value;
                }
            }
        }

        /// <summary>
        /// Example: a settings folder "C:\Settings" gives "C:\Settings\MedDevices.bin".
        /// </summary>
        public static string ConfigPathFileName(string pathGlobalSettings) {
            return Path.Combine(pathGlobalSettings, "MedDevices.bin");
        }

        /// <summary>
        /// Any failure, including a missing path or a write error, is logged and swallowed, so a
        /// caller cannot tell whether the file was written.
        /// </summary>
        public static void ConfigSave(string pathFileName = null) {
            try {
                if (string.IsNullOrEmpty(pathFileName)) {
                    pathFileName = ConfigPathFileName(pathGlobalSettings);
                }

                if (thisSerializable != null) {
                    // A fresh map is built so the stored map is replaced as a whole; when no
                    // stored map exists the condition below is false and an empty map is what gets
                    // saved.
                    Dictionary<string, Dictionary<string, string>> medDevicesConfig = new Dictionary<string, Dictionary<string, string>>();

                    #region Current configs i.e. current device active
                    // Builds a new map that holds only the devices currently in the list. A
                    // device's live config takes precedence over its stored one, and entries for
                    // devices that are no longer in the list are dropped on save.
                    if (CMedDevices.medDevicesConfig != null && MedDevices != null) {
                        foreach (IMedDevice device in MedDevices) {
                            if (device != null) {
                                if (device.config != null) {
                                    medDevicesConfig[device.deviceNameUnique] = device.config;
                                }
                                else if (CMedDevices.medDevicesConfig.ContainsKey(device.deviceNameUnique)) {
                                    medDevicesConfig[device.deviceNameUnique] = CMedDevices.medDevicesConfig[device.deviceNameUnique];
                                }
                            }
                        }
                    }
                    #endregion

                    // Writes through the property, which only stores the map because
                    // thisSerializable is known to be non-null here.
                    CMedDevices.medDevicesConfig = medDevicesConfig;

                    thisSerializable.Save(pathFileName);
                }
            }
            catch (Exception err) {
                CLogger.Log.Error(err);
            }
        }

        /// <summary>
        /// Load reports back through OnVerify, which is where thisSerializable is actually set; the
        /// call itself assigns nothing.
        /// </summary>
        private static void ConfigLoad(string pathFileName = null) {
            if (string.IsNullOrEmpty(pathFileName)) {
                pathFileName = ConfigPathFileName(pathGlobalSettings);
            }

            CMedDevices_Serializable.Load(pathFileName, OnVerify);
        }
        #endregion

        #endregion

        #region Global Methods

        #region Public Methods
        /// <summary>
        /// Must run before Open and ConfigSave: it sets the default settings path and loads the
        /// stored configs that Open hands to each device.
        /// </summary>
        public static void Init(string pathGlobalSettings) {
            CMedDevices.pathGlobalSettings = pathGlobalSettings;

            MedDeviceConfigInit(pathGlobalSettings);
        }

        public static bool IsOpen {
            get;
            private set;
        }

        /// <summary>
        /// IsOpen is set before the devices open, so anything the devices call during Open already
        /// sees it as true. Each device gets its stored config, or null when none was saved under
        /// its unique name; the closing SetVolume also unmutes.
        /// </summary>
        public static void Open() {
            IsOpen = true;

            #region Open MedDevices
            if (MedDevices != null) {
                foreach (IMedDevice dev in MedDevices) {
                    dev.Open(GetConfig(dev));
                }
            }
            #endregion

            SetVolume(Volume);
        }

        /// <summary>
        /// IsOpen turns false only after every device has been closed.
        /// </summary>
        public static void Close() {
            #region Close Instruments in List
            if (MedDevices != null) {
                foreach (IMedDevice dev in MedDevices) {
                    dev.Close();
                }
            }
            #endregion

            IsOpen = false;
        }

        /// <summary>
        /// Forwards to every non-null device; this class keeps no safe-mode state of its own.
        /// </summary>
        public static void SetModeSafe() {
            #region Set MedDevices to safe mode
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.SetModeSafe();
                    }
                }
            }
            #endregion
        }

        /// <summary>
        /// Passes the module type and power request to every device, and each device decides which
        /// of its modules the request concerns.
        /// </summary>
        public static void Power(eModule ModuleType, ePower power) {
            #region Power MedDevices
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.Power(ModuleType, power);
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// The local Volume shadows the property, so the stored volume is read explicitly as
        /// CMedDevices.Volume. Muting sends 0 to every device but leaves the stored volume intact,
        /// so unmuting restores it: stored 40, SetMute(true) sends 0, SetMute(false) sends 40
        /// again.
        /// </summary>
        public static void SetMute(bool mute) {
            Mute = mute;

            int Volume = Mute ? 0 : CMedDevices.Volume;

            #region Set Volume MedDevices
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.SetVolume(Volume);
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// Flips the current Mute flag through SetMute, so the devices are updated as well.
        /// </summary>
        public static void ToggleMute() {
            SetMute(!Mute);
        }

        /// <summary>
        /// Clamps to 0..100 (for example 150 becomes 100 and -5 becomes 0), stores it, then
        /// unmutes, so any volume change also ends a mute and is sent to every device.
        /// </summary>
        public static void SetVolume(int volume) {
            #region Validate
            if (volume < 0) {
                volume = 0;
            }
            else if (volume > 100) {
                volume = 100;
            }
            #endregion

            Volume = volume;

            SetMute(false);
        }

        /// <summary>
        /// Pressure above 70 is held at 70 before it is passed on to each device.
        /// </summary>
        public static void SetPvrPressure(int pressure) {
            #region Validate
            if (pressure < 0) {
                pressure = 10;
            }
            else if (pressure > 70) {
                pressure = 70;
            }
            #endregion

            #region Set Pressure MedDevices
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.SetPvrPressure(pressure);
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// Holds the bleed rate in the range 2..6: 1 becomes 2, 9 becomes 6, and values inside the
        /// range pass unchanged.
        /// </summary>
        public static void SetBleedRate(int bleedRate) {
            #region Validate
            if (bleedRate < 2) {
                bleedRate = 2;
            }
            else if (bleedRate > 6) {
                bleedRate = 6;
            }
            #endregion

            #region Set BleedRate MedDevices
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.SetBleedRate(bleedRate);
                    }
                }
            }
            #endregion

        }

        /// <summary>
        /// The flag is stored before it is sent out, so ToggleRunFreeze always flips the last
        /// requested state, whatever each device does with it.
        /// </summary>
        public static void SetRunFreeze(bool frozen) {
            Frozen = frozen;

            #region Set RunFreeze MedDevices
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.SetRunFreeze(frozen);
                    }
                }
            }
            #endregion
        }

        public static void ToggleRunFreeze() {
            SetRunFreeze(!Frozen);
        }

        /// <summary>
        /// Sums the channel counts of every module across all devices that handle the given type;
        /// with no such module the result is 0.
        /// </summary>
        public static int GetNumOfChannels(eModule ModuleType) {
            int channels = 0;
            List<IModule> modalities = GetModules(ModuleType);
            if (modalities != null) {
                foreach (CModule module in modalities) {
                    channels += module.numOfChannels;
                }
            }
            return channels;
        }

        /// <summary>
        /// Treats the channels of all matching modules as one flat range in device and module
        /// order. Example: module counts 1 and 2 give indexes 0..2; chan 2 fails the first module
        /// (1+0 &gt; 2 is false), then hits the second (2+1 &gt; 2), which returns its local wave
        /// 2-1 = 1. An index past the total returns null.
        /// </summary>
        public static CWave GetWave(eModule ModuleType, int chan) {
            int channels = 0;
            List<IModule> modalities = GetModules(ModuleType);
            if (modalities != null) {
                foreach (CModule module in modalities) {
                    if (module.numOfChannels + channels > chan) {
                        return module.GetWave(chan - channels);
                    }

                    channels += module.numOfChannels;
                }
            }
            return null;
        }

        public static void SetSides(int right, int left) {
            #region Set Sides MedDevices
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.SetSides(right, left);
                    }
                }
            }
            #endregion
        }

        public static void DebugFilters(bool on) {
            #region Debug Filters
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        device.DebugFilters(on);
                    }
                }
            }
            #endregion
        }

        #endregion

        #region Get Methods
        /// <summary>
        /// Returns every module in every device that accepts the type, in device then module order;
        /// the list is empty, never null, when none matches.
        /// </summary>
        public static List<IModule> GetModules(eModule moduleType) {
            List<IModule> moduleList = new List<IModule>();

            #region Look for all modalities
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        List<IModule> modalities = device.GetModalities();
                        if (modalities != null) {
                            foreach (IModule module in modalities) {
                                if (module != null) {
                                    if (module.CanHandleModule(moduleType)) {
                                        moduleList.Add(module);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            return moduleList;
        }

        /// <summary>
        /// Returns the first module of this one device that accepts the type, or null for a null
        /// device or no match.
        /// </summary>
        public static IModule GetModule(eModule moduleType, IMedDevice medDevice) {
            if (medDevice != null) {
                List<IModule> modalities = medDevice.GetModalities();
                if (modalities != null) {
                    #region Module
                    foreach (IModule module in modalities) {
                        if (module != null) {
                            if (module.CanHandleModule(moduleType)) {
                                return module;
                            }
                        }
                    }
                    #endregion
                }
            }

            return null;
        }

        /// <summary>
        /// Devices are searched in list order, so the first device that has a capable module wins.
        /// </summary>
        public static IModule GetModule(eModule moduleType) {
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    IModule module = GetModule(moduleType, device);
                    if (module != null) {
                        return module;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Selects one module for the type: the first capable module found becomes the selected one
        /// and is retagged with the requested type, while every other module that is an
        /// IModModality, including later capable ones, is powered off. Only after that sweep is the
        /// selected module powered with OnReset, so the switch-off of others comes first.
        /// </summary>
        public static IModule SetModule(eModule moduleType) {
            IModule moduleSet = null;

            #region Look for all modalities
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        List<IModule> modalities = device.GetModalities();
                        if (modalities != null) {
                            foreach (IModule module in modalities) {
                                if (module != null) {
                                    if (module.CanHandleModule(moduleType) && moduleSet == null) {
                                        moduleSet = module;

                                        module.module = moduleType;
                                    }
                                    else if (module is IModModality) {
                                        module.Power(ePower.Off);
                                    }
                                }
                            }
                        }
                    }
                }
            }
            #endregion

            #region Power On
            if (moduleSet != null) {
                moduleSet.Power(ePower.OnReset);
            }
            #endregion

            return moduleSet;
        }

        /// <summary>
        /// Matches the exact runtime type only, so a subclass of deviceType is not returned.
        /// </summary>
        public static IMedDevice GetLoadedMedDevice(Type deviceType) {
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device.GetType().Equals(deviceType)) {
                        return device;
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns the first primary device; when IsActive is true that device must also be active,
        /// when false its active state is not checked.
        /// </summary>
        public static IMedDevice GetMedDevicePrimaryActive(bool IsActive) {
            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        if (device.IsPrimary) {
                            if (!IsActive || device.IsActive) {
                                return device;
                            }
                        }
                    }
                }
            }

            return null;
        }

        /// <summary>
        /// Returns a new list of the devices that report themselves active, empty when none do.
        /// </summary>
        public static List<IMedDevice> GetMedDevicesActive() {
            List<IMedDevice> deviceList = new List<IMedDevice>();

            if (MedDevices != null) {
                foreach (IMedDevice device in MedDevices) {
                    if (device != null) {
                        if (device.IsActive) {
                            deviceList.Add(device);
                        }
                    }
                }
            }

            return deviceList;
        }
        #endregion

        #endregion

        #region Assemblies
        /// <summary>
        /// Keeps resource keys that start with filterStart and end with filterEnd, ignoring case;
        /// an empty or null filter skips that test. The names are sorted with the default string
        /// comparer and then reversed, so they come back in descending order. Any error is logged
        /// and null is returned instead of a list.
        /// </summary>
        public static List<string> GetResourceNames(string filterStart, string filterEnd) {
            try {
                List<string> names = new List<string>();
                var enumerator = Properties.Resources.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true).GetEnumerator();
                while (enumerator.MoveNext()) {
                    if (string.IsNullOrEmpty(filterStart) || enumerator.Key.ToString().StartsWith(filterStart, StringComparison.OrdinalIgnoreCase)) {
                        if (string.IsNullOrEmpty(filterEnd) || enumerator.Key.ToString().EndsWith(filterEnd, StringComparison.OrdinalIgnoreCase)) {
                            names.Add(enumerator.Key.ToString());
                        }
                    }
                }
                names.Sort();
                names.Reverse();
                return names;
            }
            catch (Exception err) {
                CLogger.Log.Error(err);
                return null;
            }
        }



        /// <summary>
        /// Binary resources are returned as they are, string resources are encoded with the system
        /// default code page, and any other type or missing name gives null.
        /// </summary>
        public static byte[] GetResource(string name) {
            // As in GetResourceNames, a culture without its own set falls back to the neutral one.
            object rez = Properties.Resources.ResourceManager.GetResourceSet(CultureInfo.CurrentCulture, true, true).GetObject(name);
            if (rez is byte[]) {
                return (rez as byte[]);
            }
            else {
                string s = rez as string;
                if (s != null) {
                    return Encoding.Default.GetBytes(s);
                }
                return null;
            }
        }

        /// <summary>
        /// If no settings object was loaded, the assignment of an empty map has no effect because
        /// the setter writes through thisSerializable, so the map stays null and GetConfig returns
        /// null for every device.
        /// </summary>
        private static void MedDeviceConfigInit(string pathGlobalSettings) {
            ConfigLoad(ConfigPathFileName(pathGlobalSettings));

            if (medDevicesConfig == null) {
                medDevicesConfig = new Dictionary<string, Dictionary<string, string>>();
            }
        }

        /// <summary>
        /// Looks up a device's stored config by its unique name; null means no entry, no map, or no
        /// device.
        /// </summary>
        private static Dictionary<string, string> GetConfig(IMedDevice device) {
            if (medDevicesConfig != null && device != null && medDevicesConfig.ContainsKey(device.deviceNameUnique)) {
                return medDevicesConfig[device.deviceNameUnique];
            }

            return null;
        }

        /// <summary>
        /// True only when the config has a "nameUnique" entry equal, case-sensitively, to the
        /// unique name of a device in the list.
        /// </summary>
        private static bool DoesConfigUniqueNameMatchMedDevice(Dictionary<string, string> config) {
            if (MedDevices != null && config != null && config.ContainsKey("nameUnique")) {
                string nameUnique = config["nameUnique"];

                foreach (IMedDevice device in MedDevices) {
                    if (device.deviceNameUnique.Equals(nameUnique)) {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Resolves the type by name without throwing on a missing type and calls its parameterless
        /// constructor; any failure, such as an unknown type or no such constructor, is logged and
        /// null is returned. The object is also null if the constructed type is not an IMedDevice.
        /// </summary>
        internal static IMedDevice CreateMedDevice(string dirMedDevice, string nameMedDevice) {
            IMedDevice device = null;
            try {
                var type = Type.GetType(nameMedDevice, false, false);
                Type[] types = { };
                ConstructorInfo constructorinfoObj = type.GetConstructor(types);
                device = constructorinfoObj.Invoke(null) as IMedDevice;
            }
            catch (Exception err) {
                CLogger.Log.Error(err);
            }
            return device;
        }

        #region Assemblies Dynamic Loader
        /// <summary>
        /// Loads the assembly file and instantiates the first type, in GetTypes order, that
        /// implements an interface with the given name; load or creation errors are logged and null
        /// is returned.
        /// </summary>
        public static object CreateAssembly(string pathAssembly, string interfaceName) {
            try {
                Assembly test = Assembly.LoadFile(pathAssembly);
                foreach (Type type in test.GetTypes()) {
                    if (type.GetInterface(interfaceName) != null) {
                        return test.CreateInstance(type.FullName);
                    }
                }
            }
            catch (Exception err) {
                CLogger.Log.Error(err);
            }

            return null;
        }
        #endregion
        #endregion

        #region CSerialize
        /// <summary>
        /// The deserialized settings object set by OnVerify; Volume and the config map read and
        /// write through it, and ConfigSave saves nothing while it is null.
        /// </summary>
        private static CMedDevices_Serializable thisSerializable;

        /// <summary>
        /// Clamps a loaded volume back into 0..100, so a damaged file cannot leave an out-of-range
        /// level.
        /// </summary>
        public static void VerifyData() {
            #region Volume
            if (Volume < 0) {
                Volume = 0;
            }
            else if (Volume > 100) {
                Volume = 100;
            }
            #endregion
        }

        /// <summary>
        /// Default for a file with no usable version; like every Volume write it only takes effect
        /// once thisSerializable is set, which OnVerify does first.
        /// </summary>
        public static void InitDefaults() {
            Volume = 66;
        }

        /// <summary>
        /// Called back by Load with the deserialized object and its version. It installs the object
        /// first so the Volume writes below have somewhere to go; a version of 0 or less gets
        /// defaults, and every load is then range-checked.
        /// </summary>
        private static void OnVerify(CSerialize serialize, int version) {
            thisSerializable = serialize as CMedDevices_Serializable;
            if (thisSerializable == null) {
                return;
            }

            if (version <= 0) {
                InitDefaults();
            }

            VerifyData();
        }
        #endregion
    }
    #endregion

    #region CModality
    /// <summary>
    /// Base for a device's modules: tracks the module type it currently serves, its current and
    /// previous power state, and the waves it exposes as channels.
    /// </summary>
    public abstract class CModule : lorsadex.data.common.CNotifyPropertyChanged, IModule {
        /// <summary>
        /// Parsing ignores case, and any failure, null or unknown text included, yields eModule.Off
        /// instead of an exception.
        /// </summary>
        public static eModule eModalityTryParse(string modality) {
            try {
                return (eModule)Enum.Parse(typeof(eModule), modality, true);
            }
            catch {
                return eModule.Off;
            }
        }

        /// <summary>
        /// Types without a special case use the enum's FirstName extension.
        /// </summary>
        public static string eModalityLongName(eModule modality) {
            switch (modality) {
                default: return modality.FirstName();

                case eModule.DopHi: return "Doppler Hi";
                case eModule.DopLo: return "Doppler Lo";
                case eModule.PPG: return "Photoplethysmograph";
                case eModule.MPI: return "Multi Port Inflator";
            }
        }

        public static string eModalityMormalName(eModule modality) {
            switch (modality) {
                default: return modality.FirstName();

                case eModule.DopHi: return "Doppler Hi";
                case eModule.DopLo: return "Doppler Lo";
            }
        }

        /// <summary>
        /// Returns an empty string for any type not listed.
        /// </summary>
        public static string eModalityShortName(eModule modality) {
            switch (modality) {
                default: return "";

                case eModule.DopHi: return "DopHi";
                case eModule.DopLo: return "DopLo";
                case eModule.Inf: return "Inf";
                case eModule.Temp: return "Temp";
                case eModule.PVR: return "PVR";
                case eModule.PPG: return "PPG";
                case eModule.MPI: return "MPI";
            }
        }

        /// <summary>
        /// Only Dop, DopHi and DopLo count as Doppler.
        /// </summary>
        public static bool IsModalityDoppler(eModule modality) {
            switch (modality) {
                default: break;
                case eModule.Dop: return true;
                case eModule.DopHi: return true;
                case eModule.DopLo: return true;
            }
            return false;
        }

        /// <summary>
        /// Any module type not listed, Off included, matches no modality.
        /// </summary>
        public static bool IsModuleMatch(eModule Module, eModality Modality) {
            switch (Module) {
                default:
                    break;

                case eModule.Dop:
                case eModule.DopHi:
                case eModule.DopLo:
                    return Modality == eModality.Dop;

                case eModule.PPG:
                    return Modality == eModality.Pwave;

                case eModule.PVR:
                    return Modality == eModality.Twave;

                // The inflator matches the inflation modalities (Deflate, Inflate and MPI).
                case eModule.Inf:
                    switch (Modality) {
                        default:
                            break;

                        case eModality.Deflate:
                            return true;
                    }
                    break;
            }

            return false;
        }

        /// <summary>
        /// The module type this instance currently serves; SetModule may retag it through the
        /// module setter.
        /// </summary>
        protected eModule _module;
        /// <summary>
        /// The device that owns this module, fixed at construction.
        /// </summary>
        internal CMedDevice _parentMedDevice;

        /// <summary>
        /// The power state before the latest Power call, so callers can compare old and new.
        /// </summary>
        protected ePower _powerLast;
        protected ePower _power;

        protected CWave[] _waves;

        /// <summary>
        /// Starts at 0 for each new module.
        /// </summary>
        protected byte packetSequence;

        #region Construct
        internal CModule(eModule module, CMedDevice parentMedDevice) {
            _module = module;
            _parentMedDevice = parentMedDevice;

            _power = ePower.Off;
            _powerLast = _power;

            packetSequence = 0;
        }

        /// <summary>
        /// Base rule is an exact match with the current type; subclasses may accept more types.
        /// </summary>
        public virtual bool CanHandleModule(eModule module) {
            return module == _module;
        }

        public eModule module {
            get {
                return _module;
            }

            // A value the module cannot handle is silently ignored, so in the base class, where
            // the test is equality, the type never changes.
            set {
                if (CanHandleModule(value)) {
                    _module = value;
                }
            }
        }

        public CMedDevice parentMedDevice {
            get {
                return _parentMedDevice;
            }
        }

        public string modalityLongName {
            get {
                return eModalityLongName(module);
            }
        }

        public ePower powerLast {
            get {
                return _powerLast;
            }
        }

        public ePower power {
            get {
                return _power;
            }
        }

        /// <summary>
        /// One channel per stored wave, or 0 before any waves are set.
        /// </summary>
        public virtual int numOfChannels {
            get {
                if (_waves == null) {
                    return 0;
                }
                return _waves.Length;
            }
        }

        public decimal SampleRate {
            get;
            set;
        }

        internal CFrequencyCounter FrequencyCounter {
            get;
            set;
        }

        #endregion

        #region Public Methods
        /// <summary>
        /// In this base version every request other than Off is stored as On, so OnReset and On
        /// look the same afterwards; the old state is kept in powerLast first.
        /// </summary>
        public virtual void Power(ePower power) {
            _powerLast = _power;
            _power = power == ePower.Off ? ePower.Off : ePower.On;
        }

        public virtual void SetSides(int right, int left) { }

        public virtual void HotCycle() {
        }

        public virtual void HotSwap() {
        }

        /// <summary>
        /// A null array clears the waves. The array is reused when the count is unchanged and
        /// replaced when it differs (two waves then three gives a new array of three); either way
        /// the entries are copied in.
        /// </summary>
        protected void SetWaves(params CWave[] waves) {
            if (waves == null) {
                _waves = null;
                return;
            }

            if (_waves == null || _waves.Length != waves.Length) {
                _waves = new CWave[waves.Length];
            }

            for (int i = 0; i < waves.Length; ++i) {
                _waves[i] = waves[i];
            }
        }

        /// <summary>
        /// An index outside 0..count-1, or no waves at all, gives null rather than an exception.
        /// </summary>
        public CWave GetWave(int chan) {
            if (_waves == null || chan < 0 || chan >= _waves.Length) {
                return null;
            }
            return _waves[chan];
        }

        /// <summary>
        /// Passes the end-of-queue signal to every wave of the module; nothing happens when no
        /// waves are set.
        /// </summary>
        internal virtual void EnqueueEnd() {
            if (_waves == null) {
                return;
            }

            foreach (CWave wave in _waves) {
                wave.EnqueueEnd();
            }
        }
        #endregion

        #region Testing Support
        public virtual void DebugFilters(bool on) { }
        #endregion
    }
    #endregion

    #region CModuleDoppler
    /// <summary>
    /// A Doppler module; its frequency band follows the module type it currently serves.
    /// </summary>
    public class CModuleDoppler : CModule, IModModality, IModDoppler {
        /// <summary>
        /// HostAudioOn is stored as given.
        /// </summary>
        internal CModuleDoppler(eModule module, CMedDevice parentMedDevice, bool HostAudioOn)
            : base(module, parentMedDevice) {
            this.HostAudioOn = HostAudioOn;
        }

        #region Properties
        /// <summary>
        /// Always reports one channel, whatever SetWaves stored, so GetNumOfChannels counts each
        /// Doppler module once.
        /// </summary>
        public override int numOfChannels {
            get {
                return 1;
            }
        }

        /// <summary>
        /// No-ops at this level, so filter settings only take effect in a subclass that overrides
        /// them.
        /// </summary>
        public virtual void SetHPF(decimal FcHz, int order) { }
        public virtual void SetLPF(decimal FcHz, int order) { }

        /// <summary>
        /// The explicit interface member forwards to the virtual Freq, so callers through
        /// IModDoppler also see a subclass override.
        /// </summary>
        eDopplerFreq IModDoppler.Freq {
            get {
                return Freq;
            }
        }

        /// <summary>
        /// DopHi maps to Hi and DopLo to Lo; plain Dop or any other type gives NotDefined.
        /// </summary>
        public virtual eDopplerFreq Freq {
            get {
                if (_module == eModule.DopHi) {
                    return eDopplerFreq.Hi;
                }
                else if (_module == eModule.DopLo) {
                    return eDopplerFreq.Lo;
                }
                return eDopplerFreq.NotDefined;
            }
        }

        /// <summary>
        /// Ignores the volume at this level; SetMute and SetVolume reach it only through the
        /// device.
        /// </summary>
        public virtual void SetVolume(int volume) { }

        public bool HostAudioOn {
            get;
            set;
        }

        #region Testing Support
        public string DopRomHi {
            get;
            set;
        }

        public string DopRomLo {
            get;
            set;
        }
        #endregion

        #region Testing Support
        public int FreqIQ {
            get;
            set;
        }
        #endregion

        #region FFT Properties
        /// <summary>
        /// No default is set in this class, so it stays 0 until assigned.
        /// </summary>
        public int SizeFFT {
            get;
            set;
        }

        /// <summary>
        /// Example: SizeFFT 512 gives 1024.
        /// </summary>
        public int SizeFFT_2X {
            get {
                return SizeFFT * 2;
            }
        }

        /// <summary>
        /// Integer division, so 512 gives 256 and an odd size such as 5 rounds down to 2.
        /// </summary>
        public int SizeFFT_Div2 {
            get {
                return SizeFFT / 2;
            }
        }
        #endregion

        #region Spectral Properties
        public int SizeSpectralBins {
            get;
            set;
        }

        public bool IsSpectralCompressed {
            get;
            set;
        }

        public int IdxZeroBin {
            get;
            set;
        }

        public int ZoomSpectral {
            get;
            set;
        }


        public bool SpectralIsOn {
            get;
            set;
        }

        public bool SpectralReflectionsIsOn {
            get;
            set;
        }

        /// <summary>
        /// Only this class and its subclasses can set it.
        /// </summary>
        public double SpectralSampleRate {
            get;
            protected set;
        }

        public int SpectralNoiseFloor {
            get;
            set;
        }

        public int SpectralIntensity {
            get;
            set;
        }

        public int SpectralFilter {
            get;
            set;
        }

        /// <summary>
        /// Only this class and its subclasses can set the upper limit.
        /// </summary>
        public int SpectralFilterMax {
            get;
            protected set;
        }
        #endregion
        #endregion

    }
    #endregion
}
