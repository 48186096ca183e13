/*
 * Finds removable and network drives and lets the user pick one as the export target through
 * yes/no message boxes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Windows;

using drabetia.share.utils;

namespace lorsadex.helpers
{
    public class CExport
    {
        //=========================
        // Find Connected Media
        //
        public static List<DriveInfo> GetDrives(params DriveType[] driveTypes)
        {
            List<DriveInfo> list = new List<DriveInfo>();

            DriveInfo[] driveInfos = DriveInfo.GetDrives();
            foreach (DriveInfo driveInfo in driveInfos)
            {
                // The break keeps a drive from being added twice when a type is listed more than
                // once; passing no types gives an empty list.
                foreach (DriveType driveType in driveTypes)
                {
                    if (driveInfo.DriveType == driveType)
                    {
                        list.Add(driveInfo);
                        break;
                    }
                }
            }
            return list;
        }

        public static string GetDstDrive()
        {
            List<DriveInfo> listOfDrives = CExport.GetDrives(DriveType.Removable, DriveType.Network);
            if (listOfDrives.Count <= 0)
            {
                System.Windows.MessageBox.Show(String.Format("Please insert a thumb drive and try again."), "Export", MessageBoxButton.OK, MessageBoxImage.Information);
                return null;
            }

            string strTo = string.Empty;
            strTo = listOfDrives[0].RootDirectory.ToString();
            // Each drive but the last is offered in turn and the last is returned without a
            // prompt, e.g. with drives E, F, G, answering No twice returns G; a single drive is
            // returned directly.
            int lod = 1;
            while (lod < listOfDrives.Count)
            {
                if (System.Windows.MessageBox.Show(String.Format("Export to: {0}?", strTo), "Export", MessageBoxButton.YesNo, MessageBoxImage.Information) == MessageBoxResult.Yes)
                {
                    break;
                }
                strTo = listOfDrives[lod++].RootDirectory.ToString();
            }
            return strTo;
        }

    }
}
