// Stand-in for the WinUSBNet library (namespace MadWizard.WinUSBNet), which is not available here.
// Only the members that 007 CWinUsb, CWinUSBNet_Buffer and ClmDFU call. There is no WinUSB driver on
// this machine, so, as the library does when no device is attached, no device is ever found: the
// device list is empty, GetSingleDevice returns null and opening a device path throws.
using System;
using System.Collections.Generic;
using System.IO;

namespace MadWizard.WinUSBNet.API
{
    internal static class DeviceManagement
    {
        // Where the driver would be asked for device paths; it finds none here.
        internal static string[] FindDevicePaths() => Array.Empty<string>();

        internal static IOException NotOpen(string what) => new IOException("WinUSB device not found or not open: " + what);
    }
}

namespace MadWizard.WinUSBNet
{
    using MadWizard.WinUSBNet.API;

    public class USBDeviceInfo
    {
        public string DevicePath { get; }

        internal USBDeviceInfo(string devicePath) { DevicePath = devicePath; }
    }

    public class USBDevice : IDisposable
    {
        public USBDevice(string devicePath)
        {
            if (Array.IndexOf(DeviceManagement.FindDevicePaths(), devicePath) < 0) { throw DeviceManagement.NotOpen(devicePath); }
        }

        public static USBDeviceInfo[] GetDevices(ushort vid, ushort pid)
        {
            return Array.ConvertAll(DeviceManagement.FindDevicePaths(), path => new USBDeviceInfo(path));
        }

        public static USBDevice GetSingleDevice(Guid guid)
        {
            string[] paths = DeviceManagement.FindDevicePaths();
            return paths.Length == 0 ? null : new USBDevice(paths[0]);
        }

        public IEnumerable<USBInterface> Interfaces { get; } = new List<USBInterface>();

        public int ControlIn(byte requestType, byte request, int value, int index, byte[] buffer, int length) => throw DeviceManagement.NotOpen("control in");

        public void ControlOut(byte requestType, byte request, int value, int index, byte[] buffer, int length) => throw DeviceManagement.NotOpen("control out");

        public void ControlOut(byte requestType, byte request, int value, int index) => ControlOut(requestType, request, value, index, null, 0);

        public void Dispose() { }
    }

    public class USBInterface
    {
        public USBPipe InPipe { get; }
        public USBPipe OutPipe { get; }
    }

    public class USBPipe
    {
        public bool IsIn { get; }
        public bool IsOut { get; }

        public IAsyncResult BeginRead(byte[] buffer, int offset, int length, AsyncCallback userCallback, object stateObject) => throw DeviceManagement.NotOpen("pipe read");

        public int EndRead(IAsyncResult asyncResult) => throw DeviceManagement.NotOpen("pipe read");

        public void Write(byte[] buffer, int offset, int length) => throw DeviceManagement.NotOpen("pipe write");
    }
}
