/*
 * Holds the latest temperature reading and tells subscribers when new readings have been stored.
 * SetTemperature records a value and counts it in enqueuedBytes, and EnqueueEnd later raises the
 * data-enqueued event once if anything was counted, then resets the counter, so a batch of
 * readings yields one notification. The unit passed at construction is only stored and reported
 * back.
 */
using System;
using System.Linq;
using lorsadex.data.scope.wave;
using drabetia.share.utils;
using lorsadex.scope;

namespace lorsadex.scope
{
    class CModuleTemperature : CModule, IModTemperature
    {
        [NonSerialized]
        protected int enqueuedBytes = 0;

        private eModality _TemperatureUnit;
        /// <summary>
        /// Sized for a single channel, so SetTemperature accepts only chan 0 and Temperature reads
        /// element 0.
        /// </summary>
        private float[] _Temperature = new float[1];
        public CModuleTemperature(CMedDevice parentMedDevice, eModality TemperatureUnit)
            : base(eModule.Temperature, parentMedDevice)
        {
            _TemperatureUnit = TemperatureUnit;
        }

#region Event Handlers
        private event System.EventHandler eventHandlerDataEnqueued;
        public void EventAddDataEnqueued(System.EventHandler eventHandler)
        {
            eventHandlerDataEnqueued += eventHandler;
        }
        public void EventDelDataEnqueued(System.EventHandler eventHandler)
        {
            eventHandlerDataEnqueued -= eventHandler;
        }
        internal virtual void EventRaiseDataEnqueued()
        {
            // A throwing subscriber is logged and not rethrown, so EnqueueEnd still returns
            // normally.
            try // in case the receiver is dead
            {
                if (eventHandlerDataEnqueued != null)
                    eventHandlerDataEnqueued(this, EventArgs.Empty);
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        internal override void EnqueueEnd()
        {
            if (enqueuedBytes > 0)
            {
                enqueuedBytes = 0;
                EventRaiseDataEnqueued();
            }
        }
#endregion

        /// <summary>
        /// Set the temperature for each channel that we sense
        /// from an temperature we will only have one port
        /// </summary>
        /// <param name="temperature">temperature, always °C</param>
        /// <param name="chan">channel based</param>
        internal void SetTemperature(float temperature, int chan)
        {
            // Out-of-range channels such as -1 or 1 are dropped without counting, so they raise no
            // event.
            if (chan >= 0 && chan < _Temperature.Length)
            {
                _Temperature[chan] = temperature;
                this.enqueuedBytes++;
            }
        }

        public eModality TemperatureUnit { get { return _TemperatureUnit; } }
        public float Temperature { get { return _Temperature[0]; } }
    }
}
