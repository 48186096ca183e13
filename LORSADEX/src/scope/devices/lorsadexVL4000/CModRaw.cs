/*
 * Exposes the device's raw I/O. ProcessFrame decodes raw-data frames into CPU and external ADC,
 * port and DAC input arrays, writing the slice chosen by each frame's type index. It then
 * refreshes the parent's battery and charger voltages from the CPU ADC readings. CommitToDevice
 * sends port and DAC outputs in a raw command frame only when dirty and a device stream exists. It
 * also drives an echo speed test: TestDevStreamSpeed arms counters and waits until CommitToDevice
 * has sent the requested echo frames, while ProcessFrame counts the echoes that return.
 */
using lorsadex.data.scope.wave;
using lorsadexVL.COM;
using drabetia.share.utils;
using System;
using System.Runtime.CompilerServices;

namespace lorsadex.scope.devices.lorsadexVL4000
    {
    public interface IModRaw
        {
        }

    public class CModRaw : CModuleRaw, IModRaw, IModVL4000
        {
        /// <summary>
        /// Members take the default values 0 to 3 in the order listed.
        /// </summary>
        public enum eDacIdx
            {
            right,
            left,
            pump,
            volume
            }

        /// <summary>
        /// Each member combines one low bit from 0 to 6 with bit 8, bit 9 or both; for example, mp7
        /// is 1 + 256 + 512 = 769.
        /// </summary>
        public enum eIdxBits
            {
            zero = 0,
            pump = 1 << 6 | 1 << 8, // 832 
            mp1 = 1 << 0 | 1 << 9,  // 513
            mp2 = 1 << 1 | 1 << 9,  // 514
            mp3 = 1 << 2 | 1 << 9,  // 516
            mp4 = 1 << 3 | 1 << 9,  // 520
            mp5 = 1 << 4 | 1 << 9,  // 528
            mp6 = 1 << 5 | 1 << 9,  // 544
            mp7 = 1 << 0 | 1 << 8 | 1 << 9,  // 769
            mp8 = 1 << 1 | 1 << 8 | 1 << 9,  // 770
            mp9 = 1 << 2 | 1 << 8 | 1 << 9,  // 772
            mp10 = 1 << 3 | 1 << 8 | 1 << 9, // 776
            mp11 = 1 << 4 | 1 << 8 | 1 << 9, // 784
            mp12 = 1 << 5 | 1 << 8 | 1 << 9, // 800
            }


        private CSyncStreamVL syncStream;
        /// <summary>
        /// Sent as the first byte of each raw command frame; it is Off until Power turns the module
        /// On and selects Echo.
        /// </summary>
        internal CSyncStreamVL.eCommandRaw Cmd;

        /// <summary>
        /// EchoFrameOn is set by TestDevStreamSpeed and cleared by CommitToDevice once the transmit
        /// count reaches the requested count. EchoFrameCountRx is incremented in ProcessFrame for
        /// each echo frame received.
        /// </summary>
        public bool EchoFrameOn;
        public int  EchoFrameCountRequested;
        public int  EchoFrameCountTx;
        public int  EchoFrameCountRx;

        public CModRaw(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice)
            {
            this.syncStream = syncStream;

            Cmd = CSyncStreamVL.eCommandRaw.CmdOff;
            }


        /// <summary>
        /// 4095 is the largest 12-bit value.
        /// </summary>
        public short MaxDAC { get { return 4095; } }

        /// <summary>
        /// Converts a CPU ADC count to volts as count × reference / divider, rounded to two
        /// decimals. The reference is 3.0, or 3.3 when the model is RevD7, which CModSys sets from
        /// the part response. The divider is 6.3882e6 / 2390 ≈ 2672.9, so a count of 4000 at 3.0
        /// gives 4000 × 3.0 / 2672.9 ≈ 4.49.
        /// </summary>
        public override float AdcCpuGetVoltage(uint adc)
            {
            int valueADC = AdcCpuGet(adc);
            const double AdcReferenceDefault = 3.0d;
            double AdcReference = AdcReferenceDefault;
            mdVL4000 dev = parentMedDevice as mdVL4000;
            if (dev.ModelDevice == mdVL4000.eModelDevice.RevD7)
                {
                AdcReference = 3.3;
                }

            const double voltageDivider = 6.3882e6d / 2390;
            return (float)Math.Round((double)valueADC * (AdcReference / voltageDivider), 2);
            }

        public override float AdcCpuGetVoltageBattery()
            {
            return AdcCpuGetVoltage((uint)CSyncStreamVL.eADC.batteryLevel);
            }

        public override float AdcCpuGetVoltageCharger()
            {
            return AdcCpuGetVoltage((uint)CSyncStreamVL.eADC.chargerLevel);
            }

        void IModVL4000.RequestInfo()
            {
            }
            
        /// <summary>
        /// Handles raw-data and echo-test frames, and returns -1 for anything else so another
        /// module can take it.
        /// </summary>
        int IModVL4000.ProcessFrame()
            {
            CSyncStreamVL.eCommand eCmdCode = (CSyncStreamVL.eCommand)(byte)syncStream.frameCommand;

            switch (eCmdCode)
                {
                case CSyncStreamVL.eCommand.CmdDataRaw:
                    syncStream.ParseBegin();
                    // The type index selects which slice of each input array this frame carries.
                    // CPU entries go to typeIdx × 4 through typeIdx × 4 + 3, so typeIdx 2 fills
                    // _AdcCpu[8..11]. Indexes past the end of an array are skipped.
                    int typeIdx = syncStream.ParseInt8();
                    syncStream.ParseInt8();

                    // Every field is read only if enough bytes remain, so a short frame fills only
                    // its leading fields, starting with the clock.
                    if (!syncStream.IsParseDone(4))
                        {
                        _Clock = syncStream.ParseInt32();
                        }

                    for (int i = 0; i < 4; ++i)     // AdcCpu[16]
                        {
                        if (!syncStream.IsParseDone(4))
                            {
                            int raw = syncStream.ParseInt32();
                            int idx = typeIdx * 4 + i;

                            if (idx < _AdcCpu.Length)
                                {
                                _AdcCpu[idx] = raw;
                                }
                            }
                        }

                    // Each step reads a 24-bit right/left pair plus a discarded 16-bit word, 8
                    // bytes in all. It stores the pair at typeIdx × 4 + i × 2, so typeIdx 1 fills
                    // _AdcExt[4..7]. The Length − 1 bound keeps idx + 1 in range.
                    for (int i = 0; i < 2; ++i)     // AdcExt[8]
                        {
                        if (!syncStream.IsParseDone(8))
                            {
                            int right, left;
                            syncStream.ParseIntAdc24Pair(out right, out left);
                            syncStream.ParseInt16();

                            int idx = typeIdx * 4 + i * 2;

                            if (idx < _AdcExt.Length - 1)
                                {
                                _AdcExt[idx]    = right;
                                _AdcExt[idx + 1] = left;
                                }
                            }
                        }

                    // Recomputed on every raw frame from whatever values sit at the battery and
                    // charger indexes, which an earlier frame may have written.
                    parentMedDevice.Battery = AdcCpuGetVoltageBattery();
                    parentMedDevice.Charger = AdcCpuGetVoltageCharger();

                    for (int i = 0; i < 4; ++i)     // PortCpu_In[16]
                        {
                        if (!syncStream.IsParseDone(1))
                            {
                            var b = syncStream.ParseUInt8();
                            int idx = typeIdx * 4 + i;

                            if (idx < _PortCpu_In.Length)
                                {
                                _PortCpu_In[idx] = b;
                                }
                            }
                        }

                    for (int i = 0; i < 4; ++i)     //  PortExt_In[8]
                        {
                        if (!syncStream.IsParseDone(1))
                            {
                            var b = syncStream.ParseUInt8();
                            int idx = typeIdx * 4 + i;

                            if (idx < _PortExt_In.Length)
                                {
                                _PortExt_In[idx] = b;
                                }
                            }
                        }

                    for (int i = 0; i < 4; ++i)     // DacCpu_In[16]
                        {
                        if (!syncStream.IsParseDone(2))
                            {
                            var d = syncStream.ParseInt16();
                            int idx = typeIdx * 4 + i;

                            if (idx < _DacCpu_In.Length)
                                {
                                _DacCpu_In[idx] = d;
                                }
                            }
                        }

                    for (int i = 0; i < 4; ++i)     //  DacExt_In[8]
                        {
                        if (!syncStream.IsParseDone(2))
                            {
                            var d = syncStream.ParseInt16();
                            int idx = typeIdx * 4 + i;

                            if (idx < _DacExt_In.Length)
                                {
                                _DacExt_In[idx] = d;
                                }
                            }
                        }

                    // Incremented once per raw frame, whatever its size.
                    enqueuedBytes += 1;

                    break;
                case CSyncStreamVL.eCommand.CmdEchoSpeedTest:
                    // The echo payload is not read; only arrivals are counted.
                    syncStream.ParseBegin();
                    EchoFrameCountRx++;
                    break;

                default:
                    return -1;
                }
            return 0;
            }


        /// <summary>
        /// Off selects CmdOff. Going from On to Standby returns before the dirty flag is set.
        /// Turning On selects CmdEcho and reinitializes the data arrays.
        /// </summary>
        public override void Power(ePower power)
            {
            base.Power(power);

            if (this.power == ePower.Off)
                {
                Cmd = CSyncStreamVL.eCommandRaw.CmdOff;
                }
            else
                {
                if (power == ePower.Standby && powerLast == ePower.On)
                    {
                    return;
                    }

                if (this.power == ePower.On)
                    {
                    Cmd = CSyncStreamVL.eCommandRaw.CmdEcho;
                    InitData();
                    }
                }

            dirty = true;
            }


        public override void HotCycle()
            {
            base.HotCycle();
            }


        public override void HotSwap()
            {
            base.HotSwap();
            }


        /// <summary>
        /// Frame layout: the command byte, the side index, 8 CPU port bytes, 8 external port bytes,
        /// 8 CPU DAC words and 8 external DAC words, then padding from FrameOutPad64. Dirty is
        /// cleared before writing, so the frame goes out once per change.
        /// </summary>
        public override void CommitToDevice()
            {
            if (dirty && syncStream.devStream != null)
                {
                dirty = false;
                syncStream.FrameOutNew(CSyncStreamVL.eCommand.CmdRaw);
                syncStream.FrameOutWrite8((byte)Cmd);

                // The side index is fixed at 0, so only the first 8 entries of each port array are
                // sent.
                int sideIdx = 0;

                syncStream.FrameOutWrite8(sideIdx);
                for (int i = 0; i < 8; i++)
                    {
                    syncStream.FrameOutWrite8(_PortCpu[sideIdx + i]);
                    }
                for (int i = 0; i < 8; i++)
                    {
                    syncStream.FrameOutWrite8(_PortExt[sideIdx + i]);
                    }
                for (int i = 0; i < 8; i++)
                    {
                    syncStream.FrameOutWrite16(_DacCpu[i]);
                    }
                for (int i = 0; i < 8; i++)
                    {
                    syncStream.FrameOutWrite16(_DacExt[i]);
                    }
                syncStream.FrameOutPad64();
                syncStream.FrameOutCommit();
                }

            // Testing with 31 time frames x 16 frames of echo data on LAN. 
            // PC can do ~24.5K OUT frames/second and ~24.5K loopback IN frames/second.
            // Device ~20.7K OUT frames/second. Beware!
            if (EchoFrameOn)
                {
                // Sends at most 16 echo frames per call. Tx is incremented before the check, so
                // with 1000 requested, frames go out for counts 1 to 999 and the test stops at
                // 1000 without sending, 999 frames in total.
                for (int j = 0; j < 16; j++) // 4+1KB
                    {
                    EchoFrameCountTx++;

                    if (EchoFrameCountTx >= EchoFrameCountRequested)
                        {
                        EchoFrameOn = false;
                        break;
                        }

                    syncStream.FrameOutNew(CSyncStreamVL.eCommand.CmdEchoSpeedTest);
                    // Fills the frame with 31 copies of the current transmit count, 62 bytes; per
                    // the inline note, this plus 2 more bytes makes 64.
                    for (int i = 0; i < (64 - 2) / 2; i++) // 2+2x31=64
                        {
                        syncStream.FrameOutWrite16(EchoFrameCountTx);
                        }
                    syncStream.FrameOutCommit();
                    }
                }
            }


        /// <summary>
        /// Resets the counters, arms the test, then polls every 10 ms until CommitToDevice clears
        /// EchoFrameOn, so CommitToDevice must keep being called elsewhere meanwhile. The result is
        /// echoed bytes per second: 999 echoes in 500 ms give 999 × 64 × 1000 / 500 = 127,872.
        /// </summary>
        public override int TestDevStreamSpeed()
            {
            int speedTest;
            DateTime start = DateTime.Now;

            EchoFrameCountRequested = 10 * 100;
            EchoFrameCountRx = 0;
            EchoFrameCountTx = 0;
            EchoFrameOn = true;

            // And Wait for the test complete...
            while (EchoFrameOn)
                {
                System.Threading.Thread.Sleep(10);
                }

            TimeSpan t = DateTime.Now - start;

            speedTest = (int)((double)(EchoFrameCountRx * 64 * 1000) / t.TotalMilliseconds);

            return speedTest;
            }

        };

    }
