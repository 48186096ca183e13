/*
 * Base for the device streams: subclasses implement opening, closing, reading and writing, and
 * this class holds the byte counters, config lookup and shared helpers. The config is a string
 * dictionary whose key "CDevStream" names the stream class and whose settings use keys of the form
 * "<devName>.<param>". The static OpenDevStream picks the class by that key and calls its Open,
 * which builds the port and then calls OpenExistingPort. OpenExistingPort runs the protected
 * OpenDevStream and checks IsOpen. Timed reads and length-prefixed block writes are built on the
 * abstract Read and Write.
 */
using System;
using System.Collections.Generic;

namespace drabetia.share.devstream
{
    public abstract class CDevStream
    {
        public const string keyDevStream = "CDevStream";

        public abstract string baseName { get; }
        public abstract bool IsOpen { get; }

        public abstract string GetProtocol(Dictionary<string, string> config);
        public abstract string GetAddress(Dictionary<string, string> config);
        public abstract bool Open(Dictionary<string, string> config);
        protected abstract void OpenDevStream();
        public abstract void Close();
        public abstract int Read(byte[] buffer, int offset, int count);
        public abstract bool Write(byte[] buffer, int offset, int count);

        /// <summary>
        /// Running totals updated by subclasses as they read and write; neither Close nor Open
        /// resets them.
        /// </summary>
        protected int _totalBytesRead = 0;
        public int totalBytesRead
        {
            get { return _totalBytesRead; }
        }

        protected int _totalBytesWritten = 0;
        public int totalBytesWritten
        {
            get { return _totalBytesWritten; }
        }

        /// <summary>
        /// Joins the two parts with a dot, so ("CDevSerial", "BaudRate") gives
        /// "CDevSerial.BaudRate". An empty base name returns the parameter name alone, and a null
        /// result becomes an empty string.
        /// </summary>
        public static string FormatKeyName(string baseName, string paramName)
        {
            string result;

            if (string.IsNullOrEmpty(baseName))
            {
                result = paramName;
            }
            else
            {
                result = string.Format("{0}.{1}", baseName, paramName);
            }

            if (result == null)
            {
                result = "";
            }

            return result;
        }

        protected static string GetParam(Dictionary<string, string> config, string key, string defaultValue)
        {
            // A null config, an empty key or a missing key all return the default. A key that is
            // present returns its stored value, even when that value is empty.
            if (config == null || string.IsNullOrEmpty(key) || !config.ContainsKey(key))
            {
                return defaultValue;
            }

            return config[key];
        }

        public static CDevStream GetDevStream(Dictionary<string, string> config)
        {
            CDevStream devStream = null;

            // Matches the "CDevStream" value exactly against the four devName constants in the
            // switch; an absent or unknown value leaves the result null.
            switch (CDevStream.GetParam(config, keyDevStream, ""))
            {
                case CDevSerial.devName:
                    devStream = new CDevSerial();
                    break;
                case CDevTCP.devName:
                    devStream = new CDevTCP();
                    break;
                case CDevUSB.devName:
                    devStream = new CDevUSB();
                    break;
                case CDevFTDI.devName:
                    devStream = new CDevFTDI();
                    break;
            }

            return devStream;
        }

        /// <summary>
        /// Returns an opened stream or null. On null, errString says whether no class matched or
        /// the open failed; the latter names the protocol and address, for example "Could not open
        /// Serial 'COM1'.".
        /// </summary>
        public static CDevStream OpenDevStream(Dictionary<string, string> config, out string errString)
        {
            errString = null;

            CDevStream devStream = GetDevStream(config);
            if (devStream == null)
            {
                errString = "A valid DevStream could not be found.";
            }
            else if (!devStream.Open(config))
            {
                errString = String.Format("Could not open {0} '{1}'.", 
                    devStream.GetProtocol(config),
                    devStream.GetAddress(config));

                devStream = null;
            }

            return devStream;
        }

        public static string GetDevStreamAddress(Dictionary<string, string> config)
        {
            CDevStream devStream = CDevStream.GetDevStream(config);
            if (devStream == null)
            {
                return "";
            }

            return devStream.GetAddress(config);
        }

