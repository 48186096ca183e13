/*
 * Holds one temperature reading and the unit fixed at construction. SetTemperature stores and
 * counts a value, and EnqueueEnd then raises the data-enqueued event once per batch, logging any
 * handler exception.
 */
using System;
using drabetia.share.utils;
using lorsadex.data.scope.wave;

namespace lorsadex.scope
{
    internal class CModuleTemperature : CModule, IModTemperature
    {

        [NonSerialized]
        protected int enqueuedBytes;

        private eModality _TemperatureUnit;
        private float[] _Temperature;

        public CModuleTemperature(CMedDevice parentMedDevice, eModality TemperatureUnit)
            : base(eModule.Temperature, parentMedDevice)
        {
            _TemperatureUnit = TemperatureUnit;
            _Temperature = new float[1];
        }

        private event EventHandler eventHandlerDataEnqueued;
        public void EventAddDataEnqueued(EventHandler eventHandler) { eventHandlerDataEnqueued += eventHandler; }
        public void EventDelDataEnqueued(EventHandler eventHandler) { eventHandlerDataEnqueued -= eventHandler; }

        internal virtual void EventRaiseDataEnqueued()
        {
            try
            {
                if (eventHandlerDataEnqueued != null)
                {
                    eventHandlerDataEnqueued(this, EventArgs.Empty);
                }
            }
            catch (System.Exception e)
            {
                CLogger.Log.Error(e);
            }
        }

        /// <summary>
        /// If no reading arrived since the last call, nothing is raised and the counter is left as
        /// it is.
        /// </summary>
        internal override void EnqueueEnd()
        {
            if (enqueuedBytes != 0)
            {
                enqueuedBytes = 0;
                EventRaiseDataEnqueued();
            }
        }

        /// <summary>
        /// Only channel 0 exists, so other channel numbers, including negatives, are dropped and
        /// not counted.
        /// </summary>
        internal void SetTemperature(float temperature, int chan)
        {
            if (chan >= 0 && chan < _Temperature.Length)
            {
                _Temperature[chan] = temperature;
                enqueuedBytes++;
            }
        }

        public eModality TemperatureUnit
        {
            get { return _TemperatureUnit; }
        }

        public float Temperature
        {
            get { return (_Temperature[0]); }
        }
    }
}
