using System.Runtime.InteropServices;

namespace drabetia.share.winusb {

/// <summary>
/// The standard USB descriptor headers, field for field as the device sends them (little-endian,
/// no padding).
/// </summary>
public static class CWinUsbNative {

    /// <summary>
    /// Pack = 1 keeps the ushort fields at odd offsets unpadded. That gives 18 bytes, the device
    /// descriptor's wire size.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_DEVICE_DESCRIPTOR {
        public byte bLength;
        public byte bDescriptorType;
        public ushort bcdUSB;
        public byte bDeviceClass;
        public byte bDeviceSubClass;
        public byte bDeviceProtocol;
        public byte bMaxPacketSize0;
        public ushort idVendor;
        public ushort idProduct;
        public ushort bcdDevice;
        public byte iManufacturer;
        public byte iProduct;
        public byte iSerialNumber;
        public byte bNumConfigurations;
        }

    /// <summary>
    /// 9 bytes packed. wTotalLength counts this descriptor plus all interface and endpoint
    /// descriptors that follow it.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct USB_CONFIGURATION_DESCRIPTOR {
        public byte bLength;
        public byte bDescriptorType;
        public ushort wTotalLength;
        public byte bNumInterfaces;
        public byte bConfigurationValue;
        public byte iConfiguration;
        public byte bmAttributes;
        public byte MaxPower;
        }
    }
}
