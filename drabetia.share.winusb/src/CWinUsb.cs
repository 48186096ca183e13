/*
 * Wraps one WinUSB device as a byte stream: writes go synchronously to the first output pipe, and
 * reads are served from a pool of 256 receive buffers filled by asynchronous reads on the first
 * input pipe. Buffers move from a free queue to the driver, through the completion callback into a
 * data queue, and back to the free queue once Read has copied them out. Each completion submits
 * the next read before queuing its data, so a read stays pending while free buffers last. Open
 * must come before Read and Write, and an I/O failure marks the device failing until Close.
 */
using System;
using System.Collections.Generic;
using System.Collections.Concurrent;
using System.Linq;
using System.Runtime.InteropServices;
using drabetia.share.utils;
using MadWizard.WinUSBNet;

namespace drabetia.share.winusb {


public class CWinUsb {
    private USBDevice device = null;
    private CWinUSBNet_Buffer bufferTx = null;
    /// <summary>
    /// Created once with 256 entries and reused across Open calls; the two queues below hold these
    /// same objects.
    /// </summary>
    private List<CWinUSBNet_Buffer> bufferRx = null;
    private ConcurrentQueue<CWinUSBNet_Buffer> bufferFreeRx = null;
    private ConcurrentQueue<CWinUSBNet_Buffer> bufferDataRx = null;

    private int _BufferSize = BufferSizeMin;
    public static readonly int BufferSizeMax = 4096;
    public static readonly int BufferSizeMin = 64;
    /// <summary>
    /// Data buffer that Read has only partly consumed; kept across calls so its remaining bytes are
    /// returned first.
    /// </summary>
    private CWinUSBNet_Buffer dataRxRead = null;
    /// <summary>
    /// Buffer most recently submitted to the driver; null means no read chain is running, which
    /// lets Read start one.
    /// </summary>
    private CWinUSBNet_Buffer dataRxDriver = null;

    private int _TotalBytesWritten { get; set; }=0;
    public int TotalBytesWritten { get => _TotalBytesWritten; private set => _TotalBytesWritten = value; }
    private int _TotalBytesRead { get; set; }=0;
    public int TotalBytesRead { get => _TotalBytesRead; private set => _TotalBytesRead = value; }

    /// <summary>
    /// Clamps to 64..4096 and rounds down to a multiple of 64 below 1024, or of 1024 above it: 200
    /// gives 192, 1500 gives 1024, 5000 gives 4096. The value is the byte count requested per read,
    /// which fits the 4096-byte arrays.
    /// </summary>
    public int BufferSize { get => _BufferSize;
        set {
            if (value >= BufferSizeMax) {
                _BufferSize = BufferSizeMax;
                return;
                }
            if (value <= BufferSizeMin) {
                _BufferSize = BufferSizeMin;
                return;
                }
            if (value < 1024) {
                _BufferSize = value/BufferSizeMin*BufferSizeMin;
                return;
                }
            _BufferSize = value/ 1024* 1024;
            }
        }

    public string Manufacturer => device?.MandatoryDescriptors?.Manufacturer;
    public string Product => device?.MandatoryDescriptors?.Product;
    public string SerialNumber => device?.MandatoryDescriptors?.SerialNumber;
    public List<string> StringTable => device?.MandatoryDescriptors?.StringTable;
    public void InitStringTable() {
        if (device?.MandatoryDescriptors?.StringTable != null) { return; }
        device.InitStringTable();
        }

    public bool IsOpen() => device != null && !IsDeviceFailing;

    public bool IsDeviceFailing { get; private set; }

    /// <summary>
    /// Returns the path of the first device matching the vendor and product ids, or null when none
    /// matches; exceptions while inspecting the list are logged and also yield null.
    /// </summary>
    public static string EnumFirstDevice(ushort vid,ushort pid) {
        var deviceInfos = USBDevice.GetDevices(vid, pid);
        try {
            if (deviceInfos != null) {
                if (deviceInfos.Count() > 0) { return deviceInfos[0].DevicePath; }
                }
            }
        catch (Exception exception){
            CLogger.LogEcho.Error(exception);
            }
        return null;
        }

