/*
 * Holds one USB transfer buffer with the device and interface it is bound to, plus the bookkeeping
 * an asynchronous transfer needs: a byte count, a read position and the pending result.
 */
using System;
using MadWizard.WinUSBNet;

namespace drabetia.share.winusb
{
    public class CWinUSBNet_Buffer {
        public USBDevice device = null;
        public USBInterface UsbInterface = null;
        public byte[] buffer = null;
        /// <summary>
        /// Bytes requested from the pipe before a transfer and, once it completes, the bytes
        /// received; Init starts it at the full buffer length.
        /// </summary>
        public int ioRequest = 0;
        public int offset = 0;
        public IAsyncResult ar = null;

        /// <summary>
        /// Unbinds from the device but keeps the byte array, so transfer code that checks device or
        /// UsbInterface skips this buffer until Init binds it again.
        /// </summary>
        public void Close() { device = null; UsbInterface = null; }
        public void Init(USBDevice device, USBInterface usbInterface,int bufferSize) {
            this.device = device;
            UsbInterface = usbInterface;
            buffer = new byte[bufferSize];
            ioRequest = bufferSize;
            }

        public void InitFirstReadInterface(USBDevice device, int bufferSize) {
            Init(device,null,bufferSize);
            // Binds to the first interface whose in pipe exists and reports IsIn; if none matches,
            // UsbInterface stays null as set by Init.
            foreach (var usbInterface in device.Interfaces) {
                if (usbInterface == null || usbInterface.InPipe == null) { continue; }
                if (usbInterface.InPipe.IsIn) {
                    UsbInterface = usbInterface;
                    break;
                    }
                }
            }
        public void InitFirstWriteInterface(USBDevice device, int bufferSize) {
            Init(device,null,bufferSize);
            foreach (var usbInterface in device.Interfaces) {
                if (usbInterface == null || usbInterface.OutPipe == null) { continue; }
                if (usbInterface.OutPipe.IsOut) {
                    UsbInterface = usbInterface;
                    break;
                    }
                }
            }
        }
    }
