global using CMandatoryDescriptors = drabetia.share.devstream.CWinUsbInfo;
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Text;
using drabetia.share.utils;
using MadWizard.WinUSBNet;
using static drabetia.share.winusb.CWinUsbNative;

namespace drabetia.share.winusb {

/// <summary>
/// USBDevice.MandatoryDescriptors and USBDevice.InitStringTable as CWinUsb and ClmDFU call them:
/// the device, configuration and string descriptors, read once per device with standard
/// GET_DESCRIPTOR requests. A device whose descriptors cannot be read gives null.
/// </summary>
public static class CWinUsbDescriptors {
    private static readonly ConditionalWeakTable<USBDevice, CMandatoryDescriptors> descriptors = new();

    extension(USBDevice device) {
        public CMandatoryDescriptors MandatoryDescriptors => descriptors.GetValue(device, ReadMandatoryDescriptors);

        /// <summary>
        /// Reads the strings after iSerialNumber until the first empty or unreadable one.
        /// </summary>
        public void InitStringTable() {
            var info = device.MandatoryDescriptors;
            if (info == null) { return; }
            info.StringTable = new List<string>();
            byte index = info.deviceDescriptor.iSerialNumber;
            while (index < 0xFF) {
                var str = ReadString(device, ++index, info.LanguageID);
                if (string.IsNullOrWhiteSpace(str)) { break; }
                info.StringTable.Add(str);
                }
            }
        }

    private static byte[] GetDescriptor(USBDevice device, int typeAndIndex, int languageID, int length) {
        var buffer = new byte[length];
        // Standard device-to-host request (0x80) GET_DESCRIPTOR (0x06).
        int count = device.ControlIn(0x80, 0x06, typeAndIndex, languageID, buffer, length);
        Array.Resize(ref buffer, Math.Max(0, Math.Min(count, length)));
        return buffer;
        }

    private static string ReadString(USBDevice device, byte index, ushort languageID) {
        if (index == 0) { return null; }
        try {
            var buffer = GetDescriptor(device, 0x0300 | index, languageID, 255);
            if (buffer.Length <= 2) { return null; }
            return Encoding.Unicode.GetString(buffer, 2, Math.Min(buffer[0], buffer.Length) - 2);
            }
        catch (Exception exception) {
            CLogger.LogEcho.Debug("String descriptor {0}: {1}", index, exception.Message);
            return null;
            }
        }

    private static CMandatoryDescriptors ReadMandatoryDescriptors(USBDevice device) {
        try {
            var info = new CMandatoryDescriptors();
            info.deviceDescriptor = CMarshalHelper.DeserializeMsg<USB_DEVICE_DESCRIPTOR>(GetDescriptor(device, 0x0100, 0, 18));
            info.configurationDescriptor = CMarshalHelper.DeserializeMsg<USB_CONFIGURATION_DESCRIPTOR>(GetDescriptor(device, 0x0200, 0, 9));
            // The whole configuration: its header followed by the interface, endpoint and class
            // descriptors.
            info.configDescExtended = GetDescriptor(device, 0x0200, 0, info.configurationDescriptor.wTotalLength);
            info.Manufacturer = ReadString(device, info.deviceDescriptor.iManufacturer, info.LanguageID);
            info.Product = ReadString(device, info.deviceDescriptor.iProduct, info.LanguageID);
            info.SerialNumber = ReadString(device, info.deviceDescriptor.iSerialNumber, info.LanguageID);
            return info;
            }
        catch (Exception exception) {
            CLogger.LogEcho.Error(exception);
            return null;
            }
        }
    }
}
