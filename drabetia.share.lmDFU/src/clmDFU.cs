/*
 * Uses the Windows.Devices.Usb API to drive a USB Device Firmware Upgrade (DFU) interface, so it
 * can read back, compare and reprogram a device's firmware image. VerifyFirmwareAsync is the
 * public entry. It opens the first device matching a VID/PID and parses the configuration
 * descriptor for a DFU interface. It then brings the DFU state machine to idle and probes for the
 * vendor command set. Next it uploads flash from the application start address and downloads the
 * supplied image only when the two differ. All transfers are class control requests to one
 * interface, and they share the per-instance state and DFUDeviceInfo fields filled at open time,
 * including a block counter that each upload and download advances. Vendor commands go out as
 * 8-byte packed headers in a DNLOAD request, and data then flows through ordinary DNLOAD or UPLOAD
 * transfers.
 */
using System;
using System.Collections.Generic;

using Windows.Storage.Streams;
using System.Runtime.InteropServices;
using System.Runtime.InteropServices.WindowsRuntime;

using System.Linq;

using drabetia.share.devstream;
using drabetia.share.utils;
using Windows.Devices.Usb;

namespace drabetia.share.lmDFU
{
	public class ClmDFU
	{
		#region Variables

		/// <summary>
		/// Class specific values
		/// </summary>
		public static readonly byte USB_CLASS_APP_SPECIFIC = 0xFE;
		/// <summary>
		/// Subclass 0x01 is the DFU subclass of the USB DFU specification; an interface needs this
		/// subclass and class 0xFE to be accepted by LMDFUDeviceOpen.
		/// </summary>
		public static readonly byte USB_DFU_SUBCLASS = 0x01;
		/// <summary>
		/// Interface protocol 2 means the device is in DFU mode and protocol 1 that it runs its
		/// application; LMDFUDeviceOpen sets bDFUMode by comparing against DFU_PROTOCOL only.
		/// </summary>
		public static readonly byte DFU_PROTOCOL = 0x02;
        public static readonly byte RUNTIME_PROTOCOL = 0x01;
        /// <summary>
        /// Descriptor type of the DFU functional descriptor, which supplies the attribute bits,
        /// detach timeout and maximum transfer size read at open.
        /// </summary>
        public static readonly byte USB_DESC_TYPE_DFU = 0x21;
		/// <summary>
		/// Bits of the functional descriptor's bmAttributes byte; of these, only the
		/// manifestation-tolerant bit is tested, in DFUMakeDeviceIdle.
		/// </summary>
		internal const byte DFU_ATTR_WILL_DETACH = 0x08;
		internal const byte DFU_ATTR_MANIFEST_TOLERANT = 0x04;
		internal const byte DFU_ATTR_CAN_UPLOAD = 0x02;
		internal const byte DFU_ATTR_CAN_DOWNLOAD = 0x01;

		internal static byte requestTypeIn = (byte)USBControlRequestType.USB_SETUP_DIR_IN;
		internal static byte requestTypeOut = (byte)USBControlRequestType.USB_SETUP_DIR_OUT;	// 0;
		internal static byte REQUEST_TRANSFER_OUT = requestTypeOut;
		internal static byte REQUEST_TRANSFER_In = requestTypeIn;
		internal static byte REQUEST_TYPE_CLASS = (byte)USBControlTransferType.USB_SETUP_TYPE_CLASS;				//0x20
		internal static byte REQUEST_RECIPIENT_INTERFACE = (byte)USBControlRecipient.USB_SETUP_RECP_INTERFACE;      //0x00000001

		/// <summary>
		/// DFU Interface requests
		/// </summary>
		internal const byte USBD_DFU_REQUEST_DETACH = 0x00;
		/// <summary>
		/// Standard DFU class request codes, sent as bRequest with the interface number as wIndex.
		/// </summary>
		internal const byte USBD_DFU_REQUEST_DNLOAD = 0x01;
		internal const byte USBD_DFU_REQUEST_UPLOAD = 0x02;
		internal const byte USBD_DFU_REQUEST_GETSTATUS = 0x03;
		internal const byte USBD_DFU_REQUEST_CLRSTATUS = 0x04;
		internal const byte USBD_DFU_REQUEST_GETSTATE = 0x05;
		internal const byte USBD_DFU_REQUEST_ABORT = 0x06;
		/// <summary>
		/// Vendor request read by CheckForStellarisProtocol with wValue REQUEST_STELLARIS_VALUE; a
		/// reply carrying LM_DFU_PROTOCOL_MARKER and version 1 enables the STELLARIS_CMD_*
		/// commands.
		/// </summary>
		private const byte USBD_DFU_REQUEST_STELLARIS = 0x42;

		/// <summary>
		/// Communication constants
		/// </summary>
		private const int CONTROL_TIMEOUT = 8000;
		private const byte REQUEST_STELLARIS_VALUE = 0x23;
		private const int LM_DFU_PROTOCOL_MARKER = 0x4C4D;  //'LM', 0x4C = 'L', 0x4D = 'M'
		private const int LM_DFU_PROTOCOL_VERSION_1 = 1;
		/// <summary>
		/// Command codes placed in byte 0 of each 8-byte command header sent by DNLOAD.
		/// </summary>
		private const byte STELLARIS_CMD_PROG = 0x01;
		private const byte STELLARIS_CMD_READ = 0x02;
		private const byte STELLARIS_CMD_CHECK = 0x03;
		private const byte STELLARIS_CMD_ERASE = 0x04;
		private const byte STELLARIS_CMD_INFO = 0x05;
		private const byte STELLARIS_CMD_BIN = 0x06;
		private const byte STELLARIS_CMD_RESET = 0x07;

		/// <summary>
		/// Stellaris related constants
		/// </summary>
		internal static byte NUM_PART_STRING_CHARS = 10;

		/// <summary>
		/// Windows USB device interface.
		/// </summary>
		private CWinUsbUWP device;

