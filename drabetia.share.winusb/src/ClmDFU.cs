using System;
using System.Linq;
using System.Runtime.InteropServices;
using System.Threading;
using drabetia.share.utils;

namespace drabetia.share.winusb {

	using MadWizard.WinUSBNet;
	using MadWizard.WinUSBNet.API;

	/// <summary>
	/// Speaks USB DFU plus a vendor command set to read, program and reset flash on a WinUSB
	/// device.
	/// </summary>
	public class ClmDFU {

		/// <summary>
		/// Standard DFU interface class and subclass values; protocol 2 marks DFU mode and 1
		/// runtime mode.
		/// </summary>
		public static readonly byte USB_CLASS_APP_SPECIFIC = 254;

		public static readonly byte USB_DFU_SUBCLASS = 1;

		public static readonly byte DFU_PROTOCOL = 2;

		public static readonly byte RUNTIME_PROTOCOL = 1;

		public static readonly byte USB_DESC_TYPE_DFU = 33;

		/// <summary>
		/// With the class and interface bits these combine to 128 | 32 | 1 = 161 for device-to-host
		/// requests and 0 | 32 | 1 = 33 for host-to-device.
		/// </summary>
		internal static byte requestTypeIn = 128; //:VENDOR_REQUEST_IN
		internal static byte requestTypeOut = 0; //:VENDOR_REQUEST_OUT
		internal static byte REQUEST_TRANSFER_OUT = requestTypeOut;

		internal static byte REQUEST_TRANSFER_In = requestTypeIn;

		internal static byte REQUEST_TYPE_CLASS = 32;

		internal static byte REQUEST_RECIPIENT_INTERFACE = 1;

		/// <summary>
		/// Bits of bmAttributes in the DFU functional descriptor.
		/// </summary>
		internal const byte DFU_ATTR_WILL_DETACH       = 8;
		internal const byte DFU_ATTR_MANIFEST_TOLERANT = 4;
		internal const byte DFU_ATTR_CAN_UPLOAD        = 2;
		internal const byte DFU_ATTR_CAN_DOWNLOAD      = 1;

		private const int CONTROL_TIMEOUT = 8000;
		internal const byte USBD_DFU_REQUEST_DETACH    = 0;
		internal const byte USBD_DFU_REQUEST_DNLOAD    = 1;
		internal const byte USBD_DFU_REQUEST_UPLOAD    = 2;
		internal const byte USBD_DFU_REQUEST_GETSTATUS = 3;
		internal const byte USBD_DFU_REQUEST_CLRSTATUS = 4;
		internal const byte USBD_DFU_REQUEST_GETSTATE  = 5;
		internal const byte USBD_DFU_REQUEST_ABORT     = 6;
		private const byte USBD_DFU_REQUEST_STELLARIS = 66;
		private const byte REQUEST_STELLARIS_VALUE = 35;
		public static string defaultGuidStr_VL4000 = "{6E45736A-2B1B-4078-B772-B3AF2B6FDE1C}";
		public static int defaultVid_TI = 7358;
		public static int defaultPid_TI = 328;
		public static int defaultClass_TI = (int)ClmDFU.USB_CLASS_APP_SPECIFIC;
		public static int defaultSubClass_TI = (int)ClmDFU.USB_DFU_SUBCLASS;
		public static int defaultProtocol_TI = (int)ClmDFU.DFU_PROTOCOL;

		/// <summary>
		/// Failures are negative and success is 0.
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

		private class CmdBuffer
		{
			/// <summary>
			/// Values match the STELLARIS_CMD_* constants, from Prog = 1 to Reset = 7.
			/// </summary>
			internal enum eStellarisCmd
			{
				Prog = 1,
				Read,
				Check,
				Erase,
				Info,
				Bin,
				Reset
			}

			internal byte[] cmdBuf;

			/// <summary>
			/// Commands are 8 bytes, with the command in byte 0 and the rest zero.
			/// </summary>
			internal CmdBuffer()
			{
				this.cmdBuf = new byte[8];
			}

			internal CmdBuffer(ClmDFU.CmdBuffer.eStellarisCmd cmd)
			{
				this.cmdBuf = new byte[8];
				this.CreateCommandBuf(cmd);
			}

			internal void CreateCommandBuf(ClmDFU.CmdBuffer.eStellarisCmd cmd)
			{
				this.cmdBuf[0] = (byte)cmd;
			}
		}

		protected enum tDFUState : byte
		{
			STATE_APP_IDLE,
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

		protected enum tDFUStatus
		{
			STATUS_OK,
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
		/// Pack = 1 keeps the marshaled layout equal to the bytes on the wire, with no padding.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		private struct tDFUGetStatusResponse
		{
			internal byte bStatus;

			[MarshalAs(UnmanagedType.ByValArray, SizeConst = 3)]
			internal byte[] bwPollTimeout;

			internal byte bState;
			internal byte iString;

			internal tDFUGetStatusResponse(int junk = 3)
			{
				this.bStatus = 0;
				this.bwPollTimeout = new byte[3];
				this.bState = 0;
				this.iString = 0;
			}
		}

		/// <summary>
		/// Packed to 20 bytes, the size requested by DFUDeviceInfoGet.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tDFUDeviceInfo
		{
			internal ushort usFlashBlockSize;
			internal ushort usNumFlashBlocks;
			internal uint ulPartInfo;
			internal uint ulClassInfo;
			internal uint ulFlashTop;
			internal uint ulAppStartAddr;
		}

