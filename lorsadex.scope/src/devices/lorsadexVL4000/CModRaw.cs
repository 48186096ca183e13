/*
 * Gives direct low-level access to the VL4000 hardware: raw data frames fill banks of CPU and
 * external ADC, port and DAC readback arrays, and the battery and charger voltages come from two
 * CPU ADC entries. When dirty is set, CommitToDevice sends one CmdRaw frame holding the command
 * byte, port outputs and DAC outputs. It also sends echo frames for the link speed test in
 * batches. TestDevStreamSpeed starts the echo run and waits until CommitToDevice has sent the
 * requested count, then turns the number of echoes received into a byte rate.
 */
using System;
using System.Threading;

using drabetia.share.utils;
using lorsadex.data.scope.wave;
namespace lorsadex.scope.devices.lorsadexVL4000
{
    public class CModRaw : CModuleRaw, IModVL4000
    {
        private CSyncStreamVL syncStream;
        /// <summary>
        /// Mode byte sent first in each CmdRaw frame; Power switches it between CmdOff and CmdEcho.
        /// </summary>
        internal CSyncStreamVL.eCommandRaw Cmd;
        public enum eDacIdx
        {
            right = 0, left, pump, volume
        }
        public enum eIdxBits
        {
            zero = 0,
            pump = 0x340,
            mp1 = 0x201,
            mp2 = 0x202,
            mp3 = 0x204,
            mp4 = 0x208,
            mp5 = 0x210,
            mp6 = 0x220,
            mp7 = 0x301,
            mp8 = 0x302,
            mp9 = 0x304,
            mp10 = 0x308,
            mp11 = 0x310,
            mp12 = 0x320
        }

        public short MaxDAC => 4095;

        public CModRaw(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice)
        {
            this.syncStream = syncStream;
            Cmd = CSyncStreamVL.eCommandRaw.CmdOff;
        }

        /// <summary>
        /// Echo test state shared between TestDevStreamSpeed, which starts and waits,
        /// CommitToDevice, which sends and stops, and ProcessFrame, which counts replies.
        /// </summary>
        public bool EchoFrameOn;
        public int EchoFrameCountRequested;
        public int EchoFrameCountTx;
        public int EchoFrameCountRx;

        public override float AdcCpuGetVoltage(uint adc)
        {
            // Multiplies the raw ADC count by a fixed factor and rounds the result to two decimal
            // places.
            return (float)Math.Round(AdcCpuGet(adc) *.0011232047522370104, 2);
        }
        public override float AdcCpuGetVoltageBattery()
        {
            return AdcCpuGetVoltage(1u);
        }
        public override float AdcCpuGetVoltageCharger()
        {
            return AdcCpuGetVoltage(2u);
        }

        void IModVL4000.RequestInfo()
        {
        }

