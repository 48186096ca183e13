/*
 * Wraps System.IO.Ports.SerialPort as a device stream configured by keys prefixed with
 * "CDevSerial.". Open takes the COM port name directly, or from a separate key when it is "AUTO
 * COMx", or looks it up from an FTDI chip's description when it is "AUTO FTDI Chip". Open then
 * parses the line settings, CreatePort builds an unopened SerialPort, and the base
 * OpenExistingPort calls OpenDevStream to open it and checks IsOpen. Read takes only bytes already
 * buffered, Write hands bytes to SerialPort, and an exception in either closes the port.
 */
using System;
using System.Collections.Generic;
using System.IO.Ports;

namespace drabetia.share.devstream
{
    public class CDevSerial : CDevStream, IDisposable
    {
        private bool isDisposed;

        public const string devName = "CDevSerial";
        public const string PortNameAuto = "AUTO COMx";
        public const string PortNameAutoFTDI = "AUTO FTDI Chip";
        public const string paramPortName = "PortName";
        public const string paramPortNameAuto = "PortNameAuto";
        public const string paramPortNameAutoFTDI = "PortNameAutoFTDI";
        public const string paramPortName_Default = "COM1";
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
        /// Null when closed; Close disposes the SerialPort and clears this field.
        /// </summary>
        SerialPort _port = null;

        ~CDevSerial()
        {
            // The finalizer only marks the object disposed; the SerialPort is released by
            // Dispose() or Close.
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        protected virtual void Dispose(bool disposing)
        {
            // Close does not set isDisposed, so a closed instance can be opened again.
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
            return "Serial";
        }

        public override string GetAddress(Dictionary<string, string> config)
        {
            // Reports the configured name as given, so in the auto modes it shows "AUTO COMx" or
            // "AUTO FTDI Chip" rather than the COM port actually opened. The default is "COM1".
            return CDevStream.GetParam(config, FormatKeyName(paramPortName), paramPortName_Default);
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
                if (_port != null)
                {
                    // SerialPort.Open throws when the port is missing or busy. The error is logged
                    // and the port closed, so OpenExistingPort sees IsOpen as false and reports
                    // failure.
                    _port.Open();
                }
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
            }
        }

        /// <summary>
        /// Set only by the "AUTO FTDI Chip" path of Open; otherwise they keep their earlier values.
        /// </summary>
        public string FTDI_PortDescription { get; set; }
        public string FTDI_DriverVersion { get; set; }
        public string FTDI_LibraryVersion { get; set; }
        public string FTDI_COMPort { get; set; }
        public string FTDI_SerialNumber { get; set; }

