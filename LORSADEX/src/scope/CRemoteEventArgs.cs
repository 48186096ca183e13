/*
 * Event data for one received remote key: channel, time stamp, protocol, decoded command, raw key,
 * address and a repeat flag. The fields are public and writable, and the constructor copies each
 * argument into its field.
 */
using System;
using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.scope
{
    public class CRemoteEventArgs : EventArgs
    {

        public int Chan;
        public DateTime KeyTimeStamp;
        public eRemoteProtocol Protocol;
        public eRemoteCommand RemoteCommand;
        public uint Key;
        public uint Address;
        public bool IsRepeat;

        public CRemoteEventArgs(int chan, DateTime keyTimeStamp, eRemoteProtocol protocol, eRemoteCommand remoteCommand, uint key, uint address, bool isRepeat)
        {
            this.Chan = chan;
            this.KeyTimeStamp = keyTimeStamp;
            this.Protocol = protocol;
            this.RemoteCommand = remoteCommand;
            this.Key = key;
            this.Address = address;
            this.IsRepeat = isRepeat;
        }
    }
}
