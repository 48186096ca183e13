using System;
using System.Linq;
using drabetia.share.utils;
using System.Collections.Concurrent;
using lorsadex.scope;
using lorsadex.data.scope.wave;

namespace lorsadex.scope
{
    /// <summary>
    /// Argument to trigger the appropriate event for <see cref="CRemote"/>.
    /// </summary>
    public class CRemoteEventArgs : EventArgs
    {
        /// <summary>
        /// The command which was received by the BlueTooth device.
        /// </summary>
        public eRemoteCommand RemoteCommand;

        /// <summary>
        /// The Remote sends the same char each tick until we re-connect with a new link id. We receive the 
        /// first char and then ignore any consecutive chars which are identical.
        /// </summary>
        public bool IsRepeat;

        /// <summary>
        /// Initialises the CRemoteEventArgs object
        /// </summary>
        /// <param name="RemoteCommand">the command received by the BlueTooth device</param>
        /// <param name="IsRepeat">true if the command repeats the previous one</param>
        public CRemoteEventArgs(eRemoteCommand RemoteCommand, bool IsRepeat)
        {
            this.RemoteCommand = RemoteCommand;
            this.IsRepeat = IsRepeat;
        }
    }

    /// <summary>
    /// Send a command received by the remote.
    /// </summary>
    public class CRemote
    {
        #region Event Handlers
        /// <summary>
        /// Event handler, <see cref="CRemoteEventArgs"
        /// </summary>
        /// <param name="sender">generally the object sending the class <see cref="CRemote"></param>
        /// <param name="data"><see cref="CRemoteEventArgs"</param>
        public delegate void RemoteEventHandler(object sender, CRemoteEventArgs args);

        /// <summary>
        /// Event for when data is received from a BlueTooth device.
        /// </summary>
        private event RemoteEventHandler eventHandlerDataEnqueued;
        /// <summary>
        /// Add an event handler for when data is received from a BlueTooth device.
        /// </summary>
        /// <param name="eventHandler">The function pointer provided by the consumer of the event to be called when 
        /// data is received from a BlueTooth device.</param>
        public void EventAddDataEnqueued(RemoteEventHandler eventHandler)
        {
            eventHandlerDataEnqueued += eventHandler;
        }

        /// <summary>
        ///  Remove an event handler for when data is received from a BlueTooth device.
        /// </summary>
        /// <param name="eventHandler">The function pointer provided by the consumer of the event to be 
        /// called when  data is received from a BlueTooth device.</param>
        public void EventDelDataEnqueued(RemoteEventHandler eventHandler)
        {
            eventHandlerDataEnqueued -= eventHandler;
        }

        #endregion

        /// <summary>
        /// Raise the remote command event to the subscribers.
        /// </summary>
        /// <param name="RemoteCommand">The command received by the remote.</param>
        /// <param name="IsRepeat">True if the command repeats the previous one.</param>
        public void SendRemoteCommand(eRemoteCommand RemoteCommand, bool IsRepeat)
        {
            // The event is raised synchronously on the caller's thread. If a handler throws, the
            // exception is logged and the remaining handlers in the invocation list are skipped.
            try // in case the receiver is dead
            {
                // IsRepeat is passed through unchanged; this class does not detect repeats itself.
                if (eventHandlerDataEnqueued != null)
                    eventHandlerDataEnqueued(this, new CRemoteEventArgs(RemoteCommand, IsRepeat));
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }
    }
}
