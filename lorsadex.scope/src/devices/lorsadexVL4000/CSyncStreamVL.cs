/*
 * Builds command frames for the device, sends them through the devStream inherited from
 * CSyncStream8, and decodes fields from received frames held in the inherited frameBuffer. To send
 * a frame, a caller first calls FrameOutNew, which puts the command at byte 1 of frameOut.
 * FrameOutWrite calls then append little-endian values from index 2, FrameOutPad64 pads the frame,
 * and FrameOutCommit stores the length in byte 0 and writes it; all of these share frameOutIdx, so
 * they must run in that order. The public settings objects CmdInf, CmdDop, CmdPpg and CmdPvr carry
 * a dirty flag that CommitToDevice turns into inflate and modality frames. CmdDfu runs a firmware
 * update as a state machine that moves one step per dfuStartupAsync call, sending through
 * FrameOutWriteDFU and reading replies with ParseBegin and the Parse calls.
 */
using System;
using System.Linq;
using System.Text;
using System.Diagnostics;
using drabetia.share.utils;
using drabetia.share.devstream;
using Debug = System.Diagnostics.Debug;

namespace lorsadex.scope.devices.lorsadexVL4000
{
    /// <summary>
    /// Every frame built here goes through the single frameOut buffer, so a frame must be committed
    /// before the next FrameOutNew starts another; dfuStartupAsync, FrameOutWriteDFU and
    /// CommitToDevice all overwrite it.
    /// </summary>
    public class CSyncStreamVL : CSyncStream8
    {
        /// <summary>
        /// Command byte placed at frameOut[1]. Each reply code shown is its request code with the
        /// 0x80 bit set: CmdVersion 0x03 answers as 0x83, CmdStatus 0x04 as 0x84 and CmdDfu 0x06 as
        /// 0x86, which WaitForCrc matches through frameCommand.
        /// </summary>
        public enum eCommand : byte { 
              CmdReset 		= 0x01
            , CmdEcho 		= 0x02
            , CmdVersion 	= 0x03
            , CmdVersionResp= 0x83	 
            , CmdStatus 	= 0x04	
            , CmdDfu 		= 0x06	
            , CmdDfuResp 	= 0x86	 
            , CmdStatusResp = 0x84	 
            , CmdSys 		= 0x05	
            , CmdCalGet 	= 0x06	
            , CmdCalSet 	= 0x07	
            , CmdModality 	= 0x10	
            , CmdInflate 	= 0x11
            , CmdRaw 		= 0x17
            , CmdDataInf 	= 0x20	// tCmdInf
            , CmdDataDop 	= 0x21
            , CmdDataPpg 	= 0x22	// tCmdPpg
            , CmdDataPvr 	= 0x23	// tCmdPvr
            , CmdDataExt 	= 0x24
            , CmdDataRaw 	= 0x27
            , CmdDataPpgNonin= 0x30
            , CmdResponse 	= 0x80	 
            , CmdEchoSpeedTest=0xFF	 
        };

        /// <summary>
        /// CmdEcho takes its value from eCommand.CmdEcho, so both stay 0x02.
        /// </summary>
        public enum eCommandRaw     : byte { CmdOff=0x00, CmdEcho=(byte)CSyncStreamVL.eCommand.CmdEcho };
        public enum eCommandDop     : byte { CmdOff=0x00, CmdLo=0x04, CmdHi=0x08 };
        public enum eCommandPleth   : byte { CmdOff=0x00, CmdAC=0x01, CmdDC=0x02 };
        
        public enum eSubVersion     : short { CmdVersion=0x01, CmdSerial=0x02, CmdPart=0x03 };
        public enum eSubStatus      : short { CmdDopHi=0x01, CmdDopLo=0x02, CmdInfCal=0x10 };

        /// <summary>
        /// Sub-command written as the first payload byte of a CmdDfu frame; the implicit values run
        /// on from CmdDfuCrc = 0x01, so CmdDfuRun is 0x02, CmdDfuErase 0x03, CmdDfuWrite 0x04 and
        /// CmdDfuRead 0x05.
        /// </summary>
        public enum eSubDfu         : byte { CmdDfuCrc=0x01, CmdDfuRun, CmdDfuErase, CmdDfuWrite, CmdDfuRead };