		/// <summary>
		/// Firmware programmer specific variables
		/// </summary>
		protected class tLMDFUDeviceInfo
		{
			internal int usVID;
			internal int usPID;
			internal UInt16 usDevice;
			internal UInt16 usDetachTimeOut;
			internal UInt16 usTransferSize;
			internal byte ucDFUAttributes;
			internal string ucManufacturerString;
			internal string ucProductString;
			internal string ucSerialString;
			internal byte ucDFUInterfaceString;
			internal bool bSupportsStellarisExtensions;
			internal bool bDFUMode;
			internal UInt32 ulPartNumber;
			internal byte cRevisionMajor;
			internal byte cRevisionMinor;
			internal string pcPartNumber;
		}
		/// <summary>
		/// Descriptor-level facts about the opened device, rebuilt on every open; transfers read
		/// the working copies kept in state instead.
		/// </summary>
		private tLMDFUDeviceInfo sDevInfo;

		/// <summary>
		/// Working state of the open device: usInterface is the wIndex of every request,
		/// usTransferSize caps each data stage, and usBlockNum is the wValue of each DNLOAD and
		/// UPLOAD, reset to zero only on open.
		/// </summary>
		private struct tLMDFUDeviceState
		{
			internal bool bSupportsLMProtocol;
			internal bool bRuntimeMode;
			internal int usVID;
			internal int usPID;
			internal UInt16 usDevice;
			internal UInt16 usTransferSize;
			internal byte ucDFUAttributes;
			internal UInt16 usInterface;
			/// <summary>
			/// Flash block range from the INFO reply, in units of the reported block size or 1 KB
			/// when that is zero, e.g. ulFlashTop 0x40000 with 1 KB blocks gives 256.
			/// </summary>
			internal UInt16 usLastFlashBlock;
			internal UInt16 usFirstFlashBlock;
			internal UInt16 usBlockNum;
			internal UInt32 ulClassInfo;
			internal UInt32 ulPartInfo;
		}
		private tLMDFUDeviceState state;

		/// <summary>
		/// `DFU return codes
		/// </summary>
		protected enum tLMDFUErr
		{
			DFU_ERR_VERIFY_FAIL = -14,
			DFU_ERR_CANT_VERIFY = -13,
			DFU_ERR_DNLOAD_FAIL = -12,
			DFU_ERR_STALL = -11,
			DFU_ERR_TIMEOUT = -10,
			DFU_ERR_DISCONNECTED = -9,
			DFU_ERR_INVALID_SIZE = -8,
			DFU_ERR_INVALID_ADDR = -7,
			DFU_ERR_INVALID_FORMAT = -6,
			DFU_ERR_UNSUPPORTED = -5,
			DFU_ERR_UNKNOWN = -4,
			DFU_ERR_NOT_FOUND = -3,
			DFU_ERR_MEMORY = -2,
			DFU_ERR_HANDLE = -1,
			DFU_OK = 0
		}

		/// <summary>
		/// Response returned by DFUDeviceStatusGet() function. It contains the status returned with the last DFU_GET_STATUS
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		private struct tDFUGetStatusResponse
		{
			/// <summary>
			/// Packed 6-byte layout of the standard DFU GETSTATUS reply: status byte, 24-bit
			/// little-endian poll timeout in milliseconds, state byte and string index.
			/// </summary>
			internal byte bStatus;
			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			internal byte[] bwPollTimeout;
			internal byte bState;
			internal byte iString;

			/// <summary>
			/// The junk argument is ignored; this constructor exists so that bwPollTimeout is
			/// allocated as a 3-byte array and is not null after construction.
			/// </summary>
			internal tDFUGetStatusResponse(int junk = 3)
			{
				bStatus = 0;
				bwPollTimeout = new byte[3];
                bState = 0;
                iString = 0;
			}
		}

		/// <summary>
		/// DFU States
		/// </summary>
		protected enum tDFUState : byte
		{
			STATE_APP_IDLE = 0,
			STATE_APP_DETACH,
			STATE_IDLE,
			STATE_DNLOAD_SYNC,
			STATE_DNBUSY,
			STATE_DNLOAD_IDLE,
			STATE_MANIFEST_SYNC,
			STATE_MANIFEST,
			STATE_MANIFEST_WAIT_RESET,
			STATE_UPLOAD_IDLE,
			STATE_ERROR
		}

		/// <summary>
		/// DFU Status response
		/// </summary>
		protected enum tDFUStatus : int
		{
			STATUS_OK = 0,
			STATUS_ERR_TARGET,
			STATUS_ERR_FILE,
			STATUS_ERR_WRITE,
			STATUS_ERR_ERASE,
			STATUS_ERR_CHECK_ERASED,
			STATUS_ERR_PROG,
			STATUS_ERR_VERIFY,
			STATUS_ERR_ADDRESS,
			STATUS_ERR_NOTDONE,
			STATUS_ERR_FIRMWARE,
			STATUS_ERR_VENDOR,
			STATUS_ERR_USBR,
			STATUS_ERR_POR,
			STATUS_ERR_UNKNOWN,
			STATUS_ERR_STALLEDPKT
		}

		/// <summary>
		/// Builds an 8-byte command header for commands without parameters: byte 0 holds the
		/// command code and the other seven bytes stay zero.
		/// </summary>
		class CmdBuffer
		{
			internal enum eStellarisCmd
			{
				Prog = STELLARIS_CMD_PROG,
				Read = STELLARIS_CMD_READ,
				Check = STELLARIS_CMD_CHECK,
				Erase = STELLARIS_CMD_ERASE,
				Info = STELLARIS_CMD_INFO,
				Bin = STELLARIS_CMD_BIN,
				Reset = STELLARIS_CMD_RESET
			};

			internal CmdBuffer() { }

			internal CmdBuffer(CmdBuffer.eStellarisCmd cmd)
			{
				CreateCommandBuf(cmd);
			}

			internal byte[] cmdBuf = new byte[8];

			internal void CreateCommandBuf(CmdBuffer.eStellarisCmd cmd)
			{
				cmdBuf[0] = (byte)cmd;
			}
		}
		#endregion Variables

		public static string defaultGuidStr_VL4000 = "{6E45736A-2B1B-4078-B772-B3AF2B6FDE1C}";

		public static int defaultVid_TI = 0x1CBE; //7358
		public static int defaultPid_TI = 0x0148; //328
		public static int defaultClass_TI = (int)USB_CLASS_APP_SPECIFIC;
		public static int defaultSubClass_TI = (int)USB_DFU_SUBCLASS;
		public static int defaultProtocol_TI = (int)DFU_PROTOCOL;

