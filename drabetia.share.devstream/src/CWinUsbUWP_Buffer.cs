/*
 * Holds an asynchronous operation that yields a stream buffer alongside a buffer object, both as
 * public fields.
 */
using System;
using Windows.Storage;
using Windows.Devices.Enumeration;
using Windows.Devices.Usb;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Foundation;

namespace drabetia.share.devstream
{
    public class CWinUsbUWP_Buffer
    {
        /// <summary>
        /// Progress reports are uint values; the field stays null until assigned.
        /// </summary>
        public IAsyncOperationWithProgress<Windows.Storage.Streams.IBuffer, uint> taskAsync;
        public Windows.Storage.Streams.Buffer buffer;
    }
}