        /// <summary>
        /// Settings for the inflate frame; CommitToDevice writes these fields in declaration order,
        /// the bytes first, then calCRC32 as 4 bytes and each cal value as 2 bytes, all
        /// little-endian. Changing a field sends nothing until dirty is set to true.
        /// </summary>
        public class tCmdInf 
        { 
            public eCommandInf  Cmd;
            public byte         Keepalive;
            public byte         Right;
            public byte         Left;
            public byte 		Preset;
            public byte 		BleedRate;
            public uint			calCRC32;
            public ushort		calPump300;
            public ushort       calRightHi;
            public ushort       calRightLo;
            public ushort       calLeftHi;
            public ushort       calLeftLo;
            public ushort       calBleedHi;
            public ushort       calBleedLo; 
            /// <summary>
            /// Keepalive and every cal field start at zero, and the object starts clean, so nothing
            /// goes out until a caller sets dirty.
            /// </summary>
            public tCmdInf()
            {
                dirty   = false;
                Cmd     = eCommandInf.CmdOff;
                Right   = 0x00;
                Left    = 0x00;
 				Preset  = 60;
 				BleedRate = 5;
           }
            public bool dirty { get; set; }
        }

        /// <summary>
        /// Doppler part of the modality frame: Cmd and volume are sent, and a Cmd other than CmdOff
        /// makes AdjustBufferSize pick the 2048 buffer.
        /// </summary>
        public class tCmdDop
        {
            public eCommandDop Cmd;
            public byte volume;
            public byte mute;

            public tCmdDop()
            {
                dirty   = false;
                Cmd     = eCommandDop.CmdOff;
                volume  = 0x00;
                mute    = 0x00;
            }
            public bool dirty { get; set; }
        };

        /// <summary>
        /// Pleth settings sent as three bytes (Cmd, Right, Left) in the modality frame; unlike
        /// tCmdDop and tCmdPvr, its Cmd has no effect on the stream buffer size.
        /// </summary>
        public class tCmdPpg
        {
            public eCommandPleth Cmd;
            public byte Right;
            public byte Left;

            public tCmdPpg()
            {
                dirty   = false;
                Cmd     = eCommandPleth.CmdOff;
                Right   = 0x00;
                Left    = 0x00;
            }
            public bool dirty { get; set; }
        }

        /// <summary>
        /// Same layout as tCmdPpg and sent right after it in the modality frame; a Cmd other than
        /// CmdOff selects the 2048 buffer in AdjustBufferSize.
        /// </summary>
        public class tCmdPvr
        {
            public eCommandPleth Cmd;
            public byte Right;
            public byte Left;

            public tCmdPvr()
            {
                dirty   = false;
                Cmd     = eCommandPleth.CmdOff;
                Right   = 0x00;
                Left    = 0x00;
            }
            public bool dirty { get; set; }
        }


        /// <summary>
        /// Holds the firmware image, its CRC and the fields of the next DFU frame (Cmd, Address,
        /// Count, buf), which FrameOutWriteDFU reads from CmdDfu. Each private step only sets those
        /// fields, and the caller then sends them.
        /// </summary>
        public class tCmdDfu
        {
            /// <summary>
            /// A normal update runs RequestDFU, WaitForCrc1, EraseStart, EraseEnd,
            /// ProgrammingStart, Programming, ProgrammingEnd, WaitForCrc2, CompleteVerified,
            /// CompleteVerified2. A CRC match in WaitForCrc1 jumps straight to CompleteVerified,
            /// and a mismatch in WaitForCrc2 ends in CompleteErrors. In NotDefined dfuStartupAsync
            /// does nothing, so a caller starts an update by setting RequestDFU.
            /// </summary>
            public enum EStateDFU
            {
                NotDefined,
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
                CompleteErrors
            }

            private EStateDFU stateDFU;
            private string firmwareResourceName;
            private bool isDebug;
            private uint addressFirmware;
            private byte[] firmware;
            /// <summary>
            /// CRC of the whole image, computed in SetFirmware; both CRC waits compare the device's
            /// reported value with it.
            /// </summary>
            private uint crc32ResultFirmware;
            /// <summary>
            /// Time of the last CrcStart; WaitForCrc resends the CRC request when more than 5
            /// seconds pass without a state change.
            /// </summary>
            private DateTime crcStartDateTime;

            /// <summary>
            /// Progress of the Programming state: bytesToSend is what remains and may go negative
            /// on the last block, bytesSent is the offset of the next block from addressFirmware,
            /// and blockSize is the number of bytes per write frame (32).
            /// </summary>
            public int      bytesToSend;
            public uint     bytesSent;
            public uint     blockSize;

