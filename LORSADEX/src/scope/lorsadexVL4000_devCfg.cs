/*
 * Decodes infrared remote-control input reported by the device and forwards each new key press.
 * Device frames reach ProcessFrame, which routes NewRemoteEvent frames to ParseRemote; each
 * 24-byte record there carries an already decoded address, command and protocol for remote 0 or 1.
 * Each remote has its own parser, which either accepts such decoded values or rebuilds NEC and
 * Sony codes from raw mark and space widths, counting every recognised press in KeyCount. A press
 * is forwarded to CMedDevices.Remote only while KeyCount differs from KeyCountAck, and the caller
 * then sets KeyCountAck, so each press is sent once. Timestamps come from the device's millisecond
 * clock, anchored to wall time by a static base shared by all parsers.
 */
using System.Xml.Serialization;
using System;

using LORSADEX.Properties;
using lorsadex.data.scope;
using lorsadex.scope;
using lorsadex.scope.devices;
using lorsadex.scope.devices.lorsadexVL4000;
using drabetia.share.utils;

namespace LORSADEX.scope {
    /**** cfgInputRemote ******************************************/
    internal class CModuleRemote : CModule {
        /// <summary>
        /// Registers this module under the Remote module kind of its parent device.
        /// </summary>
        public CModuleRemote(CMedDevice parentMedDevice) : base(wave.eModule.Remote,parentMedDevice) {} //constructorCModuleRemote
    }
}


namespace LORSADEX.scope.devices {
    public class CParseIR {
        /// <summary>
        /// Device clock value of the most recent key press, read by GetKeyPressedTimeStamp.
        /// </summary>
        private int mSecClk;
        /// <summary>
        /// Static, so every parser shares one anchor pairing a device clock value with
        /// DateTime.Now. Zero marks the anchor as unset.
        /// </summary>
        private static int mSecClkBase;
        private static DateTime KeyTimeStampBase;

        public enum eIRParseState { NotDefined, StartFrame, StartNec, StartSony, BitMark, BitSpace, RepeatNec }
        public enum eIRProtocol { NotDefined = 0, Nec = 1, Sony12 = 2, Sony15 = 4, Sony20 = 8 }

        public bool IsParsed { get; private set; }
        public eRemoteProtocol Protocol { get; private set; }
        public uint ParsedBits { get; private set; }
        public uint ParsedBitsLast { get; private set; }
        public uint ParsedBitCount { get; private set; }
        public uint ParsedErrorCount { get; private set; }
        public eIRParseState ParseState { get; private set; }
        public uint Command { get; private set; }
        public uint Address { get; private set; }
        public uint KeyCount { get; private set; }
        /// <summary>
        /// True after a press has been counted but not yet acknowledged by setting KeyCountAck.
        /// </summary>
        public bool KeyCountNew { get { return KeyCount != KeyCountAck; } }
        public uint KeyCountAck { get; set; }

        /// <summary>
        /// Decoded input: the values are taken as given and always count as a press, so the result
        /// is always true.
        /// </summary>
        public bool Parse(int mSecClk, uint address, uint command, eRemoteProtocol protocol) {
            Address = address;
            Command = command;
            Protocol = protocol;
            SetKeyPressed(mSecClk);
            return true;
        } //endParse

