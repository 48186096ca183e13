// Stand-in for the FTDI D2XX driver wrapper (class FTDI), which is not available here. Only the
// members that drabetia.share.devstream CDevFTDI, CDevSerial and LORSADEX CVerifyStartup call, in
// the namespace they reach it by. No FTDI chip or driver is present, so, as the wrapper does
// without a device, opening by description reports FT_DEVICE_NOT_FOUND and every call on the device
// reports it not opened.
using System;

namespace drabetia.share.devstream
{
    public class FTDI : IDisposable
    {
        public enum FT_STATUS
        {
            FT_OK,
            FT_DEVICE_NOT_FOUND,
            FT_DEVICE_NOT_OPENED,
            FT_OTHER_ERROR
        }

        public static class FT_STOP_BITS
        {
            public const byte FT_STOP_BITS_1 = 0;
            public const byte FT_STOP_BITS_2 = 2;
        }

        public static class FT_PARITY
        {
            public const byte FT_PARITY_NONE = 0;
            public const byte FT_PARITY_ODD = 1;
            public const byte FT_PARITY_EVEN = 2;
            public const byte FT_PARITY_MARK = 3;
            public const byte FT_PARITY_SPACE = 4;
        }

        public bool IsOpen => false;

        // The wrapper object itself is usable; only the device is missing.
        public bool IsOpenDll() => true;

        public FT_STATUS OpenByDescription(string description) => FT_STATUS.FT_DEVICE_NOT_FOUND;

        public FT_STATUS Close() => FT_STATUS.FT_DEVICE_NOT_OPENED;

        public void Dispose() => Close();

        public FT_STATUS GetSerialNumber(out string serialNumber)
        {
            serialNumber = string.Empty;
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS GetCOMPort(out string comPortName)
        {
            comPortName = string.Empty;
            return FT_STATUS.FT_DEVICE_NOT_OPENED;
        }

        public FT_STATUS GetDriverVersion(ref uint driverVersion) => FT_STATUS.FT_DEVICE_NOT_OPENED;

        // There is no vendor library behind this stand-in, so it has no version to report.
        public FT_STATUS GetLibraryVersion(ref uint libraryVersion) => FT_STATUS.FT_OTHER_ERROR;

        public FT_STATUS SetFlowControl(ushort flowControl, byte xon, byte xoff) => FT_STATUS.FT_DEVICE_NOT_OPENED;

        public FT_STATUS SetBaudRate(uint baudRate) => FT_STATUS.FT_DEVICE_NOT_OPENED;

        public FT_STATUS SetDataCharacteristics(byte dataBits, byte stopBits, byte parity) => FT_STATUS.FT_DEVICE_NOT_OPENED;

        public FT_STATUS GetRxBytesAvailable(ref uint rxQueue) => FT_STATUS.FT_DEVICE_NOT_OPENED;

        public FT_STATUS GetTxBytesWaiting(ref uint txQueue) => FT_STATUS.FT_DEVICE_NOT_OPENED;

        public FT_STATUS Read(byte[] dataBuffer, uint numBytesToRead, ref uint numBytesRead) => FT_STATUS.FT_DEVICE_NOT_OPENED;

        public FT_STATUS Write(byte[] dataBuffer, int numBytesToWrite, ref uint numBytesWritten) => FT_STATUS.FT_DEVICE_NOT_OPENED;
    }
}
