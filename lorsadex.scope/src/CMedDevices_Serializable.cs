/*
 * Device settings stored as a nested string dictionary plus a volume, loaded and saved through
 * CSerialize, which receives version 1 from versionCurrent.
 */
using System;
using System.Collections.Generic;
using drabetia.share.utils;

[Serializable]
class CMedDevices_Serializable : CSerialize
{
    public Dictionary<string, Dictionary<string, string>> medDevicesConfig;
    public int Volume;
    public static CMedDevices_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
    {
        return Load<CMedDevices_Serializable>(pathFileName, onVerify);
    }

    internal void Save(string pathFileName)
    {
        Save(pathFileName, this);
    }
    public override int versionCurrent() { return 1; }
}