		#region Private Methods

		/// <summary>
		/// Opens a USB device by GUID
		/// </summary>
		/// <param name="guid">GUID</param>
		/// <returns></returns>
        private async System.Threading.Tasks.Task<tLMDFUErr> LMDFUDeviceOpen(Guid guid)
        {
            // Builds an AQS selector from the device interface GUID and opens the first matching
            // device.
            string deviceSelector = CWinUsbUWP.GetDeviceSelector(guid);
            return await LMDFUDeviceOpen(deviceSelector);
        }

		private async System.Threading.Tasks.Task<tLMDFUErr> LMDFUDeviceOpen(uint vid, uint pid)
		{
            // Builds an AQS selector from vendor and product IDs and opens the first matching
            // device.
            string deviceSelector = CWinUsbUWP.GetDeviceSelector(vid, pid);
            return await LMDFUDeviceOpen(deviceSelector);
        }

		private async System.Threading.Tasks.Task<tLMDFUErr> LMDFUDeviceOpen(string aqsFilter)
        {
            tLMDFUErr eRetcode = tLMDFUErr.DFU_OK;

            // Any previously opened device is closed without a reset first, so one instance holds
            // at most one device.
            await DeviceClose();

            // find the right device
            device = await CWinUsbUWP.CreateFirstDeviceAsync(aqsFilter);

            if (device == null)
            {
                // Couldn't find this device
                return tLMDFUErr.DFU_ERR_NOT_FOUND;
            }
            // Loads device.WinUsbInfo with the device and configuration descriptors that the
            // parsing below reads.
            await device.InitWinUsbInfoAsync();

            // Get device decriptor
            sDevInfo = new tLMDFUDeviceInfo();

            CWinUsbInfo wui = device.WinUsbInfo;

			// i is a byte offset into configDescExtended; the loop examines at most bNumInterfaces
			// interface descriptors and stops at the first whose bInterfaceClass (offset 5) is
			// 0xFE and bInterfaceSubClass (offset 6) is 0x01.
			int i = 0;
			int InterfaceCounter = wui.configurationDescriptor.bNumInterfaces;
			bool bMatch = false;
			while (InterfaceCounter-- > 0)
			{
				i = wui.FindDescriptor(i, (byte)Descriptors.DESC_TYPE_INTERFACE);
				if (i >= 0)
				{
					// A size above 8 bytes ensures offset 8 (iInterface) exists before it is read
					// below.
					if ((wui.SizeOfDescriptor(i) > 8) && (wui.configDescExtended[i + 5] == USB_CLASS_APP_SPECIFIC) && (wui.configDescExtended[i + 6] == USB_DFU_SUBCLASS))
					{
						bMatch = true;
						break;
					}
					i = wui.NextDescriptor(i);
				}
			}

			if (bMatch)
			{
				// Offset 7 is bInterfaceProtocol; any value other than DFU_PROTOCOL leaves
				// bDFUMode false, and then no idle or vendor probing happens.
				sDevInfo.ucDFUInterfaceString = wui.configDescExtended[i + 8];
				sDevInfo.bDFUMode = (wui.configDescExtended[i + 7] == DFU_PROTOCOL);
			}
			else
			{
				return tLMDFUErr.DFU_ERR_UNSUPPORTED;
			}

			// The functional descriptor is searched from the matched interface onward;
			// bmAttributes sits at offset 2, wDetachTimeOut at 3 and wTransferSize at 5.
			int j = wui.FindDescriptor(i, USB_DESC_TYPE_DFU);
			sDevInfo.usDetachTimeOut = wui.ReadUInt16(j, 3);
			sDevInfo.usTransferSize = wui.ReadUInt16(j, 5);
			sDevInfo.ucDFUAttributes = wui.ReadUInt8(j, 2);
			sDevInfo.usVID = wui.deviceDescriptor.idVendor;
			sDevInfo.usPID = wui.deviceDescriptor.idProduct;
			sDevInfo.usDevice = wui.deviceDescriptor.bcdDevice;
			sDevInfo.ucManufacturerString = wui.Manufacturer;
			sDevInfo.ucProductString = wui.Product;
			sDevInfo.ucSerialString = wui.SerialNumber;

			state.usVID = sDevInfo.usVID;
			state.usPID = sDevInfo.usPID;
			state.usTransferSize = sDevInfo.usTransferSize;
			state.ucDFUAttributes = sDevInfo.ucDFUAttributes;
			// Offset 2 of the interface descriptor is bInterfaceNumber, and this value becomes the
			// wIndex of every class request.
			state.usInterface = wui.ReadUInt16(i, 2);
			state.usBlockNum = 0;

			// In DFU mode the state machine is forced idle first, then the vendor probe sets
			// state.bSupportsLMProtocol and the flash block range.
			if (sDevInfo.bDFUMode)
			{
				await DFUMakeDeviceIdle();
				await CheckForStellarisProtocol();

				// See if we can figure out the Part number and revision info.
				GetPartNumberAndRev();
			}

			// The result reflects only discovery and descriptor parsing, not the idle and probe
			// steps; on DFU_ERR_UNSUPPORTED the device stays open and the caller must close it.
			return eRetcode;
		}

		/// <summary>
		/// Closes and releases the device if one is open; with reset true it first sends the vendor
		/// RESET command, and any exception from that is logged and does not stop the close.
		/// </summary>
		private async System.Threading.Tasks.Task DeviceClose(bool reset = false)
        {
            if (device != null)
            {
                try
                {
					if (reset)
						await DFUDeviceReset();
				}
				catch (Exception ex) 
				{
					CLogger.LogEcho.Error<Exception>(ex);
				}

				device.Close();
                device = null;
            }
        }

		private async System.Threading.Tasks.Task<tLMDFUErr> DFUDownloadTransfer(bool checkStatus, byte[] buffer, int count)
        {
			// A null buffer becomes a null IBuffer, which yields a zero-length DNLOAD with no data
			// stage.
			IBuffer ibuffer = buffer == null ? null : buffer.AsBuffer(0, count);
			return await DFUDownloadTransfer(checkStatus, ibuffer);
		}

