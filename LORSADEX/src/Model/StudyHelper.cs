/*
 * Creates a study for a new session: with any MWL servers configured, a worklist dialog on the
 * first server may supply it; failing that, the user picks a study type and an empty study of that
 * type is made.
 */
using lorsadex.data.study;
using lorsadex.dialogs;
using System.Collections.Generic;

namespace lorsadex.Model
{
    public class StudyHelper
    {
        public static CStudy NewStudy(System.Windows.Window Owner)
        {
            CStudy s = null;


            List<drabetia.share.dicom.CServerDicomMwl> list = new drabetia.share.dicom.CServersDicomMwl(CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl).LoadServersMWL(false);
            if (list.Count > 0)
            {
                var dlg = new dlgOpenMWL();
                dlg.Init(list[0]);
                dlg.Owner = Owner;
                if (dlg.ShowDialog() == true)
                {
                    s = dlg.ViewModel.Study;
                }
            }

            // Null here if there are no servers, the dialog was cancelled, or it returned no
            // study.
            if (s == null)
            {
                eStudyType nextType = dlgStudyType.NewStudyType(Owner, eStudyType.Arterial);
                if (nextType != eStudyType.None)
                {
                    s = new CStudy(nextType);
                }
            }

            return s;
        }
    }
}
