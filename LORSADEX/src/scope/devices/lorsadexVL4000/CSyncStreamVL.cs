/*
 * Encodes outgoing command frames for the device and decodes fields from received frames, on top
 * of the stream, frame buffer and frame size inherited from CSyncStream8. An outgoing frame is
 * built in frameOut by FrameOutNew, a series of FrameOutWrite calls, FrameOutPad64 and
 * FrameOutCommit, in that order. An incoming payload is read with ParseBegin followed by Parse
 * calls, which all advance one shared cursor. The tCmd* classes hold module settings with dirty
 * flags that CommitToDevice turns into inflate and modality frames. tCmdDfu is a firmware update
 * state machine, advanced one step per dfuStartupAsync call, that uses CRC replies to decide
 * whether to erase and reprogram.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Text;
using drabetia.share.devstream;
using drabetia.share.utils;

namespace lorsadex.scope.devices.lorsadexVL4000;

public class CSyncStreamVL : CSyncStream8
{
    /// <summary>
    /// A stream created without a CDevStream cannot send: FrameOutCommit returns false and
    /// AdjustBufferSize does nothing while devStream is null.
    /// </summary>
    public CSyncStreamVL() : this(null) { }
    public CSyncStreamVL(CDevStream devStream) : base(devStream)
    {
        frameSizeHarmonic = 64;
    }

    /// <summary>
    /// Picks the stream buffer size from the current modality settings: 2048 when CmdDop or CmdPvr
    /// is anything other than CmdOff, otherwise 64. For example CmdDop.Cmd = CmdHi gives 2048 even
    /// with CmdPvr off. CmdPpg has no effect on the size.
    /// </summary>
    private void AdjustBufferSize()
    {
        if (devStream != null)
            devStream.BufferSize = CmdDop.Cmd != eCommandDop.CmdOff || CmdPvr.Cmd != eCommandPleth.CmdOff ? 2048 : 64;
    }

    #region "General"

    public enum eSubVersion : ushort
    {
        CmdVersion = 0x0001,
        CmdSerial = 0x0002,
        CmdPart = 0x0003,
    };

    public enum eSubStatus : ushort
    {
        CmdDopHi  = 0x0001,
        CmdDopLo  = 0x0002,
        CmdInfCal = 0x0010,
    };

    /// <summary>
    /// Response codes are the request code with the top bit set. For example, CmdVersion 0x03 is
    /// answered by CmdVersionResp 0x83 and CmdDfu 0x06 by CmdDfuResp 0x86.
    /// </summary>
    public enum eCommand : byte
    {
        CmdReset        = 0x01,
        CmdEcho         = 0x02,
        CmdVersion      = 0x03,
        CmdVersionResp  = 0x83,
        CmdStatus       = 0x04,
        CmdDfu          = 0x06,
        CmdDfuResp      = 0x86,
        CmdStatusResp   = 0x84,
        CmdSys          = 0x05,

        CmdCalGet       = 0x06,
        CmdCalSet       = 0x07,
        CmdModality     = 0x10,
        CmdInflate      = 0x11,
        CmdRaw          = 0x17,
        CmdDataInf      = 0x20,
        CmdDataDop      = 0x21,
        CmdDataPpg      = 0x22,
        CmdDataPvr      = 0x23,
        CmdDataExt      = 0x24,
        CmdDataRaw      = 0x27,
        CmdDataRemote   = 0x28,
        CmdDataPpgNonin = 0x30,

        CmdResponse      = 0x80,

        CmdEchoSpeedTest = 0xff,
    };

    /// <summary>
    /// Byte 0 gets the length (frameOutIdx - 1, written on commit) and byte 1 the command, and the
    /// payload starts at index 2, leaving room for 256 payload bytes.
    /// </summary>
    private byte[] frameOut = new byte[258];
    /// <summary>
    /// Scratch space for the little-endian encoding of up to 8 bytes in FrameOutWrite(UInt64, int).
    /// </summary>
    private byte[] frameOutInt = new byte[8];
    /// <summary>
    /// Read cursor into frameBuffer, shared by every Parse method. Each read advances it by the
    /// field width, so fields must be parsed in the order they appear in the frame.
    /// </summary>
    private int parseIdx;
    private int frameOutIdx;
    private Stopwatch stopWatch = new Stopwatch();

    /// <summary>
    /// Must be called before parsing a received frame; parsing starts at index 2 of frameBuffer,
    /// skipping its first two bytes.
    /// </summary>
    public void ParseBegin() { parseIdx = 2; }
    /// <summary>
    /// True once the cursor has passed index frameSize, so no bytes remain to read.
    /// </summary>
    public bool IsParseDone() { return parseIdx > frameSize; }
    /// <summary>
    /// True when a read of bytesRequested bytes would pass index frameSize, that is when parseIdx +
    /// bytesRequested - 1 &gt; frameSize. With frameSize 10 and parseIdx 8, a 4-byte request is
    /// done (8 &gt; 7) but a 3-byte one is not (8 &gt; 8 is false).
    /// </summary>
    public bool IsParseDone(int bytesRequested) { return parseIdx > frameSize + 1 - bytesRequested; }

    /// <summary>
    /// Little-endian: bytes 01 02 03 04 at the cursor give 0x04030201. The value is built in an int
    /// and cast, so the top bit passes through unchanged.
    /// </summary>
    public uint ParseUInt32()
    {
        int uint32 = (((((frameBuffer[parseIdx + 3] << 8) | frameBuffer[parseIdx + 2]) << 8) | frameBuffer[parseIdx + 1]) << 8) | frameBuffer[parseIdx];
        parseIdx += 4;
        return (uint)uint32;
    }

    public int ParseInt32()
    {
        return (int)ParseUInt32();
    }

    /// <summary>
    /// Little-endian 24-bit value. The bytes are placed in bits 8..31 and brought back down with
    /// the unsigned shift &gt;&gt;&gt;, which fills with zeros, so the result is 0..0xFFFFFF; bytes
    /// FF FF FF give 16777215.
    /// </summary>
    public uint ParseUInt24()
    {
        int uint32 = (((((frameBuffer[parseIdx + 2]) << 8) | frameBuffer[parseIdx + 1]) << 8) | frameBuffer[parseIdx]) << 8;
        parseIdx += 3;
        return (uint)(uint32 >>> 8);
    }

    /// <summary>
    /// Casts the unsigned 24-bit result, so it stays in 0..16777215 and is never negative.
    /// </summary>
    public int ParseInt24()
    {
        return (int)ParseUInt24();
    }

    public ushort ParseUInt16()
    {
        ushort uint16 = (ushort)((frameBuffer[parseIdx + 1] << 8) | frameBuffer[parseIdx]);
        parseIdx += 2;
        return uint16;
    }

    public short ParseInt16()
    {
        return (short)ParseUInt16();
    }

    public byte ParseUInt8()
    {
        byte uint8 = frameBuffer[parseIdx];
        parseIdx += 1;
        return uint8;
    }

    public sbyte ParseInt8()
    {
        return (sbyte)ParseUInt8();
    }

    public void ParseSkip8(int skip)
    {
        parseIdx += skip;
    }

    /// <summary>
    /// Big-endian signed 24-bit value, unlike the little-endian Parse methods above. The bytes go
    /// into bits 8..31, and the arithmetic shift &gt;&gt; 8 copies the sign bit down. So FF FF FE
    /// gives -2, 80 00 00 gives -8388608 and 7F FF FF gives 8388607.
    /// </summary>
    public int ParseIntAdc24()
    {
        int int32 = ((((frameBuffer[parseIdx + 0] << 8) | frameBuffer[parseIdx + 1]) << 8) | frameBuffer[parseIdx + 2]) << 8;
        parseIdx += 3;
        return (int)int32 >> 8;
    }

    /// <summary>
    /// Decodes two signed 24-bit values interleaved in six bytes: d0 is bytes 1, 0, 3 and d1 is
    /// bytes 2, 5, 4, each listed from high to low. For example, bytes 34 12 00 56 00 00 give d0 =
    /// 0x123456 and d1 = 0. It takes the buffer and offset as arguments, so the unit test can
    /// decode its own array.
    /// </summary>
    private void ParseIntAdc24Pair(byte[] frameBuffer, int parseIdx, out int d0, out int d1)
    {
        uint uint32 = frameBuffer[parseIdx + 1];
        uint32 <<= 8;
        uint32 |= frameBuffer[parseIdx + 0];
        uint32 <<= 8;
        uint32 |= frameBuffer[parseIdx + 3];
        uint32 <<= 8;
        // The low byte is zero, so dividing the signed value by 256 is exact and sign-extends like
        // a shift: 0xFFFFFF00 as an int is -256, which gives -1.
        d0 = (int)uint32 / 256;

        uint32 = frameBuffer[parseIdx + 2];
        uint32 <<= 8;
        uint32 |= frameBuffer[parseIdx + 5];
        uint32 <<= 8;
        uint32 |= frameBuffer[parseIdx + 4];
        uint32 <<= 8;
        d1 = (int)uint32 / 256;

        parseIdx += 6;
    }

    /// <summary>
    /// Decodes the pair at the shared cursor, then moves the cursor past the six bytes.
    /// </summary>
    public void ParseIntAdc24Pair(out int d0, out int d1)
    {
        ParseIntAdc24Pair(frameBuffer, parseIdx, out d0, out d1);
        parseIdx += 6;
    }

    /// <summary>
    /// Self-check of the pair decoder, using one value per byte position (1, 0x100, 0x10000) and -1
    /// for the sign. Each case is checked in both the d0 and d1 slots, and mismatches are summed in
    /// e.
    /// </summary>
    public void UnitTest_ParseIntAdc24Pair()
    {
        bool verbose = false;
        byte[] buf = new byte[8];
        int e = 0;

        int expected = 1;
        e += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);

        expected = 0x100;
        e += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);

        expected = 0x010000;
        e += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);

        expected = -1;
        e += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);

        for (int expected1 = 0x7fffff - 0x1000000 + 1; expected1 < 0x7fffff; ++expected1)
        {
            e += UnitTest_ParseIntAdc24Pair(buf, expected, false);
        }
    }

    /// <summary>
    /// Encodes expected into the d0 positions (low byte at 3, middle at 0, high at 1) and decodes,
    /// then moves the same bytes into the d1 positions and decodes again. Returns the number of
    /// failed checks, 0 to 2. A check fails when the wanted slot differs from expected or the other
    /// slot is not zero. Only values in the signed 24-bit range can round-trip.
    /// </summary>
    private int UnitTest_ParseIntAdc24Pair(byte[] buf, int expected, bool verbose)
    {
        int errors = 0;

        buf[0] = (byte)(expected >> 8);
        buf[1] = (byte)(expected >> 16);
        buf[2] = 0;
        buf[3] = (byte)(expected);
        buf[4] = 0;
        buf[5] = 0;
        ParseIntAdc24Pair(buf, 0, out int e0, out int e1);

        if (expected != e0 || e1 != 0)
        {
            ++errors;
        }
        
        if (verbose)
        {
            Debug.WriteLine($"result: {e0}");
            Debug.WriteLine($"shouldBe: {expected}");
            Debug.WriteLine($"result: {e1}");
            Debug.WriteLine($"shouldBe: {(int)0}");
            Debug.WriteLine("");
        }

        // Moves the high byte to 2, the middle to 5 and the low to 4, and zeroes the d0 positions
        // so that d0 must now come out as 0.
        buf[2] = buf[1];
        buf[4] = buf[3];
        buf[5] = buf[0];
        buf[0] = 0;
        buf[1] = 0;
        buf[3] = 0;
        ParseIntAdc24Pair(buf, 0, out e0, out e1);

        if (e0 != 0 || expected != e1)
        {
            ++errors;
        }
        
        if (verbose)
        {
            Debug.WriteLine($"result: {e0}");
            Debug.WriteLine($"shouldBe: {(int)0}");
            Debug.WriteLine($"result: {e1}");
            Debug.WriteLine($"shouldBe: {expected}");
            Debug.WriteLine("");
        }

        return errors;
    }
    
    /// <summary>
    /// Reads one character per byte (code 0..255) until a zero byte or the end of the frame. The
    /// zero byte is consumed but not appended.
    /// </summary>
    public string ParseString()
    {
        StringBuilder stringBuilder = new StringBuilder(frameCount);
        while (!IsParseDone())
        {
            char ch = (char)frameBuffer[parseIdx++];

            if (ch == '\0')
                break;

            stringBuilder.Append(ch);
        }

        return stringBuilder.ToString();
    }

    /// <summary>
    /// Starts a new outgoing frame by setting the command byte and resetting the write cursor to
    /// the first payload byte; any frame built but not committed is overwritten.
    /// </summary>
    public void FrameOutNew(eCommand Command)
    {
        frameOut[1] = (byte)Command;
        frameOutIdx = 2;
    }
    
    /// <summary>
    /// Appends zeros until the frame, header included, is a multiple of 64 bytes; an already
    /// aligned frame is left alone. For example, frameOutIdx 12 gets 52 zero bytes and ends at 64.
    /// </summary>
    public void FrameOutPad64()
    {
        int padCount = frameOutIdx & 0x3f;
        if (padCount == 0)
            return;

        padCount = 64 - padCount;
        while (padCount-- > 0)
            FrameOutWrite8(0);
    }
    
    /// <summary>
    /// Writes the length byte, frameOutIdx - 1, and sends frameOutIdx bytes in one write, so a
    /// padded 64-byte frame carries length 63. Returns false without sending if there is no stream
    /// or no frame has been started.
    /// </summary>
    public bool FrameOutCommit()
    {
        if (devStream == null || frameOutIdx < 2)
            return false;

        frameOut[0] = (byte)(frameOutIdx - 1);
        return devStream.Write(frameOut, 0, frameOut[0] + 1);
    }

    /// <summary>
    /// Copies count bytes into the frame, or none at all if they would not fit in the 258-byte
    /// buffer, in which case it returns false.
    /// </summary>
    public bool FrameOutWrite(byte[] buffer, int offset, int count)
    {
        if (frameOutIdx < 0 || frameOutIdx + count > frameOut.Length)
            return false;

        while (count-- > 0)
            frameOut[frameOutIdx++] = buffer[offset++];

        return true;
    }

    /// <summary>
    /// The int is widened to ulong, which sign-extends negative values, but only the lowest 1 to 4
    /// bytes are kept: -1 passed to FrameOutWrite16 writes FF FF.
    /// </summary>
    public bool FrameOutWrite8(int data)
    {
        return FrameOutWrite((ulong)data, 1);
    }

    public bool FrameOutWrite16(int data)
    {
        return FrameOutWrite((ulong)data, 2);
    }

    public bool FrameOutWrite24(int data)
    {
        return FrameOutWrite((ulong)data, 3);
    }

    public bool FrameOutWrite32(int data)
    {
        return FrameOutWrite((ulong)data, 4);
    }
    
    public bool FrameOutWrite(byte data)
    {
        return FrameOutWrite(data, 1);
    }

    public bool FrameOutWrite(ushort data)
    {
        return FrameOutWrite(data, 2);
    }

    public bool FrameOutWrite(uint data)
    {
        return FrameOutWrite(data, 4);
    }

    public bool FrameOutWrite(UInt64 data)
    {
        return FrameOutWrite(data, 8);
    }

    /// <summary>
    /// Writes the lowest dataLength bytes of data, least significant first, so 0x1234 with length 2
    /// gives 34 12. Lengths above 8 are cut to 8.
    /// </summary>
    public bool FrameOutWrite(UInt64 data, int dataLength)
    {
        if (dataLength > 8)
            dataLength = 8;

        for (int i = 0; i < dataLength; ++i)
        {
            frameOutInt[i] = (byte)data;
            data >>= 8;
        }

        return FrameOutWrite(frameOutInt, 0, dataLength);
    }

    #endregion

    #region "Commands"

    public enum eSubDfu : byte
    {
        CmdDfuCrc   = 0x01,
        CmdDfuRun   = 0x02,
        CmdDfuErase = 0x03,
        CmdDfuWrite = 0x04,
        CmdDfuRead  = 0x05,
    };

    /// <summary>
    /// Firmware update state machine. Starting from RequestDFU, each dfuStartupAsync call performs
    /// one step and sends a few frames at most. Cmd, Address, Count and buf describe the next DFU
    /// frame and are encoded by FrameOutWriteDFU, so they must be set before each send.
    /// </summary>
    public class tCmdDfu
    {
        public enum EStateDFU
        {
            NotDefined = 0,
            RequestDFU,
            WaitForCrc1,
            WaitForCrc2,
            EraseStart,
            EraseEnd,
            ProgrammingStart,
            Programming,
            ProgrammingEnd,
            CompleteVerified,
            CompleteVerified2,
            CompleteErrors,
        };
        private EStateDFU stateDFU = EStateDFU.NotDefined;
        public EStateDFU StateDFU
        {
            get { return stateDFU; }
            // Logs only real transitions, so assigning the current state again writes nothing.
            set
            {
                if (stateDFU != value)
                {
                    stateDFU = value;
                    CLogger.Log.Info($"stateDFU: {stateDFU}");
                }
            }
        }

        private string firmwareResourceName;
        public string FirmwareResourceName
        {
            get { return firmwareResourceName; }
            private set { firmwareResourceName = value; }
        }

        private bool isDebug;
        public bool IsDebug
        {
            get { return isDebug; }
            private set { isDebug = value; }
        }

        private uint addressFirmware;

        private byte[] firmware;
        public byte[] Firmware
        {
            get { return firmware; }
            private set { firmware = value; }
        }

        public bool dirty { get; set; }

        private uint crc32ResultFirmware;
        private DateTime crcStartDateTime;

        public int bytesToSend;
        public uint bytesSent;
        public uint blockSize;

        public eSubDfu Cmd;
        public uint Address;
        public uint Count;

        public byte[] buf;

        public tCmdDfu()
        {
            StateDFU = EStateDFU.NotDefined;
            dirty = false;
            Cmd = eSubDfu.CmdDfuCrc;
            Address = 0;
            Count = 0;
            buf = new byte[64];
        }

        /// <summary>
        /// A null or blank name clears the firmware. A name equal to the current one keeps the
        /// loaded bytes, address and CRC as they are; any other name loads the resource and
        /// recomputes the CRC. IsDebug makes WaitForCrc accept any CRC reply.
        /// </summary>
        public void SetFirmware(string firmwareResourceName, uint addressFirmware, bool isDebug)
        {
            if (string.IsNullOrWhiteSpace(firmwareResourceName))
                SetFirmware((byte[])null, addressFirmware);
            else if (!firmwareResourceName.Equals(FirmwareResourceName))
                SetFirmware(CMedDevices.GetResource(firmwareResourceName), addressFirmware);
            FirmwareResourceName = firmwareResourceName;
            IsDebug = isDebug;
        }
        
        /// <summary>
        /// Stores the image together with its CRC32, which WaitForCrc compares against the CRC the
        /// device reports.
        /// </summary>
        public void SetFirmware(byte[] firmware, uint addressFirmware)
        {
            this.addressFirmware = addressFirmware;
            Firmware = firmware;
            crc32ResultFirmware = CCrc32.Compute(this.Firmware);
        }

        private int GetFirmwareCount()
        {
            if (firmware == null)
                return 0;

            return firmware.Count();
        }

        /// <summary>
        /// Prepares a CRC request over the firmware length starting at addressFirmware, and stamps
        /// the time used by the 5-second resend in WaitForCrc.
        /// </summary>
        private void CrcStart()
        {
            crcStartDateTime = DateTime.Now;
            Cmd = eSubDfu.CmdDfuCrc;
            Address = addressFirmware;
            Count = (uint)GetFirmwareCount();
        }
        
        private void RunCode(uint address)
        {
            Cmd = eSubDfu.CmdDfuRun;
            Address = address;
            Count = 0;
        }
        
        /// <summary>
        /// The bootloader is run at address 0, the loaded image at addressFirmware; a run request
        /// carries Count 0.
        /// </summary>
        private void RunBootLoaderCode()
        {
            RunCode(0);
        }

        private void RunTargetCode()
        {
            RunCode(addressFirmware);
        }

        /// <summary>
        /// Drains every frame the stream has ready and examines only those with command byte 0x86
        /// (CmdDfuResp). A CRC match, or IsDebug, sets CompleteVerified and sends a run request at
        /// addressFirmware; a mismatch moves to stateIfBadCrc. If the state is unchanged after
        /// draining and more than 5 seconds have passed since CrcStart, the CRC request is sent
        /// again, which also restarts the timer.
        /// </summary>
        private void WaitForCrc(CSyncStreamVL _syncStream, EStateDFU stateIfBadCrc)
        {
            var stateDFU = StateDFU;
            while (_syncStream.Read() > 0 && _syncStream.IsFrameSynced())
            {
                try
                {
                    _syncStream.ParseBegin();
                    if ((byte)_syncStream.frameCommand != 0x86)
                        continue;

                    // The reported CRC is the third 32-bit field, after two single bytes and two
                    // 32-bit fields that are skipped.
                    _syncStream.ParseInt8();
                    _syncStream.ParseInt8();
                    _syncStream.ParseInt32();
                    _syncStream.ParseInt32();
                    uint calculatedCrc32 = (uint)_syncStream.ParseInt32();

                    if (crc32ResultFirmware == calculatedCrc32 || IsDebug)
                    {
                        StateDFU = EStateDFU.CompleteVerified;
                        RunTargetCode();
                        _syncStream.FrameOutWriteDFU();
                        continue;
                    }

                    StateDFU = stateIfBadCrc;
                }
                catch (Exception ex)
                {
                    if (CLogger.Log != null)
                        CLogger.LogEcho.Error(ex);
                }
                finally
                {
                    // Runs for every frame, including skipped ones and ones that threw, so each
                    // following read starts with a cleared buffer.
                    _syncStream.ClearFrameBuffer();
                }
            }
            
            if (stateDFU == StateDFU)
                if ((DateTime.Now - crcStartDateTime).TotalSeconds > 5)
                {
                    CrcStart();
                    _syncStream.FrameOutWriteDFU();
                }
        }

        private void EraseStart()
        {
            Cmd = eSubDfu.CmdDfuErase;
            Address = addressFirmware;
            // The erase always covers 128 KiB (131072 bytes) from addressFirmware, whatever the
            // image length.
            Count = 128 * 1024;
        }

        private void ProgrammingStart()
        {
            bytesToSend = GetFirmwareCount();
            bytesSent = 0;
            blockSize = 32;
        }

        /// <summary>
        /// Sends the next 32-byte block at addressFirmware + bytesSent. The last block copies only
        /// the remaining bytes and pads with zeros, while Count stays 32. For a 70-byte image the
        /// blocks are 32, 32 and 6 + 26 zeros, and bytesSent ends at 96; the next call then sets
        /// ProgrammingEnd and returns false. It also returns false when a write fails.
        /// </summary>
        private bool Programming(CSyncStreamVL _syncStream)
        {
            if (bytesToSend <= 0)
            {
                StateDFU = EStateDFU.ProgrammingEnd;

                return false;
            }

            Cmd = eSubDfu.CmdDfuWrite;
            Address = addressFirmware + bytesSent;
            Count = blockSize;

            int i = 0;
            bytesToSend -= (int)blockSize;
            int fill = (int)blockSize;
            if (bytesToSend < 0)
                fill += bytesToSend;

            while (i < fill)
            {
                buf[i] = firmware[bytesSent + i];
                ++i;
            }

            while (i < blockSize)
                buf[i++] = 0;

            bytesSent += blockSize;

            return _syncStream.FrameOutWriteDFU();
        }

        /// <summary>
        /// Advances the update by one step. It returns 1 while in progress, including NotDefined,
        /// which does nothing; 0 once CompleteVerified2 is reached; and -1 on CompleteErrors. If
        /// WaitForCrc1 finds a match, the image is run directly. Otherwise the bootloader is
        /// started, the area is erased and the image written, and WaitForCrc2 checks the CRC again,
        /// ending in CompleteErrors on a mismatch.
        /// </summary>
        public int dfuStartupAsync(CSyncStreamVL _syncStream)
        {
            var stateDFU = StateDFU;

            switch (stateDFU)
            {
                case EStateDFU.CompleteVerified2 :
                    return 0;

                // After verification, a version request is sent once and the machine settles in
                // CompleteVerified2.
                case EStateDFU.CompleteVerified:
                    _syncStream.FrameOutNew(eCommand.CmdVersion);
                    _syncStream.FrameOutPad64();
                    _syncStream.FrameOutCommit();
                    StateDFU = EStateDFU.CompleteVerified2;
                break;
                    
                case EStateDFU.CompleteErrors:
                    return -1;

                case EStateDFU.RequestDFU:
                    // An empty or missing image fails at once, without contacting the device.
                    if (GetFirmwareCount() <= 0)
                    {
                        StateDFU = EStateDFU.CompleteErrors;
                        break;
                    }
                    CrcStart();
                    _syncStream.FrameOutWriteDFU();
                    StateDFU = EStateDFU.WaitForCrc1;
                break;

                case EStateDFU.WaitForCrc1:
                    WaitForCrc(_syncStream, EStateDFU.EraseStart);
                break;

                // This step sends the bootloader run request; the erase request follows in
                // EraseEnd on the next call.
                case EStateDFU.EraseStart:
                    RunBootLoaderCode();
                    _syncStream.FrameOutWriteDFU();
                    StateDFU = EStateDFU.EraseEnd;
                break;

                case EStateDFU.EraseEnd:
                    EraseStart();
                    _syncStream.FrameOutWriteDFU();
                    StateDFU = EStateDFU.ProgrammingStart;
                break;

                case EStateDFU.ProgrammingStart:
                    ProgrammingStart();
                    StateDFU = EStateDFU.Programming;
                break;

                case EStateDFU.Programming:
                    // Sends at most 20 blocks (640 bytes) per call, stopping early when the image
                    // is finished or a write fails.
                    int loopCount = 20;
                    while (loopCount-- > 0)
                        if (!Programming(_syncStream))
                            break;
                break;

                case EStateDFU.ProgrammingEnd:
                    CrcStart();
                    _syncStream.FrameOutWriteDFU();
                    StateDFU = EStateDFU.WaitForCrc2;
                break;

                case EStateDFU.WaitForCrc2:
                    WaitForCrc(_syncStream, EStateDFU.CompleteErrors);
                break;

                default:
                break;
            }

            return 1;
        }
    };

    /// <summary>
    /// FrameOutWriteDFU encodes the fields of this instance, so the tCmdDfu driving an update must
    /// be the CmdDfu of the stream passed to dfuStartupAsync.
    /// </summary>
    public tCmdDfu CmdDfu = new tCmdDfu();

    public enum eCommandInf : byte
    {
        CmdOff       = 0x00,
        CmdMeasure   = 0x10,
        CmdPreset    = 0x18,
        CmdRight     = 0x20,
        CmdLeft      = 0x28,
        CmdManual    = 0x48,
        CmdBleed     = 0x50,
        CmdStep      = 0x60,
        CmdCalibrate = 0x80,
    };
    
    /// <summary>
    /// Settings for the CmdInflate frame. CommitToDevice sends them only while dirty is set.
    /// </summary>
    public class tCmdInf
    {
        public bool dirty { get; set; }
        public eCommandInf Cmd;
        public byte Keepalive;
        public byte Right;
        public byte Left;
        public byte Preset;
        public byte BleedRate;

        public byte Flags;
        public uint calCRC32;
        public ushort calPump300;
        public ushort calPump350;
        public ushort calBackPressure1;
        public ushort calBackPressure2;
        public ushort calRightHi;
        public ushort calRightLo;
        public ushort calLeftHi;
        public ushort calLeftLo;
        public ushort calBleedHi;
        public ushort calBleedLo;

        public tCmdInf()
        {
            dirty = false;
            Cmd = eCommandInf.CmdOff;
            Right = 0;
            Left = 0;
            // Values sent unless changed: Preset 60 and BleedRate 5.
            Preset = 60;
            BleedRate = 5;
        }
    };

    public tCmdInf CmdInf = new tCmdInf();

    public enum eCommandDop : byte
    {
        CmdOff = 0x00,
        CmdLo  = 0x04,
        CmdHi  = 0x08,
    };

    /// <summary>
    /// Cmd and volume go into the modality frame; with both Cmd here and CmdPvr.Cmd at CmdOff,
    /// AdjustBufferSize picks 64.
    /// </summary>
    public class tCmdDop
    {
        public bool dirty { get; set; }
        public eCommandDop Cmd;
        public byte volume;
        public byte mute;

        public tCmdDop()
        {
            dirty = false;
            Cmd = eCommandDop.CmdOff;
            volume = 0;
            mute = 0;
        }
    };

    public tCmdDop CmdDop = new tCmdDop();

    public enum eCommandPleth : byte
    {
        CmdOff = 0x00,
        CmdAC  = 0x01,
        CmdDC  = 0x02
    };

    public class tCmdPpg
    {
        public bool dirty { get; set; }
        public eCommandPleth Cmd;
        public byte Right;
        public byte Left;

        public tCmdPpg()
        {
            dirty = false;
            Cmd = eCommandPleth.CmdOff;
            Right = 0;
            Left = 0;
        }
    };

    public tCmdPpg CmdPpg = new tCmdPpg();

    /// <summary>
    /// Same fields as tCmdPpg, but unlike CmdPpg its Cmd also takes part in the buffer size choice.
    /// </summary>
    public class tCmdPvr
    {
        public bool dirty { get; set; }
        public eCommandPleth Cmd;
        public byte Right;
        public byte Left;

        public tCmdPvr()
        {
            dirty = false;
            Cmd = eCommandPleth.CmdOff;
            Right = 0;
            Left = 0;
        }
    };

    public tCmdPvr CmdPvr = new tCmdPvr();

    public enum eCommandRaw : byte
    {
        CmdOff = 0x00,
        CmdEcho = 0x02,
    };

    /// <summary>
    /// Frame layout: CmdDfu, the sub-command, a zero byte, then Address and Count as little-endian
    /// 32-bit values. For CmdDfuWrite the Count bytes of buf follow, and the frame is padded to 64.
    /// A 32-byte write ends at index 44 and goes out as one 64-byte frame. A failed commit is
    /// logged and reported as false.
    /// </summary>
    public bool FrameOutWriteDFU()
    {
        bool isWriteSuccessful = true;

        FrameOutNew(eCommand.CmdDfu);
        FrameOutWrite8((byte)CmdDfu.Cmd);
        FrameOutWrite8(0);
        FrameOutWrite32((int)CmdDfu.Address);
        FrameOutWrite32((int)CmdDfu.Count);
        if (CmdDfu.Cmd == eSubDfu.CmdDfuWrite)
                FrameOutWrite(CmdDfu.buf, 0, (int)CmdDfu.Count);
        FrameOutPad64();

        if (!FrameOutCommit())
        {
            CLogger.LogEcho.Error("FrameOutWriteDFU:FrameOutCommit");
            isWriteSuccessful = false;
        }

        return isWriteSuccessful;
    }

    /// <summary>
    /// Sends at most two frames: an inflate frame when CmdInf is dirty, then one modality frame
    /// when any of CmdDop, CmdPpg or CmdPvr is dirty, because those three share a frame. Returns
    /// false if either commit fails. Dirty flags are cleared before sending, so a failed frame is
    /// sent again only after a flag is set again.
    /// </summary>
    public bool CommitToDevice()
    {
        bool isWriteSuccessful = true;

        if (CmdInf.dirty || CmdDop.dirty || CmdPpg.dirty || CmdPvr.dirty)
        {
            if (CmdInf.dirty)
            {
                stopWatch.Restart();
                CmdInf.dirty = false;
                FrameOutNew(eCommand.CmdInflate);
                FrameOutWrite8((byte)CmdInf.Cmd);
                FrameOutWrite8(CmdInf.Keepalive);
                // Right and Left go out as 0 while Cmd is CmdOff, whatever the fields hold.
                FrameOutWrite8(CmdInf.Cmd != eCommandInf.CmdOff ? CmdInf.Right : 0);
                FrameOutWrite8(CmdInf.Cmd != eCommandInf.CmdOff ? CmdInf.Left : 0);
                FrameOutWrite8(CmdInf.Preset);
                FrameOutWrite8(CmdInf.BleedRate);
                FrameOutWrite8(CmdInf.Flags);
                // Flags is one-shot: it is sent in this frame only and cleared for the next.
                CmdInf.Flags = 0;
                // A 32-bit CRC and then ten 16-bit values follow in field order; the payload ends
                // at index 33 and is padded to 64.
                FrameOutWrite32((int)CmdInf.calCRC32);
                FrameOutWrite16(CmdInf.calPump300);
                FrameOutWrite16(CmdInf.calPump350);
                FrameOutWrite16(CmdInf.calBackPressure1);
                FrameOutWrite16(CmdInf.calBackPressure2);
                FrameOutWrite16(CmdInf.calRightHi);
                FrameOutWrite16(CmdInf.calRightLo);
                FrameOutWrite16(CmdInf.calLeftHi);
                FrameOutWrite16(CmdInf.calLeftLo);
                FrameOutWrite16(CmdInf.calBleedHi);
                FrameOutWrite16(CmdInf.calBleedLo);
                FrameOutPad64();

                if (!FrameOutCommit())
                {
                    CLogger.LogEcho.Error("FrameOutCommit");
                    isWriteSuccessful = false;
                }
            }

            if (CmdDop.dirty || CmdPpg.dirty || CmdPvr.dirty)
            {
                CmdDop.dirty = false;
                CmdPpg.dirty = false;
                CmdPvr.dirty = false;

                // The frame carries CmdDop Cmd and volume, then Cmd, Right and Left for CmdPpg and
                // then for CmdPvr.
                FrameOutNew(eCommand.CmdModality);
                FrameOutWrite8((byte)CmdDop.Cmd);
                FrameOutWrite8(CmdDop.volume);
                FrameOutWrite8((byte)CmdPpg.Cmd);
                FrameOutWrite8(CmdPpg.Right);
                FrameOutWrite8(CmdPpg.Left);
                FrameOutWrite8((byte)CmdPvr.Cmd);
                FrameOutWrite8(CmdPvr.Right);
                FrameOutWrite8(CmdPvr.Left);
                FrameOutPad64();

                if (!FrameOutCommit())
                {
                    CLogger.LogEcho.Error("FrameOutCommit");
                    isWriteSuccessful = false;
                }
	// Runs whether or not the commit succeeded, matching the buffer size to the settings just
	// encoded.
	AdjustBufferSize();
            }
        }

        return isWriteSuccessful;
    }
    #endregion
}