        public override bool Open(Dictionary<string, string> config)
        {
            try
            {
                string portName = CDevStream.GetParam(config, FormatKeyName(paramPortName), paramPortName_Default);
                // In FTDI auto mode the chip is opened briefly by its description only to learn
                // its COM port. It is closed again so that SerialPort can open that COM port.
                if (PortNameAutoFTDI.Equals(portName))
                {
                    portName = CDevStream.GetParam(config, FormatKeyName(paramPortNameAutoFTDI), "");
                    // A blank description skips the lookup and leaves portName blank, so Open
                    // returns false below.
                    if (!string.IsNullOrWhiteSpace(portName))
                    {
                        FTDI devFTDI = new FTDI();
                        if (devFTDI.OpenByDescription(portName) == FTDI.FT_STATUS.FT_OK)
                        {
                            FTDI_PortDescription = portName;
                            string serialNumber;
                            if (devFTDI.GetSerialNumber(out serialNumber) == FTDI.FT_STATUS.FT_OK)
                            {
                                FTDI_SerialNumber = serialNumber;
                            }

                            string COMPort;
                            if (devFTDI.GetCOMPort(out COMPort) == FTDI.FT_STATUS.FT_OK)
                            {
                                FTDI_COMPort = COMPort;
                                // If the COM-port query fails, portName keeps the description
                                // text, and that text is passed on as the port name.
                                portName = COMPort;
                            }

                            uint driverVer = 0;
                            if (devFTDI.GetDriverVersion(ref driverVer) == FTDI.FT_STATUS.FT_OK)
                            {
                                FTDI_DriverVersion = string.Format("{0:X}.{1:X2}.{2:X2}", driverVer >> 16, (Byte)(driverVer >> 8), (Byte)driverVer);
                            }

                            uint libVer = 0;
                            if (devFTDI.GetLibraryVersion(ref libVer) == FTDI.FT_STATUS.FT_OK)
                            {
                                FTDI_LibraryVersion = string.Format("{0:X}.{1:X2}.{2:X2}", libVer >> 16, (Byte)(libVer >> 8), (Byte)libVer);
                            }

                            devFTDI.Close();
                        }
                        else
                        {
                            // The chip was not found by its description, so the empty name makes
                            // Open return false.
                            portName = string.Empty;
                        }
                    }
                }
                else if (PortNameAuto.Equals(portName))
                {
                    // In plain auto mode the real name comes from the key
                    // "CDevSerial.PortNameAuto", which is empty when absent.
                    portName = CDevStream.GetParam(config, FormatKeyName(paramPortNameAuto), string.Empty);
                }

                if (string.IsNullOrWhiteSpace(portName))
                {
                    return false;
                }

                // Malformed numbers or enum names throw and are caught below. Enum.Parse is
                // case-sensitive, so "none" fails where "None" works.
                Int32 baudRate = Convert.ToInt32(CDevStream.GetParam(config, FormatKeyName(paramBaudRate), paramBaudRate_Default));
                Parity parity = (Parity)Enum.Parse(typeof(Parity), CDevStream.GetParam(config, FormatKeyName(paramParity), paramParity_Default));
                Int32 dataBits = Convert.ToInt32(CDevStream.GetParam(config, FormatKeyName(paramDataBits), "8"));
                StopBits stopBits = (StopBits)Enum.Parse(typeof(StopBits), CDevStream.GetParam(config, FormatKeyName(paramStopBits), paramStopBits_Default));
                Handshake handshake = (Handshake)Enum.Parse(typeof(Handshake), CDevStream.GetParam(config, FormatKeyName(paramHandshake), paramHandshake_Default));
                int readBufferSize = Convert.ToInt32(CDevStream.GetParam(config, FormatKeyName(paramReadBufferSize), paramReadBufferSize_Default));
                CreatePort(portName, baudRate, parity, dataBits, stopBits, handshake, readBufferSize);
                return OpenExistingPort();
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
                return false;
            }
        }

        public void CreatePort(string portName, Int32 baudRate, Parity parity, Int32 dataBits, StopBits stopBits, Handshake handshake, int readBufferSize)
        {
            try
            {
                // Any previous port is disposed first. The SerialPort constructor does not open
                // the port; OpenDevStream does that.
                Close();
                _port = new SerialPort(portName, baudRate, parity, dataBits, stopBits);
                _port.Handshake = handshake;
                // XOnXOff also turns DTR on; the other handshake modes leave DTR at its SerialPort
                // default.
                if (handshake == Handshake.XOnXOff)
                {
                    _port.DtrEnable = true;
                }
                // This has to happen before the port opens, because SerialPort refuses to change
                // ReadBufferSize while open.
                _port.ReadBufferSize = readBufferSize;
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
                    _port.BaseStream.Flush();
                }
            }
            catch
            {
                Close();
            }
        }

        public override int Read(byte[] buffer, int offset, int count)
        {
            try
            {
                int bytesRead = 0;

                // Only data already buffered is read. With 3 bytes waiting and count 100,
                // SerialPort.Read is asked for 3 and returns at once. With nothing waiting, the
                // method returns 0 without calling it.
                if (IsOpen && _port.BytesToRead > 0)
                {
                    int iAvailable = _port.BytesToRead;
                    if (count > iAvailable)
                    {
                        count = iAvailable;
                    }

                    bytesRead = _port.Read(buffer, offset, count);
                    _totalBytesRead += bytesRead;
                }

                return bytesRead;
            }
            catch
            {
                Close();
                return 0;
            }
        }

        public override bool Write(byte[] buffer, int offset, int count)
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

                // SerialPort.Write sends the whole range or throws, so the counter adds the full
                // count. Any exception, including a timeout, closes the port.
                _port.Write(buffer, offset, count);
                _totalBytesWritten += count;
                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

        /// <summary>
        /// Manual RTS control. The handshake is forced to None first, because SerialPort does not
        /// allow RtsEnable to change under RequestToSend handshaking, and it stays None afterwards.
        /// Returns the new RTS state, or false when there is no port. There is no try block, so
        /// SerialPort errors reach the caller.
        /// </summary>
        public bool ToggleRTS()
        {
            if (_port == null)
            {
                return false;
            }

            _port.Handshake = Handshake.None;
            _port.RtsEnable = !_port.RtsEnable;

            return _port.RtsEnable;
        }

    }
}
