using System.Collections.Generic;
using drabetia.share.winusb;
using static drabetia.share.utils.CLogger;
using static drabetia.share.winusb.CWinUsb;
using static drabetia.share.winusb.CWinUsbNative;

namespace drabetia.share.devstream;

/// <summary>
/// Holds descriptors read from a device. configDescExtended is a run of descriptors, each starting
/// with its length byte followed by its type byte.
/// </summary>
public class CWinUsbInfo {

    public enum eUsbDescriptorType : byte {
        Device = 1,
        Configuration = 2,
        String = 3,
        Interface = 4,
        Endpoint = 5,
        DeviceQualifier = 6,
        OtherSpeedConfiguration = 7,
        InterfacePower = 8,
        OTG = 9,
        Debug = 10,
        InterfaceAssociation = 11,
        Security = 12,
        Key = 13,
        EncryptionType = 14,
        BOS = 15,
        DeviceCapability = 16,
        WirelessEndpointCompanion = 17,
        SuperSpeedEndpointCompanion = 17
    };

    private const int ERROR_NO_MORE_ITEMS = 0x00000103;

    public string? Manufacturer { get; set; }
    public string? Product { get; set; }
    public string? SerialNumber { get; set; }
    public USB_DEVICE_DESCRIPTOR deviceDescriptor;
    public USB_CONFIGURATION_DESCRIPTOR configurationDescriptor;
    public byte[]? configDescExtended = null;
    public List<string>? StringTable { get; set; }
    public ushort LanguageID = 0x0409; // English = (byte)(0x09) + SUBLANG.ENGLISH_US = (byte)(0x01) << 8;
    public ushort[]? LanguageIDs = null;

    /// <summary>
    /// Returns the offset of the first descriptor at or after start whose type byte matches, or -1
    /// when there is none or no data.
    /// </summary>
    public int FindDescriptor(int start, byte descriptorType) {
        if (configDescExtended == null) return -1;
        while (start < configDescExtended.Length) {
            if (configDescExtended[start + 1] == descriptorType) return start;
            start = NextDescriptor(start);
        }
        return -1;
    }
    /// <summary>
    /// A length byte of 0 advances by 1, so a walk always makes progress and cannot loop forever.
    /// </summary>
    public int NextDescriptor(int start) {
        int size = SizeOfDescriptor(start);
        return start + ((size <= 0) ? 1 : size);
    }
    public int SizeOfDescriptor(int start) {
        if (configDescExtended == null) return 0;
        if (start >= configDescExtended.Length) return 0;
        return configDescExtended[start];
    }
    /// <summary>
    /// Reads outside the data return 0 instead of throwing.
    /// </summary>
    public byte ReadUInt8(int start, int offset) {
        offset += start;
        if (configDescExtended == null || start < 0) return 0;
        if (offset >= configDescExtended.Length) return 0;
        return configDescExtended[offset];
    }
    /// <summary>
    /// Little-endian: bytes 0x09, 0x04 give 0x0409.
    /// </summary>
    public ushort ReadUInt16(int start, int offset) {
        offset += start;
        if (configDescExtended == null || start < 0) return 0;
        if (offset + 1 >= configDescExtended.Length) return 0;
        return (ushort)((configDescExtended[offset + 1] << 8) + (configDescExtended[offset + 0]));
    }
} // class CWinUsbInfo