        /// <summary>
        /// Raw input arrives as one call per mark or space of width uSec. Space widths choose the
        /// frame type: over 10000, or 3001 to 8000, resets; 8001 to 10000 starts NEC; 2001 to 3000
        /// starts Sony; 2000 or less is a data-bit space.
        /// </summary>
        public bool Parse(int mSecClk, bool isSpace, uint uSec) {
            if (isSpace) {
                if (uSec > 10000) {
                    ResetState(eRemoteProtocol.NotDefined, eIRParseState.NotDefined);
                } else if (uSec > 8000) {
                    // Starting NEC does not clear the bit buffer. Pending bits are cleared by a
                    // long NEC mark or after 32 bits.
                    Protocol = eRemoteProtocol.Nec;
                    ParseState = eIRParseState.StartNec;
                    IsParsed = false;
                } else if (uSec > 3000) {
                    ResetState(eRemoteProtocol.NotDefined, eIRParseState.NotDefined);
                } else if (uSec > 2000) {
                    ResetState(eRemoteProtocol.Sony12, eIRParseState.StartSony);
                } else {
                    switch (Protocol) {
                        case eRemoteProtocol.Nec:
                            break;
                        case eRemoteProtocol.Sony12:
                        case eRemoteProtocol.Sony15:
                        case eRemoteProtocol.Sony20:
                            // Sony bits are read from the space width: a width over 1000 is a one,
                            // and a width under 500 also counts an error. Each bit is shifted in
                            // at bit 19, so the first bit received ends up lowest.
                            if (uSec < 500) ParsedErrorCount++;
                            ParsedBits >>= 1;
                            ParsedBitCount++;
                            if (uSec > 1000) ParsedBits |= 0x80000u;
                            if (ParsedBitCount == 12) {
                                switch (Protocol) {
                                    case eRemoteProtocol.Sony12:
                                        // After 12 bits, the first bit sits at bit 8, so shifting
                                        // 8 more places the 12-bit code at bits 0 to 11. The low 7
                                        // bits are the command and the next 5 the address.
                                        ParsedBits >>= 8;
                                        break;
                                    case eRemoteProtocol.Sony15:
                                        ParsedBits >>= 5;
                                        break;
                                }
                                Command = ParsedBits & 0x7Fu;
                                Address = ParsedBits >> 7;
                                SetKeyPressed(mSecClk);
                            }
                            break;
                        default:
                            ParsedErrorCount++;
                            break;
                    }
                    ParseState = eIRParseState.BitSpace;
                }
            } else {
                // A mark over 20000 closes the frame and reports IsParsed as true without further
                // decoding.
                if (uSec > 20000) {
                    ParseState = eIRParseState.StartFrame;
                    IsParsed = true;
                    return true;
                }
                switch (Protocol) {
                    case eRemoteProtocol.Nec:
                        // NEC marks: over 4000 is a leader that restarts decoding; 2001 to 4000 is
                        // a repeat that counts another press of the last Address and Command; 2000
                        // or less is a data bit, which is a one when over 1400.
                        if (uSec > 4000) {
                            if (ParseState != eIRParseState.StartNec) ParsedErrorCount++;
                            ResetState(eRemoteProtocol.Nec, eIRParseState.StartNec);
                        } else if (uSec > 2000) {
                            ParseState = eIRParseState.RepeatNec;
                            SetKeyPressed(mSecClk);
                        } else {
                            ParsedBits >>= 1;
                            ParsedBitCount++;
                            if (uSec > 1400) {
                                ParsedBits |= 0x80000000u;
                            } else if (uSec < 400) {
                                ParsedErrorCount++;
                            }
                            // The 32 bits arrive least significant first, as address, inverted
                            // address, command, inverted command. A byte that does not match its
                            // inverse counts an error. Example: 0xEF10FE01 gives Address 0x01 and
                            // Command 0x10, with both checks passing.
                            if (ParsedBitCount == 32) {
                                Address = ParsedBits & 0xFFu;
                                if (Address != ((~ParsedBits >> 8) & 0xFFu)) ParsedErrorCount++;
                                Command = (ParsedBits >> 16) & 0xFFu;
                                if (Command != ((~ParsedBits >> 24) & 0xFFu)) ParsedErrorCount++;
                                SetKeyPressed(mSecClk);
                                // The completed code is kept in ParsedBitsLast, and the buffer is
                                // cleared for the next frame.
                                ParsedBitsLast = ParsedBits;
                                ParsedBits = 0;
                                ParsedBitCount = 0;
                            }
                        }
                        break;
                }
                ParseState = eIRParseState.BitMark;
            }
            // IsParsed stays true from a recognised press until a reset or NEC start clears it, so
            // callers check KeyCountNew to send each press only once.
            return IsParsed;
        } //endParse

        private void SetKeyPressed(int mSecClk) {
            this.mSecClk = mSecClk;
            // The first press seen by any parser anchors the shared device clock to wall time.
            if (mSecClkBase == 0) {
                KeyTimeStampBase = DateTime.Now;
                mSecClkBase = mSecClk;
            }
            KeyCount++;
            IsParsed = true;
        } //endSetKeyPressed

        public DateTime GetKeyPressedTimeStamp() {
            // Example: with a base clock of 5000 at anchor time T and a press at 7500, the result
            // is T plus 2500 ms.
            int mSecElapsed = mSecClk - mSecClkBase;
            return KeyTimeStampBase.AddMilliseconds(mSecElapsed);
        } //endGetKeyPressedTimeStamp

        private void ResetState(eRemoteProtocol protocol, eIRParseState parseState) {
            Protocol = protocol;
            ParseState = parseState;
            Command = 0;
            ParsedBits = 0;
            ParsedBitCount = 0;
            ParsedErrorCount = 0;
            IsParsed = false;
        } //endResetState

    }//endClassCParseIR
}//endNamespace


namespace LORSADEX.scope.devices.lorsadexVL4000 {
    using static LORSADEX.scope.devices.lorsadexVL4000.CSyncStream;

    internal class CModRemote : CModuleRemote, IModVL4000 {
        private CSyncStreamVL syncStream;
        CParseIR[] ParseIR;

