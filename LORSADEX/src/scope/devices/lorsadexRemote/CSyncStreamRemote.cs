/*
 * Turns a byte stream from a remote-control receiver into key commands. IsFrameSynced searches the
 * received bytes for a CR LF terminator and accepts a frame only when a known header byte sits 8,
 * 6 or 3 bytes before the LF. ProcessKey then reads that header at index 0 and the ASCII hex pairs
 * after it to get the system code and key. It either hands the KeyMap command to
 * OnKeyPressedHandler or forwards the raw codes to CMedDevices.Remote. KeyMap holds 32 key codes
 * and is rebuilt whenever RemoteModel changes.
 */
using System;
using System.Globalization;
using drabetia.share.devstream;

namespace lorsadex.scope.devices.lorsadexRemote
{
    internal class CSyncStreamRemote : CSyncStreamFixed
    {
        /// <summary>
        /// Backing field for RemoteModel; it starts at zero, and the setter's change test compares
        /// against it.
        /// </summary>
        private int remoteModel;

        /// <summary>
        /// Indexed by the numeric key code parsed from a frame; entries that the active layout does
        /// not assign hold NoCommand.
        /// </summary>
        private readonly eRemoteCommand[] KeyMap;

        public CSyncStreamRemote() : this(null) { }

        public CSyncStreamRemote(CDevStream devStream):base(9, 9, devStream)
        {
            KeyMap = new eRemoteCommand[32];
            ProtocolFilter = ProtocolFilterDefault;
            RemoteModel = RemoteModelDefault;
            // The setter skips InitKeyMap when the new value equals the field, which is still zero
            // here, so this explicit call makes sure the map is built even if the default model's
            // value is zero.
            InitKeyMap();
        }


        // KeyMap is order per Remote Control manufacturer
        private void InitKeyMap()
        {
            int i;
            // Clearing first matters because neither layout assigns every index, and a model
            // switch would otherwise keep codes left over from the previous layout.
            for (i = 0; i < KeyMap.Length; i++)
            {
                KeyMap[i] = eRemoteCommand.NoCommand;
            }
            switch (RemoteModel)
            {
                case (int)mdRemote.eRemoteModel.UIR2: InitKeyMapUIR2(); break;
                case (int)mdRemote.eRemoteModel.UIR3: InitKeyMapUIR3(); break;
                // Any model value not listed falls back to the UIR2 layout.
                default: InitKeyMapUIR2(); break; // UIR2
            }
        }

        private void InitKeyMapUIR2()
        {
            KeyMap[00] = eRemoteCommand.Inflate;
            KeyMap[01] = eRemoteCommand.Freeze;
            KeyMap[02] = eRemoteCommand.SystemCode;
            KeyMap[03] = eRemoteCommand.Deflate;
            KeyMap[04] = eRemoteCommand.Save;
            KeyMap[05] = eRemoteCommand.Escape;
            KeyMap[06] = eRemoteCommand.TabLeft;
            KeyMap[07] = eRemoteCommand.ArrowU;
            // Index 8 is the only position that varies: TabRight for UIR2, and Escape for any
            // other model value that reaches this method through InitKeyMap's default case.
            switch (RemoteModel)
            {
                case (int)mdRemote.eRemoteModel.UIR2:
                    KeyMap[08] = eRemoteCommand.TabRight;
                    break;
                default: // UIR3
                    KeyMap[08] = eRemoteCommand.Escape;
                    break;
            }
            KeyMap[09] = eRemoteCommand.ArrowL;
            KeyMap[10] = eRemoteCommand.Enter;
            KeyMap[11] = eRemoteCommand.ArrowR;
            KeyMap[12] = eRemoteCommand.Mute;
            KeyMap[13] = eRemoteCommand.ArrowD;
            KeyMap[14] = eRemoteCommand.AutoSizePosition;
            KeyMap[15] = eRemoteCommand.VolumeU;
            KeyMap[16] = eRemoteCommand.PositionU;
            KeyMap[17] = eRemoteCommand.SizeU;
            KeyMap[18] = eRemoteCommand.VolumeD;
            KeyMap[19] = eRemoteCommand.PositionD;
            KeyMap[20] = eRemoteCommand.SizeD;
            KeyMap[21] = eRemoteCommand.F5;
            KeyMap[22] = eRemoteCommand.F6;
            KeyMap[23] = eRemoteCommand.F7;
            // Indices 24 and 26 to 31 are not assigned in this layout and stay NoCommand.
            KeyMap[25] = eRemoteCommand.F8;
        }