        int IModVL4000.ProcessFrame()
        {
            CSyncStreamVL.eCommand cmd = (CSyncStreamVL.eCommand)syncStream.frameCommand;
            switch(cmd)
            {
                case CSyncStreamVL.eCommand.CmdDataRaw:
                    {
                        // The first byte selects a bank of four entries, and every array below is
                        // indexed buf * 4 + ch; for example, buf 1 and channel 2 go to index 6.
                        // Each field is read only if enough bytes remain, and indexes outside an
                        // array are skipped.
                        syncStream.ParseBegin();
                        int buf = syncStream.ParseInt8();
                        syncStream.ParseInt8();   //read reserved
                        if (!syncStream.IsParseDone(4)) // full clock
                        {
                            _Clock = syncStream.ParseInt32();
                        }

                        for (int ch = 0; ch < 4; ch++)
                        {
                            if (!syncStream.IsParseDone(4))
                            {
                                int idx = (buf * 4) + ch;
                                if (idx < _AdcCpu.Length)
                                {
                                    _AdcCpu[idx] = syncStream.ParseInt32();
                                }
                            }
                        }

                        for (int ch = 0; ch < 2; ch++)
                        {
                            // Each external ADC channel takes 8 bytes: a pair of 24-bit values
                            // followed by a 16-bit word that is discarded. The pair fills two
                            // neighbouring entries; for example, buf 1 and channel 1 fill indexes
                            // 6 and 7.
                            if (!syncStream.IsParseDone((3 + 3 + 2)))
                            {
                                syncStream.ParseIntAdc24Pair(out int low, out int high);
                                syncStream.ParseInt16();
                                int idx = (buf * 4) + (ch * 2);
                                if (idx < (_AdcExt.Length - 1))
                                {
                                    _AdcExt[idx] = low;
                                    _AdcExt[idx + 1] = high;
                                }
                            }
                        }

                        // Battery and charger are refreshed after the CPU ADC values of this frame
                        // have been stored, and they read entries 1 and 2.
                        parentMedDevice.Battery = AdcCpuGetVoltageBattery();
                        parentMedDevice.Charger = AdcCpuGetVoltageCharger();

                        for (int ch = 0; ch < 4; ch++)
                        {
                            if (!syncStream.IsParseDone(1))
                            {
                                byte data = syncStream.ParseInt8();
                                int idx = (buf * 4) + ch;
                                if (idx < _PortCpu_In.Length)
                                {
                                    _PortCpu_In[idx] = data;
                                }
                            }
                        }

                        for (int ch = 0; ch < 4; ch++)
                        {
                            if (!syncStream.IsParseDone(1))
                            {
                                byte data = syncStream.ParseInt8();
                                int idx = (buf * 4) + ch;
                                if (idx < _PortExt_In.Length)
                                {
                                    _PortExt_In[idx] = data;
                                }
                            }
                        }

                        for (int ch = 0; ch < 4; ch++)
                        {
                            if (!syncStream.IsParseDone(2))
                            {
                                int data = syncStream.ParseInt16();
                                int idx = (buf * 4) + ch;
                                if (idx < _DacCpu_In.Length)
                                {
                                    _DacCpu_In[idx] = (short)data;
                                }
                            }
                        }

                        for (int ch = 0; ch < 4; ch++)
                        {
                            if (!syncStream.IsParseDone(2))
                            {
                                int data = syncStream.ParseInt16();
                                int idx = (buf * 4) + ch;
                                if (idx < _DacExt_In.Length)
                                {
                                    _DacExt_In[idx] = (short)data;
                                }
                            }
                        }
                        enqueuedBytes++;
                    }
                    break;
                case CSyncStreamVL.eCommand.CmdEchoSpeedTest:
                    {
                        syncStream.ParseBegin();
                        // Each echo frame that comes back is counted, and TestDevStreamSpeed turns
                        // that count into a rate.
                        EchoFrameCountRx++;
                    }
                    break;
                default: return -1; // unrecognized type
            }
            return 0;
        }
        public override void Power(ePower power)
        {
            base.Power(power);

            if (this.power == ePower.off)
            {
                Cmd = CSyncStreamVL.eCommandRaw.CmdOff;
            }
            else
            {
                // Moving from on to hold keeps the current mode and returns without setting the
                // dirty flag.
                if (power == ePower.hold && powerLast == ePower.on)
                {
                    return;
                }
                if (this.power == ePower.on)
                {
                    Cmd = CSyncStreamVL.eCommandRaw.CmdEcho;
                    // Turning on selects echo mode and resets the module data through InitData
                    // before the frame is sent.
                    InitData();
                }
            }
            dirty = true;
        }
        public override void HotCycle()
        {
            base.HotCycle();
            // Hot cycle and hot swap both force the raw module off, so the next CommitToDevice
            // sends CmdOff.
            Power(ePower.off);
        }
        public override void HotSwap()
        {
            base.HotSwap();
            Power(ePower.off);
        }
        public override void CommitToDevice()
        {
            // The dirty flag is cleared before writing, so a change made while this frame is being
            // built is sent on the next call.
            if (dirty && syncStream.devStream != null)
            {
                dirty = false;
                syncStream.FrameOutNew(CSyncStreamVL.eCommand.CmdRaw);
                syncStream.FrameOutWrite8((byte)Cmd);
                //Write cpu dac(8), ext(8)

                int idx = 0;
                syncStream.FrameOutWrite8((byte)(idx));
                for (int i = 0; i < 8; i++) syncStream.FrameOutWrite8(_PortCpu[idx + i]);
                for (int i = 0; i < 8; i++) syncStream.FrameOutWrite8(_PortExt[idx + i]);
                for (int i = 0; i < 8; i++) syncStream.FrameOutWrite16(_DacCpu[i]);
                for (int i = 0; i < 8; i++) syncStream.FrameOutWrite16(_DacExt[i]);
                syncStream.FrameOutPad64();
                syncStream.FrameOutCommit();
            }
            if(EchoFrameOn)
            {
                // At most 16 echo frames go out per call. The counter rises before the check, so a
                // request for 1000 sends frames 1 through 999, and at 1000 echo mode stops.
                for(int c = 0; c < 16; c++)
                {
                    EchoFrameCountTx++;
                    if(EchoFrameCountTx >= EchoFrameCountRequested)
                    {
                        EchoFrameOn = false;
                        break;
                    }
                    syncStream.FrameOutNew(CSyncStreamVL.eCommand.CmdEchoSpeedTest);
                    for(int i = 0; i < 31; i++)
                    {
                        syncStream.FrameOutWrite16(EchoFrameCountTx);
                    }
                    syncStream.FrameOutCommit();
                }
            }
        }

        public override int TestDevStreamSpeed()
        {
            var dtStart = DateTime.Now;
            EchoFrameCountRequested = 1000;
            EchoFrameCountRx = 0;
            EchoFrameCountTx = 0;
            EchoFrameOn = true;
            while (EchoFrameOn)
            {
                Thread.Sleep(10);
            }
            var timeSpan = DateTime.Now - dtStart;
            // Treats each received echo as 64 bytes and gives bytes per second; for example, 999
            // replies in 500 ms give 999 * 64 * 1000 / 500 = 127872.
            return (int)((EchoFrameCountRx * 64 * 1000) / timeSpan.TotalMilliseconds);
        }
    }
}
