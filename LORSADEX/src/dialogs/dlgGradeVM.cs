/*
 * Holds the grade being edited, with change notification, plus the list of known grades used for
 * autocompletion.
 */
using lorsadex.data.common;
using System.Collections.ObjectModel;

namespace lorsadex.dialogs {
    public class dlgGradeVM : CNotifyPropertyChanged {
        private string grade;
        public string Grade {
            get => grade;
            set => SetProperty(ref grade, value);

        }
        public ObservableCollection<string> GradeList { get; set; }
    }
}
