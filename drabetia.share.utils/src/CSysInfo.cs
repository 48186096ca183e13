/*
 * Exposes the local machine name as reported by the runtime environment.
 */
using System;

namespace drabetia.share.utils
{

    public static class CSysInfo
    {
        public static string ComputerName
        {
            get { return Environment.MachineName; }
        }
    }
}