            /// <summary>
            /// buf holds 64 bytes, enough for one 32-byte write block.
            /// </summary>
            public tCmdDfu()
            {
                StateDFU    = EStateDFU.NotDefined;
                dirty       = false;
                Cmd         = eSubDfu.CmdDfuCrc;
                Address     = 0;
                Count       = 0;
                buf         = new byte[64];
            }

            /// <summary>
            /// Logs only real transitions, so setting the same state again on each poll writes
            /// nothing.
            /// </summary>
            public EStateDFU StateDFU 
            { 
                get
                {
                    return stateDFU;
                }
                set
                {
                    if (stateDFU != value)
                    {
                        stateDFU = value;
                        CLogger.Log.Info(string.Format("stateDFU: {0}", stateDFU));
                    }
                }
            }

            public eSubDfu Cmd;
            public uint Address;
            public uint Count;
            public byte[] buf;
            public bool dirty { get; set; }

            public string FirmwareResourceName 
            {
                get
                {
                    return firmwareResourceName;
                }
                private set
                {
                    firmwareResourceName = value;
                }
            }

            public bool IsDebug
            {
                get
                {
                    return isDebug;
                }
                private set
                {
                    isDebug = value;
                }
            }

            public byte[] Firmware
            {
                get
                {
                    return firmware;
                }
                private set
                {
                    firmware = value;
                }
            }

            /// <summary>
            /// A blank name clears the image, and a new name loads that resource and recomputes its
            /// CRC. A name equal to the current one keeps the loaded image, its CRC and its old
            /// address, so only IsDebug changes. The name is stored afterwards, which is what lets
            /// the next call spot a repeat.
            /// </summary>
            public void SetFirmware(string firmwareResourceName, uint addressFirmware, bool isDebug)
            {
                if (string.IsNullOrWhiteSpace(firmwareResourceName))
                {
                    SetFirmware(null, addressFirmware);
                }
                else if (!firmwareResourceName.Equals(this.FirmwareResourceName))
                {
                    SetFirmware(CMedDevices.GetResource(firmwareResourceName), addressFirmware);
                }

                this.FirmwareResourceName = firmwareResourceName;
                this.IsDebug = isDebug;
            }

            /// <summary>
            /// Sets the image and target address together and computes the CRC that both CRC checks
            /// compare against.
            /// </summary>
            public void SetFirmware(byte[] firmware, uint addressFirmware)
            {
                this.addressFirmware    = addressFirmware;
                this.Firmware           = firmware;
                this.crc32ResultFirmware  = CCrc32.Compute(Firmware);
            }

            /// <summary>
            /// Image length, or 0 when no image is loaded; RequestDFU treats 0 as an error.
            /// </summary>
            private int GetFirmwareCount()
            {
                if (firmware == null)
                    return 0;
                return firmware.Count();
            }

            /// <summary>
            /// Prepares a CRC request over the image's full range and restarts the 5-second resend
            /// timer. For example, a 70-byte image asks for Address = addressFirmware and Count =
            /// 70.
            /// </summary>
            private void CrcStart()
            {
                crcStartDateTime    = DateTime.Now;
                Cmd                 = eSubDfu.CmdDfuCrc;
                Address             = addressFirmware;
                Count               = (uint)GetFirmwareCount();
            }
 
            /// <summary>
            /// Prepares a run frame; Count is 0 because no data follows.
            /// </summary>
            private void RunCode(uint address)
            {
                Cmd       = eSubDfu.CmdDfuRun;
                Address    = address;
                Count      = 0;
            }

            /// <summary>
            /// Runs code at address 0, which dfuStartupAsync does just before erasing.
            /// </summary>
            private void RunBootLoaderCode()
            {
                RunCode(0x0);
            }

            /// <summary>
            /// Runs the loaded image at its own address once the device's CRC is accepted.
            /// </summary>
            private void RunTargetCode()
            {
                RunCode(this.addressFirmware);
            }