        private void InitKeyMapUIR3()
        {
            // In this layout every index whose remainder by 4 is 3 (3, 7, 11, and so on up to 31)
            // is skipped and keeps NoCommand.
            KeyMap[00] = eRemoteCommand.VolumeU;
            KeyMap[01] = eRemoteCommand.PositionU;
            KeyMap[02] = eRemoteCommand.SizeU;
            KeyMap[04] = eRemoteCommand.VolumeD;
            KeyMap[05] = eRemoteCommand.PositionD;
            KeyMap[06] = eRemoteCommand.SizeD;
            KeyMap[08] = eRemoteCommand.Mute;
            KeyMap[09] = eRemoteCommand.F8;
            KeyMap[10] = eRemoteCommand.AutoSizePosition;
            KeyMap[12] = eRemoteCommand.Inflate;
            KeyMap[13] = eRemoteCommand.Freeze;
            KeyMap[14] = eRemoteCommand.Save;
            KeyMap[16] = eRemoteCommand.TabLeft;
            KeyMap[17] = eRemoteCommand.ArrowU;
            KeyMap[18] = eRemoteCommand.TabRight;
            KeyMap[20] = eRemoteCommand.ArrowL;
            KeyMap[21] = eRemoteCommand.Enter;
            KeyMap[22] = eRemoteCommand.ArrowR;
            KeyMap[24] = eRemoteCommand.Deflate;
            KeyMap[25] = eRemoteCommand.ArrowD;
            KeyMap[26] = eRemoteCommand.Escape;
            KeyMap[28] = eRemoteCommand.F5;
            KeyMap[29] = eRemoteCommand.F6;
            KeyMap[30] = eRemoteCommand.F7;
        }


        /// <summary>
        /// Returns the index of the LF in the first CR LF pair within the first frameCount bytes,
        /// or -1 if there is none; for example, bytes 0x4E 0x31 0x0D 0x0A give 3.
        /// </summary>
        private int FindSyncFrameEnd()
        {
            int sizeOfRcvBuf = frameCount;
            int maxIdx = sizeOfRcvBuf - 1;
            // Stopping one short of the end keeps i + 1 inside the received bytes; with zero or
            // one byte the loop does not run.
            for (int i = 0; i < maxIdx; i++)
            {
                if (frameBuffer[i] == 0x0d && frameBuffer[i + 1] == 0x0a) return i + 1;
            }
            return -1;
        }

        /// <summary>
        /// Accepts three layouts ending in CR LF: a header plus 6 bytes (header at LF-8), a header
        /// plus 4 bytes (LF-6) and a header plus 1 byte (LF-3), tried longest first. On a match it
        /// passes the header index to ClearFrameBuffer and returns true; ProcessKey later expects
        /// the header at index 0.
        /// </summary>
        public override bool IsFrameSynced()
        {
            int frameEndIdx;
            if ((frameEndIdx = FindSyncFrameEnd()) < 0) return false;

            if (frameEndIdx > 0 && frameBuffer[frameEndIdx - 1] == 0x0d)
            {
                // Example: a 9-byte frame at the start of the buffer has its LF at 8, so the
                // header is checked at index 0.
                if (frameEndIdx >= 8)
                {
                    int idx = frameEndIdx - 8;
                    byte header = frameBuffer[idx];
                    if (header == 0x4E || header == 0x54)
                    {
                        ClearFrameBuffer(idx);
                        return true;
                    }
                }
                if (frameEndIdx >= 6)
                {
                    int idx = frameEndIdx - 6;
                    byte header = frameBuffer[idx];
                    if (header == 0x42 || header == 0x4D || header == 0x52 || header == 0x53)
                    {
                        ClearFrameBuffer(idx);
                        return true;
                    }
                }
                // The shortest layout has one byte after the header; ProcessKey treats it as an
                // NEC repeat because its LF lands at index 3.
                if (frameEndIdx >= 3)
                {
                    int idx = frameEndIdx - 3;
                    byte header = frameBuffer[idx];
                    if (header == 0x4E)
                    {
                        ClearFrameBuffer(idx);
                        return true;
                    }
                }
            }
            // No layout matched, so the index just past this LF is passed on, moving the search
            // beyond this terminator.
            ClearFrameBuffer(frameEndIdx + 1); // Advance in FrameBuffer
            return false;
        }

        internal bool NewKey { get; set; }
        internal int LastKey { get; set; }
        internal int RepeatKeyCount { get; set; }

        /// <summary>
        /// True only while the repeat countdown is at zero and no fresh key has been flagged;
        /// KeyPressed is the same test but also true when NewKey is set.
        /// </summary>
        internal bool IsRepeat { get { return RepeatKeyCount == 0 && !NewKey; } }

        internal int NoKeyPressedCount { get; set; }


        internal int ProtocolFilter { get; set; }

        /// <summary>
        /// Assigning a different model rebuilds KeyMap at once; assigning the current value does
        /// nothing.
        /// </summary>
        internal int RemoteModel
        {
            get { return remoteModel; }
            set
            {
                if (!remoteModel.Equals(value))
                {
                    remoteModel = value;
                    InitKeyMap();
                }
            }
        }