    public void Open(Guid guid) {
        // Closing first disposes any previous device, so a failed lookup leaves this object closed
        // rather than bound to the old device.
        Close();
        try {
            device = USBDevice.GetSingleDevice(guid);
            }
        catch (Exception exception){
            CLogger.LogEcho.Error(exception);
            return;
            }
        Open();
        }

    public void Open(string deviceId) {
        Close();
        try {
            if (string.IsNullOrWhiteSpace(deviceId)) { return; }
            device = new USBDevice(deviceId);
            }
        catch (Exception exception){
            CLogger.LogEcho.Error(exception);
            return;
            }
        Open();
        }

    private void Open() {
        if (device == null) { return; }
        if (bufferTx == null) { bufferTx = new CWinUSBNet_Buffer(); }
        // Buffers are sized at the maximum so any BufferSize value fits; Init allocates new arrays
        // on each Open.
        bufferTx.InitFirstWriteInterface(device, BufferSizeMax);
        var bufferCount = 256;
        if (bufferFreeRx == null) { bufferFreeRx = new ConcurrentQueue<CWinUSBNet_Buffer>(); }
        if (bufferDataRx == null) { bufferDataRx = new ConcurrentQueue<CWinUSBNet_Buffer>(); }
        // The pool is built only once; later Open calls reuse the same buffers and just rebind
        // them.
        if (bufferRx == null) {
            bufferRx = new List<CWinUSBNet_Buffer>(bufferCount);
            while (bufferCount-- > 0) {
                var buffer = new CWinUSBNet_Buffer();
                bufferRx.Add(buffer);
                bufferFreeRx.Enqueue(buffer);
                }
            }
        foreach (var bufferOne in bufferRx) { bufferOne.InitFirstReadInterface(device, BufferSizeMax); }
        // Rebinding cleared the data of buffers still queued from an earlier session, so they
        // return to the free pool instead of being read as zeros.
        while (bufferDataRx.TryDequeue(out var bufferStale)) { bufferFreeRx.Enqueue(bufferStale); }
        // Clearing dataRxDriver lets the first Read start a fresh read chain.
        dataRxDriver = null;
        dataRxRead = null;
        CLogger.LogEcho.Debug("Open USB");
        }

    public void Close() {
        if (bufferTx != null) { bufferTx.Close(); }
        if (bufferRx != null) {
            foreach (var bufferOne in bufferRx) { bufferOne.Close(); }
            }
        if (device != null) {
            device.Dispose();
            device = null;
            CLogger.LogEcho.Debug("Closed USB");
            }
        // Resetting the flag lets a later Open report the device as open again.
        IsDeviceFailing = false;
        }

    /// <summary>
    /// Copies up to count bytes from received buffers in arrival order without waiting, returning 0
    /// when nothing has arrived. With 100 bytes queued and count 60 it returns 60 and keeps the
    /// buffer at offset 60; the next call returns the remaining 40 first.
    /// </summary>
    public int Read(byte[] buffer, int offset, int count) {
        if (bufferDataRx == null || bufferFreeRx == null) { return 0; }
        int readCount = 0;
        try {
            while (count > 0) {
                if (dataRxRead == null) {
                    if (!bufferDataRx.TryDequeue(out dataRxRead)) {
                        dataRxRead = null;
                        break;
                        }
                    }
                // Bytes of this buffer not yet handed to the caller; a buffer arriving from the
                // driver has offset 0 and ioRequest set to the bytes received, so it yields
                // exactly those bytes across one or more Read calls.
                var check = dataRxRead.ioRequest - dataRxRead.offset;
                if (check > 0) {
                    if (check > count) { check = count; }
                    Buffer.BlockCopy(dataRxRead.buffer, dataRxRead.offset, buffer, offset + readCount, check);
                    dataRxRead.offset += check;
                    count -= check;
                    readCount += check;
                    }
                // A fully consumed buffer, including one that received zero bytes, goes back to
                // the free queue.
                if (dataRxRead.offset >= dataRxRead.ioRequest) {
                    bufferFreeRx.Enqueue(dataRxRead);
                    dataRxRead = null;
                    }
                }
            }
        catch (Exception exception){
            CLogger.LogEcho.Error(exception);
            }
        // Runs even after an exception, so each Read can restart a stopped read chain.
        SubmitReadBuffersToDriver(false);
        TotalBytesRead += readCount;
        return readCount;
        }

