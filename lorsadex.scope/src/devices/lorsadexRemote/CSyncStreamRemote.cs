/*
 * Turns the remote control's byte stream into frames, and frames into remote commands.
 * IsFrameSynced aligns the buffer on a frame ending in CR LF, and ProcessKey parses the frame's
 * protocol and key code. The key then either goes to OnKeyPressedHandler or through repeat
 * tracking, which KeyPressed, IsRepeat, NoKeyPressedCheck and MappedKey read afterwards. A 32-slot
 * table, rebuilt when RemoteModel changes, maps codes to commands. The system-code counters are
 * static, so all instances share them, and the configuration controls read SystemCodeProtocol
 * directly.
 */
using drabetia.share.devstream;
using drabetia.share.utils;
using System;
using System.Globalization;

namespace lorsadex.scope.devices.lorsadexRemote
{
    #region CSyncStreamRemote
    // Synchronizes byte stream to frames for the remote control
    internal class CSyncStreamRemote : CSyncStreamFixed
    {
        //===========================================================
        // Key codes

        private const int KeyMap_Freeze = 1;
        /// <summary>
        /// These codes steer ProcessKey only; the command a code yields comes from KeyMap, so for
        /// example code 6 gives TabLeft and code 8 gives TabRight or Escape.
        /// </summary>
        private const int KeyMap_SystemCode = 2;
        private const int KeyMap_Deflate = 3;
        private const int KeyMap_Save = 4;
        private const int KeyMap_Menu = 6;
        private const int KeyMap_Escape = 8;
        private const int KeyMap_Mute = 12;
        private const int KeyMap_AutoSizePosition = 14;
        private const int KeyMap_F5 = 21;
        private const int KeyMap_F6 = 22;
        private const int KeyMap_F7 = 23;
        private const int KeyMap_F8 = 25;
        private const int KeyMap_Inflate = 0;
        private const int KeyMap_ArrowU = 7;
        private const int KeyMap_ArrowL = 9;
        private const int KeyMap_Enter = 10;
        private const int KeyMap_ArrowR = 11;
        private const int KeyMap_ArrowD = 13;
        private const int KeyMap_VolumeU = 15;
        private const int KeyMap_PositionU = 16;
        private const int KeyMap_SizeU = 17;
        private const int KeyMap_VolumeD = 18;
        private const int KeyMap_PositionD = 19;
        private const int KeyMap_SizeD = 20;

        //===========================================================
        // Constructors

        public CSyncStreamRemote() : this(null) { }
        /// <summary>
        /// KeyMap must exist before RemoteModel is set, since the setter calls InitKeyMap. The
        /// setter skips equal values and remoteModel starts at 0, so the final InitKeyMap call
        /// fills the table even when the default model is 0.
        /// </summary>
        public CSyncStreamRemote(CDevStream devStream) : base(9, 9, devStream) {  // frameBufferSize, frameCountMax
            KeyMap = new eRemoteCommand[32];
            ProtocolFilter = ProtocolFilterDefault;
            RemoteModel = RemoteModelDefault;
            InitKeyMap();
        }

        //===========================================================
        // Model

        private int remoteModel;

        /// <summary>
        /// Indexed by key code 0..31; the slots InitKeyMap leaves unset (24 and 26..31) hold
        /// NoCommand.
        /// </summary>
        private readonly eRemoteCommand[] KeyMap;

        private void InitKeyMap()
        {
            for (int i=0; i < KeyMap.Length; i++)
            {
                KeyMap[i] = eRemoteCommand.NoCommand;
            }
            KeyMap[0] = eRemoteCommand.Inflate;
            KeyMap[1] = eRemoteCommand.Freeze;
            KeyMap[2] = eRemoteCommand.SystemCode;
            KeyMap[3] = eRemoteCommand.Deflate;
            KeyMap[4] = eRemoteCommand.Save;
            KeyMap[5] = eRemoteCommand.Escape;
            KeyMap[6] = eRemoteCommand.TabLeft;
            KeyMap[7] = eRemoteCommand.ArrowU;
            switch ((mdRemote.eRemoteModel)RemoteModel)
            {
                case mdRemote.eRemoteModel.M4000:
                    KeyMap[8] = eRemoteCommand.TabRight;
                    break;
                default:
                    KeyMap[8] = eRemoteCommand.Escape;
                    break;
            }
            KeyMap[9] = eRemoteCommand.ArrowL;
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
            KeyMap[25] = eRemoteCommand.F8;
        }

        // 'LF'
        private int FindSyncFrameEnd()
        {
            for (int i=0; i < frameCount; i++)
            {
                if (frameBuffer[i] == (byte)'\n')
                {
                    return i;
                }
            }
            return -1;
        }

        /// <summary>
        /// Accepts two layouts ending in CR LF, checking the longer first: N or T, six bytes, CR LF
        /// (9 bytes), or B, M, R or S, four bytes, CR LF (7 bytes). The index given to
        /// ClearFrameBuffer is that of the letter, which ProcessKey then reads as frameBuffer[0].
        /// </summary>
        public override bool IsFrameSynced()
        {
            int idx = FindSyncFrameEnd();
            if (idx >= 0)
            {
                if (idx > 0)
                {
                    if (frameBuffer[idx] == '\n' && frameBuffer[idx-1] == '\r')  // 'CR LF'
                    {
                        if (idx >= 8) {
                            if (frameBuffer[idx-8] == 'N' || frameBuffer[idx-8] == 'T') {
                                ClearFrameBuffer(idx-8);
                                return true;
                            }
                        }
                        if (idx >= 6) {
                            int eidx = idx-6;
                            switch ((char)frameBuffer[eidx])
                            {
                                case 'B':
                                case 'M':
                                case 'R':
                                case 'S':
                                    ClearFrameBuffer(eidx);
                                    return true;
                            }
                        }
                    }
                }
                // Reached for an LF with no CR before it, or with no known letter at either
                // offset; the index past the LF goes to ClearFrameBuffer and false is returned.
                ClearFrameBuffer(idx + 1);
            }
            return false;
        }

