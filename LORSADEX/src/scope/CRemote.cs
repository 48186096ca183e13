/*
 * Turns raw infrared remote frames into application commands and delivers them either to a single
 * capturing handler or, after debouncing, to subscribers of the data-enqueued event. A decoded
 * frame enters through SendRemoteCommand with protocol, address and command code. The protocol and
 * address are matched against the list of remote definitions, and the matched definition's model
 * picks a 32-entry key map that turns the code into a command. If a capture handler is installed
 * it gets every mapped frame at once. Otherwise, for a matched remote, KeyPressed decides from
 * timing state kept across calls (LastCommand, KeyTimeStampLast, RepeatKeyCount) whether the frame
 * is reported, and frames from unmatched remotes reach only a capture handler.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using drabetia.share.utils;
using drabetia.share.devstream;
using System.Windows;
using System.Diagnostics;
using System.Windows.Controls;
using Newtonsoft.Json.Serialization;

namespace lorsadex.scope
{
    public class CRemote
    {
        /// <summary>
        /// Command of the previous accepted frame; KeyPressed compares against it to tell a new key
        /// from a held one, and resets it to NoCommand after a pause of more than 200 ms.
        /// </summary>
        public eRemoteCommand LastCommand;
        /// <summary>
        /// Timestamp of the last frame KeyPressed accepted; gaps are measured from here, not from
        /// the last frame received.
        /// </summary>
        public DateTime KeyTimeStampLast = DateTime.Now;

        /// <summary>
        /// Lookup tables from raw command code (0 to 31) to command, one per remote model.
        /// </summary>
        eRemoteCommand[] KeyMap3;
        eRemoteCommand[] KeyMap4;
        eRemoteCommand[] KeyMapUnetixs;

        bool NewKey;
        /// <summary>
        /// Repeats of a held key still to be swallowed before it starts auto-repeating; set to 5 on
        /// each new key and counted down only for repeatable commands.
        /// </summary>
        int RepeatKeyCount;

        Stopwatch stopWatch;

        public delegate void RemoteEventHandler(object sender, CRemoteEventArgs args);

        public CRemote()
        {
            // Definitions are searched in this order and the first enabled one whose address and
            // protocol match wins, so order matters when entries overlap; the Unetixs entry is
            // disabled and never matches.
            cRemoteDefs = new List<CRemoteDef>();

            cRemoteDefs.Add(new CRemoteDef() { IsEnabled = true, RemoteAddress = 0, RemoteProtocol = eRemoteProtocol.Sony12, RemoteModel = eRemoteModel.UIR2 });
            cRemoteDefs.Add(new CRemoteDef() { IsEnabled = true, RemoteAddress = 110, RemoteProtocol = eRemoteProtocol.Nec, RemoteModel = eRemoteModel.UIR2 });
            cRemoteDefs.Add(new CRemoteDef() { IsEnabled = true, RemoteAddress = 0, RemoteProtocol = eRemoteProtocol.Nec, RemoteModel = eRemoteModel.UIR4 });
            cRemoteDefs.Add(new CRemoteDef() { IsEnabled = false, RemoteAddress = 0, RemoteProtocol = eRemoteProtocol.Nec, RemoteModel = eRemoteModel.Unetixs });

            KeyMap3 = new eRemoteCommand[32];
            KeyMap4 = new eRemoteCommand[32];
            KeyMapUnetixs = new eRemoteCommand[32];
            InitKeyMaps();

            this.stopWatch = new Stopwatch();
            stopWatch.Start();
        }

        #region eventHandler Data Enqueued

        event RemoteEventHandler eventHandlerDataEnqueued;

        /// <summary>
        /// Subscribers receive debounced commands from matched remotes plus commands injected
        /// through the other overloads, but not frames taken by a capture handler.
        /// </summary>
        public void EventAddDataEnqueued(RemoteEventHandler eventHandler)
        {
            eventHandlerDataEnqueued += eventHandler;
        }

        public void EventDelDataEnqueued(RemoteEventHandler eventHandler)
        {
            eventHandlerDataEnqueued -= eventHandler;
        }

        /// <summary>
        /// Raises the event with no mapping or debouncing; an exception from a subscriber is logged
        /// and not rethrown, so the caller keeps running, though subscribers after the failing one
        /// in the invocation list are skipped.
        /// </summary>
        public void SendRemoteCommand(CRemoteEventArgs remoteEventArgs)
        {
            try
            {
                if (eventHandlerDataEnqueued != null)
                {
                    eventHandlerDataEnqueued(this, remoteEventArgs);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Injects an already decoded command with channel 0, the current time and zero codes; it
        /// skips device matching, capture and KeyPressed.
        /// </summary>
        public void SendRemoteCommand(eRemoteCommand remoteCommand, bool isRepeat)
        {
            SendRemoteCommand(new CRemoteEventArgs(0, DateTime.Now, eRemoteProtocol.NotDefined, remoteCommand, 0, 0, isRepeat));
        }

        /// <summary>
        /// The cached definition is searched for again only when it no longer fits the frame, so a
        /// stream from one remote costs no list scan. Example: an NEC frame with address 110 and
        /// command 10 selects the second definition (UIR2), and KeyMap3 maps 10 to Enter. With no
        /// match, cRemoteDef becomes null, the model reads NotDefined and KeyMap3 is still used.
        /// </summary>
        public void SendRemoteCommand(int chan, DateTime keyTimeStamp, eRemoteProtocol protocol, uint command, uint address, bool isRepeat)
        {
            if ((this.cRemoteDef == null) || (!this.cRemoteDef.IsEnabled) || (this.cRemoteDef.RemoteAddress != address) || (this.cRemoteDef.RemoteProtocol != protocol))
            {
                this.cRemoteDef = null;
                foreach (CRemoteDef cRemoteDef in this.cRemoteDefs)
                {
                    if ((cRemoteDef.IsEnabled) && (cRemoteDef.RemoteAddress == address) && (cRemoteDef.RemoteProtocol == protocol))
                    {
                        this.cRemoteDef = cRemoteDef;
                        break;
                    }
                }
            }

            eRemoteCommand eCommand = MappedKey((int)command, this.RemoteModel);
            CRemoteEventArgs eventArgs = new CRemoteEventArgs(chan, keyTimeStamp, protocol, eCommand, command, address, isRepeat);

            // NOTE - we'll catch it here if there's a direct observer of keys
            if (Raise_OnKeyPressedHandler(eventArgs)) return;

            // if no one directly observering, then raise the oversampled keyevent, only if it's a device configured
            if ((this.cRemoteDef != null) && KeyPressed(eventArgs))
            {
                // Reached only with no capture handler, a matched definition and a frame
                // KeyPressed accepted; because of the null check first, frames from unmatched
                // remotes never touch the timing state.
                SendRemoteCommand(eventArgs);
            }
        }

        /// <summary>
        /// Single capture slot: while set, every mapped frame goes to it and SendRemoteCommand
        /// returns before debouncing and before the event.
        /// </summary>
        internal Action<CRemoteEventArgs> OnKeyPressedHandler { get; set; }

        bool Raise_OnKeyPressedHandler(CRemoteEventArgs keyPressed)
        {
            if (OnKeyPressedHandler != null)
            {
                OnKeyPressedHandler(keyPressed);
                // Raised to caller directly
                return true;
            }

            // not raised, external requesters will get it oversampled by "internal" logic only raised if "different"
            return false;
        }

        // need way to stop all keypressed events from being sent to the event routine OnKeyPressed - for when dialogs are responding to them!!
        public void CaptureKeysStart(Action<CRemoteEventArgs> keyPressedHandler)
        {
            // Replaces any handler already installed, so only one capture is active at a time.
            OnKeyPressedHandler = keyPressedHandler;
        }

        public void CaptureKeysStop()
        {
            // Clearing the slot sends later frames back through KeyPressed and the event.
            this.CaptureKeysStart(null);
        }

        #endregion
        /// <summary>
        /// Public so callers can enable, disable or add definitions; a cached match keeps winning
        /// until it is disabled or stops matching a frame.
        /// </summary>
        public List<CRemoteDef> cRemoteDefs { get; private set; }

        /// <summary>
        /// Last matched definition, or null when the latest frame matched none.
        /// </summary>
        public CRemoteDef cRemoteDef { get; private set; }

        internal eRemoteModel RemoteModel
        {
            get
            {
                if (cRemoteDef == null) return eRemoteModel.NotDefined;
                return cRemoteDef.RemoteModel;
            }
        }

        #region For Change of key press - oversample it and only report different when necessary

        /// <summary>
        /// UIR2, UIR3, NotDefined and any model without its own case, such as UIR1, share KeyMap3.
        /// Codes outside 0 to 31 return NoCommand instead of indexing past the array. For UIR1,
        /// code 8 gives Escape where KeyMap3 holds TabRight.
        /// </summary>
        private eRemoteCommand MappedKey(int key, eRemoteModel remoteModel)
        {
            eRemoteCommand[] keyMap;

            switch (remoteModel)
            {
                case eRemoteModel.UIR2:
                case eRemoteModel.UIR3:
                case eRemoteModel.NotDefined:
                default:
                    keyMap = KeyMap3;
                    break;
                case eRemoteModel.UIR4:
                    keyMap = KeyMap4;
                    break;
                case eRemoteModel.Unetixs:
                    keyMap = KeyMapUnetixs;
                    break;
            }

            if ((key < 0) || (key >= keyMap.Length)) return eRemoteCommand.NoCommand;

            if ((remoteModel == eRemoteModel.UIR1) && (key == 8)) return eRemoteCommand.Escape;

            return keyMap[key];
        }

        void InitKeyMaps()
        {
            InitKeyMapUIR3(KeyMap3);
            InitKeyMapUIR4(KeyMap4);
        }

        /// <summary>
        /// Fills every slot with NoCommand so codes a map doesn't assign decode to NoCommand.
        /// </summary>
        void ZeroKeyMap(eRemoteCommand[] keyMap)
        {
            for (int i = 0; i < keyMap.Length; i++) keyMap[i] = eRemoteCommand.NoCommand;
        }

        // UIR2 and UIR3 (product)
        void InitKeyMapUIR3(eRemoteCommand[] keyMap)
        {
            // After this map is filled, codes 24 and 26 to 31 stay NoCommand.
            this.ZeroKeyMap(keyMap);

            keyMap[0] = eRemoteCommand.Inflate;
            keyMap[1] = eRemoteCommand.Freeze;
            keyMap[2] = eRemoteCommand.SystemCode;
            keyMap[3] = eRemoteCommand.Deflate;
            keyMap[4] = eRemoteCommand.Save;
            keyMap[5] = eRemoteCommand.Escape;
            keyMap[6] = eRemoteCommand.TabLeft;
            keyMap[7] = eRemoteCommand.ArrowU;
            keyMap[8] = eRemoteCommand.TabRight;
            keyMap[9] = eRemoteCommand.ArrowL;
            keyMap[10] = eRemoteCommand.Enter;
            keyMap[11] = eRemoteCommand.ArrowR;
            keyMap[12] = eRemoteCommand.Mute;
            keyMap[13] = eRemoteCommand.ArrowD;
            keyMap[14] = eRemoteCommand.AutoSizePosition;
            keyMap[15] = eRemoteCommand.VolumeU;
            keyMap[16] = eRemoteCommand.PositionU;
            keyMap[17] = eRemoteCommand.SizeU;
            keyMap[18] = eRemoteCommand.VolumeD;
            keyMap[19] = eRemoteCommand.PositionD;
            keyMap[20] = eRemoteCommand.SizeD;
            keyMap[21] = eRemoteCommand.F5;
            keyMap[22] = eRemoteCommand.F6;
            keyMap[23] = eRemoteCommand.F7;
            keyMap[25] = eRemoteCommand.F8;
        }

        // UIR4 (UIR43)
        void InitKeyMapUIR4(eRemoteCommand[] keyMap)
        {
            // In this map every code of the form 4n+3 (3, 7, 11 up to 31) stays NoCommand.
            this.ZeroKeyMap(keyMap);

            keyMap[0] = eRemoteCommand.VolumeU;
            keyMap[1] = eRemoteCommand.PositionU;
            keyMap[2] = eRemoteCommand.SizeU;
            keyMap[4] = eRemoteCommand.VolumeD;
            keyMap[5] = eRemoteCommand.PositionD;
            keyMap[6] = eRemoteCommand.SizeD;
            keyMap[8] = eRemoteCommand.Mute;
            keyMap[9] = eRemoteCommand.F8;
            keyMap[10] = eRemoteCommand.AutoSizePosition;
            keyMap[12] = eRemoteCommand.Inflate;
            keyMap[13] = eRemoteCommand.Freeze;
            keyMap[14] = eRemoteCommand.Save;
            keyMap[16] = eRemoteCommand.TabLeft;
            keyMap[17] = eRemoteCommand.ArrowU;
            keyMap[18] = eRemoteCommand.TabRight;
            keyMap[20] = eRemoteCommand.ArrowL;
            keyMap[21] = eRemoteCommand.Enter;
            keyMap[22] = eRemoteCommand.ArrowR;
            keyMap[24] = eRemoteCommand.Deflate;
            keyMap[25] = eRemoteCommand.ArrowD;
            keyMap[26] = eRemoteCommand.Escape;
            keyMap[28] = eRemoteCommand.F5;
            keyMap[29] = eRemoteCommand.F6;
            keyMap[30] = eRemoteCommand.F7;
        }

        // Don't send key directly when pressed - instead oversample first now
        bool KeyPressed(CRemoteEventArgs remoteEventArgs)
        {
            // A new key is reported at once; a held repeatable key is reported again only after 5
            // accepted repeats, and on every accepted repeat after that; a held non-repeatable key
            // is reported once. A frame of the same key less than 50 ms after the last accepted
            // one is dropped without changing any state.
            if ((remoteEventArgs == null) || (remoteEventArgs.KeyTimeStamp == null)) return false;

            // The gap is taken before any reset below, so both branches see the time since the
            // last accepted frame.
            TimeSpan keyTimeSpan = remoteEventArgs.KeyTimeStamp - this.KeyTimeStampLast;
            // After a pause of more than 200 ms LastCommand becomes NoCommand, so pressing the
            // same key again counts as a new press.
            if (keyTimeSpan.TotalMilliseconds > 200)
            {
                this.LastCommand = eRemoteCommand.NoCommand;
                this.RepeatKeyCount = 5;
                stopWatch.Restart();
                this.KeyTimeStampLast = remoteEventArgs.KeyTimeStamp;
            }

            eRemoteCommand thisCommand = remoteEventArgs.RemoteCommand;

            if (LastCommand != thisCommand)
            {
                this.NewKey = true;
                this.RepeatKeyCount = 5;
                stopWatch.Restart();
                this.KeyTimeStampLast = remoteEventArgs.KeyTimeStamp;
            }
            else
            {
                this.NewKey = false;
                // same as the last key press, so repeat pressing it
                if (keyTimeSpan.TotalMilliseconds < 50) return false;

                // Only accepted repeats move the reference time, so with frames every 40 ms the
                // one at 40 ms is dropped and the one at 80 ms is accepted.
                stopWatch.Restart();
                this.KeyTimeStampLast = remoteEventArgs.KeyTimeStamp;

                if (RepeatKeyCount > 0)
                {
                    // Only these commands count down; for any other command RepeatKeyCount stays
                    // 5, so it never auto-repeats.
                    switch (thisCommand)
                    {
                        case eRemoteCommand.Inflate:
                        case eRemoteCommand.VolumeU:
                        case eRemoteCommand.VolumeD:
                        case eRemoteCommand.PositionU:
                        case eRemoteCommand.PositionD:
                        case eRemoteCommand.SizeU:
                        case eRemoteCommand.SizeD:
                        case eRemoteCommand.Enter:
                        case eRemoteCommand.ArrowR:
                        case eRemoteCommand.ArrowL:
                        case eRemoteCommand.ArrowU:
                        case eRemoteCommand.ArrowD:
                            stopWatch.Restart();
                            this.KeyTimeStampLast = remoteEventArgs.KeyTimeStamp;
                            RepeatKeyCount--;
                            break;
                    }
                }
            }

            this.LastCommand = thisCommand;

            // Example for a held VolumeU with frames 60 ms apart: the first frame is new and
            // reported; the next five repeats take the count from 5 to 0 and only the fifth is
            // reported; from then on each repeat is reported because the count stays at 0.
            return (this.NewKey) || (RepeatKeyCount == 0);
        }

        #endregion
    }
}