            /// <summary>
            /// Drains every synced frame that can be read now and clears the frame buffer after
            /// each one, handled or not. Only a CmdDfuResp frame acts: after the sub-command, one
            /// byte, the address and the count are skipped, the next 32-bit value is the device
            /// CRC. A match, or any value when IsDebug is set, moves to CompleteVerified and sends
            /// the run-target frame; a mismatch moves to stateIfBadCrc. Parse errors are logged and
            /// the loop goes on.
            /// </summary>
            private void WaitForCrc(CSyncStreamVL _syncStream, EStateDFU stateIfBadCrc)
            {
                var stateDFUPrev = StateDFU;
                while (_syncStream.Read() > 0 && _syncStream.IsFrameSynced())
                {
                    try
                    {
                        _syncStream.ParseBegin();

                        switch ((eCommand)_syncStream.frameCommand)
                        {
                            case eCommand.CmdDfuResp:
                                _syncStream.ParseInt8();    // ignore Cmd
                                _syncStream.ParseInt8();    // ignore Unknown
                                _syncStream.ParseInt32();   // ignore Address
                                _syncStream.ParseInt32();   // ignore Count
                                uint crc32Resp = (uint)_syncStream.ParseInt32();
                                if (crc32ResultFirmware == crc32Resp || this.IsDebug)
                                {
                                    StateDFU = EStateDFU.CompleteVerified;
                                    RunTargetCode();
                                    _syncStream.FrameOutWriteDFU();
                                }
                                else
                                {
                                    StateDFU = stateIfBadCrc;
                                }
                                break;
                        }
                    }
                    catch (Exception ex)
                    {                       
                        if (CLogger.Log != null)
                        {
                            CLogger.LogEcho.Error(ex);
                        }
                    }
                        
                    _syncStream.ClearFrameBuffer(); 
                }

                // if crc fails, send a crc every 5 seconds until it succeeds, or until something else breaks from this state
                if (stateDFUPrev == StateDFU)
                {
                    if((DateTime.Now - crcStartDateTime).TotalSeconds > 5) // resend by restart following api 
                    {
                        this.CrcStart();
                        _syncStream.FrameOutWriteDFU();
                    }
                }
            }

            /// <summary>
            /// Prepares an erase of a fixed 128 * 1024 = 131072 bytes from addressFirmware,
            /// whatever the image size.
            /// </summary>
            private void EraseStart()
            {
                Cmd       = eSubDfu.CmdDfuErase;
                Address    = addressFirmware;
                Count      = 128 * 1024;
            }

            /// <summary>
            /// Resets the counters before the first write; it must run before Programming, which
            /// reads bytesToSend and bytesSent.
            /// </summary>
            private void ProgrammingStart()
            {
                bytesToSend = GetFirmwareCount();
                bytesSent   = 0;
                blockSize   = 32;
            }

            /// <summary>
            /// Sends one 32-byte block per call and returns false once no bytes remain or the
            /// commit fails. Trace with a 70-byte image: the first two calls copy bytes 0..31 and
            /// 32..63 (bytesToSend becomes 38, then 6). The third gets -26, copies 6 bytes (iMax =
            /// 32 - 26) and zero-fills the other 26. The fourth sees -26, moves to ProgrammingEnd
            /// and sends nothing.
            /// </summary>
            private bool Programming(CSyncStreamVL _syncStream)
            {

                if (bytesToSend <= 0)
                {
                    StateDFU = EStateDFU.ProgrammingEnd;
                    return false;
                }

                Cmd         = eSubDfu.CmdDfuWrite;
                Address     = addressFirmware + bytesSent;
                Count       = blockSize;

                int i = 0;
                // Subtracted before copying, so a negative value here is how many bytes the last
                // block falls short of blockSize.
                bytesToSend -= (int)blockSize;
                int iMax = (int)blockSize;
                if (bytesToSend < 0)
                    iMax += bytesToSend;
                for (;i<iMax; i++)
                    buf[i] = firmware[bytesSent + i];
                for (; i < blockSize; i++)
                    buf[i] = 0;

                bytesSent += blockSize;

                // Every write frame carries Count = 32, including a zero-padded last block.
                return _syncStream.FrameOutWriteDFU();
            }
 