        public CModRemote(CMedDevice parentMedDevice, CSyncStreamVL syncStream) : base(parentMedDevice) {
            this.syncStream = syncStream;

            // Slots 0 and 1 match remote index 0 and 1 in the device data, and each keeps its own
            // parse state and key counts.
            ParseIR = new CParseIR[2];
            ParseIR[0] = new CParseIR();
            ParseIR[1] = new CParseIR();
        }

        void IModVL4000.RequestInfo() {
        }

        private void ParseRemoteRaw() {
            syncStream.ParseBegin();
            // Requires 6 header bytes: sequence, command, and a 32-bit device clock shared by
            // every pulse that follows.
            if (syncStream.IsParseDone(6)) {
                 CLogger.Log.Error("Remote Parse Packet error: no header bytes");
                return;
            }

            syncStream.ParseUInt8(); //frame sequence
            syncStream.ParseUInt8(); //frame command

            int mSecClk = syncStream.ParseInt32();
            while (!syncStream.IsParseDone(4)) {
                uint parseData = syncStream.ParseUInt32();
                // The top four bits are flags and the low 28 bits the width. A word needs exactly
                // one of space or mark and exactly one remote bit, or it is skipped. Example:
                // 0x50000234 is a space of width 564 on remote 0.
                bool isSpace = (parseData & 0x10000000u) != 0;
                bool isMark = (parseData & 0x20000000u) != 0;
                bool isRemoteZero = (parseData & 0x40000000u) != 0;
                bool isRemoteOne = (parseData & 0x80000000u) != 0;

                if ((isSpace && isMark) ||
                    (isRemoteZero && isRemoteOne)) continue;  //conflicting flags

                if ((!isSpace && !isMark) ||
                    (!isRemoteZero && !isRemoteOne)) continue;  //missing flags

                int remoteIndex = isRemoteZero ? 0 : 1;

                uint pulseWidth = parseData & 0x0FFFFFFFu;

                if (ParseIR[remoteIndex].Parse(mSecClk, isSpace,
                                              pulseWidth) && ParseIR[remoteIndex].KeyCountNew) {
                    ParseIR[remoteIndex].KeyCountAck = ParseIR[remoteIndex].KeyCount;
                    //SendIRCommand
                    CMedDevices.Remote.SendRemoteCommand(remoteIndex, ParseIR[remoteIndex].GetKeyPressedTimeStamp(), 
                        ParseIR[remoteIndex].Protocol, ParseIR[remoteIndex].Command, 
                        ParseIR[remoteIndex].Address, onErrorRepeat: false);
                }
            }

        } //endParseRemoteRaw

        private void ParseRemote() {
            syncStream.ParseBegin();
            // Only the 2-byte header is required; a frame with no records forwards nothing.
            if (syncStream.IsParseDone(2)) {
                 CLogger.Log.Error("Remote Parse Packet error: no header bytes");
                return;
            }

            syncStream.ParseUInt8(); //frame sequence
            syncStream.ParseUInt8(); //frame command
            // Each record reads six 4-byte fields, matching the 24 passed to IsParseDone.
            while (!syncStream.IsParseDone(4 * 6)) {
                int remoteIndex = syncStream.ParseInt32();
                int mSecClk = syncStream.ParseInt32();
                uint address = syncStream.ParseUInt32();
                uint command = syncStream.ParseUInt32();
                uint protocol = syncStream.ParseUInt32();
                uint isRepeat = syncStream.ParseUInt32();

                // Indices outside 0 and 1 have no parser and are skipped.
                if (remoteIndex < 0 || remoteIndex > 1) continue;
                if (isRepeat > 0) continue;// ignore repeats, handled by Parse()

                CParseIR parseIR = ParseIR[remoteIndex];
                // Decoded input always counts a new press, so every accepted record is
                // acknowledged and forwarded with its timestamp.
                if (parseIR.Parse(mSecClk, address, command, (eRemoteProtocol)protocol) && parseIR.KeyCountNew) {
                    parseIR.KeyCountAck = parseIR.KeyCount;
                    //SendIRCommand
                    CMedDevices.Remote.SendRemoteCommand(remoteIndex, parseIR.GetKeyPressedTimeStamp(),
                        parseIR.Protocol, parseIR.Command, parseIR.Address, false);
                }
            }

        } //endParseRemote

        int IModVL4000.ProcessFrame() {
            // Only NewRemoteEvent frames are handled, returning 0; any other command returns -1.
            switch ((eFrameCommand)syncStream.frameCommand) {
                case eFrameCommand.NewRemoteEvent:
                    ParseRemote();
                    break;
                default:
                    return -1;
            } //endSwitchCommand

            return 0;
        }

    }//endClassCModRemote
}//endNamespace