        internal bool NewKey { get; set; }

        internal int LastKey { get; set; }
        internal int RepeatKeyCount { get; set; }
        /// <summary>
        /// True once a held key has used up its repeat delay on a frame that did not start a new
        /// key.
        /// </summary>
        internal bool IsRepeat {
            get { return RepeatKeyCount == 0 && !NewKey; }
        }
        internal int NoKeyPressedCount { get; set; }

        // default 'n' = 110
        internal int ProtocolFilter { get; set; }

        internal int RemoteModel { 
            get { return remoteModel;  }
            set { 
                if (!remoteModel.Equals(value)) {
                    remoteModel = value;
                    InitKeyMap();
                }
            }
        }

        internal static int ProtocolFilterDefault { get { return 110; } }   // 'n'

        internal static int RemoteModelDefault { get { return (int)mdRemote.eRemoteModel.M4000; } }

        // System key count threshold transition, system code seems to be sent more than once
        internal static int SystemCodeCount { get; set; }

        // Protocol of the last received system key
        internal static int SystemCodeProtocol { get; set; }

        /// <summary>
        /// Reads two ASCII hex digits starting at idx, so '6','E' give 0x6E = 110, the default
        /// ProtocolFilter. Returns -1 when idx is outside 1..frameBufferSize-4, which is 1..5 here
        /// and holds the offsets 1, 3 and 5 that ProcessKey uses.
        /// </summary>
        private int ParseCodeNum(int idx)
        {
            int code = -1;
            if (idx > 0 && idx < frameBufferSize - 3)
            {
                Int32.TryParse(String.Format("{0}{1}", (char)frameBuffer[idx], (char)frameBuffer[idx + 1]), NumberStyles.HexNumber, CultureInfo.InvariantCulture, out code);
            }
            return code;
        }

        internal void ProcessKey()
        {
            byte version = frameBuffer[0];

            int protocol = ParseCodeNum(1);
            // The key code sits at bytes 5-6 in N and T frames and at bytes 3-4 in the shorter
            // ones; bytes 1-2 are the protocol.
            int code = ParseCodeNum((version == 'N' || version == 'T') ? 5 : 3);
            if (code == KeyMap_SystemCode)
            {
                SystemCodeCount++;
                SystemCodeProtocol = protocol;
            } else
            {
                SystemCodeCount = 0;
            }

            // The 21st system-code frame in a row passes from any protocol: the threshold is
            // KeyMap_SizeD's value, 20, and any other code resets the count to 0.
            if (protocol == ProtocolFilter || SystemCodeCount > KeyMap_SizeD) {
                // With a handler attached, the mapped command goes straight to it and repeat
                // tracking is reset; LastKey and NoKeyPressedCount stay as they were.
                if (Raise_OnKeyPressedHandler(code)) {
                    NewKey = false;
                    RepeatKeyCount = 5;
                } else {
                    // Handle key repeat
                    if (LastKey == code) {
                        NewKey = false;
                        if (RepeatKeyCount > 0) {
                            // Only arrows, Enter, Inflate, volume, position and size keys count
                            // down. For a held arrow, frame 1 sets NewKey and a count of 5, frames
                            // 2-6 take the count to 0, and from frame 6 on KeyPressed is true on
                            // every frame; other keys report only their first frame.
                            switch (code) {
                                case KeyMap_Inflate:
                                case KeyMap_ArrowU:
                                case KeyMap_ArrowL:
                                case KeyMap_Enter:
                                case KeyMap_ArrowR:
                                case KeyMap_ArrowD:
                                case KeyMap_VolumeU:
                                case KeyMap_PositionU:
                                case KeyMap_SizeU:
                                case KeyMap_VolumeD:
                                case KeyMap_PositionD:
                                case KeyMap_SizeD:
                                    RepeatKeyCount--;
                                    break;
                            }
                        }
                    } else {
                        NewKey = true;
                        RepeatKeyCount = 5;
                    }
                    // Hold last key for 7 no key pressed queries
                    LastKey = code;
                    NoKeyPressedCount = 7;
                }
            }
        }

        internal bool KeyPressed()
        {
            return NewKey || RepeatKeyCount == 0;
        }

        /// <summary>
        /// Each call counts down the hold that ProcessKey set. After seven calls without a new
        /// ProcessKey, the eighth forgets LastKey and restores the delay, so pressing the same key
        /// again counts as new.
        /// </summary>
        internal void NoKeyPressedCheck()
        {
            if (NoKeyPressedCount > 0)
            {
                NoKeyPressedCount--;
            }
            else
            {
                LastKey = -1;
                RepeatKeyCount = 5;
            }
        }

        /// <summary>
        /// Codes outside the table, including the -1 set by NoKeyPressedCheck, give NoCommand.
        /// </summary>
        private eRemoteCommand MappedKey(int key)
        {
            if (key >= 0 && key < KeyMap.Length) {
                return KeyMap[key];
            } else {
                return eRemoteCommand.NoCommand;
            }
        }

        internal eRemoteCommand MappedKey()
        {
            return MappedKey(LastKey);
        }

        internal Action<eRemoteCommand> OnKeyPressedHandler { get; set; }

        private bool Raise_OnKeyPressedHandler(int keyPressed) 
        {
            if (OnKeyPressedHandler != null) {
                OnKeyPressedHandler.Invoke(MappedKey(keyPressed));
                return true;
            } else {
                return false;
            }
        }
    }
    #endregion
}