           /// <summary>
           /// Runs one step per call and is meant to be called repeatedly. It returns 0 once the
           /// update is done and the version request has gone out, -1 after CompleteErrors, and 1
           /// in every other state. Only the two wait states read from the stream; the other states
           /// only send.
           /// </summary>
           public int dfuStartupAsync(CSyncStreamVL _syncStream)
            {
                var state = StateDFU;
                switch (state)
                {
                    case EStateDFU.CompleteVerified2:
                        return 0;

                    // After the device runs the new image, asks for its version with a 64-byte
                    // padded frame, then stays in CompleteVerified2.
                    case EStateDFU.CompleteVerified:
                        _syncStream.FrameOutNew(eCommand.CmdVersion);
                        _syncStream.FrameOutPad64();
                        _syncStream.FrameOutCommit();
                        StateDFU    = EStateDFU.CompleteVerified2;
                        break;

                    case EStateDFU.CompleteErrors:
                        return -1;

                    // Starts by asking the device for the CRC of the target range; a matching CRC
                    // skips the whole erase and write, and an empty image fails at once.
                    case EStateDFU.RequestDFU:
                        if (GetFirmwareCount() <= 0)
                        {
                            StateDFU = EStateDFU.CompleteErrors;
                        }
                        else
                        {
                            CrcStart();
                            _syncStream.FrameOutWriteDFU();
                            StateDFU = EStateDFU.WaitForCrc1;
                        }
                        break;

                    case EStateDFU.WaitForCrc1:     WaitForCrc(_syncStream, EStateDFU.EraseStart);      break;
                    case EStateDFU.EraseStart:
                        RunBootLoaderCode();
                        _syncStream.FrameOutWriteDFU();
                        StateDFU    = EStateDFU.EraseEnd;
                        break;
                    case EStateDFU.EraseEnd:
                        EraseStart();
                        _syncStream.FrameOutWriteDFU();
                        StateDFU    = EStateDFU.ProgrammingStart;
                        break;
                    case EStateDFU.ProgrammingStart:
                        ProgrammingStart();
                        StateDFU    = EStateDFU.Programming;
                        break;

                    // Sends up to 20 blocks (640 bytes) per call; the next call carries on from
                    // bytesSent.
                    case EStateDFU.Programming:
                        var i = 20;
                        while(i-- > 0)
                        {
                            if (!Programming(_syncStream))
                                break;
                        }
                        break;

                    // Asks for the CRC again over the written range; a mismatch this time is
                    // final.
                    case EStateDFU.ProgrammingEnd:
                        CrcStart();
                        _syncStream.FrameOutWriteDFU();
                        StateDFU    = EStateDFU.WaitForCrc2;
                        break;
                    case EStateDFU.WaitForCrc2:     WaitForCrc(_syncStream, EStateDFU.CompleteErrors);      break;
                }

                return 1;
            }
        };

        #region data
       /// <summary>
       /// Index 0 holds the length and index 1 the command, with the payload from index 2.
       /// </summary>
       private byte[] frameOut         = new byte[256+2];
       /// <summary>
       /// Scratch bytes for one little-endian value before FrameOutWrite copies them into frameOut.
       /// </summary>
       private byte[] frameOutInt      = new byte[8];
       private int    frameOutIdx;

       /// <summary>
       /// FrameOutWriteDFU always reads this field, so the tCmdDfu whose dfuStartupAsync runs must
       /// be the CmdDfu of the stream passed to it.
       /// </summary>
       public tCmdDfu       CmdDfu      = new tCmdDfu();
       public tCmdInf       CmdInf      = new tCmdInf();

        public tCmdDop       CmdDop     = new tCmdDop();
        public tCmdPpg       CmdPpg     = new tCmdPpg();
        public tCmdPvr       CmdPvr     = new tCmdPvr();

       /// <summary>
       /// Restarted each time CommitToDevice builds an inflate frame.
       /// </summary>
       Stopwatch            stopWatch   = new Stopwatch();
        #endregion

       #region constructors
       /// <summary>
       /// With no device, frames can be built, but FrameOutCommit returns false.
       /// </summary>
       public CSyncStreamVL() : this(null)
       {
           // left empty
       }

        public CSyncStreamVL(CDevStream devStream) : base(devStream)
        {
            this.frameSizeHarmonic = 64;
        }        
        #endregion

        #region parse functions
        /// <summary>
        /// Read position in frameBuffer shared by all Parse calls; each call moves it on by the
        /// bytes it consumed.
        /// </summary>
        private int parseIdx;

        #region parse API

        /// <summary>
        /// Call once per received frame before any Parse call; reading starts past the two leading
        /// bytes, the same places outgoing frames use for length and command.
        /// </summary>
        public void ParseBegin()                
        { 
            parseIdx = 2;
        }  
        /// <summary>
        /// True once every byte up to frameCount has been consumed.
        /// </summary>
        public bool IsParseDone()               
        {  
            return parseIdx >= frameCount;
        }
        /// <summary>
        /// True when fewer than bytesRequested bytes remain: with frameCount 10, parseIdx 7 and a
        /// request of 4, 7 &gt; 6, so it reports done.
        /// </summary>
        public bool IsParseDone(int bytesRequested)
        {
            return parseIdx > frameCount - bytesRequested;
        }

        /// <summary>
        /// Little-endian 32-bit read: bytes 78 56 34 12 give 0x12345678. It reads four bytes
        /// whatever frameCount says, so check IsParseDone(4) first when the frame length is in
        /// doubt.
        /// </summary>
        public int  ParseInt32()                
        {
            int i32 = ( ( ( (int)frameBuffer[parseIdx + 3] <<8) | (int)frameBuffer[parseIdx + 2] ) <<8 | (int)frameBuffer[parseIdx + 1] ) <<8 | (int)frameBuffer[parseIdx];
            parseIdx += 4;
            return i32;
        }

