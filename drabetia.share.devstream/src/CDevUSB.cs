/*
 * Opens a USB device through CWinUsb and exposes it as a CDevStream byte stream. Open reads the
 * Port, Vid and Pid settings through CreatePort, sets a 64-byte buffer and calls OpenExistingPort.
 * OpenDevStream opens the first device enumerated for the Vid and Pid, and falls back to the Port
 * GUID if that open fails. Any exception in IsOpen, Read, Write or open ends in Close, which
 * always sets _port to null, so nothing opens again until CreatePort runs.
 */
using System;
using System.Collections.Generic;
using drabetia.share.utils;
using drabetia.share.winusb;
using static drabetia.share.utils.CLogger;
using static drabetia.share.winusb.CWinUsb;

namespace drabetia.share.devstream;

/// <summary>
/// USB data stream. The device is found by the Vid and Pid settings, and the first enumerated
/// device that matches them is opened; with no such device, the one with the Port GUID is opened.
/// </summary>
public class CDevUSB : CDevStream {
    public const string devName = "CDevUSB";
    public const string paramPort = "Port";
    public const string paramPort_Default = "{42CA71EC-CE1C-44c2-82DE-87D8D8FF6C1E}";
    public const string paramVid = "Vid";
    public const string paramPid = "Pid";

    /// <summary>
    /// Null until CreatePort sees a non-blank Vid and Pid, and reset to null by every Close.
    /// </summary>
    internal CWinUsb? _port = null;
    internal uint _portVid = 0;
    internal uint _portPid = 0;
    /// <summary>
    /// Set by CreatePort(config) even when Vid or Pid is blank and no port object is created.
    /// </summary>
    internal string _portGuid = null;

    //==================================================================================
    public static string FormatKeyName(string paramName) {
        return CDevStream.FormatKeyName(devName, paramName);
    }

    public override string baseName {
        get {
            return devName;
        }
    }

    public override string GetProtocol(Dictionary<string, string> config) {
        return "USB";
    }

    public override string GetAddress(Dictionary<string, string> config) {
        // The address is the Port GUID text, not the Vid and Pid.
        return CDevStream.GetParam(config, FormatKeyName(paramPort), paramPort_Default);
    }

    public override bool IsOpen {
        get {
            try {
                if (_port == null) return false;
                return _port.IsOpen();
            } catch (Exception e) {
                CLogger.Log.Error(e);
                // Close drops _port, so a failing status check leaves the stream closed until a
                // new CreatePort call.
                Close();
                return false;
            }
        }
    }

    protected override void OpenDevStream() {
        try {
            // With no port object, for example because Vid or Pid was blank, this method opens
            // nothing, not even by GUID.
            if (_port != null && !IsOpen) {
                // The cast keeps the low 16 bits, so a parsed Vid of 70000 becomes 4464.
                string devicePath = CWinUsb.EnumFirstDevice((ushort)_portVid, (ushort)_portPid);
                _port.Open(devicePath);
                if (!_port.IsOpen() && Guid.TryParse(_portGuid, out Guid guid)) _port.Open(guid);
            }
        } catch (Exception e) {
            CLogger.Log.Error(e);
            Close();
        }
    }

    public override bool Open(Dictionary<string, string> config) {
        try {
            CreatePort(config);
            // CreatePort has already run, so this goes to the new port object when one exists and
            // to the base value otherwise.
            BufferSize = 64;
            return OpenExistingPort();
        } catch {
            Close();
            return false;
        };
    }

    public void CreatePort(Dictionary<string, string> config) {
        string winusb = CDevStream.GetParam(config, FormatKeyName(paramPort), paramPort_Default);
        string winusbVid = CDevStream.GetParam(config, FormatKeyName(paramVid), string.Empty);
        string winusbPid = CDevStream.GetParam(config, FormatKeyName(paramPid), string.Empty);
        CreatePort(winusbVid, winusbPid);
        _portGuid = winusb;
    }

    public void CreatePort(string winUsbVidString, string winUsbPidString) {
        try {
            // Closing first ensures a port from an earlier configuration is released before its
            // fields are overwritten.
            Close();
            if (string.IsNullOrWhiteSpace(winUsbVidString)) {
                CLogger.LogEcho.Error("winUsbVidString: is null");
                return;
            }
            if (string.IsNullOrWhiteSpace(winUsbPidString)) {
                CLogger.LogEcho.Error("winUsbPidString: is null");
                return;
            }
            _port = new CWinUsb();
            // Parsing is decimal; text that does not parse, such as a hex value with a 0x prefix,
            // leaves 0.
            uint.TryParse(winUsbVidString, out _portVid);
            uint.TryParse(winUsbPidString, out _portPid);
        } catch (Exception e) {
            CLogger.Log.Error(e);
            Close();
        }
    }

    public override void Close() {
        try {
            // Errors from closing are swallowed, and the finally block clears _port in every case.
            if (_port != null) _port.Close();
        } catch { } finally {
            _port = null;
        };
    }

    public override int Read(byte[] buffer, int offset, int count) {
        try {
            int bytesRead = 0;
            // Returns 0 both when nothing arrived and when the stream is not open, so the caller
            // cannot tell these apart.
            if (IsOpen) {
                bytesRead = _port.Read(buffer, offset, count);
                if (bytesRead > 0) _totalBytesRead += bytesRead;
            }
            return bytesRead;
        } catch {
            Close();
            return 0;
        }
    }

    public override bool Write(byte[] buffer, int offset, int count) {
        try {
            if (_port == null) return false;
            if (!_port.IsOpen()) return false;
            // An empty write succeeds without touching the device.
            if (count <= 0) return true; // je to OK
            int bytesWritten = _port.Write(buffer, offset, count);
            if (bytesWritten > 0) _totalBytesWritten += bytesWritten;
            // A partial write still adds its bytes to the total but reports failure.
            return (bytesWritten == count);
        } catch {
            Close();
            return false;
        }
    }

    public string? GetManufacturer {
        get {
            return _port?.Manufacturer;
        }
    }

    public string? GetProduct {
        get {
            return _port?.Product;
        }
    }

    public string? GetSerialNumber {
        get {
            return _port?.SerialNumber;
        }
    }

    public List<string>? GetStringTable {
        get {
            return _port?.StringTable;
        }
    }

    public void InitStringTable() {
        // Builds the table once; later calls do nothing while StringTable is non-null.
        if (_port == null || _port.StringTable != null) return;
        _port.InitStringTable();
    }


    public static int VerifyFirmware(ushort vid, ushort pid, byte[] firmware) {
        try {
            ClmDFU usbDfu = new();
            // Any exception is logged and turned into a result of 0.
            return usbDfu.VerifyFirmware(vid, pid, firmware);
        } catch (Exception e) {
            CLogger.Log.Error(e);
        };
        return 0;
    }
    public override int BufferSize {
        get {
            // Before a port exists, the value set here is kept by the base class and is not copied
            // to a later port object.
            return (_port != null) ? _port.BufferSize : base.BufferSize;
        }
        set {
            if (_port == null) {
                base.BufferSize = value;
            } else {
                _port.BufferSize = value;
            }
        }
    }
} // class CDevUSB
