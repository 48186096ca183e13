// Stand-in for the WinUSBNet library (namespace MadWizard.WinUSBNet), which is not available here.
// Only the members that drabetia.share.winusb CWinUsb, CWinUSBNet_Buffer and ClmDFU call. There is
// no WinUSB driver on this machine, so, as the library does when no device is attached, no device
// is ever found: the device list is empty, GetSingleDevice returns null and opening a device path
// throws.
using System;
using System.Collections.Generic;
using System.IO;

namespace MadWizard.WinUSBNet.API
{
    internal static class DeviceManagement
    {
        internal static IOException NotOpen(string what) => new IOException("WinUSB device not found or not open: " + what);
    }
}

namespace MadWizard.WinUSBNet
{
    using MadWizard.WinUSBNet.API;

    public class USBDeviceInfo
    {
        public string DevicePath { get; }
    }

    public class USBDevice : IDisposable
    {
        public USBDevice(string devicePath) => throw DeviceManagement.NotOpen(devicePath);

        public static USBDeviceInfo[] GetDevices(ushort vid, ushort pid) => Array.Empty<USBDeviceInfo>();

        public static USBDevice GetSingleDevice(Guid guid) => null;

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