		private async System.Threading.Tasks.Task<tLMDFUErr> DFUDownloadTransfer(bool checkStatus, IBuffer buffer)
		{
			const byte USBD_DFU_REQUEST_DNLOAD = 0x01;

			if (device == null)
			{
				return tLMDFUErr.DFU_ERR_DISCONNECTED;
			}
			// Wait for the data transfer to complete
			tLMDFUErr eRetCode = await DFUDeviceControlOut(USBD_DFU_REQUEST_DNLOAD, state.usBlockNum++, state.usInterface, buffer);

			if (eRetCode != tLMDFUErr.DFU_OK)
			{
				return eRetCode;
			}

			// With checkStatus, GETSTATUS is polled until the device leaves the dnload-sync and
			// dnbusy states.
			if (checkStatus)
			{
				tDFUGetStatusResponse sStatus;
				bool bContinue = true;
				while (bContinue)
				{
					eRetCode = DFUDeviceStatusGet(out sStatus);
					if (eRetCode != tLMDFUErr.DFU_OK)
					{
						return eRetCode;
					}

					if ((sStatus.bState == (byte)tDFUState.STATE_DNBUSY) || (sStatus.bState == (byte)tDFUState.STATE_DNLOAD_SYNC))
					{
						// bwPollTimeout is a 24-bit little-endian millisecond count, e.g. bytes F4
						// 01 00 give 0x0001F4 = 500 ms; the thread blocks for that long before
						// polling again.
						System.Threading.Thread.Sleep(sStatus.bwPollTimeout[0] + (sStatus.bwPollTimeout[1] << 8) + (sStatus.bwPollTimeout[2] << 16));
					}
					else
					{
						// A non-OK status or the error state ends the wait as DFU_ERR_DNLOAD_FAIL;
						// any other state, such as dnload-idle, ends it as success.
						if ((sStatus.bStatus != (byte)tDFUStatus.STATUS_OK) || (sStatus.bState == (byte)tDFUState.STATE_ERROR))
						{
							return tLMDFUErr.DFU_ERR_DNLOAD_FAIL;
						}
						bContinue = false;
					}
				}
			}

			return tLMDFUErr.DFU_OK;
		}

		/// <summary>
		/// Splits the image into chunks of at most usTransferSize bytes, each confirmed by status
		/// polling, then sends a zero-length DNLOAD that marks the end of the image. E.g. 2500
		/// bytes with a 1024-byte transfer size go out as 1024, 1024 and 452 bytes plus the empty
		/// packet, using four block numbers.
		/// </summary>
		private async System.Threading.Tasks.Task<tLMDFUErr> DFUDownloadBlock(byte[] pcData, int ulImageLen)
        {
            tLMDFUErr eRetcode = tLMDFUErr.DFU_OK;
            int ulCount = ulImageLen;
            int pcSending = 0;  //offset
            int ulTransfers = 0;
            while (ulCount > 0)
            {
                int ulToSend = ulCount > state.usTransferSize ? state.usTransferSize : ulCount;
                byte[] buffer = new byte[ulToSend];
                System.Buffer.BlockCopy(pcData, pcSending, buffer, 0, ulToSend);

                eRetcode = await DFUDownloadTransfer(true, buffer, ulToSend);

                // The first failed chunk stops the loop and skips the terminating packet, and its
                // error code becomes the result.
                if (eRetcode != tLMDFUErr.DFU_OK)
                    break;

                pcSending += ulToSend;
                ulCount -= ulToSend;
                ulTransfers++;
            }

            // Send a zero length packet to finish
            if (eRetcode == tLMDFUErr.DFU_OK)
            {
                eRetcode = await DFUDownloadTransfer(true, null, 0);  //USBD_DFU_REQUEST_DNLOAD
				ulTransfers++;
            }

            return eRetcode;
        }

        /// <summary>
        /// Reads one UPLOAD data stage sized by the buffer's capacity, using and advancing the same
        /// block counter as downloads.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUUploadTransfer(IBuffer buffer)
        {
			tLMDFUErr eRetCode;
			try
			{
				eRetCode = await DFUDeviceControlIn(USBD_DFU_REQUEST_UPLOAD, (uint)state.usBlockNum++, (uint)state.usInterface, buffer);
			}
			catch
			{
				return tLMDFUErr.DFU_ERR_UNKNOWN;
			}

			return eRetCode;
        }

        /// <summary>
        /// Fills pcData from offset 0 with iLength bytes, reading chunks of at most usTransferSize;
        /// a failed chunk stops the loop, and the chunks already copied remain in pcData.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUUploadBlock(byte[] pcData, int iLength, bool bVerifying)
        {
            tLMDFUErr eRetcode = tLMDFUErr.DFU_OK;

            int ulCount = iLength;
            int pcReading = 0;
            uint ulTransfers = 0;

            while (ulCount > 0)
            {
                int ulToRead = ulCount > state.usTransferSize ? state.usTransferSize : ulCount;

                IBuffer doubleBuffer = new Windows.Storage.Streams.Buffer((uint)ulToRead);

                eRetcode = await DFUUploadTransfer(doubleBuffer);

                if (eRetcode != tLMDFUErr.DFU_OK)
                    break;

				doubleBuffer.CopyTo(0, pcData, pcReading, ulToRead);

				pcReading += ulToRead;
                ulCount -= ulToRead;
                ulTransfers++;
            }
            return eRetcode;
        }

        /// <summary>
        /// Uploads iLength bytes and compares them byte by byte with pcData, returning
        /// DFU_ERR_VERIFY_FAIL at the first difference; the READ command that selects the range
        /// must already have been sent.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUVerifyBlock(byte[] pcData, int iLength)
        {
            byte[] pcBuffer = new byte[iLength];
            if (pcBuffer == null)
            {
                return tLMDFUErr.DFU_ERR_MEMORY;
            }

            tLMDFUErr eRetcode = await DFUUploadBlock(pcBuffer, iLength, true);

            if (eRetcode == tLMDFUErr.DFU_OK)
            {
                for (int i = 0; i < iLength; i++)
                {
                    // Test vector against firmware data
                    if (pcBuffer[i] != pcData[i])
                    {
                        eRetcode = tLMDFUErr.DFU_ERR_VERIFY_FAIL;
                        break;
                    }
                }
            }
            return eRetcode;
        }

