/*
 * Device configuration control contract: it is initialised with an owner window, the device and
 * its settings, and Save stores the result.
 */
using System.Collections.Generic;
using System.Windows;

namespace lorsadex.scope
{
    public interface ICtlDeviceConfig
    {
        void Init(Window Owner, IMedDevice medDeviceParent, Dictionary<string, string> config);
        void Save();
    }
}
