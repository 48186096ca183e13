/*
 * Describes one attached medical device: identity strings, a string-keyed configuration with
 * default, verify and open steps, lifecycle calls, cuff pressure and bleed settings, per-module
 * power, run and freeze, its list of modules, status values such as battery and charger, packet
 * error counters, and the WPF controls used for configuration, raw data, self-test and
 * calibration.
 */
using lorsadex.data.scope.wave;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope
{
    public enum eMedDevicesChanged
    {
        Status = 0,
        StatusBattery,
        StatusInflatorCalibration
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
        /// ConfigDefault returns a dictionary of the same string-keyed type that ConfigVerify
        /// checks and Open takes.
        /// </summary>
        Dictionary<string, string> ConfigDefault();
        void ConfigVerify(Dictionary<string, string> config);
        void Config(Window dlg, ICtlDeviceConfig ctlDeviceConfig);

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

        String Version           { get; set; }
        String Model           { get; set; }
        String Serial            { get;}
        String SerialInternal    { get; }

        ulong DeviceFlags        { get; }

        float Battery            { get; }
        float Charger            { get; }

        bool IsCalibratedInflator    { get; }
        void DebugFilters(bool on);

        ICtlDeviceConfig GetConfigControl();
        /// <summary>
        /// The raw, self-test and calibration views all use the ICtlRaw contract, so a host opens
        /// each one with OpenDevice and closes it with CloseDevice.
        /// </summary>
        ICtlRaw GetRawControl();
        ICtlRaw GetSelfTestControl();
        ICtlRaw GetCalibrationControl();
        int ErrorCountPacketCRC { get; set; }
        int ErrorCountPacketSequence { get; set; }
        void SelfTestStart(CMedDevice.SelfTestEventHandler eventHandler);
        void SelfTestStop(CMedDevice.SelfTestEventHandler eventHandler);
    }
}
