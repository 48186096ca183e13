/*
 * Holds the selected font name for binding, raising change notification through the inherited
 * SetProperty.
 */
using lorsadex.data.common;

namespace lorsadex.dialogs {
    public class dlgFontFamilyVM : CNotifyPropertyChanged {
        private string selectedFont;
        public string SelectedFont {
            get => selectedFont; 
            set => SetProperty(ref selectedFont, value);
        }
    }
}
