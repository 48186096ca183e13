/*
 * Abstract base for an inflator module. It keeps the latest right, left and pump pressures, the
 * pump port chosen for each side and a device state, and leaves inflate, deflate and pump
 * calibration to derived classes. SetPressure only stores and counts each update, and EnqueueEnd
 * then raises the data-enqueued event once for the batch. Port selection starts from two study
 * regions. Static mappers turn each region into a cuff kind and a port mask for its side,
 * SkipMissingPort swaps ports the device lacks for ones it has, and PortSet stores the result
 * through overridable side setters.
 */
using System;
using System.Windows.Media;
using drabetia.share.utils;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.scope
{
    public abstract class CModuleInflator : CModule, IModInflator
    {

        /// <summary>
        /// Cuff kinds as flags. Bits 0 to 5 share their values with ePortMask. Bits 8 to 12 are
        /// cuff kinds with no port flag of their own, and only MapRegionToCuffMask and PortLabel
        /// use them.
        /// </summary>
        [Flags]
        public enum eCuffMask
        {
            Off        = 0,
            UpperArm   = 1 << 0,
            Ankle      = 1 << 1,
            Digit      = 1 << 2,
            HighThigh  = 1 << 3,
            LowThigh   = 1 << 4,
            Calf       = 1 << 5,

            TMC        = 1 << 8,
            Penile     = 1 << 9,
            Thigh      = 1 << 10,
            ForeArm    = 1 << 11,
            Wrist      = 1 << 12,
        }
        /// <summary>
        /// Pump ports as flags, one bit each in bits 0 to 5. A side may hold several, as when a
        /// Thigh region yields LowThigh|HighThigh. The bit order also sets the priority in
        /// PortBrush.
        /// </summary>
        [Flags]
        public enum ePortMask
        {
            Off        = 0,
            UpperArm   = 1 << 0,
            Ankle      = 1 << 1,
            Digit      = 1 << 2,
            HighThigh  = 1 << 3,
            LowThigh   = 1 << 4,
            Calf       = 1 << 5,
        }

        /// <summary>
        /// Counts pressure updates since the last EnqueueEnd, and only whether it is nonzero
        /// matters.
        /// </summary>
        [NonSerialized]
        protected int enqueuedBytes;

        /// <summary>
        /// Three channels: index 0 is right, 1 is left and 2 is pump, matching the PressureRaw
        /// properties.
        /// </summary>
        private float[] _Pressure;
        private eCommandInf deviceState;
        /// <summary>
        /// Per-side port masks. They are clipped by PortsDefined when written through PortRightSet
        /// or PortLeftSet, but derived classes can also assign them directly.
        /// </summary>
        protected ePortMask _PortRight;
        protected ePortMask _PortLeft;

        public abstract void Inflate(bool PVR);
        public abstract void Deflate();
        public abstract void CalibratePump();

        /// <summary>
        /// Registers as the Inflator module of the parent device and allocates the three pressure
        /// channels, which start at zero.
        /// </summary>
        public CModuleInflator(CMedDevice parentMedDevice)
            : base(eModule.Inflator, parentMedDevice)
        {
            _Pressure = new float[3];
        }

        private event EventHandler eventHandlerDataEnqueued;
        public void EventAddDataEnqueued(EventHandler eventHandler) { eventHandlerDataEnqueued += eventHandler; }
        public void EventDelDataEnqueued(EventHandler eventHandler) { eventHandlerDataEnqueued -= eventHandler; }

        /// <summary>
        /// A handler exception is logged and not rethrown, so handlers later in the invocation list
        /// are skipped for that call.
        /// </summary>
        protected virtual void EventRaiseDataEnqueued()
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
        /// Closes a batch. When at least one SetPressure landed since the last call, it resets the
        /// counter and raises the event once. Otherwise it does nothing, so repeated calls raise
        /// nothing extra.
        /// </summary>
        public void EnqueueEnd()
        {
            if (enqueuedBytes != 0)
            {
                enqueuedBytes = 0;
                EventRaiseDataEnqueued();
            }
        }

        protected void EnqueueFlagForEvent()
        {
            enqueuedBytes++;
        }

        /// <summary>
        /// Accepts only channels 0 to 2. Any other number, including a negative one, is dropped and
        /// not counted toward the next event.
        /// </summary>
        protected void SetPressure(float pressure, int chan)
        {
            if (chan >= 0 && chan < _Pressure.Length)
            {
                _Pressure[chan] = pressure;
                EnqueueFlagForEvent();
            }
        }

        public eCommandInf DeviceState
        {
            get { return deviceState; }
            protected set { deviceState = value; }
        }

        public float PressureRawRight
        {
            get { return (_Pressure[0]); }
        }

        public float PressureRawLeft
        {
            get { return (_Pressure[1]); }
        }

        public float PressureRawPump
        {
            get { return (_Pressure[2]); }
        }

        /// <summary>
        /// Returns the raw right value only while a right port is selected, else 0. PressureLeft
        /// applies the same gate to the left side, and the pump reading has no gate.
        /// </summary>
        public float PressureRight
        {
            get
            {
                if (PortRight != ePortMask.Off)
                {
                    return PressureRawRight;
                }
                return 0;
            }
        }

        public float PressureLeft
        {
            get
            {
                if (PortLeft != ePortMask.Off)
                {
                    return PressureRawLeft;
                }
                return 0;
            }
        }

        public float PressurePump
        {
            get { return PressureRawPump; }
        }

        /// <summary>
        /// Bitwise AND of the implemented and active sets, both written only by derived classes.
        /// For example, implemented 0x3F and active 0x05 give 0x05.
        /// </summary>
        public int PortsAvailable
        {
            get { return PortsDeviceImplemented & PortsDeviceActive; }
        }

        public int PortsDeviceImplemented { get; protected set; }
        public int PortsDeviceActive { get; protected set; }

        /// <summary>
        /// This is the mask the side setters clip to. 0x7FF keeps the low eleven bits, which cover
        /// all six ePortMask flags, so the base value removes none of them. Derived classes can
        /// narrow it.
        /// </summary>
        public virtual ePortMask PortsDefined
        {
            get { return (ePortMask)0x7FF; }
        }

        /// <summary>
        /// Only a single flag matches a case. Off, combined masks such as UpperArm|Ankle and
        /// unlisted values all return an empty string.
        /// </summary>
        public virtual string PortLabel(eCuffMask port)
        {
            switch (port)
            {
                case eCuffMask.UpperArm: return "Upper Arm";
                case eCuffMask.HighThigh: return "High Thigh";
                case eCuffMask.LowThigh: return "Low Thigh";
                case eCuffMask.Calf: return "Calf";
                case eCuffMask.Ankle: return "Ankle";
                case eCuffMask.TMC: return "TMC";
                case eCuffMask.Digit: return "Digit";
                case eCuffMask.Penile: return "Penile";
                case eCuffMask.Thigh: return "Thigh";
                case eCuffMask.ForeArm: return "Fore Arm";
                case eCuffMask.Wrist: return "Wrist";
                default: return "";
            }
        }

        /// <summary>
        /// If any bit of mask is set in port, clears those bits and returns true. Otherwise it
        /// leaves port untouched and returns false.
        /// </summary>
        protected bool PortBrushHelper(ref ePortMask port, ePortMask mask)
        {
            if ((port & mask) == 0)
            {
                return false;
            }
            port &= ~mask;
            return true;
        }

        /// <summary>
        /// Removes the lowest known port bit from port and returns its colour, so repeated calls
        /// walk the mask. For Ankle|Calf the first call returns Orange and leaves Calf, the second
        /// returns Yellow and leaves Off, and the third returns Transparent. Bits above Calf are
        /// never cleared.
        /// </summary>
        public virtual Brush PortBrush(ref ePortMask port)
        {
            if (PortBrushHelper(ref port, ePortMask.UpperArm)) return Brushes.LightGray;
            if (PortBrushHelper(ref port, ePortMask.Ankle)) return Brushes.Orange;
            if (PortBrushHelper(ref port, ePortMask.Digit)) return Brushes.Black;
            if (PortBrushHelper(ref port, ePortMask.HighThigh)) return Brushes.Blue;
            if (PortBrushHelper(ref port, ePortMask.LowThigh)) return Brushes.Green;
            if (PortBrushHelper(ref port, ePortMask.Calf)) return Brushes.Yellow;
            return Brushes.Transparent;
        }

        public ePortMask PortRight
        {
            get { return _PortRight; }
        }

        public ePortMask PortLeft
        {
            get { return _PortLeft; }
        }

        /// <summary>
        /// The base side setters ignore the cuff kind and store the port masked by PortsDefined.
        /// Overrides receive the cuff kind and can use it.
        /// </summary>
        public virtual void PortRightSet(eCuffMask cuff, ePortMask port)
        {
            _PortRight = port & PortsDefined;
        }

        public virtual void PortLeftSet(eCuffMask cuff, ePortMask port)
        {
            _PortLeft = port & PortsDefined;
        }

        /// <summary>
        /// Applies the right side first, then the left, through the virtual setters, so an override
        /// of either one takes effect.
        /// </summary>
        public virtual void PortSet(eCuffMask cuffRight, ePortMask portRight, eCuffMask cuffLeft, ePortMask portLeft)
        {
            PortRightSet(cuffRight, portRight);
            PortLeftSet(cuffLeft, portLeft);
        }

        /// <summary>
        /// Builds both sides from two regions. Each region sets the side given by its Left
        /// attribute, and mpiEnabledFlags supplies the ports the device has. A side that no region
        /// reaches stays Off for both cuff and port.
        /// </summary>
        public void PortSet(ulong mpiEnabledFlags, CRegion chan0, CRegion chan1)
        {
            eCuffMask cuffRight = eCuffMask.Off;
            eCuffMask cuffLeft = eCuffMask.Off;
            ePortMask portRight = ePortMask.Off;
            ePortMask portLeft = ePortMask.Off;
            MapRegionToCuffMask(chan0, chan1, out cuffRight, out cuffLeft);
            MapRegionToPortMask(mpiEnabledFlags, chan0, chan1, out portRight, out portLeft);
            PortSet(cuffRight, portRight, cuffLeft, portLeft);
        }

        /// <summary>
        /// Starts both sides at Off and applies chan0, then chan1. If both regions fall on the same
        /// side, chan1 overwrites chan0 there and the other side stays Off.
        /// </summary>
        public static void MapRegionToPortMask(ulong mpiEnabledFlags, CRegion chan0, CRegion chan1, out ePortMask portRight, out ePortMask portLeft)
        {
            portRight = ePortMask.Off;
            portLeft = ePortMask.Off;
            MapRegionToPortMask(mpiEnabledFlags, chan0, ref portRight, ref portLeft);
            MapRegionToPortMask(mpiEnabledFlags, chan1, ref portRight, ref portLeft);
        }

        /// <summary>
        /// A null region changes nothing. An unlisted location still writes Off to its side, which
        /// can overwrite a value written by the earlier region.
        /// </summary>
        private static void MapRegionToPortMask(ulong mpiEnabledFlags, CRegion region, ref ePortMask portRight, ref ePortMask portLeft)
        {
            if (region == null)
            {
                return;
            }
            ePortMask port = ePortMask.Off;
            switch (region.Location)
            {
                case eRegionLocation.Brachial:
                case eRegionLocation.UpperArm:
                    port = ePortMask.UpperArm;
                    break;
                // Thigh yields LowThigh, plus HighThigh when bit 0x40000 of mpiEnabledFlags is
                // set, so the side can hold two port bits.
                case eRegionLocation.Thigh:
                    port = ePortMask.LowThigh;
                    if ((mpiEnabledFlags & 0x40000ul) != 0)
                    {
                        port |= ePortMask.HighThigh;
                    }
                    break;
                case eRegionLocation.HighThigh:
                    port = ePortMask.HighThigh;
                    break;
                case eRegionLocation.LowThigh:
                    port = ePortMask.LowThigh;
                    break;
                // Several locations map to a port whose name differs. Penile, Wrist, Radial, Ulnar
                // and Metatarsal go to Digit, and the forearm locations go to Ankle.
                // MapRegionToCuffMask keeps these apart as separate cuff kinds.
                case eRegionLocation.Penile:
                    port = ePortMask.Digit;
                    break;
                case eRegionLocation.Calf:
                    port = ePortMask.Calf;
                    break;
                case eRegionLocation.ForeArm:
                case eRegionLocation.ForeArmUpper:
                case eRegionLocation.ForeArmLower:
                    port = ePortMask.Ankle;
                    break;
                case eRegionLocation.Ankle:
                case eRegionLocation.DorsalisPedis:
                case eRegionLocation.PosteriorTibial:
                case eRegionLocation.Peroneal:
                case eRegionLocation.AnkleLateral:
                    port = ePortMask.Ankle;
                    break;
                case eRegionLocation.Wrist:
                case eRegionLocation.Radial:
                case eRegionLocation.Ulnar:
                    port = ePortMask.Digit;
                    break;
                case eRegionLocation.Metatarsal:
                    port = ePortMask.Digit;
                    break;
                case eRegionLocation.Finger1:
                case eRegionLocation.Finger2:
                case eRegionLocation.Finger3:
                case eRegionLocation.Finger4:
                case eRegionLocation.Finger5:
                case eRegionLocation.Toe1:
                case eRegionLocation.Toe2:
                case eRegionLocation.Toe3:
                case eRegionLocation.Toe4:
                case eRegionLocation.Toe5:
                case eRegionLocation.FingerOther:
                case eRegionLocation.ToeOther:
                    port = ePortMask.Digit;
                    break;
                default:
                    port = ePortMask.Off;
                    break;
            }
            // Left regions check bits 8 to 15 of mpiEnabledFlags as their available ports, and
            // every other region is treated as right and checks bits 0 to 7. For 0x0321, a left
            // region sees 0x03 (UpperArm|Ankle) and a right region sees 0x21 (UpperArm|Calf).
            if (region.IsAttribute(eRegionAttribute.Left))
            {
                portLeft = SkipMissingPort((mpiEnabledFlags >> 8) & 0xFF, port);
                return;
            }
            portRight = SkipMissingPort(mpiEnabledFlags & 0xFF, port);
        }

        /// <summary>
        /// Returns mask unchanged when every requested bit is available, which includes Off.
        /// Otherwise it keeps the available requested bits and adds one fallback port, chosen by
        /// which group is missing. If no fallback is available, it returns the original mask.
        /// </summary>
        private static ePortMask SkipMissingPort(ulong mpiEnabledFlags, ePortMask mask)
        {
            ePortMask available = (ePortMask)mpiEnabledFlags;
            if ((available & mask) == mask)
            {
                return mask;
            }
            ePortMask missing = ~available & mask;
            // A missing thigh or calf bit prefers Calf, then UpperArm, Ankle, Digit, HighThigh and
            // LowThigh. With available UpperArm|Ankle and mask LowThigh, kept is Off, Calf is
            // absent, so UpperArm is returned. With available LowThigh|Calf and mask
            // LowThigh|HighThigh, the result is LowThigh|Calf.
            if ((missing & (ePortMask.HighThigh | ePortMask.LowThigh | ePortMask.Calf)) != 0)
            {
                ePortMask kept = mask & ~missing;
                if ((available & ePortMask.Calf) == ePortMask.Calf) return kept | ePortMask.Calf;
                if ((available & ePortMask.UpperArm) == ePortMask.UpperArm) return kept | ePortMask.UpperArm;
                if ((available & ePortMask.Ankle) == ePortMask.Ankle) return kept | ePortMask.Ankle;
                if ((available & ePortMask.Digit) == ePortMask.Digit) return kept | ePortMask.Digit;
                if ((available & ePortMask.HighThigh) == ePortMask.HighThigh) return kept | ePortMask.HighThigh;
                if ((available & ePortMask.LowThigh) == ePortMask.LowThigh) return kept | ePortMask.LowThigh;
            }
            // In this group, a missing Ankle swaps to Digit and a missing Digit swaps to Ankle
            // when the other exists. Otherwise the order is UpperArm, Ankle, Digit, HighThigh,
            // LowThigh, Calf. With available UpperArm|Digit and mask Ankle, the result is Digit.
            if ((missing & (ePortMask.UpperArm | ePortMask.Ankle | ePortMask.Digit)) != 0)
            {
                ePortMask kept = mask & ~missing;
                if ((missing & ePortMask.Ankle) == ePortMask.Ankle && (available & ePortMask.Digit) == ePortMask.Digit) return kept | ePortMask.Digit;
                if ((missing & ePortMask.Digit) == ePortMask.Digit && (available & ePortMask.Ankle) == ePortMask.Ankle) return kept | ePortMask.Ankle;
                if ((available & ePortMask.UpperArm) == ePortMask.UpperArm) return kept | ePortMask.UpperArm;
                if ((available & ePortMask.Ankle) == ePortMask.Ankle) return kept | ePortMask.Ankle;
                if ((available & ePortMask.Digit) == ePortMask.Digit) return kept | ePortMask.Digit;
                if ((available & ePortMask.HighThigh) == ePortMask.HighThigh) return kept | ePortMask.HighThigh;
                if ((available & ePortMask.LowThigh) == ePortMask.LowThigh) return kept | ePortMask.LowThigh;
                if ((available & ePortMask.Calf) == ePortMask.Calf) return kept | ePortMask.Calf;
            }
            return mask;
        }

        /// <summary>
        /// Pairs regions to sides the same way as MapRegionToPortMask: both sides start Off, chan0
        /// is applied before chan1, and a later region on the same side wins.
        /// </summary>
        public static void MapRegionToCuffMask(CRegion chan0, CRegion chan1, out eCuffMask cuffRight, out eCuffMask cuffLeft)
        {
            cuffRight = eCuffMask.Off;
            cuffLeft = eCuffMask.Off;
            MapRegionToCuffMask(chan0, ref cuffRight, ref cuffLeft);
            MapRegionToCuffMask(chan1, ref cuffRight, ref cuffLeft);
        }

        /// <summary>
        /// Uses the cuff-only flags (Thigh, Penile, ForeArm, Wrist, TMC) and never checks available
        /// ports. A null region leaves both sides as they are, and an unlisted location writes Off
        /// to its side.
        /// </summary>
        private static void MapRegionToCuffMask(CRegion region, ref eCuffMask cuffRight, ref eCuffMask cuffLeft)
        {
            if (region == null)
            {
                return;
            }
            eCuffMask cuff = eCuffMask.Off;
            switch (region.Location)
            {
                case eRegionLocation.Brachial:
                case eRegionLocation.UpperArm:
                    cuff = eCuffMask.UpperArm;
                    break;
                case eRegionLocation.Thigh:
                    cuff = eCuffMask.Thigh;
                    break;
                case eRegionLocation.HighThigh:
                    cuff = eCuffMask.HighThigh;
                    break;
                case eRegionLocation.LowThigh:
                    cuff = eCuffMask.LowThigh;
                    break;
                case eRegionLocation.Penile:
                    cuff = eCuffMask.Penile;
                    break;
                case eRegionLocation.Calf:
                    cuff = eCuffMask.Calf;
                    break;
                case eRegionLocation.ForeArm:
                case eRegionLocation.ForeArmUpper:
                case eRegionLocation.ForeArmLower:
                    cuff = eCuffMask.ForeArm;
                    break;
                case eRegionLocation.Ankle:
                case eRegionLocation.DorsalisPedis:
                case eRegionLocation.PosteriorTibial:
                case eRegionLocation.Peroneal:
                case eRegionLocation.AnkleLateral:
                    cuff = eCuffMask.Ankle;
                    break;
                case eRegionLocation.Wrist:
                case eRegionLocation.Radial:
                case eRegionLocation.Ulnar:
                    cuff = eCuffMask.Wrist;
                    break;
                case eRegionLocation.Metatarsal:
                    cuff = eCuffMask.TMC;
                    break;
                case eRegionLocation.Finger1:
                case eRegionLocation.Finger2:
                case eRegionLocation.Finger3:
                case eRegionLocation.Finger4:
                case eRegionLocation.Finger5:
                case eRegionLocation.Toe1:
                case eRegionLocation.Toe2:
                case eRegionLocation.Toe3:
                case eRegionLocation.Toe4:
                case eRegionLocation.Toe5:
                case eRegionLocation.FingerOther:
                case eRegionLocation.ToeOther:
                    cuff = eCuffMask.Digit;
                    break;
                default:
                    cuff = eCuffMask.Off;
                    break;
            }
            if (region.IsAttribute(eRegionAttribute.Left))
            {
                cuffLeft = cuff;
                return;
            }
            cuffRight = cuff;
        }
    }
}