		/// <summary>
		/// Packed to 8 bytes, like the other download headers.
		/// </summary>
		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tDFUDownloadBinHeader
		{
			internal byte ucCommand;
			internal byte bBinary;
			internal ushort usReserved;
			internal uint ulReserved;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tDFUDownloadEraseHeader
		{
			internal byte ucCommand;
			internal byte ucReserved;
			internal ushort usStartAddr;
			internal ushort usNumBlocks;
			internal ushort ucReserved2;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tDFUDownloadInfoHeader
		{
			internal byte ucCommand;
			internal byte ucReserved;
			internal ushort usReserved;
			internal uint ulReserved;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tDFUDownloadProgHeader
		{
			internal byte ucCommand;
			internal byte ucReserved;
			internal ushort usStartAddr;
			internal uint ulLength;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tDFUDownloadReadCheckHeader
		{
			internal byte ucCommand;
			internal byte ucReserved;
			internal ushort usStartAddr;
			internal uint ulLength;
		}

		/// <summary>
		/// This holds what was read from the descriptors. The state field keeps the working copy
		/// used by the transfers.
		/// </summary>
		protected class tLMDFUDeviceInfo
		{
			internal int usVID;
			internal int usPID;
			internal ushort usDevice;
			internal ushort usDetachTimeOut;
			internal ushort usTransferSize;
			internal byte ucDFUAttributes;

			internal string ucManufacturerString;
			internal string ucProductString;
			internal string ucSerialString;

			internal byte ucDFUInterfaceString;
			internal bool bSupportsStellarisExtensions;
			internal bool bDFUMode;
			internal uint ulPartNumber;
			internal byte cRevisionMajor;
			internal byte cRevisionMinor;
			internal string pcPartNumber;
		}

		private struct tLMDFUDeviceState
		{
			internal bool bSupportsLMProtocol;
			internal bool bRuntimeMode;
			internal int usVID;
			internal int usPID;
			internal ushort usDevice;
			internal ushort usTransferSize;
			internal byte ucDFUAttributes;
			internal ushort usInterface;
			internal ushort usLastFlashBlock;
			internal ushort usFirstFlashBlock;
			internal ushort usBlockNum;
			internal uint ulClassInfo;
			internal uint ulPartInfo;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tLMDFUParams
		{
			internal ushort usFlashBlockSize;
			internal ushort usNumFlashBlocks;
			internal uint ulFlashTop;
			internal uint ulAppStartAddr;
		}

		[StructLayout(LayoutKind.Sequential, Pack = 1)]
		protected struct tDFUQueryStellarisProtocol
		{
			internal ushort usMarker;
			internal ushort usVersion;
		}

		private const int LM_DFU_PROTOCOL_MARKER = 19533;
		private const int LM_DFU_PROTOCOL_VERSION_1 = 1;
		private const byte STELLARIS_CMD_PROG = 1;
		private const byte STELLARIS_CMD_READ = 2;
		private const byte STELLARIS_CMD_CHECK = 3;
		private const byte STELLARIS_CMD_ERASE = 4;
		private const byte STELLARIS_CMD_INFO = 5;
		private const byte STELLARIS_CMD_BIN = 6;
		private const byte STELLARIS_CMD_RESET = 7;
		internal static byte NUM_PART_STRING_CHARS = 10;
		private USBDevice device;
		private ClmDFU.tLMDFUDeviceInfo sDevInfo;
		private ClmDFU.tLMDFUDeviceState state;
		private ClmDFU.tDFUDeviceInfo DFUDeviceInfo;

		private ClmDFU.tLMDFUErr LMDFUDeviceOpen(ushort vid, ushort pid)
		{
			// Any previously opened device is released first, so only one handle is held.
			this.DeviceClose(false);
			string text;

			text = CWinUsb.EnumFirstDevice(vid, pid);
			if (string.IsNullOrWhiteSpace(text)) {
				return ClmDFU.tLMDFUErr.DFU_ERR_NOT_FOUND;
			}
			this.device = new USBDevice(text);
			if (this.device == null) {
				return ClmDFU.tLMDFUErr.DFU_ERR_NOT_FOUND;
			}

			this.sDevInfo = new ClmDFU.tLMDFUDeviceInfo();
			CMandatoryDescriptors mandatoryDescriptors = this.device.MandatoryDescriptors;
			// A zero vid or pid acts as a wildcard and skips that check.
			if (mandatoryDescriptors == null ||
				(vid != 0 && (int)mandatoryDescriptors.deviceDescriptor.idVendor != (int)vid) ||
				(pid != 0 && (int)mandatoryDescriptors.deviceDescriptor.idProduct != (int)pid))
			{
				this.DeviceClose(false);
				return ClmDFU.tLMDFUErr.DFU_ERR_NOT_FOUND;
			}
			return this.LMDFUDeviceOpen();
		}

		private ClmDFU.tLMDFUErr LMDFUDeviceOpen(System.Guid guid, ushort vid, ushort pid)
		{
			this.DeviceClose(false);
			this.device = USBDevice.GetSingleDevice(guid);
			if (this.device == null) {
				return ClmDFU.tLMDFUErr.DFU_ERR_NOT_FOUND;
			}
			this.sDevInfo = new ClmDFU.tLMDFUDeviceInfo();
			CMandatoryDescriptors mandatoryDescriptors = this.device.MandatoryDescriptors;
			if (mandatoryDescriptors == null ||
				(vid != 0 && (int)mandatoryDescriptors.deviceDescriptor.idVendor != (int)vid) ||
				(pid != 0 && (int)mandatoryDescriptors.deviceDescriptor.idProduct != (int)pid))
			{
				this.DeviceClose(false); return ClmDFU.tLMDFUErr.DFU_ERR_NOT_FOUND;
			}
			return this.LMDFUDeviceOpen();
		}

		private ClmDFU.tLMDFUErr LMDFUDeviceOpen()
		{
			ClmDFU.tLMDFUErr result = ClmDFU.tLMDFUErr.DFU_OK;
			CMandatoryDescriptors mandatoryDescriptors;

			if (this.device == null) {
				return ClmDFU.tLMDFUErr.DFU_ERR_NOT_FOUND;
			}
			mandatoryDescriptors = this.device.MandatoryDescriptors;
			if (mandatoryDescriptors == null) {
				this.DeviceClose(false); return ClmDFU.tLMDFUErr.DFU_ERR_NOT_FOUND;
			}

			//:Find the DFU interface. Make sure it's the first interface (most of the time, it will be)
			int index = 0;
			int bNumInterfaces = (int)mandatoryDescriptors.configurationDescriptor.bNumInterfaces;
			bool bFilterReceived = false;
			// At most bNumInterfaces interface descriptors (type 4) are scanned for class 254 with
			// subclass 1.
			while (bNumInterfaces-- > 0) {
				index = mandatoryDescriptors.FindDescriptor(index, 4); //: // descriptor type interface
				if (index >= 0)	{
					// The size check guarantees the bytes at offsets 5 to 8 exist. These are
					// bInterfaceClass, bInterfaceSubClass, bInterfaceProtocol and iInterface of a
					// standard interface descriptor.
					if (mandatoryDescriptors.SizeOfDescriptor(index) > 8 &&
						(int)mandatoryDescriptors.configDescExtended[index + 5] == (int)ClmDFU.USB_CLASS_APP_SPECIFIC &&
						(int)mandatoryDescriptors.configDescExtended[index + 6] == (int)ClmDFU.USB_DFU_SUBCLASS)
					{
						bFilterReceived = true;
						break;
					}
					index = mandatoryDescriptors.NextDescriptor(index);
				}
			}

			if (bFilterReceived) {
				this.sDevInfo.ucDFUInterfaceString = mandatoryDescriptors.configDescExtended[index + 8];
				// Protocol 2 means the device is in DFU mode; 1 means runtime mode.
				this.sDevInfo.bDFUMode = ((int)mandatoryDescriptors.configDescExtended[index + 7] == (int)ClmDFU.DFU_PROTOCOL);
			} else {
				return ClmDFU.tLMDFUErr.DFU_ERR_UNSUPPORTED;
			}

			//:Starting at the interface, find the DFU attributes
			int index2 = mandatoryDescriptors.FindDescriptor(index, ClmDFU.USB_DESC_TYPE_DFU);
			this.sDevInfo.usDetachTimeOut = mandatoryDescriptors.ReadUInt16(index2, 2+1); //3
			this.sDevInfo.usTransferSize = mandatoryDescriptors.ReadUInt16(index2, 4+1);  //5
			this.sDevInfo.ucDFUAttributes = mandatoryDescriptors.ReadUInt8(index2, 2);//2

			this.sDevInfo.usVID = (int)mandatoryDescriptors.deviceDescriptor.idVendor;
			this.sDevInfo.usPID = (int)mandatoryDescriptors.deviceDescriptor.idProduct;
			this.sDevInfo.usDevice = mandatoryDescriptors.deviceDescriptor.bcdDevice;
			this.sDevInfo.ucManufacturerString = mandatoryDescriptors.Manufacturer;
			this.sDevInfo.ucProductString = mandatoryDescriptors.Product;
			this.sDevInfo.ucSerialString = mandatoryDescriptors.SerialNumber;

			this.state.usVID = this.sDevInfo.usVID;
			this.state.usPID = this.sDevInfo.usPID;
			this.state.usTransferSize = this.sDevInfo.usTransferSize;
			this.state.ucDFUAttributes = this.sDevInfo.ucDFUAttributes;
			this.state.usInterface = mandatoryDescriptors.ReadUInt16(index, 2);
			this.state.usBlockNum = 0;
			// Only a device in DFU mode is brought to idle, queried for the vendor protocol and
			// given part details.
			if (this.sDevInfo.bDFUMode) {
				this.DFUMakeDeviceIdle();
				this.CheckForStellarisProtocol();
				this.GetPartNumberAndRev();
			}
			return result;
		}

		private void DeviceClose(bool reset = false)
		{
			if (this.device != null) {
				// Reset failures are logged rather than thrown, so the handle is always disposed
				// and cleared.
				try {
					if (reset)
					{
						this.DFUDeviceReset();
					}
				} catch (System.Exception ex) {
					CLogger.LogEcho.Error(ex);
				}
				this.device.Dispose();
				this.device = null;
			}
		}

		private ClmDFU.tLMDFUErr DFUDownloadTransfer(bool checkStatus, byte[] buffer, int count)
		{
			if (this.device == null) {
				return ClmDFU.tLMDFUErr.DFU_ERR_DISCONNECTED;
			}
			if (buffer == null) {
				buffer = new byte[0];
			}

			// wValue is the post-incremented usBlockNum, so every DNLOAD and UPLOAD advances one
			// counter shared by both directions. It is set back to 0 only when a device is opened.
			this.device.ControlOut(
				(byte)(ClmDFU.REQUEST_TRANSFER_OUT | ClmDFU.REQUEST_TYPE_CLASS | ClmDFU.REQUEST_RECIPIENT_INTERFACE),
				ClmDFU.USBD_DFU_REQUEST_DNLOAD,
				this.state.usBlockNum++,
				this.state.usInterface,
				buffer, count);

			if (checkStatus) {
				bool flag = true;
				while (flag) {
					var result = this.DFUDeviceStatusGet(out var status);
					if (result != ClmDFU.tLMDFUErr.DFU_OK) {
						return result;
					}
					if (status.bState == (byte)ClmDFU.tDFUState.STATE_DNLOAD_SYNC || status.bState == (byte)ClmDFU.tDFUState.STATE_DNBUSY) {
						// The poll timeout is a 24-bit little-endian count of milliseconds; bytes
						// {0x10, 0x27, 0x00} give 16 + (0x27 << 8) = 10000 ms. The loop repeats
						// until the state leaves DNLOAD_SYNC and DNBUSY or GETSTATUS fails.
						System.Threading.Thread.Sleep((int)status.bwPollTimeout[0] + ((int)status.bwPollTimeout[1] << 8) + ((int)status.bwPollTimeout[2] << 16));
					}
					else {
						if (status.bStatus != (byte)ClmDFU.tDFUStatus.STATUS_OK || status.bState == (byte)ClmDFU.tDFUState.STATE_ERROR) {
							return ClmDFU.tLMDFUErr.DFU_ERR_DNLOAD_FAIL;
						}
						flag = false;
					}
				}
			}
			return ClmDFU.tLMDFUErr.DFU_OK;
		}

		private tLMDFUErr DFUDownloadBlock(byte[] pcData, int ulImageLen) {
			int num = ulImageLen;
			int offset = 0;
			uint usBlockNum = 0u;
			ClmDFU.tLMDFUErr dFUErr = ClmDFU.tLMDFUErr.DFU_OK;
			while (num > 0) {
				// Each chunk is at most usTransferSize bytes, so 2500 bytes with a transfer size
				// of 1024 go out as 1024, 1024 and 452. A transfer size of 0 would make no
				// progress.
				int num2 = (num > (int)this.state.usTransferSize) ? (int)this.state.usTransferSize : num;
				byte[] buffer = new byte[num2];
				Buffer.BlockCopy(pcData, offset, buffer, 0, num2);
				dFUErr = this.DFUDownloadTransfer(true, buffer, num2);
				if (dFUErr != ClmDFU.tLMDFUErr.DFU_OK) {
					break;
				}
				offset += num2;
				num -= num2;
				usBlockNum += 1u;
			}
			if (dFUErr == ClmDFU.tLMDFUErr.DFU_OK) {
				// A zero-length DNLOAD marks the end of the download, as the USB DFU standard
				// defines. It is sent only after every chunk succeeded.
				dFUErr = this.DFUDownloadTransfer(true, null, 0);
				usBlockNum += 1u;
			}
			return dFUErr;
		}

		private ClmDFU.tLMDFUErr DFUUploadTransfer(byte[] buffer, int iLength)
		{
			try {
				this.device.ControlIn(
					(byte)(ClmDFU.REQUEST_TRANSFER_In | ClmDFU.REQUEST_TYPE_CLASS | ClmDFU.REQUEST_RECIPIENT_INTERFACE),
					ClmDFU.USBD_DFU_REQUEST_UPLOAD,
					this.state.usBlockNum++,
					this.state.usInterface,
					buffer, iLength);
			} catch {
				return ClmDFU.tLMDFUErr.DFU_ERR_UNKNOWN;
			}
			return ClmDFU.tLMDFUErr.DFU_OK;
		}

		private tLMDFUErr DFUUploadBlock(byte[] pcData, int iLength, bool bVerifying) {
			int num = iLength;
			int offset = 0;
			uint block = 0u;
			ClmDFU.tLMDFUErr uploadStatus = ClmDFU.tLMDFUErr.DFU_OK;
			while (num > 0) {
				// Chunks match the download side; pcData must hold at least iLength bytes.
				int num2 = (num > (int)this.state.usTransferSize) ? (int)this.state.usTransferSize : num;
				byte[] array = new byte[num2];
				uploadStatus = this.DFUUploadTransfer(array, num2);
				if (uploadStatus != ClmDFU.tLMDFUErr.DFU_OK) {
					break;
				}
				Buffer.BlockCopy(array, 0, pcData, offset, num2);
				offset += num2;
				num -= num2;
				block += 1u;
			}
			return uploadStatus;
		}

		/// <summary>
		/// Only the first iLength bytes of pcData are compared with what the device returns.
		/// </summary>
		private ClmDFU.tLMDFUErr DFUVerifyBlock(byte[] pcData, int iLength)
		{
			byte[] array = new byte[iLength];
			ClmDFU.tLMDFUErr result;
			if (array == null) {
				result = ClmDFU.tLMDFUErr.DFU_ERR_MEMORY;
			}
			else {
				ClmDFU.tLMDFUErr error = this.DFUUploadBlock(array, iLength, true);
				if (error == ClmDFU.tLMDFUErr.DFU_OK) {
					for (int i = 0; i < iLength; i++) {
						if (array[i] != pcData[i]) {
							error = ClmDFU.tLMDFUErr.DFU_ERR_VERIFY_FAIL;
							break;
						}
					}
				}
				result = error;
			}
			return result;
		}

		private ClmDFU.tLMDFUErr DFUDeviceStatusGet(out ClmDFU.tDFUGetStatusResponse pStatus)
		{
			// GETSTATUS returns 6 packed bytes: status, a 3-byte poll timeout, state and a string
			// index.
			pStatus = new ClmDFU.tDFUGetStatusResponse(3);
			try {
				// Define buffers
				int bufSize = Marshal.SizeOf(pStatus);
				byte[] buffer = new byte[bufSize];  // Large enough to hold the response
				// Perform Control Transfer
				device.ControlIn(
					(byte)(ClmDFU.REQUEST_TRANSFER_In | ClmDFU.REQUEST_TYPE_CLASS | ClmDFU.REQUEST_RECIPIENT_INTERFACE),
					ClmDFU.USBD_DFU_REQUEST_GETSTATUS,
					0, state.usInterface,
					buffer, buffer.Length);
				pStatus = CMarshalHelper.DeserializeMsg<ClmDFU.tDFUGetStatusResponse>(buffer);
			} catch {
				return ClmDFU.tLMDFUErr.DFU_ERR_UNKNOWN;
			}
			return ClmDFU.tLMDFUErr.DFU_OK;
		}

		private ClmDFU.tLMDFUErr DFUDeviceAbort()
		{
			try {
				this.device.ControlOut(
					(byte)(ClmDFU.REQUEST_TRANSFER_OUT | ClmDFU.REQUEST_TYPE_CLASS | ClmDFU.REQUEST_RECIPIENT_INTERFACE),
					ClmDFU.USBD_DFU_REQUEST_ABORT,
					0,
					this.state.usInterface);
			} catch {
				return ClmDFU.tLMDFUErr.DFU_ERR_UNKNOWN;
			}
			return ClmDFU.tLMDFUErr.DFU_OK;
		}

		private ClmDFU.tLMDFUErr DFUDeviceStatusClear()
		{
			try {
				this.device.ControlOut(
					(byte)(ClmDFU.REQUEST_TRANSFER_OUT | ClmDFU.REQUEST_TYPE_CLASS | ClmDFU.REQUEST_RECIPIENT_INTERFACE),
					ClmDFU.USBD_DFU_REQUEST_CLRSTATUS,
					0,
					this.state.usInterface);
			} catch {
				return ClmDFU.tLMDFUErr.DFU_ERR_UNKNOWN;
			}
			return ClmDFU.tLMDFUErr.DFU_OK;
		}

		/// <summary>
		/// This works in three passes. It clears an error state and rejects states it cannot leave:
		/// application states, wait-reset, and manifest on a device that is not manifest-tolerant.
		/// It then waits the poll timeout for busy states, and finally aborts any download,
		/// manifest or upload in progress so the device ends in idle.
		/// </summary>
		private ClmDFU.tLMDFUErr DFUMakeDeviceIdle()
		{
			ClmDFU.tDFUGetStatusResponse status = default;
			ClmDFU.tLMDFUErr error = this.DFUDeviceStatusGet(out status);
			if (error == ClmDFU.tLMDFUErr.DFU_OK) {
				switch ((ClmDFU.tDFUState)status.bState) {
					case ClmDFU.tDFUState.STATE_ERROR:
						// The clear-status result is kept because no later switch handles
						// STATE_ERROR.
						error = this.DFUDeviceStatusClear();
						break;
					case ClmDFU.tDFUState.STATE_MANIFEST_SYNC:
					case ClmDFU.tDFUState.STATE_MANIFEST:
						if ((this.state.ucDFUAttributes & ClmDFU.DFU_ATTR_MANIFEST_TOLERANT) == 0) {
							return ClmDFU.tLMDFUErr.DFU_ERR_UNSUPPORTED;
						}
						break;
					case ClmDFU.tDFUState.STATE_APP_IDLE:
					case ClmDFU.tDFUState.STATE_APP_DETACH:
					case ClmDFU.tDFUState.STATE_MANIFEST_WAIT_RESET:
						return ClmDFU.tLMDFUErr.DFU_ERR_UNSUPPORTED;
				}
				switch ((ClmDFU.tDFUState)status.bState) {
					case ClmDFU.tDFUState.STATE_DNBUSY:
					case ClmDFU.tDFUState.STATE_MANIFEST_SYNC:
					case ClmDFU.tDFUState.STATE_MANIFEST:
						System.Threading.Thread.Sleep((int)status.bwPollTimeout[0] + ((int)status.bwPollTimeout[1] << 8) + ((int)status.bwPollTimeout[2] << 16));
						break;
				}
				switch ((ClmDFU.tDFUState)status.bState) {
					case ClmDFU.tDFUState.STATE_DNLOAD_SYNC:
					case ClmDFU.tDFUState.STATE_DNBUSY:
					case ClmDFU.tDFUState.STATE_DNLOAD_IDLE:
					case ClmDFU.tDFUState.STATE_MANIFEST_SYNC:
					case ClmDFU.tDFUState.STATE_MANIFEST:
					case ClmDFU.tDFUState.STATE_UPLOAD_IDLE:
						error = this.DFUDeviceAbort();
						break;
				}
			}
			return error;
		}

		private ClmDFU.tLMDFUErr DFUDeviceReset()
		{
			// Reset needs the vendor protocol; without it no request is sent.
			if (!this.state.bSupportsLMProtocol) {
				return ClmDFU.tLMDFUErr.DFU_ERR_UNSUPPORTED;
			}
			ClmDFU.tLMDFUErr error = this.DFUMakeDeviceIdle();
			if (error != ClmDFU.tLMDFUErr.DFU_OK) {
				return error;
			}
			ClmDFU.CmdBuffer cmdBuffer = new ClmDFU.CmdBuffer(ClmDFU.CmdBuffer.eStellarisCmd.Reset);
			error = this.DFUDownloadTransfer(false, cmdBuffer.cmdBuf, cmdBuffer.cmdBuf.Length);
			return error;
		}

		/// <summary>
		/// The Info command is sent as a DNLOAD and the 20-byte tDFUDeviceInfo is read back with an
		/// UPLOAD. Both requests advance the block counter.
		/// </summary>
		private ClmDFU.tLMDFUErr DFUDeviceInfoGet()
		{
			ClmDFU.tLMDFUErr error;
			ClmDFU.CmdBuffer cmdBuffer = new ClmDFU.CmdBuffer(ClmDFU.CmdBuffer.eStellarisCmd.Info);
			error = this.DFUDownloadTransfer(true, cmdBuffer.cmdBuf, cmdBuffer.cmdBuf.Length);
			if (error == ClmDFU.tLMDFUErr.DFU_OK) {
				var buffer = new byte[Marshal.SizeOf(typeof(ClmDFU.tDFUDeviceInfo))];
				error = this.DFUUploadTransfer(buffer, Marshal.SizeOf(this.DFUDeviceInfo));
				if (error == ClmDFU.tLMDFUErr.DFU_OK) {
					DFUDeviceInfo = CMarshalHelper.DeserializeMsg<ClmDFU.tDFUDeviceInfo>(buffer);
				}
			}
			return error;
		}

		/// <summary>
		/// The support flag and block bounds are cleared first, so a failed query leaves the device
		/// treated as lacking the vendor protocol. A wrong marker or version still returns DFU_OK,
		/// with the flag left false.
		/// </summary>
		private ClmDFU.tLMDFUErr CheckForStellarisProtocol()
		{
			state.bSupportsLMProtocol = false;
			state.ulClassInfo = 0u;
			state.ulPartInfo = 0u;
			state.usFirstFlashBlock = 0;
			state.usLastFlashBlock = 0;
			ClmDFU.tDFUQueryStellarisProtocol dFUQueryStellarisProtocol;
			try {
				var buffer = new byte[Marshal.SizeOf(typeof(ClmDFU.tDFUQueryStellarisProtocol))];
				device.ControlIn(
					(byte)(ClmDFU.REQUEST_TRANSFER_In | ClmDFU.REQUEST_TYPE_CLASS | ClmDFU.REQUEST_RECIPIENT_INTERFACE),
					ClmDFU.USBD_DFU_REQUEST_STELLARIS,
					ClmDFU.REQUEST_STELLARIS_VALUE,
					state.usInterface,
					buffer, buffer.Length);
				dFUQueryStellarisProtocol = CMarshalHelper.DeserializeMsg<ClmDFU.tDFUQueryStellarisProtocol>(buffer);
			} catch {
				return ClmDFU.tLMDFUErr.DFU_ERR_UNKNOWN;
			}
			// Only protocol version 1 is accepted.
			if (((int)dFUQueryStellarisProtocol.usMarker == ClmDFU.LM_DFU_PROTOCOL_MARKER) 
			    && (int)dFUQueryStellarisProtocol.usVersion == 1) 
			{
				this.state.bSupportsLMProtocol = true;
				if (this.DFUDeviceInfoGet() == ClmDFU.tLMDFUErr.DFU_OK) {
					// Block numbers are in 1 KB units, derived from the byte addresses the device
					// reports.
					this.state.usFirstFlashBlock = (ushort)(this.DFUDeviceInfo.ulAppStartAddr / 1024u);
					this.state.usLastFlashBlock = (ushort)(this.DFUDeviceInfo.ulFlashTop / 1024u);
					this.state.ulClassInfo = this.DFUDeviceInfo.ulClassInfo;
					this.state.ulPartInfo = this.DFUDeviceInfo.ulPartInfo;
				}
			}
			return ClmDFU.tLMDFUErr.DFU_OK;
		}

		private uint MapPartInfo(uint ulPartInfo, string strPart)
		{
			return 0u;
		}

		private void GetPartNumberAndRev()
		{
			this.sDevInfo.bSupportsStellarisExtensions = this.state.bSupportsLMProtocol;
			this.sDevInfo.ulPartNumber = 0u;
			this.sDevInfo.cRevisionMajor = 0;
			this.sDevInfo.cRevisionMinor = 0;
		}

		private ClmDFU.tLMDFUErr LMDFUDownloadBin(byte[] pcBinaryImage, int ulImageLen, uint ulStartAddr, bool bVerify)
		{
			ClmDFU.tDFUDownloadBinHeader dFUDownloadBinHeader = default;
			ClmDFU.tDFUDownloadReadCheckHeader dFUDownloadReadCheckHeader = default;
			ClmDFU.tDFUDownloadProgHeader dFUDownloadProgHeader = default;
			ClmDFU.tLMDFUErr error;
			if (pcBinaryImage == null) {
				return ClmDFU.tLMDFUErr.DFU_ERR_INVALID_ADDR;
			}
			if (!this.state.bSupportsLMProtocol) {
				error = ClmDFU.tLMDFUErr.DFU_ERR_UNSUPPORTED;
			}
			else {
				// The sum is taken in 64 bits so start plus length cannot wrap. With
				// usLastFlashBlock 256 the limit is 262144, so start 4096 with length 258048
				// passes and one byte more is rejected.
				if ((ulong)ulStartAddr + (ulong)((long)ulImageLen) > (ulong)((uint)(this.state.usLastFlashBlock * 1024))) {
					error = ClmDFU.tLMDFUErr.DFU_ERR_INVALID_ADDR;
				}
				else {
					ClmDFU.tLMDFUErr error2 = this.DFUMakeDeviceIdle();
					if (error2 != ClmDFU.tLMDFUErr.DFU_OK) {
						error = error2;
					}
					else {
						// Command 1 is STELLARIS_CMD_PROG.
						dFUDownloadProgHeader.ucCommand = 1;
						dFUDownloadProgHeader.ucReserved = 0;
						// The header carries the address in 1 KB block units, so start 10240 is
						// sent as 10. Any low 10 bits of the start address are dropped by the
						// division.
						dFUDownloadProgHeader.usStartAddr = (ushort)(ulStartAddr / 1024u);
						dFUDownloadProgHeader.ulLength = (uint)ulImageLen;
						error2 = this.DFUDownloadTransfer(true, 
							CMarshalHelper.SerializeMessage<ClmDFU.tDFUDownloadProgHeader>(dFUDownloadProgHeader), 
							Marshal.SizeOf(dFUDownloadProgHeader)); //  8
						if (error2 != ClmDFU.tLMDFUErr.DFU_OK) {
							error = error2;
						} else {
							error2 = this.DFUDownloadBlock(pcBinaryImage, ulImageLen);
							if (error2 == ClmDFU.tLMDFUErr.DFU_OK & bVerify) {
								error2 = this.DFUDeviceStatusGet(out var status);
								// Verification is attempted only if the device is back in
								// STATE_IDLE after the download; otherwise the result is
								// DFU_ERR_CANT_VERIFY.
								if (error2 == ClmDFU.tLMDFUErr.DFU_OK && (int)status.bState == (int)ClmDFU.tDFUState.STATE_IDLE) {
									// Command 6 is STELLARIS_CMD_BIN; bBinary 1 selects raw reads,
									// as LMDFUUpload does when bRaw is set.
									dFUDownloadBinHeader.ucCommand = 6;
									dFUDownloadBinHeader.bBinary = 1;
									error2 = this.DFUDownloadTransfer(true, 
										CMarshalHelper.SerializeMessage<ClmDFU.tDFUDownloadBinHeader>(dFUDownloadBinHeader), 
										Marshal.SizeOf(dFUDownloadBinHeader));
									if (error2 == ClmDFU.tLMDFUErr.DFU_OK) {
										// Command 2 is STELLARIS_CMD_READ; the data then comes
										// back through UPLOAD requests.
										dFUDownloadReadCheckHeader.ucCommand = 2;
										dFUDownloadReadCheckHeader.usStartAddr = (ushort)(ulStartAddr / 1024u);
										dFUDownloadReadCheckHeader.ulLength = (uint)ulImageLen;
										error2 = this.DFUDownloadTransfer(true, 
											CMarshalHelper.SerializeMessage<ClmDFU.tDFUDownloadReadCheckHeader>(dFUDownloadReadCheckHeader), 
											Marshal.SizeOf(dFUDownloadReadCheckHeader));
										if (error2 == ClmDFU.tLMDFUErr.DFU_OK) {
											error2 = this.DFUVerifyBlock(pcBinaryImage, ulImageLen);
										}
										// Binary mode is switched back off whether or not the
										// verify passed. That transfer's result is discarded, so
										// error2 keeps the verify outcome.
										dFUDownloadBinHeader.bBinary = 0;
										this.DFUDownloadTransfer(true, 
											CMarshalHelper.SerializeMessage<ClmDFU.tDFUDownloadBinHeader>(dFUDownloadBinHeader), 
											Marshal.SizeOf(dFUDownloadBinHeader));
									}
								} else {
									error2 = ClmDFU.tLMDFUErr.DFU_ERR_CANT_VERIFY;
								}
							}
							error = error2;
						}
					}
				}
			}
			return error;
		}

		private tLMDFUErr LMDFUUpload(byte[] pcBuffer, uint ulStartAddr, int ulImageLen, bool bRaw) {
			// The read header carries only a 1 KB block number, so the start address must be 1 KB
			// aligned.
			if ((ulStartAddr & 1023u) != 0u) {
				return tLMDFUErr.DFU_ERR_INVALID_ADDR;
			}
			if (!bRaw) {
				ClmDFU.tDFUDownloadProgHeader dFUDownloadProgHeader = default;
				// Non-raw reads need more than 16 + 8 = 24 bytes, or the lengths worked out below
				// would be zero or negative.
				if (ulImageLen <= 16 + Marshal.SizeOf(dFUDownloadProgHeader)) {
					return ClmDFU.tLMDFUErr.DFU_ERR_INVALID_SIZE;
				}
			}

			var dFUErr = this.DFUMakeDeviceIdle();
			if (dFUErr != ClmDFU.tLMDFUErr.DFU_OK) {
				return dFUErr;
			}
			var dFUDownloadReadCheckHeader = default(ClmDFU.tDFUDownloadReadCheckHeader);
			{
				dFUDownloadReadCheckHeader.ucCommand = 2;
				dFUDownloadReadCheckHeader.ucReserved = 0;
				dFUDownloadReadCheckHeader.usStartAddr = (ushort)(ulStartAddr / 1024u);
				var headerSize = 16 + Marshal.SizeOf(new ClmDFU.tDFUDownloadProgHeader());
				// In non-raw mode the read asks for the length less 24 bytes, and the upload below
				// takes the length less 16. For a length of 1024, 1000 bytes are requested and
				// 1008 are read into pcBuffer.
				dFUDownloadReadCheckHeader.ulLength = (uint)(ulImageLen - (bRaw ? 0 : headerSize));
				dFUErr = this.DFUDownloadTransfer(true, CMarshalHelper.SerializeMessage(dFUDownloadReadCheckHeader), Marshal.SizeOf(dFUDownloadReadCheckHeader));
				if (dFUErr == ClmDFU.tLMDFUErr.DFU_OK) {
					var dFUDownloadBinHeader = new ClmDFU.tDFUDownloadBinHeader();
					dFUDownloadBinHeader.ucCommand = 6;
					dFUDownloadBinHeader.bBinary = (byte)(bRaw ? 1 : 0);
					dFUErr = this.DFUDownloadTransfer(true, 
						CMarshalHelper.SerializeMessage<ClmDFU.tDFUDownloadBinHeader>(dFUDownloadBinHeader), 
						Marshal.SizeOf(dFUDownloadBinHeader));
					if (dFUErr == ClmDFU.tLMDFUErr.DFU_OK) {
						dFUErr = this.DFUUploadBlock(pcBuffer, ulImageLen - (bRaw ? 0 : 16), false);
						dFUDownloadBinHeader.bBinary = 0;
						this.DFUDownloadTransfer(
							true,
							CMarshalHelper.SerializeMessage<ClmDFU.tDFUDownloadBinHeader>(dFUDownloadBinHeader),
							Marshal.SizeOf(dFUDownloadBinHeader));
					}
				}
			}
			return dFUErr;
		}

		/// <summary>
		/// Reads the application image back from the device and compares it with the supplied firmware.
		/// If they differ, the firmware is written to the device and verified.
		/// Returns 0 if the device could not be opened, 1 if the device does not support the
		/// vendor extensions, 2 if the image could not be read, 3 if the images match,
		/// 4 if the firmware was rewritten, and -1 on error.
		/// </summary>
		public int VerifyFirmware(ushort vid, ushort pid, byte[] firmware) {
			var openResult = LMDFUDeviceOpen(vid, pid);
			return VerifyFirmware(openResult, firmware);
		}

		public int VerifyFirmware(Guid guid, byte[] firmware) {
			var openResult = LMDFUDeviceOpen(guid, 0, 0);
			return VerifyFirmware(openResult, firmware);
		}

		/// <summary>
		/// rval moves through the codes in the public summary. It stays 2 when the firmware is null
		/// or empty or the read-back fails, becomes 3 once the read succeeds, and becomes 4 before
		/// the write is tried.
		/// </summary>
		private int VerifyFirmware(tLMDFUErr eRetcode, byte[] firmware) {
			int rval = 0;
			try {
				if (device == null || eRetcode != tLMDFUErr.DFU_OK)	{
					return rval;
				}
				if (!state.bSupportsLMProtocol) {
					// The device is closed without reset, because DFUDeviceReset sends nothing
					// unless the vendor protocol is supported.
					DeviceClose();
					return 1;
				}
				rval = 2;
				if (eRetcode == tLMDFUErr.DFU_OK && firmware != null && firmware.Length > 0) {
					byte[] data = new byte[firmware.Length];
					// The read is raw and covers exactly firmware.Length bytes from the
					// application start address the device reported.
					eRetcode = this.LMDFUUpload(data, this.DFUDeviceInfo.ulAppStartAddr, firmware.Length, true);
					if (eRetcode == tLMDFUErr.DFU_OK) {
						rval = 3;
						if (!firmware.SequenceEqual(data)) {
							rval = 4;
							eRetcode = this.LMDFUDownloadBin(firmware, firmware.Length, DFUDeviceInfo.ulAppStartAddr, true);
							if (eRetcode != tLMDFUErr.DFU_OK) {
								// -1 replaces 4 when the write or its verification fails.
								rval = -1;
							}
						}
					}
				}
			} catch (Exception ex) {
				CLogger.LogEcho.Error(ex);
				rval = -1;
			}
			// Closing with reset sends the vendor Reset command; any exception from it is logged
			// inside DeviceClose and the handle is still disposed.
			this.DeviceClose(true);
			return rval;
		}
	}
}
