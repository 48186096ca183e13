/*
 * Wraps a Windows Runtime UsbDevice as a blocking byte stream. Static helpers build AQS selectors
 * and find device ids, while Open or CreateFirstDeviceAsync obtain the device and set up a pool of
 * receive buffers. Read and Write move data over the first bulk IN and OUT pipes of the default
 * interface. Reads are overlapped: each Read call collects buffers whose asynchronous reads have
 * finished, copies their bytes out and resubmits every free buffer, so data arrives between calls
 * rather than during them. InitWinUsbInfoAsync fills WinUsbInfo from standard GET_DESCRIPTOR
 * control transfers, and Close drops the device, pipes and writer and clears the write-failure
 * flag.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.InteropServices.WindowsRuntime;
using System.Threading.Tasks;
using Windows.Devices.Enumeration;
using Windows.Devices.Usb;
using Windows.Foundation;
using Windows.Storage.Streams;
using drabetia.share.devstream;
using drabetia.share.utils;
using static drabetia.share.winusb.CWinUsbNative;

namespace drabetia.share.devstream {
    /// <summary>
    /// One instance holds one open device at a time; Open and Close replace it, while the receive
    /// buffer queues are created once and then kept.
    /// </summary>
    public class CWinUsbUWP {

        //Rx
        public static readonly int BufferCountRx = 32;
        /// <summary>
        /// Capacity of each receive buffer and the upper clamp for BufferSize.
        /// </summary>
        public static readonly int BufferSizeMax = 512;
        /// <summary>
        /// Lower clamp and rounding step for BufferSize below 1024.
        /// </summary>
        public static readonly int BufferSizeMin = 128;
        // Initialize input buffers.
        private ConcurrentQueue<CWinUsbUWP_Buffer> buffersNotUsedRx;
        /// <summary>
        /// Buffers whose reads have finished and whose bytes Read has not yet fully copied out.
        /// </summary>
        private ConcurrentQueue<CWinUsbUWP_Buffer> buffersDataRx;
        /// <summary>
        /// Maps each pending read operation to its buffer; it is touched only inside Read and
        /// ReadSubmit, so the completion callback never writes to it.
        /// </summary>
        private Dictionary<IAsyncOperationWithProgress<IBuffer, uint>, CWinUsbUWP_Buffer> buffersAsyncRx;
        /// <summary>
        /// Completed operations queued by ReadCompleted, possibly from another thread, for Read to
        /// match against buffersAsyncRx.
        /// </summary>
        private ConcurrentQueue<IAsyncOperationWithProgress<IBuffer, uint>> buffersAsyncRetRx;

        private UsbDevice device;

        public UsbDevice Device {
            get { return device; }
            set { device = value; }
        }
        public CWinUsbInfo WinUsbInfo { get; private set; }

        /// <summary>
        /// Возвращает строковый дескриптор, содержащий название производителя устройства.
        /// </summary>
        public string Manufacturer {
            // Null until InitWinUsbInfoAsync has run, for example after CreateFirstDeviceAsync,
            // which does not call it.
            get { return this.WinUsbInfo?.Manufacturer; }
        }

        /// <summary>
        /// Возвращает строковый дескриптор, содержащий название устройства.
        /// </summary>
        public string Product {
            get { return this.WinUsbInfo?.Product; }
        }

        /// <summary>
        /// Возвращает строковый дескриптор, содержащий серийный номер устройства.
        /// </summary>
        public string SerialNumber {
            get { return this.WinUsbInfo?.SerialNumber; }
        }

        /// <summary>
        /// Returns an Advanced Query Syntax (AQS) string that can be used to enumerate Universal Serial Bus (USB) devices for a specified device class.
        /// </summary>
        /// <param name="guid">A Microsoft Windows device interface class GUID.</param>
        /// <returns></returns>
        public static string GetDeviceSelector(Guid guid) {
            return UsbDevice.GetDeviceSelector(guid);
        }

        /// <summary>
        /// Returns an Advanced Query Syntax (AQS) string that can be used to enumerate a specific Universal Serial Bus (USB) device.
        /// </summary>
        /// <param name="vid">A USB vendor ID (VID).</param>
        /// <param name="pid">A USB product ID (PID).</param>
        /// <returns>An AQS string that can be used to enumerate a specific USB device.</returns>
        public static string GetDeviceSelector(UInt32 vid, UInt32 pid) {
            return UsbDevice.GetDeviceSelector(vid, pid);
        }

        /// <summary>
        /// открывает первое устройство синхронно
        /// </summary>
        /// <param name="aqsFilter"></param>
        /// <returns></returns>
        public void OpenFirstDivice(string aqsFilter) {
            // A filter that matches nothing gives a null id, so Open leaves the object closed.
            Open(EnumFirstDivice(aqsFilter));
        }


        /// <summary>
        /// синхронно открывает устройство с Id
        /// </summary>
        /// <param name="deviceId"></param>
        /// <returns></returns>
        public void Open(string deviceId) {
            // Closing first releases any previously opened device even when the new id turns out
            // blank or fails to open.
            Close();
            try {
                if (string.IsNullOrWhiteSpace(deviceId)) return;

                var task = UsbDevice.FromIdAsync(deviceId).AsTask();
                // Blocks the calling thread until the device is obtained; a failure surfaces as an
                // exception that the catch below logs without rethrowing.
                task.Wait();

                Device = task.Result;
                if (Device != null) {
                    InitBuffers();
                    // Descriptors are read only when a device was obtained, so Manufacturer and
                    // the other strings stay null otherwise.
                    InitWinUsbInfoAsync().Wait();
                }
            }
            catch (Exception exp) {
                CLogger.LogEcho.Error(exp);
            }
        }

        /// <summary>
        /// открывает первое устройство асинхронно
        /// </summary>
        /// <param name="aqsFilter"></param>
        /// <returns></returns>
        public static async Task<CWinUsbUWP> CreateFirstDeviceAsync(string aqsFilter) {
            // Blocks on enumeration even though the method is async.
            var deviceId = EnumFirstDivice(aqsFilter);
            if (string.IsNullOrWhiteSpace(deviceId)) return null;
            var device = await UsbDevice.FromIdAsync(deviceId);
            if (device != null) {
                // The new instance gets receive buffers but no WinUsbInfo; await
                // InitWinUsbInfoAsync on it to populate the descriptor strings.
                var newDevice = new CWinUsbUWP {
                    device = device
                };
                newDevice.InitBuffers();
                return newDevice;
            }
            return null;
        }


        /// <summary>
        /// возвращает идентификатор первого устройства, удовлетворяющего aqsFilter
        /// </summary>
        /// <returns></returns>
        public static string EnumFirstDivice(string aqsFilter) {
            try {
                // Exceptions from the blocking enumeration are caught here, so any failure and an
                // empty result both yield null.
                var deviceCollection = EnumDivices(aqsFilter);
                if( (deviceCollection != null) && (deviceCollection.Count > 0))
                    return deviceCollection[0].Id;
            }
            catch (Exception exp) {
                CLogger.LogEcho.Error(exp);
            }
            return null;
        }

        /// <summary>
        /// возвращает коллекцию устройство, удовлетворяющих aqsFilter
        /// </summary>
        /// <param name="aqsFilter"></param>
        /// <returns></returns>
        public static DeviceInformationCollection EnumDivices(string aqsFilter) {
            // Unlike EnumFirstDivice, this does not catch errors, so enumeration failures reach
            // the caller.
            var task = DeviceInformation.FindAllAsync(aqsFilter).AsTask();
            task.Wait();
            return task.Result;
        }

        /// <summary>
        /// закрывает устройство
        /// </summary>
        public void Close() {
            try {
                if (this.Device != null) {
                    // Errors while disposing are logged, and the pipe and writer fields below are
                    // still reset.
                    this.Device.Dispose();
                    this.Device = null;
                }
            }
            catch (Exception exp) {
                CLogger.LogEcho.Error(exp);
            }
            // Clearing the writer and pipes makes the next Read or Write reacquire them from
            // whichever device is open then.
            writer = null;
            writePipe = null;
            readPipe = null;
            IsDeviceFailing = false;
        }

        private void InitBuffers() {
            // Each queue is created only when missing, so a reopen keeps the existing queues and
            // their buffers.
            if (buffersAsyncRx == null) buffersAsyncRx = new Dictionary<IAsyncOperationWithProgress<IBuffer, uint>, CWinUsbUWP_Buffer>(BufferCountRx);
            if (buffersAsyncRetRx == null) buffersAsyncRetRx = new ConcurrentQueue<IAsyncOperationWithProgress<IBuffer, uint>>();
            if (buffersDataRx == null) buffersDataRx = new ConcurrentQueue<CWinUsbUWP_Buffer>();
            if (buffersNotUsedRx == null) {
                buffersNotUsedRx = new ConcurrentQueue<CWinUsbUWP_Buffer>();
                int count = BufferCountRx;
                // Allocates BufferCountRx buffers, each of BufferSizeMax capacity, once for the
                // object's lifetime.
                while (count-- > 0) {
                    var newBuffer = new CWinUsbUWP_Buffer();
                    newBuffer.buffer = new Windows.Storage.Streams.Buffer((uint)BufferSizeMax);
                    buffersNotUsedRx.Enqueue(newBuffer);
                }
            }
            // Drops any partly consumed buffer reference so the next Read starts from the data
            // queue.
            readBuffer = null;
            readBufferIndex = 0;
        }

        public int BufferSize {
            get { return _BufferSize; }
            // Clamps to the range 128..512 and rounds down to a multiple of 128: 100 gives 128,
            // 300 gives (300/128)*128 = 256, and 600 gives 512.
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
                    _BufferSize = (value / BufferSizeMin) * BufferSizeMin;
                    return;
                }
                _BufferSize = (value / 1024) * 1024;
            }
        }

        private int _BufferSize = BufferSizeMin;

        public bool IsOpen() {
            // False after a write failure even while the device object is still held.
            return ((device != null) && !IsDeviceFailing);
        }

        public bool IsDeviceFailing { get; private set; }

        public async Task InitWinUsbInfoAsync() {
            // A fresh WinUsbInfo is set before the null check, so the properties read as null
            // rather than keeping values from an earlier device.
            WinUsbInfo = new CWinUsbInfo();
            if (device == null) return;
            await GetDeviceDescriptor();
            await GetConfigDescriptor();
            // Each string index comes from the device descriptor; an index of 0 makes
            // ReadStringFromDeviceAsync return null.
            WinUsbInfo.Manufacturer = await ReadStringFromDeviceAsync(WinUsbInfo.deviceDescriptor.iManufacturer, WinUsbInfo.LanguageID);
            WinUsbInfo.Product = await ReadStringFromDeviceAsync(WinUsbInfo.deviceDescriptor.iProduct, WinUsbInfo.LanguageID);
            WinUsbInfo.SerialNumber = await ReadStringFromDeviceAsync(WinUsbInfo.deviceDescriptor.iSerialNumber, WinUsbInfo.LanguageID);
            WinUsbInfo.StringTable = null;
        }

        /// <summary>
        /// Requires WinUsbInfo from InitWinUsbInfoAsync. Reads the string indexes after the serial
        /// number one by one and stops at the first blank or missing string or after index 0xFF;
        /// with iSerialNumber 3 it tries 4, 5 and so on.
        /// </summary>
        public async Task InitWinUsbStringTableAsync() {
            WinUsbInfo.StringTable = new List<string>();
            byte stringTableStart = WinUsbInfo.deviceDescriptor.iSerialNumber;

            while (stringTableStart < 0xFF) {
                var str = await ReadStringFromDeviceAsync(++stringTableStart, WinUsbInfo.LanguageID);
                if (string.IsNullOrWhiteSpace(str)) break;
                WinUsbInfo.StringTable.Add(str);
            }
        }

        private async Task GetDeviceDescriptor() {
            try {
                if (Device == null) return;
                // Value 0x0100 asks, per the USB standard, for descriptor type 1 (device) at index
                // 0; request 0x06 is GET_DESCRIPTOR.
                uint dataLength = 0x0100;
                var result = new Windows.Storage.Streams.Buffer(dataLength);
                var setupPacket = new UsbSetupPacket {
                    RequestType = new UsbControlRequestType {
                        Direction = UsbTransferDirection.In,
                        Recipient = UsbControlRecipient.Device,
                        ControlTransferType = UsbControlTransferType.Standard
                    },
                    Index = 0,
                    Value = 0x0100,
                    Request = 0x06,
                    Length = dataLength
                };
                await Device.SendControlInTransferAsync(setupPacket, result);

                // Fields are read in descriptor order as little-endian values, matching the USB
                // wire format.
                using (var dataReader = DataReader.FromBuffer(result)) {
                    dataReader.ByteOrder = ByteOrder.LittleEndian;
                    WinUsbInfo.deviceDescriptor = new USB_DEVICE_DESCRIPTOR {
                        bLength = dataReader.ReadByte(),
                        bDescriptorType = dataReader.ReadByte(),
                        bcdUSB = dataReader.ReadUInt16(),
                        bDeviceClass = dataReader.ReadByte(),
                        bDeviceSubClass = dataReader.ReadByte(),
                        bDeviceProtocol = dataReader.ReadByte(),
                        bMaxPacketSize0 = dataReader.ReadByte(),
                        idVendor = dataReader.ReadUInt16(),
                        idProduct = dataReader.ReadUInt16(),
                        bcdDevice = dataReader.ReadUInt16(),
                        iManufacturer = dataReader.ReadByte(),
                        iProduct = dataReader.ReadByte(),
                        iSerialNumber = dataReader.ReadByte(),
                        bNumConfigurations = dataReader.ReadByte()
                    };
                }
            }
            catch (Exception exp) {
                CLogger.LogEcho.Error(exp);
            }
        }

        private async Task GetConfigDescriptor() {
            try {
                if (Device == null) return;
                uint dataLength = 0x1000;
                var result = new Windows.Storage.Streams.Buffer(dataLength);
                var setupPacket = new UsbSetupPacket {
                    RequestType = new UsbControlRequestType {
                        Direction = UsbTransferDirection.In,
                        Recipient = UsbControlRecipient.Device,
                        ControlTransferType = UsbControlTransferType.Standard
                    },
                    Index = 0,
                    Value = 0x0200,
                    Request = 0x06,
                    Length = dataLength
                };
                await Device.SendControlInTransferAsync(setupPacket, result);

                using (var dataReader = DataReader.FromBuffer(result)) {
                    dataReader.ByteOrder = ByteOrder.LittleEndian;
                    WinUsbInfo.configurationDescriptor = new USB_CONFIGURATION_DESCRIPTOR {
                        bLength = dataReader.ReadByte(),
                        bDescriptorType = dataReader.ReadByte(),
                        wTotalLength = dataReader.ReadUInt16(),
                        bNumInterfaces = dataReader.ReadByte(),
                        bConfigurationValue = dataReader.ReadByte(),
                        iConfiguration = dataReader.ReadByte(),
                        bmAttributes = dataReader.ReadByte(),
                        MaxPower = dataReader.ReadByte()
                    };
                }
                // Keeps the whole returned buffer, not just the parsed header, so the nested
                // descriptors remain available.
                WinUsbInfo.configDescExtended = result.ToArray();
            }
            catch (Exception exp) {
                CLogger.LogEcho.Error(exp);
            }
        }

        private async Task<ushort[]> GetStringDescriptorLanguageTable() {
            try {
                // String index 0 with language 0 returns the table of supported language IDs
                // rather than text.
                var retBuff = await ReadRawStringFromDeviceAsync(0, 0);
                if ((retBuff != null) && (retBuff.Length > 2)) {
                    using (var dataReader = DataReader.FromBuffer(retBuff)) {
                        byte lengthTable = dataReader.ReadByte();
                        byte typeTable = dataReader.ReadByte();
                        dataReader.UnicodeEncoding = UnicodeEncoding.Utf16LE;
                        dataReader.ByteOrder = ByteOrder.LittleEndian;
                        // The table is a 2-byte header followed by 16-bit IDs, so a bLength of 4
                        // gives (4-2)/2 = 1 entry.
                        var ret = new ushort[(lengthTable - 2) / 2];
                        for (int ii = 0; ii < ret.Length; ii++) {
                            ret[ii] = dataReader.ReadUInt16();
                        }
                        return ret;
                    }
                }
            }
            catch (Exception excp) {
                CLogger.LogEcho.Error(excp);
            }
            // Returns null when the read failed or the reply holds no more than the header.
            return null;
        }

        public async Task<string> ReadStringFromDeviceAsync(byte stringID, uint languageID = 0x0409) {
            try {
                // Index 0 is the language table, not text, so it returns null here.
                if (Device == null || (stringID < 1)) return null;
                var retBuff = await ReadRawStringFromDeviceAsync(stringID, languageID);
                if ((retBuff != null) && (retBuff.Length > 0)) {
                    using (var dataReader = DataReader.FromBuffer(retBuff)) {
                        // Skips the bLength and bDescriptorType header bytes.
                        dataReader.ReadByte();
                        dataReader.ReadByte();
                        dataReader.UnicodeEncoding = UnicodeEncoding.Utf16LE;
                        // The character count comes from the bytes left in the buffer, not from
                        // bLength, decoded as UTF-16LE.
                        return dataReader.ReadString(dataReader.UnconsumedBufferLength / 2);
                    }
                }
            }
            catch (Exception exp) {
                CLogger.LogEcho.Error(exp);
            }
            return null;
        }

        private async Task<Windows.Storage.Streams.Buffer> ReadRawStringFromDeviceAsync(byte stringID, uint languageID = 0x0409) {
            try {
                if (Device == null) return null;
                uint dataLength = 0x0100;
                var retBuff = new Windows.Storage.Streams.Buffer(dataLength);
                var setupPacket = new UsbSetupPacket {
                    RequestType = new UsbControlRequestType {
                        Direction = UsbTransferDirection.In,
                        Recipient = UsbControlRecipient.Device,
                        ControlTransferType = UsbControlTransferType.Standard
                    },
                    Index = languageID,
                    Value = (uint)(0x0300 | stringID),
                    Request = 0x06,
                    Length = dataLength
                };
                await Device.SendControlInTransferAsync(setupPacket, retBuff);
                // Returns the raw descriptor, header included; control transfer errors are logged
                // and give null.
                return retBuff;
            }
            catch (Exception exp) {
                CLogger.LogEcho.Error(exp);
            }
            return null;
        }


        private UsbBulkInPipe readPipe;
        private CWinUsbUWP_Buffer readBuffer = null;
        /// <summary>
        /// Offset of the next unread byte within readBuffer, carried across Read calls.
        /// </summary>
        private uint readBufferIndex;

        /// <summary>
        /// Never waits for data: it returns whatever completed reads hold, up to count, and 0 when
        /// nothing has arrived yet, as on the very first call, which only submits the reads.
        /// Requires an open device; otherwise the null access is caught and 0 is returned.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count) {
            uint bytesRead = 0;
            try {
                // Read data from the device.
                if (readPipe == null) {
                    readPipe = Device.DefaultInterface.BulkInPipes[0];
                    // Partial reads let a read complete with fewer bytes than requested, and
                    // stalls are cleared without extra calls.
                    readPipe.ReadOptions |= UsbReadOptions.AllowPartialReads | UsbReadOptions.AutoClearStall;
                }

                // Moves each finished buffer to the data queue; operations not found in the map
                // are skipped.
                while (buffersAsyncRetRx.TryDequeue(
                       out IAsyncOperationWithProgress<IBuffer, uint> taskAsync)) {
                    if (buffersAsyncRx.ContainsKey(taskAsync)) {
                        var buff = buffersAsyncRx[taskAsync];
                        buffersAsyncRx.Remove(taskAsync);
                        buffersDataRx.Enqueue(buff);
                    }
                }

                // Warns when every buffer holds unread data, so no read can be resubmitted until
                // the caller drains them.
                if (buffersDataRx.Count >= BufferCountRx) {
                    CLogger.Log.Warn("buffersAsyncRx: Low buffers");
                }

                // Copies across buffers: with count 100 and 64-byte buffers, it takes all 64 bytes
                // of the first, recycles it, then takes 36 from the next and keeps that one with
                // readBufferIndex 36.
                while (bytesRead < count) {
                    if (readBuffer == null) {
                        if (!buffersDataRx.TryDequeue(out readBuffer)) {
                            readBuffer = null;
                            break;
                        }
                        readBufferIndex = 0;
                    }
                    var data = readBuffer.buffer;
                    uint copyLength = (uint)count - bytesRead;
                    if (readBufferIndex + copyLength > data.Length) {
                        copyLength = data.Length - readBufferIndex;
                    }
                    if (copyLength > 0) {
                        data.CopyTo(readBufferIndex, buffer, offset + (int)bytesRead, (int)copyLength);
                        bytesRead += copyLength;
                    }
                    readBufferIndex += copyLength;
                    // A fully consumed or empty buffer goes back to the free queue for
                    // resubmission.
                    if (readBufferIndex >= data.Length) {
                        buffersNotUsedRx.Enqueue(readBuffer);
                        readBuffer = null;
                    }
                }
                while (ReadSubmit()) ;
            }
            catch (Exception exp) {
                CLogger.Log.Error(exp);
                if (readPipe != null) {
                    // Forces the pipe to be reacquired on the next call.
                    readPipe = null;
                }
            }
            return (int)bytesRead;
        }

        private bool ReadSubmit() {
            CWinUsbUWP_Buffer buff;
            // Returns false once the free queue is empty, which ends the submit loop in Read.
            if (buffersNotUsedRx.TryDequeue(out buff) == false) return false;

            // Reads BufferSize bytes into a buffer allocated at BufferSizeMax, so the property
            // must never exceed 512. BufferSize starts at BufferSizeMin until set.
            buff.taskAsync = readPipe.InputStream.ReadAsync(buff.buffer, (uint)BufferSize, InputStreamOptions.None);
            // The buffer is registered before the completion handler is attached, so the map
            // already holds it when Read later matches the completed operation.
            buffersAsyncRx.Add(buff.taskAsync, buff);
            buff.taskAsync.Completed = ReadCompleted;
            return true;
        }

        // Receive notification when the asynchronous read operation completes.
        private void ReadCompleted(IAsyncOperationWithProgress<IBuffer, uint> task, AsyncStatus status) {
            // Queues the operation whatever its status, so failed or canceled reads still return
            // their buffer through the data queue.
            buffersAsyncRetRx.Enqueue(task);
            if (task.Status == AsyncStatus.Completed) {
                task.GetResults();
            }
        }

        private UsbBulkOutPipe writePipe;
        private DataWriter writer;

        public int Write(byte[] buffer, int offset, int count) {
            // Blocks the calling thread until the asynchronous write finishes.
            var task = WriteAsync(buffer, offset, count);
            task.Wait();
            return task.Result;
        }

        public async Task<int> WriteAsync(byte[] buffer, int offset, int count) {
            uint bytesWritten = 0;
            // Send data to the device
            if (writer == null) {
                writePipe = Device.DefaultInterface.BulkOutPipes[0];
                // Short-packet termination ends each transfer that fills whole packets, and stalls
                // are cleared without extra calls.
                writePipe.WriteOptions |= UsbWriteOptions.ShortPacketTerminate | UsbWriteOptions.AutoClearStall;
                var outputStream = writePipe.OutputStream;
                writer = new DataWriter(outputStream);
            }
            // Exceptions from pipe setup or this call occur outside the try and reach the caller.
            writer.WriteBuffer(buffer.AsBuffer(), (uint)offset, (uint)count);
            try {
                // StoreAsync sends the buffered bytes and returns the count written, which becomes
                // the result.
                bytesWritten = await writer.StoreAsync();
            }
            catch (Exception exp) {
                CLogger.Log.Error(exp);
                if (writer != null) {
                    // Disposing the writer makes the next write build a new one.
                    writer.Dispose();
                    writer = null;
                }
                // Once set, IsOpen reports false. Only a failed write sets this flag, and only
                // Close clears it.
                IsDeviceFailing = true;
            }
            // Returns 0 when the store failed.
            return (int)bytesWritten;
        }
    }
}