        /// <summary>
        /// As decimal text this is "110", which ctlConfig uses as the ProtocolFilter config
        /// default.
        /// </summary>
        internal static int ProtocolFilterDefault { get { return 0x6e; } }

        internal static int RemoteModelDefault { get { return (int)mdRemote.eRemoteModel.UIR2; } }

        /// <summary>
        /// Static, so one value is shared by every instance.
        /// </summary>
        internal static int SystemCodeCount { get; set; }

        /// <summary>
        /// Static and shared; ctlConfig shows it as the proposed protocol id when a SystemCode key
        /// arrives.
        /// </summary>
        internal static int SystemCodeProtocol { get; set; }

        /// <summary>
        /// Reads the two bytes at idx and idx+1 as an ASCII hex number; for example, '1','A' gives
        /// 26. Returns -1 when idx is 0 or not below frameBufferSize - 3. If the bytes are not hex,
        /// int.TryParse sets code to 0, so the result is 0, not -1.
        /// </summary>
        private int ParseCodeNum(int idx)
        {
            int code = -1;
            if (idx > 0 && idx < frameBufferSize - 3)
            {
                int.TryParse($"{(char)frameBuffer[idx]}{(char)frameBuffer[idx + 1]}",
                    System.Globalization.NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code);
            }
            return code;
        }

        /// <summary>
        /// Expects the frame to start at index 0, as IsFrameSynced leaves it. Headers 0x4E and 0x54
        /// are decoded as NEC and any other header as Sony12; the system code always comes from
        /// bytes 1-2.
        /// </summary>
        internal void ProcessKey()
        {
            byte frameHeader = frameBuffer[0];
            int idxFrameEnd = FindSyncFrameEnd();
            int systemCode = ParseCodeNum(1);
            int keyPressed;
            bool isRepeat = false;

            eRemoteProtocol remoteProtocol;
            // Sony12 frames carry the key in bytes 3-4 and do not update LastKey, so the
            // parameterless MappedKey reflects only NEC keys.
            if (frameHeader != 0x4E && frameHeader != 0x54)
            {
                remoteProtocol = eRemoteProtocol.Sony12;
                keyPressed = ParseCodeNum(3);
            }
            else
            {
                // An LF at index 3 marks the one-byte repeat frame, which carries no codes, so the
                // previous NEC key is replayed with system code 0.
                if (idxFrameEnd == 3)
                {
                    systemCode = 0;
                    keyPressed = LastKey;
                    isRepeat = true;
                }
                else
                {
                    // Bytes 3-4 are parsed but the value is dropped; the key is in bytes 5-6.
                    ParseCodeNum(3);
                    keyPressed = ParseCodeNum(5);
                    LastKey = keyPressed;
                }
                remoteProtocol = eRemoteProtocol.Nec;
            }
            // A registered handler takes the key in place of SendRemoteCommand; the two are never
            // both called for one frame.
            if (Raise_OnKeyPressedHandler(keyPressed)) return;
            // A -1 from ParseCodeNum becomes uint.MaxValue in these unchecked casts.
            CMedDevices.Remote.SendRemoteCommand(0, DateTime.Now, remoteProtocol, (uint)keyPressed, (uint)systemCode, isRepeat);
        }
        internal bool KeyPressed() { return NewKey || RepeatKeyCount == 0; }
        /// <summary>
        /// Counts NoKeyPressedCount down by one per call; once it is zero or below, RepeatKeyCount
        /// is set to 5, which makes IsRepeat false and KeyPressed depend on NewKey alone.
        /// </summary>
        internal void NoKeyPressedCheck()
        {
            if (NoKeyPressedCount <= 0) RepeatKeyCount = 5;
            else NoKeyPressedCount--;
        }

        // Map the remote key press to a command
        private eRemoteCommand MappedKey(int key)
        {
            // Codes outside 0 to 31, including the -1 from a failed parse, map to NoCommand
            // instead of indexing past the array.
            if (key < 0 || key >= KeyMap.Length) return eRemoteCommand.NoCommand;
            return KeyMap[key];
        }

        /// <summary>
        /// Maps the last NEC key that ProcessKey stored.
        /// </summary>
        internal eRemoteCommand MappedKey()
        {
            return MappedKey(LastKey);
        }

        internal Action<eRemoteCommand> OnKeyPressedHandler { get; set; }

        /// <summary>
        /// Returns true when a handler consumed the key, which makes ProcessKey skip
        /// SendRemoteCommand.
        /// </summary>
        private bool Raise_OnKeyPressedHandler(int keyPressed)
        {
            if (OnKeyPressedHandler != null)
            {
                OnKeyPressedHandler(MappedKey(keyPressed));
                return true;
            }
            return false;
        }
    }
}