        /// <summary>
        /// Issues GETSTATUS (wValue 0) and decodes the 6-byte reply into pStatus; it waits
        /// synchronously on the async transfer and so blocks the calling thread. On failure it
        /// returns DFU_ERR_UNKNOWN and pStatus stays zeroed with an allocated timeout array.
        /// </summary>
        private tLMDFUErr DFUDeviceStatusGet(out tDFUGetStatusResponse pStatus)
        {
            const byte USBD_DFU_REQUEST_GETSTATUS = 0x03;

            // Initialize pStatus
            pStatus = new tDFUGetStatusResponse(3);

            try
            {
                byte[] buffer = new byte[Marshal.SizeOf(pStatus)];

                // request data
				if (DFUDeviceControlIn(USBD_DFU_REQUEST_GETSTATUS, 0, state.usInterface, buffer, buffer.Length).Result != tLMDFUErr.DFU_OK)
				{
					return tLMDFUErr.DFU_ERR_UNKNOWN;
				}

				//copy retrieved data into obj (the pStatus)
				pStatus = buffer.DeserializeMsg<tDFUGetStatusResponse>();

            }
            catch
            {
                return tLMDFUErr.DFU_ERR_UNKNOWN ;
            }

            return tLMDFUErr.DFU_OK;
        }

        private async System.Threading.Tasks.Task<tLMDFUErr> DFUDeviceControlIn(byte request, uint value, uint index, byte[] buffer, int count)
        {
            // Only the first count bytes of the array are exposed, and they set the length of the
            // data stage.
            IBuffer ibuffer = buffer.AsBuffer(0, count);
            return await DFUDeviceControlIn(request, value, index, ibuffer);
        }

