/*
 * Holds dlgDicomSelect's result. Server is null when all servers are chosen. The view model also
 * carries a study.
 */
using drabetia.share.dicom;
using lorsadex.data.common;
using lorsadex.data.study;

namespace lorsadex.dialogs
{
    public class dlgDicomSelectVM : CNotifyPropertyChanged
    {
        public CServerDicomMwl Server { get; set; }
        public CStudy study { get; set; }

        public dlgDicomSelectVM()
        {
        }
    }
}