        /// <summary>
        /// Little-endian signed 24-bit: the value is shifted up 8 and arithmetically back down to
        /// copy bit 23 into the top byte, so FF FF FF reads as -1 and 00 00 80 as -8388608.
        /// </summary>
        public int  ParseInt24()                
        { 
            int i24 = ( ((int)frameBuffer[parseIdx + 2] <<8) | (int)frameBuffer[parseIdx + 1] ) <<8 | (int)frameBuffer[parseIdx];
            i24 <<= 8;
            parseIdx += 3;
            return i24>>8;
        }
        /// <summary>
        /// Little-endian signed 16-bit: FF 7F gives 32767 and 00 80 gives -32768.
        /// </summary>
        public int ParseInt16()                 
        {  
            int i16 = (ushort)(((ushort)frameBuffer[parseIdx + 1] << 8) | (ushort)frameBuffer[parseIdx]);
            parseIdx += 2;
            return (short)i16;
        }
        /// <summary>
        /// Unsigned, 0 to 255; returns the byte just passed.
        /// </summary>
        public byte ParseInt8()                 
        {  
            int i8 = frameBuffer[parseIdx];
            parseIdx += 1;
            return frameBuffer[parseIdx - 1];
        }
        /// <summary>
        /// Advances by skip bytes without reading them.
        /// </summary>
        public void ParseSkip8(int skip)
        {
            parseIdx += skip;
        }


        /// <summary>
        /// Big-endian signed 24-bit, unlike ParseInt24: 80 00 00 gives -8388608 and 00 00 01 gives
        /// 1.
        /// </summary>
        public int ParseIntAdc24()
        {
            int i24 = ((frameBuffer[parseIdx] << 8 | frameBuffer[parseIdx + 1]) << 8 | frameBuffer[parseIdx + 2]) << 8;
            parseIdx += 3;
            return i24 >> 8;
        }

        /// <summary>
        /// Decodes two signed 24-bit values packed into six bytes: d0 takes bytes 1, 0, 3 from high
        /// to low, and d1 takes bytes 2, 5, 4. Each is built in the top 24 bits and divided by 256,
        /// which is exact because the low byte is zero and keeps the sign; FF in all three d0 slots
        /// gives 0xFFFFFF00 = -256, then -1. It reads only from its arguments and leaves the field
        /// parseIdx to the public overload.
        /// </summary>
        private void ParseIntAdc24Pair(byte[] frameBuffer, int parseIdx, out int d0, out int d1)
        {
            uint i32 = (uint)frameBuffer[parseIdx + 1];
            i32 <<= 8;
            i32 |= frameBuffer[parseIdx + 0];
            i32 <<= 8;
            i32 |= frameBuffer[parseIdx + 3];
            i32 <<= 8;
            d0 = ((int)i32) / 256;

            i32 = (uint)frameBuffer[parseIdx + 2];
            i32 <<= 8;
            i32 |= frameBuffer[parseIdx + 5];
            i32 <<= 8;
            i32 |= frameBuffer[parseIdx + 4];
            i32 <<= 8;
            d1 = ((int)i32) / 256;
 
            parseIdx += 3 + 3;
        }

        /// <summary>
        /// Advances the read position by the six bytes the pair occupies.
        /// </summary>
        public void ParseIntAdc24Pair(out int d0, out int d1)
        {
            ParseIntAdc24Pair(frameBuffer, parseIdx, out d0, out d1);
            parseIdx += 3 + 3;
        }

        /// <summary>
        /// First puts expected into the d0 slots (bytes 1, 0, 3) with zeros elsewhere and checks
        /// that d0 == expected and d1 == 0. It then moves the same three bytes into the d1 slots
        /// (2, 5, 4) and checks the reverse, returning the number of mismatches, 0 to 2.
        /// </summary>
        private int UnitTest_ParseIntAdc24Pair(byte[] buf, int expected, bool verbose)
        {
            int cntErrs = 0;

            // little test of first 3 bytes only, and zeroes in second set

            buf[0] = (byte)(expected >> 8);
            buf[1] = (byte)(expected >> 16);
            buf[2] = 0x00;

            buf[3] = (byte)(expected >> 0);
            buf[4] = 0x00;
            buf[5] = 0x00;

            int e, v;
            ParseIntAdc24Pair(buf, 0, out e, out v);
            if (expected != e || v != 0x00)
            {
                cntErrs++;
            }

            // little test of 2nd 3 bytes in second set, and vice versa

            buf[2] = buf[1];
            buf[4] = buf[3];

            buf[5] = buf[0];
            buf[0] = 0x00;
            buf[1] = 0x00;
            buf[3] = 0x00;

            ParseIntAdc24Pair(buf, 0, out e, out v);
            if (e != 0x00 || expected != v)
            {
                cntErrs++;
            }

            return cntErrs;
        }

