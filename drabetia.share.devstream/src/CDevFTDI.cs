/*
 * Drives a USB FTDI chip through the FTDI driver wrapper, addressing it by its device description
 * rather than by a COM port name. Open reads the description and line settings from the config,
 * and CreatePort stores those settings and loads a fresh driver object. The base OpenExistingPort
 * then calls OpenDevStream, which opens the chip by description, records its serial number, COM
 * port and version strings, and programs baud rate, framing and flow control. Reads and writes go
 * straight to the driver when offset is zero or less and otherwise pass through 1024-byte staging
 * buffers; exceptions and some failed status codes close the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace drabetia.share.devstream
{
    public class CDevFTDI : CDevStream, IDisposable
    {
        private bool isDisposed;
        /// <summary>
        /// Staging buffers used when the offset is positive: they limit a single Read to 1024 bytes
        /// and split a Write into 1024-byte chunks.
        /// </summary>
        private byte[] bufRead = new byte[1024];
        private byte[] bufWrite = new byte[1024];

        public const string devName = "CDevFTDI";
        public const string paramPortDescription = "PortDescription";
        public const string paramPortDescription_Default = "";
        public const string paramBaudRate = "BaudRate";
        public const string paramBaudRate_Default = "9600";
        public const string paramParity = "Parity";
        public const string paramParity_Default = "None"; // enum Parity { Even, Mark, None, Odd, Space }
        public const string paramDataBits = "DataBits";
        public const string paramDataBits_Default = "8";
        public const string paramStopBits = "StopBits";
        public const string paramStopBits_Default = "One"; // enum StopBits { None, One, OnePointFive, Two }
        public const string paramHandshake = "Handshake";
        public const string paramHandshake_Default = "None"; // enum Handshake { None, XOnXOff, RequestToSend, RequestToSendXOnXOff }
        public const string paramReadBufferSize = "ReadBufferSize";
        public const string paramReadBufferSize_Default = "4096";

        /// <summary>
        /// The driver object, null when closed. Close disposes it and sets the field back to null.
        /// </summary>
        FTDI _port = null;

        ~CDevFTDI()
        {
            // The finalizer passes false, so it only marks the object disposed and leaves the
            // driver object alone.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Guards against disposing twice. Close does not set this flag, so a closed instance
            // can still be reopened with CreatePort.
            if (isDisposed)
            {
                return;
            }

            try
            {
                if (disposing)
                {
                    Dispose_DevStream();
                }
            }
            finally
            {
                isDisposed = true;
            }
        }

        private void Dispose_DevStream()
        {
            try
            {
                // Errors while disposing are logged and swallowed, and the finally block still
                // clears _port, so a failing Dispose still leaves the object closed.
                if (_port != null)
                {
                    _port.Dispose();
                }
            }
            catch (System.Exception e)
            {
                utils.CLogger.Log.Error(e);
            }
            finally
            {
                _port = null;
            }
        }

        public static string FormatKeyName(string paramName)
        {
            return FormatKeyName(devName, paramName);
        }

        public override string baseName
        {
            get { return devName; }
        }

        public override string GetProtocol(Dictionary<string, string> config)
        {
            // A fixed label that ignores the config; the base class uses it in its open-failure
            // message.
            return "USB FTDI";
        }

        public override string GetAddress(Dictionary<string, string> config)
        {
            // The address is the configured port description, which is empty by default.
            return CDevStream.GetParam(config, FormatKeyName(paramPortDescription), paramPortDescription_Default);
        }

        public override bool IsOpen
        {
            get
            {
                try
                {
                    if (_port == null)
                    {
                        return false;
                    }

                    return _port.IsOpen;
                }
                catch (Exception e)
                {
                    utils.CLogger.Log.Error(e);
                    Close();
                    return false;
                }
            }
        }

        protected override void OpenDevStream()
        {
            try
            {
                // The chip is opened by its description. If the driver object is missing or the
                // open fails, nothing here is set, and the later IsOpen check in OpenExistingPort
                // reports the failure.
                if (_port != null && _port.OpenByDescription(FTDI_PortDescription) == FTDI.FT_STATUS.FT_OK)
                {
                    string serialNumber;
                    // Each query is optional: a failed status just leaves the matching property
                    // with its previous value.
                    if (_port.GetSerialNumber(out serialNumber) == FTDI.FT_STATUS.FT_OK)
                    {
                        FTDI_SerialNumber = serialNumber;
                    }

                    string COMPort;
                    if (_port.GetCOMPort(out COMPort) == FTDI.FT_STATUS.FT_OK)
                    {
                        FTDI_COMPort = COMPort;
                    }

                    uint driverVer = 0;
                    if (_port.GetDriverVersion(ref driverVer) == FTDI.FT_STATUS.FT_OK)
                    {
                        // The upper 16 bits print as hex, then the next byte and the low byte
                        // print as two hex digits each, so 0x00021216 formats as "2.12.16".
                        FTDI_DriverVersion = string.Format("{0:X}.{1:X2}.{2:X2}", driverVer >> 16, (Byte)(driverVer >> 8), (Byte)driverVer);
                    }

                    uint libVer = 0;
                    if (_port.GetLibraryVersion(ref libVer) == FTDI.FT_STATUS.FT_OK)
                    {
                        FTDI_LibraryVersion = string.Format("{0:X}.{1:X2}.{2:X2}", libVer >> 16, (Byte)(libVer >> 8), (Byte)libVer);
                    }

                    // Only Handshake.RequestToSend changes flow control here; XOnXOff and
                    // RequestToSendXOnXOff leave the chip's flow-control setting as it was.
                    if (this.Handshake == Handshake.RequestToSend)
                    {
                        _port.SetFlowControl(256, 0, 0); // RTS/CTS flow control
                    }

                    // The baud rate, the framing (data bits, stop bits, parity) and the handshake
                    // are applied to the chip in this method.
                    _port.SetBaudRate((UInt32)this.BaudRate);

                    // Only StopBits.Two maps to two stop bits; One, OnePointFive and None all
                    // become one stop bit.
                    byte ftStopBits = (this.StopBits == StopBits.Two) ? FTDI.FT_STOP_BITS.FT_STOP_BITS_2 : FTDI.FT_STOP_BITS.FT_STOP_BITS_1;
                    // Odd, Even, Mark and Space map to their chip values, and None falls through
                    // to no parity.
                    byte ftParity = (this.Parity == Parity.Odd) ? FTDI.FT_PARITY.FT_PARITY_ODD
                        : (this.Parity == Parity.Even) ? FTDI.FT_PARITY.FT_PARITY_EVEN
                        : (this.Parity == Parity.Mark) ? FTDI.FT_PARITY.FT_PARITY_MARK
                        : (this.Parity == Parity.Space) ? FTDI.FT_PARITY.FT_PARITY_SPACE
                        : FTDI.FT_PARITY.FT_PARITY_NONE;
                    // DataBits is cast to a byte, so a configured value such as 8 reaches the chip
                    // unchanged.
                    _port.SetDataCharacteristics((byte)this.DataBits, ftStopBits, ftParity);
                }
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
            }
        }

        /// <summary>
        /// Filled in by OpenDevStream from the driver. The description is also the key used to find
        /// and open the chip.
        /// </summary>
        public string FTDI_PortDescription { get; set; }
        public string FTDI_DriverVersion { get; set; }
        public string FTDI_LibraryVersion { get; set; }
        public string FTDI_COMPort { get; set; }
        public string FTDI_SerialNumber { get; set; }

        #region Config Params
        /// <summary>
        /// Stored by CreatePort and applied to the chip in OpenDevStream. These values survive
        /// Close, because Close only releases the driver object.
        /// </summary>
        public Int32 BaudRate { get; set; }
        public Parity Parity { get; set; }
        public Int32 DataBits { get; set; }
        public StopBits StopBits { get; set; }
        public Handshake Handshake { get; set; }
        public int ReadBufferSize { get; set; }
        #endregion

        public override bool Open(Dictionary<string, string> config)
        {
            try
            {
                // A blank description makes Open fail at once, before any driver object is created
                // or any other setting is parsed.
                FTDI_PortDescription = CDevStream.GetParam(config, FormatKeyName(paramPortDescription), paramPortDescription_Default);

                if (string.IsNullOrWhiteSpace(FTDI_PortDescription))
                {
                    return false;
                }

                // Each setting falls back to its default when its key (for example
                // "CDevFTDI.BaudRate") is absent. A value that is present but malformed, such as
                // "Fast" for the baud rate or "odd" for the case-sensitive Enum.Parse, throws; the
                // catch below logs it, closes and returns false.
                Int32 baudRate = Convert.ToInt32(CDevStream.GetParam(config, FormatKeyName(paramBaudRate), paramBaudRate_Default));
                Parity parity = (Parity)Enum.Parse(typeof(Parity), CDevStream.GetParam(config, FormatKeyName(paramParity), paramParity_Default));
                Int32 dataBits = Convert.ToInt32(CDevStream.GetParam(config, FormatKeyName(paramDataBits), "8"));
                StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), CDevStream.GetParam(config, FormatKeyName(paramStopBits), paramStopBits_Default));
                Handshake handshake = (Handshake)Enum.Parse(typeof(Handshake), CDevStream.GetParam(config, FormatKeyName(paramHandshake), paramHandshake_Default));
                int readBufferSize = Convert.ToInt32(CDevStream.GetParam(config, FormatKeyName(paramReadBufferSize), paramReadBufferSize_Default));
                CreatePort(baudRate, parity, dataBits, stopBits, handshake, readBufferSize);
                return OpenExistingPort();
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
                return false;
            }
        }

        public void CreatePort(Int32 baudRate, Parity parity, Int32 dataBits, StopBits stopBits, Handshake handshake, int readBufferSize)
        {
            try
            {
                this.BaudRate = baudRate;
                this.Parity = parity;
                this.DataBits = dataBits;
                this.StopBits = stopBits;
                this.Handshake = handshake;
                this.ReadBufferSize = readBufferSize;

                // Any previous driver object is released before the new one replaces it.
                Close();
                _port = new FTDI();

                // If the wrapper reports that its native library is not loaded, _port is left
                // null, so OpenDevStream does nothing and the open fails at the IsOpen check.
                if (!_port.IsOpenDll())
                {
                    _port = null;
                    return;
                }

            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
            }
        }

        public override void Close()
        {
            Dispose_DevStream();
        }

        public override void Flush()
        {
            try
            {
                if (_port != null)
                {
                }
            }
            catch
            {
                Close();
            }
        }

        public override uint GetRxBytesAvailable()
        {
            try
            {
                if (IsOpen)
                {
                    FTDI.FT_STATUS ftdiStatus;
                    uint iAvailable = 0;
                    // A failed status query closes the port, so the caller gets 0 and IsOpen is
                    // false afterwards.
                    if ((ftdiStatus = _port.GetRxBytesAvailable(ref iAvailable)) == FTDI.FT_STATUS.FT_OK)
                    {
                        return iAvailable;
                    }
                    else
                    {
                        Close();
                    }
                }

                return 0;
            }
            catch
            {
                Close();
                return 0;
            }
        }

        public override uint GetTxBytesWaiting()
        {
            try
            {
                if (IsOpen)
                {
                    FTDI.FT_STATUS ftdiStatus;
                    uint iWaiting = 0;
                    // Same pattern as GetRxBytesAvailable: a failed query closes the port and
                    // returns 0.
                    if ((ftdiStatus = _port.GetTxBytesWaiting(ref iWaiting)) == FTDI.FT_STATUS.FT_OK)
                    {
                        return iWaiting;
                    }
                    else
                    {
                        Close();
                    }
                }

                return 0;
            }
            catch
            {
                Close();
                return 0;
            }
        }

        /// <summary>
        /// Reads into the buffer starting at index 0. Count is first capped at the bytes already
        /// received, so the driver read only asks for data that is waiting: with 10 bytes pending
        /// and count 64, it requests 10. A failed availability query closes the port, while a
        /// failed read just returns 0 and leaves the port open.
        /// </summary>
        private int Read(byte[] buffer, int count)
        {
            try
            {
                uint bytesRead = 0;

                if (IsOpen)
                {
                    uint iAvailable = 0;
                    FTDI.FT_STATUS ftdiStatus;

                    if ((ftdiStatus = _port.GetRxBytesAvailable(ref iAvailable)) != FTDI.FT_STATUS.FT_OK)
                    {
                        Close();
                        return 0;
                    }

                    if (count > iAvailable)
                    {
                        count = (int)iAvailable;
                    }

                    if (count > 0)
                    {
                        if ((ftdiStatus = _port.Read(buffer, (uint)count, ref bytesRead)) == FTDI.FT_STATUS.FT_OK)
                        {
                            _totalBytesRead += (int)bytesRead;
                        }
                        else
                        {
                            bytesRead = 0;
                        }
                    }
                }

                return (int)bytesRead;
            }
            catch
            {
                Close();
                return 0;
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                // A zero or negative offset reads straight into the caller's buffer from index 0.
                // A positive offset goes through bufRead so the data can be copied in at that
                // offset.
                if (offset <= 0)
                {
                    return Read(buffer, count);
                }

                // One call returns at most 1024 bytes on this path. With offset 10 and count 3000,
                // up to 1024 bytes land from buffer[10] onward, and the caller must call again for
                // the rest.
                if (count > bufRead.Length)
                {
                    count = bufRead.Length;
                }

                int nBytesRead = Read(bufRead, count);

                for (int i = 0; i < nBytesRead; i++)
                {
                    buffer[offset++] = bufRead[i];
                }

                return nBytesRead;
            }
            catch
            {
                Close();
                return 0;
            }
        }

        private bool Write(byte[] buffer, int count)
        {
            try
            {
                if (_port == null || !_port.IsOpen)
                {
                    return false;
                }

                if (count <= 0)
                {
                    return true;
                }

                FTDI.FT_STATUS ftdiStatus;
                uint bytesWritten = 0;

                // Success means the driver reported every requested byte as written. A partial
                // write still adds its bytes to the counter but returns false.
                if ((ftdiStatus = _port.Write(buffer, count, ref bytesWritten)) == FTDI.FT_STATUS.FT_OK)
                {
                    _totalBytesWritten += (int)bytesWritten;
                    return (int)bytesWritten == count;
                }

                return false;
            }
            catch
            {
                Close();
                return false;
            }
        }

        public override bool Write(byte[] buffer, int offset, int count)
        {
            // A zero or negative offset writes straight from index 0 of the buffer. Otherwise the
            // data is copied through bufWrite in chunks, so count 2500 is sent as 1024, 1024 and
            // 452 bytes.
            if (offset <= 0)
            {
                return Write(buffer, count);
            }

            bool isSuccess = true;

            // The loop stops at the first failing chunk, and bytes from earlier chunks have
            // already been sent. A count of zero or less returns true without writing anything.
            while (isSuccess && count > 0)
            {
                int iCount = count;
                if (iCount > bufWrite.Length)
                {
                    iCount = bufWrite.Length;
                }
                count -= iCount;

                for (int i = 0; i < iCount; i++)
                {
                    bufWrite[i] = buffer[offset++];
                }

                isSuccess = Write(bufWrite, iCount);
            }

            return isSuccess;
        }

    }
}
