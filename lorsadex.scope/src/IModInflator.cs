/*
 * Contract for a cuff inflator module: the device's current command state, raw and processed
 * pressures for the right, left and pump channels, inflate and deflate requests, port counts and
 * masks with their labels and brushes, per-side port assignment and pump calibration, plus
 * subscription to data-enqueued events.
 */
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using System;
using System.Windows.Media;
namespace lorsadex.scope
{
    /// <summary>
    /// Commands fit in one byte. The operating commands count up from zero, and the calibration
    /// commands form a separate block in which each Get and Set directly follows its base command.
    /// </summary>
    public enum eCommandInf : byte
    {
        CmdOff = 0,
        CmdIdle,
        CmdHold,
        CmdDeflate,
        CmdBleed,
        CmdInflate,
        CmdPreset,
        CmdCalibratePump = 0xf0,                 // 240
        CmdCalibratePumpGet,                     // 241
        CmdCalibratePumpSet,                     // 242
        CmdCalibrateZero = 0xf4,                 // 244
        CmdCalibrateZeroGet,                     // 245
        CmdCalibrateZeroSet,                     // 246
        CmdNotSet= 0xff                          // 255         
    }
    public interface IModInflator : IModule
    {
        void    EventAddDataEnqueued    (EventHandler eventHandler);
        void    EventDelDataEnqueued(EventHandler eventHandler);
        eCommandInf DeviceState { get; }
        float   PressureRawRight { get; }
        float   PressureRawLeft { get; }
        float   PressureRawPump { get; }

        float   PressureRight { get; }
        float   PressureLeft { get; }
        float   PressurePump { get; }

        void Inflate( bool PVR);
        void Deflate();

        int PortsAvailable { get; }
        int PortsDeviceImplemented { get; }
        int PortsDeviceActive { get; }
        CModuleInflator.ePortMask PortsDefined { get; }
        string PortLabel(CModuleInflator.eCuffMask port);
        /// <summary>
        /// The port is passed by ref, so the implementation may change the caller's mask.
        /// </summary>
        Brush PortBrush(ref CModuleInflator.ePortMask port);
        
        CModuleInflator.ePortMask PortRight { get; }
        CModuleInflator.ePortMask PortLeft { get; }
        void PortRightSet(CModuleInflator.eCuffMask cuff,CModuleInflator.ePortMask port);
        void PortLeftSet(CModuleInflator.eCuffMask cuff, CModuleInflator.ePortMask port);
        void PortSet(CModuleInflator.eCuffMask cuffRight,CModuleInflator.ePortMask portRight, CModuleInflator.eCuffMask cuffLeft, CModuleInflator.ePortMask portLeft);
        void PortSet( ulong mpiEnabledFlags, CRegion chan0, CRegion chan1 );
        void CalibratePump();
    }
}