        /// <summary>
        /// Subclasses call this at the end of Open. OpenDevStream signals problems by closing the
        /// port rather than by returning a value, so IsOpen afterwards decides the result. A port
        /// that did not open is closed so the instance is left fully closed.
        /// </summary>
        public bool OpenExistingPort()
        {
            try
            {
                OpenDevStream();
                if (!IsOpen)
                {
                    Close();
                    return false;
                }
                return true;
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
                return false;
            }
        }

        /// <summary>
        /// Listening hooks that do nothing by default; CDevTCP overrides them.
        /// </summary>
        public virtual int pendingListen
        {
            get { return 0; }
        }

        public virtual bool OpenListen()
        {
            return false;
        }

        public virtual void CloseListenPort()
        {
        }

        public virtual void Flush()
        {
        }

        public virtual uint GetRxBytesAvailable()
        {
            return 0;
        }

        public virtual uint GetTxBytesWaiting()
        {
            return 0;
        }

        /// <summary>
        /// Calls the abstract Read repeatedly until count bytes have arrived or TimeoutMilliseconds
        /// has passed, filling the buffer from offset onward. Returns the number of bytes received,
        /// which can be fewer than count. The calls run back to back with no pause, and a timeout
        /// of 0 or less returns 0 without reading.
        /// </summary>
        public int Read(byte[] buffer, int offset, int count, int TimeoutMilliseconds)
        {
            int nBytesRead = 0;
            DateTime dtBegin = DateTime.Now;
            TimeSpan ts;

            while (nBytesRead < count && (ts = DateTime.Now - dtBegin).TotalMilliseconds < TimeoutMilliseconds)
            {
                nBytesRead += this.Read(buffer, offset + nBytesRead, count - nBytesRead);
            }

            return nBytesRead;
        }

        public bool Write(params byte[] buffer)
        {
            if(buffer == null)
            {
                return false;
            }

            return Write(buffer, 0, buffer.Length);
        }

        public bool Write(string strBuffer)
        {
            // Uses the platform's default encoding, whereas WriteBlock(string) encodes as ASCII.
            byte[] buffer = System.Text.Encoding.Default.GetBytes(strBuffer);
            return Write(buffer, 0, buffer.Length);
        }

        /// <summary>
        /// Scratch buffer for the length prefix; its size limits headerSize to 8 bytes.
        /// </summary>
        byte[] _headerSizeWrite = new byte[8];
        public bool WriteBlock(int headerSize, byte[] buffer, int offset, int count)
        {
            if (headerSize > 0)
            {
                if (headerSize > _headerSizeWrite.Length)
                {
                    return false;
                }

                // Writes count as a big-endian prefix of headerSize bytes, so headerSize 2 and
                // count 300 give 0x01 0x2C. If count does not fit, bits remain after the loop and
                // the block is refused before anything is sent: headerSize 2 and count 70000 leave
                // 1.
                Int32 bytes = (Int32)count;
                int cBytes = headerSize;
                while (cBytes > 0)
                {
                    _headerSizeWrite[--cBytes] = Convert.ToByte(bytes & 0xFF);
                    bytes >>= 8;
                }

                if (bytes > 0)
                {
                    return false;
                }

                if(!Write(_headerSizeWrite, 0, headerSize))
                {
                    return false;
                }
            }

            // With headerSize 0 or less, the data is written with no prefix.
            return Write(buffer, offset, count);
        }

        public bool WriteBlock(int headerSize, params byte[] buffer)
        {
            // An empty block sends nothing at all, not even a zero-length prefix.
            if (buffer == null || buffer.Length == 0)
            {
                return true;
            }

            return WriteBlock(headerSize, buffer, 0, buffer.Length);
        }

        public bool WriteBlock(int headerSize, System.Text.StringBuilder sb)
        {
            if (sb == null || sb.Length <= 0)
            {
                return true;
            }

            return WriteBlock(headerSize, sb.ToString());
        }

        public bool WriteBlock(int headerSize, string s)
        {
            try
            {
                if (string.IsNullOrEmpty(s))
                {
                    return true;
                }

                // Encoding.ASCII replaces characters outside ASCII with '?'.
                byte[] buffer = System.Text.Encoding.ASCII.GetBytes(s);
                return WriteBlock(headerSize, buffer, 0, buffer.Length);
            }
            catch
            {
                return false;
            }
        }

        public virtual int BufferSize { get; set; }
    }
}