        /// <summary>
        /// Builds a class-type IN setup packet addressed to the interface; wLength is the buffer's
        /// capacity, or zero when there is no buffer. Exceptions, including those from a null
        /// device, are logged and reported as DFU_ERR_UNKNOWN.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUDeviceControlIn(byte request, uint value, uint index, IBuffer buffer)
        {
            try
            {
                UsbControlRequestType requestType = new UsbControlRequestType();
                requestType.Direction = UsbTransferDirection.In;
                requestType.Recipient = UsbControlRecipient.SpecifiedInterface;
                requestType.ControlTransferType = UsbControlTransferType.Class;

                UsbSetupPacket setupPacket = new UsbSetupPacket();
                setupPacket.RequestType = requestType;
                setupPacket.Index = index;
                setupPacket.Value = value;
                setupPacket.Request = request;
                // zero-length (ack) packet
                setupPacket.Length = buffer == null ? 0 : buffer.Capacity;
                
                if (buffer == null)
                {
                    await device.Device.SendControlInTransferAsync(setupPacket);
                }
                else
                {
                    await device.Device.SendControlInTransferAsync(setupPacket, buffer);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error<Exception>(ex);
                return tLMDFUErr.DFU_ERR_UNKNOWN;
            }

            return tLMDFUErr.DFU_OK;
        }

        /// <summary>
        /// OUT counterpart: wLength is the buffer's current Length rather than its capacity, and
        /// exceptions become DFU_ERR_UNKNOWN without logging.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUDeviceControlOut(byte request, uint value, uint index, IBuffer buffer = null)
        {
            try
            {
                UsbControlRequestType requestType = new UsbControlRequestType();
                requestType.Direction = UsbTransferDirection.Out;
                requestType.Recipient = UsbControlRecipient.SpecifiedInterface;
                requestType.ControlTransferType = UsbControlTransferType.Class;

                UsbSetupPacket setupPacket = new UsbSetupPacket();
                setupPacket.RequestType = requestType;
                setupPacket.Index = index;
                setupPacket.Value = value;
                setupPacket.Request = request;
                setupPacket.Length = buffer == null ? 0 : buffer.Length;

                if (buffer == null)
                {
                    await device.Device.SendControlOutTransferAsync(setupPacket);
                }
                else
                {
                    await device.Device.SendControlOutTransferAsync(setupPacket, buffer);
                }
            }
            catch
            {
                return tLMDFUErr.DFU_ERR_UNKNOWN;
            }

            return tLMDFUErr.DFU_OK;
        }
        
        
        /// <summary>
        /// ABORT moves the device from download, upload or manifestation states back to idle.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUDeviceAbort()
        {
            const byte USBD_DFU_REQUEST_ABORT = 0x06;

            return await DFUDeviceControlOut(USBD_DFU_REQUEST_ABORT, 0, state.usInterface);
        }

        /// <summary>
        /// CLRSTATUS moves the device out of the error state.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUDeviceStatusClear()
        {
            const byte USBD_DFU_REQUEST_CLRSTATUS = 0x04;

            return await DFUDeviceControlOut(USBD_DFU_REQUEST_CLRSTATUS, 0, state.usInterface);
        }

        /// <summary>
        /// Reads the state once and steers the device toward idle before a command. The error state
        /// is cleared, and application, wait-reset and non-tolerant manifestation states are
        /// refused as DFU_ERR_UNSUPPORTED. Download, upload and manifestation states are aborted,
        /// after waiting out the poll timeout for busy or manifest states. An idle device gets no
        /// further request.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUMakeDeviceIdle()
        {
            tDFUGetStatusResponse sStatus = new tDFUGetStatusResponse();

            tLMDFUErr eRetcode = DFUDeviceStatusGet(out sStatus);

            if (eRetcode == tLMDFUErr.DFU_OK)
            {
                switch ((tDFUState)sStatus.bState)
                {
                    case tDFUState.STATE_ERROR:
                        eRetcode = await DFUDeviceStatusClear();
                        break;

                    case tDFUState.STATE_APP_DETACH:
                    case tDFUState.STATE_APP_IDLE:
                        return tLMDFUErr.DFU_ERR_UNSUPPORTED;

                    case tDFUState.STATE_MANIFEST_SYNC:
                    case tDFUState.STATE_MANIFEST:
                        // Manifestation states are accepted only when bmAttributes has the
                        // manifestation-tolerant bit (0x04).
                        if ((state.ucDFUAttributes & DFU_ATTR_MANIFEST_TOLERANT) == 0)
                        {
                            // The device is not manifestation tolerant
                            return tLMDFUErr.DFU_ERR_UNSUPPORTED;
                        }
                        break;

                    case tDFUState.STATE_MANIFEST_WAIT_RESET:
                        return tLMDFUErr.DFU_ERR_UNSUPPORTED;
                }

                if ((sStatus.bState == (byte)tDFUState.STATE_DNBUSY) ||
                     (sStatus.bState == (byte)tDFUState.STATE_MANIFEST_SYNC) ||
                     (sStatus.bState == (byte)tDFUState.STATE_MANIFEST))
                {
                    System.Threading.Thread.Sleep(sStatus.bwPollTimeout[0] + (sStatus.bwPollTimeout[1] << 8) + (sStatus.bwPollTimeout[2] << 8));
                }

                if ((sStatus.bState == (byte)tDFUState.STATE_DNLOAD_SYNC) ||
                    (sStatus.bState == (byte)tDFUState.STATE_DNBUSY) ||
                    (sStatus.bState == (byte)tDFUState.STATE_DNLOAD_IDLE) ||
                    (sStatus.bState == (byte)tDFUState.STATE_MANIFEST_SYNC) ||
                    (sStatus.bState == (byte)tDFUState.STATE_MANIFEST) ||
                    (sStatus.bState == (byte)tDFUState.STATE_UPLOAD_IDLE))
                {
                    eRetcode = await DFUDeviceAbort();
                }
            }
            return eRetcode;
        }

        /// <summary>
        /// Requires the vendor protocol; after forcing idle it sends the RESET command without
        /// polling status afterwards.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUDeviceReset()
        {
            if (!state.bSupportsLMProtocol)
            {
                return tLMDFUErr.DFU_ERR_UNSUPPORTED;
            }
            // Make sure device is idle before doing anything
            tLMDFUErr eRetcode = await DFUMakeDeviceIdle();

            if (eRetcode != tLMDFUErr.DFU_OK)
            {
                return eRetcode;
            }

            CmdBuffer buf = new CmdBuffer(CmdBuffer.eStellarisCmd.Reset);

            eRetcode = await DFUDownloadTransfer(false, buf.cmdBuf, buf.cmdBuf.Length);

            return eRetcode;
        }

        /// <summary>
        /// Sends INFO, then uploads a 20-byte tDFUDeviceInfo; only a reply that fills the whole
        /// buffer is stored, otherwise DFUDeviceInfo keeps its earlier value and DFU_OK is still
        /// returned.
        /// </summary>
        private async System.Threading.Tasks.Task<tLMDFUErr> DFUDeviceInfoGet()
        {
            tLMDFUErr eRetcode;
            CmdBuffer buf = new CmdBuffer(CmdBuffer.eStellarisCmd.Info);

            eRetcode = await DFUDownloadTransfer(true, buf.cmdBuf, buf.cmdBuf.Length);

            if (eRetcode == tLMDFUErr.DFU_OK)
            {
				IBuffer tempBuffer = new Windows.Storage.Streams.Buffer((uint)Marshal.SizeOf( typeof(tDFUDeviceInfo)));

				eRetcode = await DFUUploadTransfer(tempBuffer);
                if ( (eRetcode == tLMDFUErr.DFU_OK) && (tempBuffer.Length == tempBuffer.Capacity))
                {
					DFUDeviceInfo = tempBuffer.ToArray().DeserializeMsg<tDFUDeviceInfo>();
				}
			}

            return eRetcode;
        }

        /// <summary>
        /// Packed 20-byte INFO reply: flash block size and count, part and class info, flash top
        /// address and application start address.
        /// </summary>
        [StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
        protected struct tDFUDeviceInfo
        {
            internal UInt16 usFlashBlockSize;
            internal UInt16 usNumFlashBlocks;
            internal UInt32 ulPartInfo;
            internal UInt32 ulClassInfo;
            internal UInt32 ulFlashTop;
            internal UInt32 ulAppStartAddr;
        }
        /// <summary>
        /// Last INFO reply; VerifyFirmwareAsync takes the read-back and programming address from
        /// ulAppStartAddr.
        /// </summary>
        private tDFUDeviceInfo DFUDeviceInfo;

		/// <summary>
		/// Clears the protocol flag and flash range, then reads the 4-byte vendor query reply. Only
		/// marker 0x4C4D with version 1 sets the flag and loads the flash range from INFO. Any
		/// other reply leaves the flag false, and the method still returns DFU_OK unless decoding
		/// throws.
		/// </summary>
		private async System.Threading.Tasks.Task<tLMDFUErr> CheckForStellarisProtocol()
        {
            state.bSupportsLMProtocol = false;
            state.ulClassInfo = 0;
            state.ulPartInfo = 0;
            state.usFirstFlashBlock = 0;
            state.usLastFlashBlock = 0;

            tDFUQueryStellarisProtocol sStellarisInfo;
            try 
            {
               byte[] buffer = new byte[Marshal.SizeOf(typeof(tDFUQueryStellarisProtocol))];

                await DFUDeviceControlIn(USBD_DFU_REQUEST_STELLARIS, REQUEST_STELLARIS_VALUE, state.usInterface, buffer, buffer.Length);
                sStellarisInfo = buffer.DeserializeMsg<tDFUQueryStellarisProtocol>(); 
            }
            catch 
            {
                return tLMDFUErr.DFU_ERR_UNKNOWN;
            }

            if ((sStellarisInfo.usMarker == LM_DFU_PROTOCOL_MARKER) && (sStellarisInfo.usVersion == LM_DFU_PROTOCOL_VERSION_1))
            {
                // Looks like this is one of our devices!  Check to see if it really is.
                state.bSupportsLMProtocol = true;
                tLMDFUErr eRetcode = await DFUDeviceInfoGet();

                if (eRetcode == tLMDFUErr.DFU_OK)
                {
					UInt16 flashBlkSize = DFUDeviceInfo.usFlashBlockSize;

					// A zero block size falls back to 1 KB, e.g. ulAppStartAddr 0x2800 then gives
					// first block 10 and ulFlashTop 0x40000 gives last block 256.
					if (flashBlkSize <= 0)
                    {
                        flashBlkSize = 0x400;
                    } //1K

					state.usFirstFlashBlock = (ushort)(DFUDeviceInfo.ulAppStartAddr / flashBlkSize);
                    state.usLastFlashBlock = (ushort)(DFUDeviceInfo.ulFlashTop / flashBlkSize);
                    state.ulClassInfo = DFUDeviceInfo.ulClassInfo;
                    state.ulPartInfo = DFUDeviceInfo.ulPartInfo;
                }

            }
            return tLMDFUErr.DFU_OK;

        }

        private uint MapPartInfo(uint ulPartInfo, string strPart)
        {
            return 0;
        }

        /// <summary>
        /// Copies the protocol flag into sDevInfo and zeroes the part number and revision fields.
        /// </summary>
        private void GetPartNumberAndRev()
        {
            sDevInfo.bSupportsStellarisExtensions = state.bSupportsLMProtocol;
            sDevInfo.ulPartNumber = 0;
            sDevInfo.cRevisionMajor = 0;
            sDevInfo.cRevisionMinor = 0;
		}

		/// <summary>
		/// Packed 8-byte BIN command header; bBinary 1 sets the device's binary flag before a READ
		/// and 0 clears it afterwards.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		protected struct tDFUDownloadBinHeader
		{
			internal byte ucCommand;
			internal byte bBinary;
			internal UInt16 usReserved;
			internal uint ulReserved;
		}

		/// <summary>
		/// Programs an image at ulStartAddr. It checks protocol support and the flash limit, forces
		/// idle, sends the PROG header and then the data through DFUDownloadBlock. With bVerify,
		/// the device must be idle again; it then sets binary mode, sends READ for the same range,
		/// compares the upload with the image and clears binary mode, ignoring that last result.
		/// </summary>
		private async System.Threading.Tasks.Task<tLMDFUErr> LMDFUDownloadBin(byte[] pcBinaryImage, int ulImageLen, uint ulStartAddr, bool bVerify)
        {
            tDFUDownloadProgHeader sHeader;
			sHeader = new tDFUDownloadProgHeader();

            // A null image is reported as DFU_ERR_INVALID_ADDR.
            if (pcBinaryImage == null)
            {
                return tLMDFUErr.DFU_ERR_INVALID_ADDR;
            }
            if (!state.bSupportsLMProtocol)
            {
                return tLMDFUErr.DFU_ERR_UNSUPPORTED;
            }

			// Make sure this fits into the device
			if ((ulStartAddr + ulImageLen) > (state.usLastFlashBlock * 0x400))
			{
				return tLMDFUErr.DFU_ERR_INVALID_ADDR;
			}

			// Make sure device is idle before doing anything
			tLMDFUErr eRetcode = await DFUMakeDeviceIdle();

            if (eRetcode != tLMDFUErr.DFU_OK)
            {
                return eRetcode;
            }

            sHeader.ucCommand = STELLARIS_CMD_PROG;
            sHeader.ucReserved = 0;
            // The start goes out as a count of 1 KB units, e.g. 0x2800 >> 10 = 10, so the low 10
            // bits are dropped.
            sHeader.usStartAddr = (ushort)(ulStartAddr >> 10);
            sHeader.ulLength = (uint)ulImageLen;
            eRetcode = await DFUDownloadTransfer(true, sHeader.SerializeMessage(), Marshal.SizeOf(sHeader));

            if (eRetcode != tLMDFUErr.DFU_OK)
            {
                return eRetcode;
            }

            // Download block
            eRetcode = await DFUDownloadBlock(pcBinaryImage, ulImageLen);

            if ((eRetcode == tLMDFUErr.DFU_OK) & bVerify)
            {
                tDFUGetStatusResponse sStatus;

                eRetcode = (DFUDeviceStatusGet(out sStatus));

                // Verification needs the device back in idle after the download; any other state
                // returns DFU_ERR_CANT_VERIFY.
                if ((eRetcode == tLMDFUErr.DFU_OK) && (sStatus.bState == (byte)tDFUState.STATE_IDLE))
                {
                    tDFUDownloadBinHeader sBin;
					sBin = new tDFUDownloadBinHeader();

					tDFUDownloadReadCheckHeader sRead;
					sRead = new tDFUDownloadReadCheckHeader();

					// Set Binary mode
					sBin.ucCommand = STELLARIS_CMD_BIN;
					sBin.bBinary = 1;
					eRetcode = await DFUDownloadTransfer(true, sBin.SerializeMessage(), Marshal.SizeOf(sBin));

					if (eRetcode == tLMDFUErr.DFU_OK)
					{
						// use the download structure
                        sRead.ucCommand = STELLARIS_CMD_READ;
                        sRead.usStartAddr = (UInt16)(ulStartAddr >> 10);
                        sRead.ulLength = (uint)ulImageLen;
						eRetcode = await DFUDownloadTransfer(true, sRead.SerializeMessage(), Marshal.SizeOf(sRead));
						if (eRetcode == tLMDFUErr.DFU_OK)
						{
							// Verify
							eRetcode = await DFUVerifyBlock(pcBinaryImage, ulImageLen);
						}

						//Set binary mode off
						sBin.bBinary = 0;
						await DFUDownloadTransfer(true, sBin.SerializeMessage(), Marshal.SizeOf(sBin));
					}
				}
                else
                {
                    return tLMDFUErr.DFU_ERR_CANT_VERIFY;
                }
            }
            return eRetcode;
        }

		/// <summary>
		/// Packed 8-byte PROG header: command, reserved byte, start address in 1 KB units and image
		/// length in bytes.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		protected struct tDFUDownloadProgHeader
        {
            internal byte ucCommand;
            internal byte ucReserved;
            internal ushort usStartAddr;
			internal uint ulLength;
        }

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		protected struct tDFUDownloadInfoHeader
        {
            internal byte ucCommand;
            internal byte ucReserved;
            internal UInt16 usReserved;
            internal UInt32 ulReserved;
        };

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		protected struct tDFUDownloadEraseHeader
		{
			internal byte ucCommand;
			internal byte ucReserved;
			internal UInt16 usStartAddr;
			internal UInt16 usNumBlocks;
			internal UInt16 ucReserved2;
		};

		/// <summary>
		/// Packed 8-byte READ header with the same layout as PROG; it sets the start and length
		/// served by the following UPLOAD transfers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		protected struct tDFUDownloadReadCheckHeader
		{
			internal byte ucCommand;
			internal byte ucReserved;
			internal UInt16 usStartAddr;
			internal uint ulLength;
		}

		/// <summary>
		/// 4-byte reply to the vendor query request, compared with LM_DFU_PROTOCOL_MARKER and
		/// LM_DFU_PROTOCOL_VERSION_1.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		protected struct tDFUQueryStellarisProtocol
		{
			internal UInt16 usMarker;
			internal UInt16 usVersion;
		}

		[StructLayout(LayoutKind.Sequential, CharSet = CharSet.Ansi, Pack = 1)]
		protected struct tLMDFUParams
		{
			internal UInt16 usFlashBlockSize;
			internal UInt16 usNumFlashBlocks;
			internal UInt32 ulFlashTop;
			internal UInt32 ulAppStartAddr;
		}

		/// <summary>
		/// Reads flash from ulStartAddr into pcBuffer. It forces idle, sends READ for the range,
		/// sets the binary flag from bRaw and uploads the data, then attempts to clear the flag
		/// before returning once READ and BIN have succeeded.
		/// </summary>
		private async System.Threading.Tasks.Task<tLMDFUErr> LMDFUUpload(byte[] pcBuffer, uint ulStartAddr, int ulImageLen, bool bRaw)
		{
			const byte STELLARIS_CMD_READ = 0x02;
			const byte STELLARIS_CMD_BIN = 0x06;

			tDFUDownloadReadCheckHeader sDnHeader;
			sDnHeader = new tDFUDownloadReadCheckHeader();

			tDFUDownloadBinHeader sBin;
			sBin = new tDFUDownloadBinHeader();

			// The start must be 1 KB aligned, e.g. 0x2800 passes and 0x2810 returns
			// DFU_ERR_INVALID_ADDR.
			if ((ulStartAddr & 0x3ff) != 0)
			{
				return tLMDFUErr.DFU_ERR_INVALID_ADDR;
			}
			tDFUDownloadProgHeader tDFUDownloadProgHeaderTemp = new tDFUDownloadProgHeader();
			// Without bRaw, ulImageLen must exceed 24 bytes, which is 16 plus the 8-byte PROG
			// header size.
			if (!bRaw && (ulImageLen <= (16 + Marshal.SizeOf(tDFUDownloadProgHeaderTemp))))
			{
				return tLMDFUErr.DFU_ERR_INVALID_SIZE;
			}

			// Make sure device is idle before doing anything
			tLMDFUErr eRetcode = await DFUMakeDeviceIdle();

			if (eRetcode != tLMDFUErr.DFU_OK)
			{
				return eRetcode;
			}

			sDnHeader.ucCommand = STELLARIS_CMD_READ;
			sDnHeader.ucReserved = 0;
			sDnHeader.usStartAddr = (UInt16)(ulStartAddr >> 10);
			// The full length is requested in raw mode; otherwise the request is 24 bytes shorter.
			sDnHeader.ulLength = (uint)(ulImageLen - (bRaw == true ? 0 : 16 + Marshal.SizeOf(tDFUDownloadProgHeaderTemp)));
			eRetcode = await DFUDownloadTransfer(true, sDnHeader.SerializeMessage(), Marshal.SizeOf(sDnHeader));

			if (eRetcode != tLMDFUErr.DFU_OK)
			{
				return eRetcode;
			}

			sBin.ucCommand = STELLARIS_CMD_BIN;
			sBin.bBinary = (byte)(bRaw == true ? 1 : 0);
			eRetcode = await DFUDownloadTransfer(true, sBin.SerializeMessage(), Marshal.SizeOf(sBin));

			if (eRetcode != tLMDFUErr.DFU_OK)
			{
				return eRetcode;
			}

			if (eRetcode == tLMDFUErr.DFU_OK)
			{
				// The upload size is ulImageLen in raw mode and 16 bytes less otherwise, and
				// pcBuffer must hold at least that many bytes.
				eRetcode = await DFUUploadBlock(pcBuffer, ulImageLen - ((bRaw == true) ? 0 : 16), false);
			}

			sBin.bBinary = 0;
			await DFUDownloadTransfer(true, sBin.SerializeMessage(), Marshal.SizeOf(sBin));

			return eRetcode;
		}

        /// <summary>
        /// Returns how far it got: 0 no device found; 1 no vendor protocol; 2 no firmware given,
        /// open error or failed read-back; 3 flash already matches; 4 flash differed and was
        /// reprogrammed and verified; -1 reprogramming failed or an exception occurred.
        /// </summary>
        public async System.Threading.Tasks.Task<int> VerifyFirmwareAsync(uint vid, uint pid, byte[] firmware) 
		{ 
			int Return = 0;
			try
			{
				tLMDFUErr eRetcode = await LMDFUDeviceOpen(vid, pid);
				if (device == null)
					return 0;

				if (state.bSupportsLMProtocol == false)
				{
					// Device does not support Stellaris protocol
					await this.DeviceClose();
					return 1;
				}
				Return = 2;

				if (eRetcode == tLMDFUErr.DFU_OK)
				{
					if ((firmware != null) && (firmware.Length > 0))
					{
						byte[] cFileBuf = new byte[firmware.Length];
						// Reads back exactly firmware.Length bytes in raw mode, starting at the
						// application start address reported by INFO.
						eRetcode = await LMDFUUpload(cFileBuf, DFUDeviceInfo.ulAppStartAddr, firmware.Length, true);

						if (eRetcode == tLMDFUErr.DFU_OK)
						{
							Return = 3;
							// Reprogramming happens only when the read-back differs; identical
							// flash is left untouched.
							if (!cFileBuf.SequenceEqual(firmware))
							{
								Return = 4;

								eRetcode = await LMDFUDownloadBin(firmware, firmware.Length, DFUDeviceInfo.ulAppStartAddr, true);

								if (eRetcode != tLMDFUErr.DFU_OK)
								{
									Return = -1;
								}
							}
						}
					}
				}
			}
			catch (Exception ex)
			{
				CLogger.LogEcho.Error<Exception>(ex);
				Return = -1;
			}

			// Paths that get past the protocol check end here, sending the vendor RESET command
			// before closing; errors from the reset are only logged.
			await this.DeviceClose(true);

			return Return;
		} 
		#endregion

	}
}