        /// <summary>
        /// Adds up the helper's mismatch counts in cntErrs for 1, 256, 65536 and -1.
        /// </summary>
        public void UnitTest_ParseIntAdc24Pair()
        {
            bool verbose = false;
            byte[] buf = new byte[8];   // data and need 2 extra bytes to load 24 bit data
            int cntErrs = 0;

            int expected = 1;
            cntErrs += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);
            expected = 256;
            cntErrs += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);
            expected = 256 * 256;
            cntErrs += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);
            expected = -1;
            cntErrs += UnitTest_ParseIntAdc24Pair(buf, expected, verbose);
            for (var i = -8388608; i < 8388607; i++)
            {
                cntErrs += UnitTest_ParseIntAdc24Pair(buf, expected, false);
            }
        }


        /// <summary>
        /// Reads bytes as characters until a zero byte, which is consumed, or the end of the frame;
        /// each byte becomes the char with the same code, so no multi-byte text decoding takes
        /// place.
        /// </summary>
        public string ParseString()             
        {
            StringBuilder str = new StringBuilder((int)frameCount);

            while (!IsParseDone())     // now we are using C style null (zero) terminated strings
            {
                var ch = (char)frameBuffer[parseIdx++];
                if (ch == 0) break;
                str.Append(ch);
            }

            return str.ToString();
        }
        #endregion
        #endregion

        #region frame out functions

        /// <summary>
        /// Starts a new frame and drops any bytes not yet committed; byte 0 is filled in later by
        /// FrameOutCommit.
        /// </summary>
        public void FrameOutNew(eCommand Command)    
        {
            frameOut[1] = (byte)Command;
            frameOutIdx  = 2;
        }

        /// <summary>
        /// Pads with zeros to the next multiple of 64: frameOutIdx 12 gets 52 zeros to reach 64, 64
        /// gets none, and 70 gets 58 to reach 128.
        /// </summary>
        public void FrameOutPad64() 
        {
            var i = frameOutIdx & 0x3F;
            if (i == 0)
                return;
            i = 64 - i;
            while (i-- > 0)
                FrameOutWrite8(0);
        }

        /// <summary>
        /// Sends frameOutIdx bytes. Byte 0 becomes frameOutIdx - 1, the count after the length
        /// byte, so a 64-byte padded frame stores 63. Returns false when there is no device or
        /// before FrameOutNew has run.
        /// </summary>
        public bool FrameOutCommit() 
        {
            if (devStream == null)
                return false;
            if (frameOutIdx < 2)
                return false;
            
            frameOut[0] = (byte)(frameOutIdx-1);

            return devStream.Write(frameOut, 0, frameOut[0] + 1);
        }

        /// <summary>
        /// Appends count bytes; if they would run past frameOut, nothing is written and false is
        /// returned, leaving the frame as it was.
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
        /// Narrow writes keep only the low bytes of the int, so FrameOutWrite8(0x1FF) writes just
        /// 0xFF.
        /// </summary>
        public bool FrameOutWrite8 (int data)      { return FrameOutWrite((ulong)data, 1); }
        public bool FrameOutWrite16(int data)      { return FrameOutWrite((ulong)data, 2); }
        public bool FrameOutWrite24(int data)      { return FrameOutWrite((ulong)data, 3); }
        public bool FrameOutWrite32(int data)      { return FrameOutWrite((ulong)data, 4); }
        public bool FrameOutWrite  (byte data)     { return FrameOutWrite((ulong)data, 1); }
        public bool FrameOutWrite  (ushort data)   { return FrameOutWrite((ulong)data, 2); }
        public bool FrameOutWrite  (uint data)     { return FrameOutWrite((ulong)data, 4); }
        public bool FrameOutWrite  (ulong data)    { return FrameOutWrite(data, 8); }
        /// <summary>
        /// Emits dataLength bytes low byte first, capped at 8: FrameOutWrite16(0x1234) appends 34,
        /// then 12.
        /// </summary>
        public bool FrameOutWrite  (ulong data, int dataLength)
         {
 
             if (dataLength > 8)
                 dataLength = 8;
 
             for (var i=0; i<dataLength; i++)
             {
                 frameOutInt[i] = (byte)data;
                 data >>= 8;
            }
 
             return FrameOutWrite(frameOutInt, 0, dataLength);
         }

        /// <summary>
        /// Sends CmdDfu as one 64-byte frame: length, 0x06, sub-command, a zero byte, then Address
        /// and Count as 32-bit little-endian values. For CmdDfuWrite, Count bytes from buf follow.
        /// The header ends at index 12, so a 32-byte write reaches 44 before padding. Logs and
        /// returns false when the commit fails.
        /// </summary>
        public bool FrameOutWriteDFU()
        {
            bool ret = true;

            FrameOutNew(eCommand.CmdDfu);
            FrameOutWrite8((byte)CmdDfu.Cmd);
            FrameOutWrite8(0);
            FrameOutWrite32((int)CmdDfu.Address);
            FrameOutWrite32((int)CmdDfu.Count);

            if (CmdDfu.Cmd == eSubDfu.CmdDfuWrite)
            {
                FrameOutWrite(CmdDfu.buf, 0, (int)CmdDfu.Count);
            }

            FrameOutPad64();

            if (!FrameOutCommit())
            {
                CLogger.LogEcho.Error("FrameOutWriteDFU:FrameOutCommit");
                ret = false;
            }

            return ret;
        }

        /// <summary>
        /// Picks a 2048 stream buffer while Doppler or PVR is on and 64 otherwise; it runs only
        /// after a modality frame is sent.
        /// </summary>
        private void AdjustBufferSize()
        {
            if (devStream != null)
                devStream.BufferSize = CmdDop.Cmd != 0x00 || CmdPvr.Cmd != 0x00 ? 2048 : 64;
        }
        /// <summary>
        /// Sends at most two frames per call: an inflate frame when CmdInf is dirty, then, when any
        /// of them is dirty, one modality frame that always carries CmdDop, CmdPpg and CmdPvr
        /// together. Flags are cleared before sending, so a failed commit shows only in the false
        /// return and is not resent on the next call. With nothing dirty, it sends nothing and
        /// returns true.
        /// </summary>
        public bool CommitToDevice()
        {
            bool ret = true;

            if (CmdInf.dirty ||
                CmdDop.dirty ||
                CmdPpg.dirty ||
                CmdPvr.dirty)
            {
                if (CmdInf.dirty)
                {
                    stopWatch.Restart();
                    CmdInf.dirty = false;
                    FrameOutNew(eCommand.CmdInflate);
                    FrameOutWrite8((byte)CmdInf.Cmd);
                    FrameOutWrite8(CmdInf.Keepalive);
                    // Right and Left go out as zero whenever the inflate command is CmdOff,
                    // whatever the fields hold.
                    FrameOutWrite8(CmdInf.Cmd == eCommandInf.CmdOff ? 0 : CmdInf.Right);
                    FrameOutWrite8(CmdInf.Cmd == eCommandInf.CmdOff ? 0 : CmdInf.Left);
                    FrameOutWrite8(CmdInf.Preset);
                    FrameOutWrite8(CmdInf.BleedRate);
                    FrameOutWrite32((int)CmdInf.calCRC32);
                    FrameOutWrite16(CmdInf.calPump300);
                    FrameOutWrite16(CmdInf.calRightHi);
                    FrameOutWrite16(CmdInf.calRightLo);
                    FrameOutWrite16(CmdInf.calLeftHi);
                    FrameOutWrite16(CmdInf.calLeftLo);
                    FrameOutWrite16(CmdInf.calBleedHi);
                    FrameOutWrite16(CmdInf.calBleedLo);
                    // The inflate frame reaches index 26 (2 header bytes, 6 bytes, a 4-byte CRC
                    // and seven 16-bit values) and is padded to 64.
                    FrameOutPad64();
                    if (!FrameOutCommit())
                    {
                        CLogger.LogEcho.Error("FrameOutCommit");
                        ret = false;
                    }
                }
                if (CmdDop.dirty ||
                    CmdPpg.dirty ||
                    CmdPvr.dirty)
                {
                    CmdDop.dirty = false;
                    CmdPpg.dirty = false;
                    CmdPvr.dirty = false;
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
                        ret = false;
                    }
                    AdjustBufferSize();
                }
            }
            return ret;
        }
        #endregion
    }
}