    /// <summary>
    /// Takes one free buffer and starts an asynchronous read into it. Without force it does nothing
    /// while a read is recorded as submitted; the callback passes true to chain the next read. If
    /// the free queue is empty or the read cannot start, dataRxDriver ends null, so the loop makes
    /// a single attempt and a later Read retries.
    /// </summary>
    private void SubmitReadBuffersToDriver(bool force) {
        if (!force && dataRxDriver != null) { return; }
        if (device == null || bufferFreeRx == null) { return; }
        do {
            try {
                if (!bufferFreeRx.TryDequeue(out dataRxDriver)) {
                    dataRxDriver = null;
                    return;
                    }
                // The request length follows the current BufferSize, so a change applies from the
                // next submitted read.
                dataRxDriver.ioRequest = BufferSize;
                if (readAsync(dataRxDriver)) { return; }
                bufferFreeRx.Enqueue(dataRxDriver);
                dataRxDriver = null;
                }
            catch (Exception exception){
                CLogger.LogEcho.Error(exception);
                if (dataRxDriver != null) {
                    bufferFreeRx.Enqueue(dataRxDriver);
                    dataRxDriver = null;
                    }
                }
            } while (dataRxDriver != null);
        }

    /// <summary>
    /// Returns true once BeginRead accepts the buffer. A failing BeginRead marks the device failing
    /// and unbinds the buffer, so later calls with it return false until Open rebinds it.
    /// </summary>
    private bool readAsync(CWinUSBNet_Buffer buffer) {
        if (buffer == null || buffer.device == null || buffer.UsbInterface == null) { return (false); }
        try {
            // Makes the pending buffer look fully consumed; the callback resets offset to 0 when
            // data arrives.
            buffer.offset = buffer.ioRequest;
            buffer.ar = buffer.UsbInterface.InPipe.BeginRead(buffer.buffer, 0, buffer.ioRequest, readCallback, buffer);
            return (true);
            }
        catch (Exception exception){
            CLogger.LogEcho.Debug("Exception readAsync: {0}", exception.Message);
            IsDeviceFailing = true;
            buffer.Close();
            }
        return (false);
        }

    /// <summary>
    /// Submitting the next read comes first so the pipe is not left idle while this buffer is
    /// handled. EndRead gives the bytes actually received, which become ioRequest with offset 0 for
    /// Read. On an exception the buffer returns to the free queue without data.
    /// </summary>
    private void readCallback(IAsyncResult ar) {
        CWinUSBNet_Buffer buffer = null;
        try {
            buffer = ar?.AsyncState as CWinUSBNet_Buffer;
            SubmitReadBuffersToDriver(true);
            if (buffer != null && buffer.UsbInterface != null) {
                buffer.ioRequest = buffer.UsbInterface.InPipe.EndRead(ar);
                buffer.offset = 0;
                bufferDataRx.Enqueue(buffer);
                }
            }
        catch (Exception exception){
            CLogger.LogEcho.Debug("Exception readCallback: {0}", exception.Message);
            if (buffer != null) { bufferFreeRx.Enqueue(buffer); }
            }
        }

    /// <summary>
    /// Sends synchronously and returns count on success, or 0 for empty input, no bound output pipe
    /// or a failure; a failure marks the device failing and unbinds the send buffer, so later
    /// writes return 0 until Open runs again.
    /// </summary>
    public int Write(byte[] buffer, int offset, int count) {
        if (buffer == null || count <= 0 || bufferTx == null || bufferTx.device == null || bufferTx.UsbInterface == null) { return 0; }
        try {
            bufferTx.UsbInterface.OutPipe.Write(buffer, offset, count);
            TotalBytesWritten += count;
            return (count);
            }
        catch (Exception exception){
            CLogger.LogEcho.Debug("Exception Write: {0}", exception.Message);
            IsDeviceFailing = true;
            bufferTx.Close();
            }
        return (0);
        }
    }
}
