using System.Collections.Generic;
using System.Management;

namespace drabetia.share.wmi
{
    /// <summary>
    /// Reads the properties of a WMI class (first instance) and keeps them for GetReadResult.
    /// </summary>
    public static class CWin32_WMI_Helper
    {
        static Dictionary<string, object> readResult = new Dictionary<string, object>();

        /// <summary>
        /// Reads all properties of the first instance of a WMI class, e.g. "Win32_OperatingSystem".
        /// </summary>
        public static void Read(string wmiClass)
        {
            var result = new Dictionary<string, object>();
            using (var searcher = new ManagementObjectSearcher("SELECT * FROM " + wmiClass))
            using (var items = searcher.Get())
            {
                foreach (ManagementBaseObject item in items)
                {
                    foreach (PropertyData p in item.Properties)
                        result[p.Name] = p.Value;
                    break;
                }
            }
            readResult = result;
        }

        /// <summary>
        /// Value of a property from the last Read, null if it was not there.
        /// </summary>
        public static object GetReadResult(string name)
        {
            object v;
            return readResult.TryGetValue(name, out v) ? v : null;
        }
    }
}
