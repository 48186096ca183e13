/*
 * Acts as an in-memory loopback device stream: each byte passed to Write is stored as a char in a
 * queue, and later Read calls on the same object hand the bytes back oldest first. Open reads the
 * port-name setting and CreatePort replaces any existing queue with an empty one. OpenExistingPort
 * from the base class then finds the stream open, because OpenDevStream does nothing and IsOpen
 * only checks that the queue exists. Close discards the queue along with any bytes not yet read.
 */
using System;
using System.Collections.Generic;

namespace drabetia.share.devstream
{
    public class CDevFIFO : CDevStream
    {
        public const string devName = "CDevFIFO";
        public const string paramPortName = "PortName";
        public const string paramPortName_Default = "FIFO";

        /// <summary>
        /// The whole device state: null means closed and non-null means open. Read and Write both
        /// work directly on this queue.
        /// </summary>
        public Queue<char> _port = null;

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
            // The protocol label is the default port name, whatever the config holds; the base
            // class puts it in its open-failure message.
            return paramPortName_Default;
        }

        public override string GetAddress(Dictionary<string, string> config)
        {
            // Returns the value of the key "CDevFIFO.PortName", or "FIFO" when that key is absent.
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

                    return true;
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
        }

        public override bool Open(Dictionary<string, string> config)
        {
            try
            {
                string portName = CDevStream.GetParam(config, FormatKeyName(paramPortName), paramPortName_Default);
                // A fresh queue must exist before OpenExistingPort checks IsOpen, or the open is
                // reported as failed.
                CreatePort(portName);
                return OpenExistingPort();
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
                return false;
            }
        }

        public void CreatePort(string portName)
        {
            try
            {
                // The previous queue is dropped first, so reopening loses any bytes that were not
                // yet read.
                Close();
                // 64 is only the starting capacity; the queue grows when writes outpace reads.
                _port = new Queue<char>(64);
            }
            catch (Exception e)
            {
                utils.CLogger.Log.Error(e);
                Close();
            }
        }

        public override void Close()
        {
            try
            {
                if (_port != null)
                {
                    _port = null;
                }
            }
            catch { }
            finally
            {
                _port = null;
            }
        }

        public override void Flush()
        {
            try
            {
                if (_port != null)
                {
                    // no way to flush a queue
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

                if (_port == null)
                {
                    return bytesRead;
                }

                if (_port.Count <= 0)
                {
                    return bytesRead;
                }

                // Reads are capped at what is queued. With 5 bytes queued and count 8, the loop
                // runs 5 times and returns 5. A zero or negative count returns 0 and leaves the
                // queue untouched.
                int iAvailable = _port.Count;

                if (count > iAvailable)
                {
                    count = iAvailable;
                }

                while (count-- > 0)
                {
                    // Each queued char was made from a byte in Write, so casting it back restores
                    // the original value.
                    buffer[offset++] = (byte)_port.Dequeue();
                    bytesRead++;
                }

                _totalBytesRead += bytesRead;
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
                if (_port == null)
                {
                    return false;
                }

                // An empty write succeeds without touching the queue or the written-byte counter.
                if (count <= 0)
                {
                    return true;
                }

                while (count-- > 0)
                {
                    _port.Enqueue((char)buffer[offset++]);
                    _totalBytesWritten++;
                }

                return true;
            }
            catch
            {
                Close();
                return false;
            }
        }

    }
}
