/*
 * Declares the contracts between the application and measurement hardware. An IMedDevice is
 * configured through string dictionaries, opened, powered per module, frozen or run, and exposes
 * its modules through GetModalities. Specialised modules add Doppler spectral settings,
 * temperature readings, raw streaming, and cuff inflation with port mapping. The data-carrying
 * modules share a pair of methods to attach and detach a data-enqueued handler. Enums supply the
 * remote-key, inflator-command, Doppler-frequency and change values these members pass around.
 */
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;

namespace lorsadex.scope
{




  public interface ICtlDeviceConfig
  {
    /// <summary>
    /// Init gives the control its owner window, the device and the configuration dictionary to
    /// edit.
    /// </summary>
    void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config);
    void Save();
  }
  public interface ICtlRaw
  {
    /// <summary>
    /// OpenDevice binds the control to a device and CloseDevice releases it; IMedDevice returns
    /// this type for its raw, self-test and calibration views.
    /// </summary>
    void OpenDevice(IMedDevice medDevice);
    void CloseDevice();
  }




  /// <summary>
  /// NotDefined (0) is the default value. The UIR models are numbered 1 to 4 in sequence, and
  /// Sylaro sits apart at 0x8001 (32769).
  /// </summary>
  public enum eRemoteModel
  {
    NotDefined = 0,
    UIR1 = 1,
    UIR2,
    UIR3,
    UIR4,
    Sylaro = 0x8001,
  }
  public enum eRemoteCommand
  {
    /// <summary>
    /// Values are implicit and sequential, so NoCommand is 0, the default for an unset field, and
    /// each later member is one more than the one above.
    /// </summary>
    NoCommand,
    SystemCode,

    Inflate,
    Deflate,

    Freeze,
    Save,

    Mute,
    VolumeU,
    VolumeD,

    PositionU,
    PositionD,

    SizeU,
    SizeD,

    AutoSizePosition,

    Escape,
    Enter,

    ArrowR,
    ArrowL,
    ArrowU,
    ArrowD,

    TabLeft,
    TabRight,

    F5,
    F6,
    F7,
    F8,
  }
  public enum eMedDevicesChanged
  {
    Status,
    StatusBattery,
    StatusInflatorCalibration,
  }
  public enum eDopplerFreq
  {
    /// <summary>
    /// NotDefined 0 is the default, and Hi takes 2 implicitly by following Lo.
    /// </summary>
    NotDefined = 0,
    Lo = 1,
    Hi
  }

  public interface IModRemote
  {
    /// <summary>
    /// The handler receives each key as an eRemoteCommand and may be null in the signature.
    /// </summary>
    void CaptureKeysStart(System.Action<eRemoteCommand>? keyPressedHandler);
    void CaptureKeysStop();
  }
  public interface IModDoppler : IModule
  {
    eDopplerFreq Freq { get; }
    void SetVolume(int volume);
    bool HostAudioOn { get; set; }

    string DopRomHi { get; set; }
    string DopRomLo { get; set; }
    int FreqIQ { get; set; }
    int SizeFFT { get; set; }

    int SizeSpectralBins { get; set; }
    bool IsSpectralCompressed { get; set; }
    int IdxZeroBin { get; set; }

    int ZoomSpectral { get; set; }

    bool SpectralIsOn { get; set; }
    bool SpectralReflectionsIsOn { get; set; }
    double SpectralSampleRate { get; }
    int SpectralNoiseFloor { get; set; }
    int SpectralIntensity { get; set; }
    int SpectralFilter { get; set; }
  }
  public interface IModTemperature : IModule
  {
    /// <summary>
    /// Add and Del attach and detach an EventHandler for newly enqueued data; IModRaw and
    /// IModInflator use the same pair.
    /// </summary>
    void EventAddDataEnqueued(System.EventHandler eventHandler);
    void EventDelDataEnqueued(System.EventHandler eventHandler);

    eModality TemperatureUnit { get; }
    float Temperature { get; }
  }
  public interface IModRaw : IModule
  {
    void EventAddDataEnqueued(System.EventHandler eventHandler);
    void EventDelDataEnqueued(System.EventHandler eventHandler);
    void CommitToDevice();

    int TestDevStreamSpeed();
  }
  /// <summary>
  /// Byte-backed: the operating states run from 0 to 6, the pump and zero calibration commands sit
  /// at 0xF0 to 0xF6 in command/get/set groups, and CmdNotSet takes 0xFF, the largest byte.
  /// </summary>
  public enum eCommandInf : byte
  {
    CmdOff  = 0,
    CmdIdle = 1,
    CmdHold = 2,
    CmdDeflate = 3, 
    CmdBleed   = 4,
    CmdInflate = 5,
    CmdPreset  = 6,

    CmdCalibratePump = 0xF0,
    CmdCalibratePumpGet = 0xF1,
    CmdCalibratePumpSet = 0xF2,
    CmdCalibrateZero = 0xF4,
    CmdCalibrateZeroGet = 0xF5,
    CmdCalibrateZeroSet = 0xF6,

    CmdNotSet = 0xFF,
  }
  public interface IModInflator : IModule
  {
    void EventAddDataEnqueued(System.EventHandler eventHandler);
    void EventDelDataEnqueued(System.EventHandler eventHandler);

    eCommandInf DeviceState { get; }

    /// <summary>
    /// Raw and non-raw readings are exposed side by side for right, left and pump.
    /// </summary>
    float PressureRawRight { get; }
    float PressureRawLeft { get; }
    float PressureRawPump { get; }

    float PressureRight { get; }
    float PressureLeft { get; }
    float PressurePump { get; }

    void Inflate(bool PVR);
    void Deflate();

    int PortsAvailable { get; }
    int PortsDeviceImplemented { get; }
    int PortsDeviceActive { get; }
    CModuleInflator.ePortMask PortsDefined { get; }

    string PortLabel(CModuleInflator.eCuffMask port);
    /// <summary>
    /// The port mask is passed by ref, so an implementation can change the caller's value while
    /// choosing a brush.
    /// </summary>
    System.Windows.Media.Brush PortBrush(ref CModuleInflator.ePortMask port);
    CModuleInflator.ePortMask PortRight { get; }
    CModuleInflator.ePortMask PortLeft { get; }
    void PortRightSet(CModuleInflator.eCuffMask cuff, CModuleInflator.ePortMask port);
    void PortLeftSet(CModuleInflator.eCuffMask cuff, CModuleInflator.ePortMask port);
    /// <summary>
    /// Ports can be set one side at a time, for both sides at once, or from a flags word and two
    /// regions.
    /// </summary>
    void PortSet(CModuleInflator.eCuffMask cuffRight, CModuleInflator.ePortMask portRight, CModuleInflator.eCuffMask cuffLeft, CModuleInflator.ePortMask portLeft);
    void PortSet(ulong mpiEnabledFlags, CRegion chan0, CRegion chan1);

    void CalibratePump();
  }

  public interface IModModality
  {
    void SetHPF(decimal FcHz, int order);
    void SetLPF(decimal FcHz, int order);
  }

  public interface IMedDevice
  {
    string deviceName { get; }
    string deviceNameUnique { get; }
    string deviceNameManufacturedBy { get; }
    string deviceNameConfigList { get; }

    bool frozen { get; }
    Dictionary<string, string> config { get; }
    UserControl ctlConfigScope { get; }

    /// <summary>
    /// ConfigDefault, ConfigVerify, Config and Open all use the same string-to-string dictionary
    /// shape as the config property.
    /// </summary>
    Dictionary<string, string> ConfigDefault();
    void ConfigVerify(Dictionary<string, string> config);
    void Config(System.Windows.Window dlg, ICtlDeviceConfig ctlDeviceConfig);
    void Open(Dictionary<string, string> config);
    void Close();
    void HardReset();
    void SetModeSafe();
    void SetPvrPressure(int pressure);
    void SetBleedRate(int bleedRate);
    void SetVolume(int volume);
    void Power(eModule ModuleType, ePower power);
    void SetRunFreeze(bool frozen);
    void SetSides(int right, int left);

    List<IModule> GetModalities();

    bool IsPrimary { get; }
    bool IsActive { get; }
    string Version { get; set; }
    string Model { get; set; }
    string Serial { get; }
    string SerialInternal { get; }
    ulong DeviceFlags { get; }
    float Battery { get; }
    float Charger { get; }
    bool IsCalibratedInflator { get; }

    void DebugFilters(bool on);

    ICtlDeviceConfig GetConfigControl();
    ICtlRaw GetRawControl();
    ICtlRaw GetSelfTestControl();
    ICtlRaw GetCalibrationControl();

    int ErrorCountPacketCRC { get; set; }
    int ErrorCountPacketSequence { get; set; }

    void SelfTestStart(CMedDevice.SelfTestEventHandler eventHandler);
    void SelfTestStop(CMedDevice.SelfTestEventHandler eventHandler);
  }

  public interface IModule
  {
    /// <summary>
    /// Each module links back to its owning device; module is settable, while power is read-only
    /// and changes through Power.
    /// </summary>
    CMedDevice parentMedDevice { get; }
    bool CanHandleModule(eModule module);
    eModule module { get; set; } //device module eg. Flow or Pwr or Remote
    ePower power { get; } //power state eg. On or Off
    void Power(ePower power);
    void SetSides(int right, int left);
    void HotCycle();
    void HotSwap();
  }
}
