/*
 * Backs dlgEditList: EditList is the editable text, and EditListIn is the caller's collection to
 * be rewritten.
 */
using System.Collections.ObjectModel;
using System.Windows;

namespace lorsadex.dialogs
{
    public class dlgEditListVM
    {
        public string EditList { get; set; }

        public ObservableCollection<string> EditListIn { get; set; }




    }
}
