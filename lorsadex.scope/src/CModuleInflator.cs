using System;
using System.Linq;
using lorsadex.data.scope.wave;
using System.Windows.Media;
using lorsadex.scope;
using drabetia.share.utils;

namespace lorsadex.scope
{
    /// <summary>
    /// Base for inflator modules: holds the last sensed pressure per channel, the location mask of
    /// the right and left ports, and maps study regions to cuff and port masks.
    /// </summary>
    public abstract class CModuleInflator : CModule, IModInflator
    {
        //
        #region Datafile related conversion points
        [NonSerialized]
        protected int enqueuedBytes = 0;

        #endregion

        /// <summary>
        /// PVR is passed through unchanged; its effect is decided by the device-specific override.
        /// </summary>
        public abstract void Inflate(bool PVR);
        public abstract void Deflate();
        public abstract void CalibratePump();

        public CModuleInflator(CMedDevice parentMedDevice)
            : base(eModule.Inflator, parentMedDevice)
        {
        }

        //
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
        /// <summary>
        /// Exceptions thrown by a subscriber are logged and swallowed, so a failing receiver cannot
        /// stop the caller that flushed the queue.
        /// </summary>
        protected virtual void EventRaiseDataEnqueued()
        {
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

        /// <summary>
        /// Raises the event at most once per batch: any number of SetPressure calls since the last
        /// flush collapse into one notification, and nothing is raised when no pressure was set.
        /// </summary>
        public void EnqueueEnd()
        {
            if (enqueuedBytes > 0)
            {
                // Reset before raising so a handler that sets pressure again starts a fresh count
                // instead of being cleared afterwards.
                enqueuedBytes = 0;
                EventRaiseDataEnqueued();
            }
        }

        protected void EnqueueFlagForEvent()
        {
            this.enqueuedBytes++;
        }
        #endregion

#region Detection data structure
        /// <summary>
        /// Set the pressure for a channel that we sense
        /// </summary>
        /// <param name="pressure">pressure, always Kpa</param>
        /// <param name="chan">channel 0=right, 1=left, 2=pump</param>
        protected void SetPressure(float pressure, int chan)
        {
            // Channels outside 0..2 are dropped silently and do not count toward the next
            // notification.
            if (chan >= 0 && chan < _Pressure.Length)
            {
                _Pressure[chan] = pressure;
                EnqueueFlagForEvent();
            }
        }

        public eCommandInf DeviceState { get { return deviceState; } protected set { deviceState = value; } }

        /// <summary>
        /// Index 0 is right, 1 is left, 2 is pump; the three Raw getters read these slots directly.
        /// </summary>
        private float[] _Pressure = new float[3];
        public float PressureRawRight { get { return _Pressure[0]; } }
        public float PressureRawLeft { get { return _Pressure[1]; } }
        public float PressureRawPump { get { return _Pressure[2]; } }


        /// <summary>
        /// A port masked to Off reports 0 here even though the raw reading is still kept; the pump
        /// has no port mask, so it is never zeroed.
        /// </summary>
        public float PressureRight { get { return PortRight == ePortMask.Off ? 0 : PressureRawRight; } }
        public float PressureLeft { get { return PortLeft == ePortMask.Off ? 0 : PressureRawLeft; } }
        public float PressurePump { get { return PressureRawPump; } }

        private eCommandInf deviceState;
        #endregion

#region Cuff Port stuff


        /// <summary>
        /// Ok this needs to be clarified, we have two notions of cuff
        /// a cuff could be Upper vs Lower thigh, so it is registered its impedance and 
        /// used to compute the contact impendance.  But this object only applies it the location for 
        /// the cuff + port.  For example this object asks should a PNB occlude the left or right
        /// arm.  And we need to assign the cuffs to the correct port.  So the mapping is based on
        /// the two dimensional cuff/port not simply by port.
        /// 3-2-2
        /// </summary>

        /// <summary>
        /// Port Data
        /// </summary>
        /// 
        /// 
        [Flags]
        public enum ePortMask
        {
            /// <summary>
            /// Flag values are combined with bitwise OR; a single port can carry more than one
            /// location, for example LowThigh together with HighThigh.
            /// </summary>
            Off = 0x0000,
            UpperArm = 0x0001,
            Ankle = 0x0002, 
            Digit = 0x0004,
            HighThigh = 0x0008, //obsolete, legacy Microflow
            LowThigh = 0x0010, //obsolete, legacy Microflow
            Calf = 0x0020, //obsolete, legacy Microflow
            TMC = Digit, // TMC and penile cuffs sit on the digit port, as MapRegionToPortMask maps them
            Penile = Digit,
        }

        /// <summary>
        /// Cuff Data
        /// </summary>
        /// 
        [Flags]
        public enum eCuffMask
        {
            Off = 0x0000,
            UpperArm = 0x0001,
            Ankle = 0x0002, 
            Digit = 0x0004,
            HighThigh = 0x0008, //legacy Microflow requires two cuff types
            LowThigh = 0x0010,  //legacy Microflow requires two cuff types
            Calf = 0x0020, //obsolete, legacy Microflow
            /// <summary>
            /// TMC and the higher cuff bits have no bit of their own in ePortMask, so cuff and port
            /// values must not be cast between the two enums.
            /// </summary>
            TMC = 0x0100,
            Penile = 0x0200, //obsolete, legacy Microflow
            Thigh = 0x0400,
            ForeArm = 0x0800,    //unused, legacy Microflow
            Wrist = 0x1000,    //unused, legacy Microflow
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
        /// Gets the total number of ports which are 
        /// electronically activate and implemented in the sofware
        /// default is none
        /// </summary>
        public int PortsAvailable
        {
            // A bitwise AND of two bit sets, not a count: a port is available only when it is both
            // implemented and active. With implemented 0b0111 and active 0b0101 the result is
            // 0b0101.
            get { return PortsDeviceImplemented & PortsDeviceActive; }
        }

        /// <summary>
        /// Gets the total number of ports which are 
        /// implemented in the software
        /// default is none
        /// </summary>
        public int PortsDeviceImplemented { get; protected set; }

        /// <summary>
        /// Gets the total number of ports which are 
        /// electronically activated
        /// default is none
        /// </summary>
        public int PortsDeviceActive { get; protected set; }

        /// <summary>
        /// All defined port bits fit inside 0x07FF, so by default PortRightSet and PortLeftSet keep
        /// every bit; overrides narrow this to reject locations a device lacks.
        /// </summary>
        public virtual ePortMask PortsDefined { get { return (ePortMask)0x07FF; } }

        /// <summary>
        /// This method returns the requested labels
        /// </summary>
        /// <param name="port">the port for which the label is needed</param>
        /// <returns>port label as a string</returns>
        public virtual string PortLabel(eCuffMask port)
        {
            // Only single-bit values have a label; a combined mask or Off returns an empty string.
            switch (port)
            {
                case eCuffMask.UpperArm:
                    return "Upper Arm";
                case eCuffMask.HighThigh:
                    return "High Thigh";
                case eCuffMask.LowThigh:
                    return "Low Thigh";
                case eCuffMask.Calf:
                    return "Calf";
                case eCuffMask.Ankle:
                    return "Ankle";
                case eCuffMask.TMC:
                    return "TMC";
                case eCuffMask.Digit:
                    return "Digit";
                case eCuffMask.Penile:
                    return "Penile";
                case eCuffMask.Thigh:
                    return "Thigh";
                case eCuffMask.ForeArm:
                    return "Fore Arm";
                case eCuffMask.Wrist:
                    return "Wrist";
                default:
                    return "";
            }

        }
        /// <summary>
        /// This method clears the mask bits from the port.
        /// <returns>true if any of the mask bits were set in the port</returns>
        /// </summary>
        protected bool PortBrushHelper(ref ePortMask port, ePortMask mask)
        {
            // The caller's port is changed in place so a loop can call PortBrush repeatedly and
            // receive one brush per set bit until Transparent is returned.
            if((port & mask) != 0)
            {
                port = port & ~mask;
                return true;
            }
            return false;
        }
        public virtual Brush PortBrush(ref ePortMask port)
        {

            // The order of the checks fixes which colour comes first when several bits are set;
            // UpperArm is tested first.
            if (PortBrushHelper(ref port, ePortMask.UpperArm))
                return Brushes.LightGray;
            if (PortBrushHelper(ref port, ePortMask.Ankle))
                return Brushes.Orange;
            if (PortBrushHelper(ref port, ePortMask.Digit))
                return Brushes.Black;
            if (PortBrushHelper(ref port, ePortMask.HighThigh))
                return Brushes.Blue;
            if (PortBrushHelper(ref port, ePortMask.LowThigh))
                return Brushes.Green;
            if (PortBrushHelper(ref port, ePortMask.Calf))
                return Brushes.Yellow;
            else
                return Brushes.Transparent;
        }

        protected ePortMask _PortRight = ePortMask.Off;
        protected ePortMask _PortLeft = ePortMask.Off;
        /// <summary>
        /// This method is the port right set
        /// this method takes the parameter and set the port right value to the value sent to the method.
        /// and then the parameter is & defined.
        /// </summary>
        public virtual void PortRightSet(eCuffMask cuff, ePortMask port)
        {
            // The cuff argument is ignored at this level and only the port is stored; overrides
            // may use it.
            _PortRight = port & PortsDefined;
        }

        /// <summary>
        /// This method is the port left set
        /// this method takes the parameter and set the port left value to the value sent to the method
        /// and then the parameter is & defined.
        /// </summary>
        public virtual void PortLeftSet(eCuffMask cuff, ePortMask port)
        {
            _PortLeft = port & PortsDefined;
        }

        /// <summary>
        /// This method sets both ports
        /// ports are & defined.
        /// </summary>
        public virtual void PortSet(eCuffMask cuffRight, ePortMask portRight, eCuffMask cuffLeft, ePortMask portLeft)
        {
            // Right is assigned before left, so an override of PortLeftSet can see the new right
            // value.
            PortRightSet(cuffRight, portRight);
            PortLeftSet(cuffLeft, portLeft);
        }

        /// <summary>
        /// Ok this needs to be clarified, we have two notions of cuff
        /// a cuff could be Upper vs Lower thigh, so it is registered its impedance and 
        /// used to compute the contact impendance.  But this object only applies it the location for 
        /// the cuff + port.  For example this object asks should a PNB occlude the left or right
        /// arm.  And we need to assign the cuffs to the correct port.  So the mapping is based on
        /// the two dimensional cuff/port not simply by port.
        /// PortMask values are legacy Microflow and should only be used there
        /// 3-3-2
        /// </summary>
        public void PortSet(ulong mpiEnabledFlags, lorsadex.data.study.CRegion chan0, lorsadex.data.study.CRegion chan1) 
        {
            eCuffMask cuffRight = eCuffMask.Off;
            eCuffMask cuffLeft = eCuffMask.Off;
            ePortMask portRight = ePortMask.Off;
            ePortMask portLeft = ePortMask.Off;

            // The cuff masks and port masks come from separate tables; the same region can map to
            // different values in each, for example UpperArms gives the ForeArm cuff but the Ankle
            // port.
            MapRegionToCuffMask(chan0, chan1, out cuffRight, out cuffLeft);
            MapRegionToPortMask(mpiEnabledFlags, chan0, chan1, out portRight, out portLeft);

            PortSet(cuffRight, portRight, cuffLeft, portLeft);
        }

        /// <summary>
        /// PortMask values are legacy Microflow and should only be used there
        /// 3-3-2
        /// </summary>
        public static void MapRegionToPortMask(ulong mpiEnabledFlags, lorsadex.data.study.CRegion chan0, lorsadex.data.study.CRegion chan1, out ePortMask portRight, out ePortMask portLeft) 
        {
            portRight = ePortMask.Off;
            portLeft = ePortMask.Off;

            // Both channels write into the same pair of outputs. A region without the Second
            // attribute goes to the right side and one with it goes to the left, so if both
            // channels resolve to the same side, chan1 overwrites chan0 and the other side stays
            // Off.
            MapRegionToPortMask(mpiEnabledFlags, chan0, ref portRight, ref portLeft);
            MapRegionToPortMask(mpiEnabledFlags, chan1, ref portRight, ref portLeft);
        }

        private static void MapRegionToPortMask(ulong mpiEnabledFlags, lorsadex.data.study.CRegion region, ref ePortMask portRight, ref ePortMask portLeft)
        {
            // A null region leaves both outputs as they were, so a missing channel keeps that side
            // Off.
            if (region == null)
                return;

            ePortMask port = ePortMask.Off;
            switch (region.Location)
            {
                case lorsadex.data.study.eRegionLocation.LeftArm:
                case lorsadex.data.study.eRegionLocation.brachial:
                    port = ePortMask.UpperArm;
                    break;

                case lorsadex.data.study.eRegionLocation.Thigh:
                    port = ePortMask.LowThigh;
                    // A single Thigh region uses LowThigh, and also HighThigh when bit 0x40000 of
                    // mpiEnabledFlags is set, which yields the mask 0x18.
                    if((mpiEnabledFlags & 0x40000ul) != 0)
                    {
                        port |= ePortMask.HighThigh;
                    }
                        break;

                case lorsadex.data.study.eRegionLocation.LeftThigh:
                    port = ePortMask.HighThigh;
                    break;

                case lorsadex.data.study.eRegionLocation.RightThigh:
                    port = ePortMask.LowThigh;
                    break;

                case lorsadex.data.study.eRegionLocation.Penile:
                    port = ePortMask.Digit;
                    break;

                case lorsadex.data.study.eRegionLocation.LeftLeg:
                    port = ePortMask.Calf;
                    break;

                case lorsadex.data.study.eRegionLocation.LeftElbow:
                    port = ePortMask.Ankle;
                    break;

                case lorsadex.data.study.eRegionLocation.Ankle:
                case lorsadex.data.study.eRegionLocation.ankleTibialPosterior:
                case lorsadex.data.study.eRegionLocation.anklePedisDorsalis:
                case lorsadex.data.study.eRegionLocation.LeftMidCalf:
                    port = ePortMask.Ankle;
                    break;

                case lorsadex.data.study.eRegionLocation.LeftWrist:
                case lorsadex.data.study.eRegionLocation.wristRadial:
                case lorsadex.data.study.eRegionLocation.wristUlnar:
                case lorsadex.data.study.eRegionLocation.RightFingers:
                    port = ePortMask.Digit;
                    break;

                case lorsadex.data.study.eRegionLocation.TMC:
                    port = ePortMask.Digit;
                    break;

                // Toe cuff extended ranges
                case lorsadex.data.study.eRegionLocation.L1:
                case lorsadex.data.study.eRegionLocation.L2:
                case lorsadex.data.study.eRegionLocation.L3:
                case lorsadex.data.study.eRegionLocation.L4:
                case lorsadex.data.study.eRegionLocation.L5:
                case lorsadex.data.study.eRegionLocation.L6:
                case lorsadex.data.study.eRegionLocation.L7:
                case lorsadex.data.study.eRegionLocation.L8:
                case lorsadex.data.study.eRegionLocation.L9:
                case lorsadex.data.study.eRegionLocation.L10:
                case lorsadex.data.study.eRegionLocation.L11:
                case lorsadex.data.study.eRegionLocation.L12:
                    port = ePortMask.Digit;
                    break;

                // Any location not listed maps to Off, which clears whichever side the region is
                // assigned to.
                default:
                    port = ePortMask.Off;
                    break;

            }
            // The Second attribute alone decides the side; the Left or Right wording in the
            // location name has no effect on it.
            if (region.IsAttribute(lorsadex.data.study.eRegionAttribute.Second))
            {
                portLeft = port;
            }
            else
            {
                portRight = port;
            }
        }
        #endregion

        public static void MapRegionToCuffMask(lorsadex.data.study.CRegion chan0, lorsadex.data.study.CRegion chan1, out eCuffMask cuffRight, out eCuffMask cuffLeft)
        {
            cuffRight = eCuffMask.Off; 
            cuffLeft = eCuffMask.Off; 
            
            // The same side rules as MapRegionToPortMask apply: the side comes from the Second
            // attribute, and chan1 wins when both regions land on the same side.
            MapRegionToCuffMask(chan0, ref cuffRight, ref cuffLeft);
            MapRegionToCuffMask(chan1, ref cuffRight, ref cuffLeft);
        }

        private static void MapRegionToCuffMask(lorsadex.data.study.CRegion region, ref eCuffMask cuffRight, ref eCuffMask cuffLeft)
        {
            if (region == null)
                return;

            eCuffMask cuff = eCuffMask.Off;
            switch (region.Location)
            {
                case lorsadex.data.study.eRegionLocation.LeftArm:
                case lorsadex.data.study.eRegionLocation.brachial:
                    cuff = eCuffMask.UpperArm;
                    break;

                case lorsadex.data.study.eRegionLocation.Thigh:
                    // A single Thigh region maps to the Thigh cuff, while the port side may carry
                    // both thigh bits.
                    cuff = eCuffMask.Thigh;
                    break;

                case lorsadex.data.study.eRegionLocation.LeftThigh:
                    cuff = eCuffMask.HighThigh;
                    break;

                case lorsadex.data.study.eRegionLocation.RightThigh:
                    cuff = eCuffMask.LowThigh;
                    break;

                case lorsadex.data.study.eRegionLocation.Penile:
                    cuff = eCuffMask.Penile;
                    break;

                case lorsadex.data.study.eRegionLocation.LeftLeg:
                    cuff = eCuffMask.Calf;
                    break;

                case lorsadex.data.study.eRegionLocation.LeftElbow:
                    cuff = eCuffMask.ForeArm;
                    break;

                case lorsadex.data.study.eRegionLocation.Ankle:
                case lorsadex.data.study.eRegionLocation.ankleTibialPosterior:
                case lorsadex.data.study.eRegionLocation.anklePedisDorsalis:
                case lorsadex.data.study.eRegionLocation.LeftMidCalf:
                    cuff = eCuffMask.Ankle;
                    break;

                case lorsadex.data.study.eRegionLocation.LeftWrist:
                case lorsadex.data.study.eRegionLocation.wristRadial:
                case lorsadex.data.study.eRegionLocation.wristUlnar:
                case lorsadex.data.study.eRegionLocation.RightFingers:
                    cuff = eCuffMask.Wrist;
                    break;

                case lorsadex.data.study.eRegionLocation.TMC:
                    cuff = eCuffMask.TMC;
                    break;

                // Toe cuff extended ranges
                case lorsadex.data.study.eRegionLocation.L1:
                case lorsadex.data.study.eRegionLocation.L2:
                case lorsadex.data.study.eRegionLocation.L3:
                case lorsadex.data.study.eRegionLocation.L4:
                case lorsadex.data.study.eRegionLocation.L5:
                case lorsadex.data.study.eRegionLocation.L6:
                case lorsadex.data.study.eRegionLocation.L7:
                case lorsadex.data.study.eRegionLocation.L8:
                case lorsadex.data.study.eRegionLocation.L9:
                case lorsadex.data.study.eRegionLocation.L10:
                case lorsadex.data.study.eRegionLocation.L11:
                case lorsadex.data.study.eRegionLocation.L12:
                    cuff = eCuffMask.Digit;
                    break;
                default:
                    cuff = eCuffMask.Off;
                    break;
            }
            if (region.IsAttribute(lorsadex.data.study.eRegionAttribute.Second))
            {
                cuffLeft = cuff;
            }
            else
            {
                cuffRight = cuff;
            }
        }
}
}
