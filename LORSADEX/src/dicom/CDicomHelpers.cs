/*
 * Wraps the shared DICOM echo and worklist queries so every call carries this program's
 * implementation class UID and version name; worklist queries also get the MWL capture path from
 * the program's settings directory.
 */
using drabetia.share.dicom;
using System.Collections.ObjectModel;

namespace lorsadex.dicom
{
    public class CDicomHelpers
    {
        //========================
        // MWL
        //
        public static void sendCEcho(CServerDicomMwl server)
        {
            CEcho.sendCEcho(server, CDicomConstants.ImplementationClassUID, CDicomConstants.ImplementationVersionName);
        }

        public static ObservableCollection<MWLRec> GetMWL(CServerDicomMwl server, MWLQueryParameters queryParams)
        {
            return MWLHelper.GetMWL(server, queryParams, CDicomConstants.ImplementationClassUID, CDicomConstants.ImplementationVersionName, CGlobalsLORSADEX.DirLORSADEX.PathMwlCapture);
        }
    }
}
