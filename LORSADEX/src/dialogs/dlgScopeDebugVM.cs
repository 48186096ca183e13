/*
 * Holds the raw device control and the same object typed as a UserControl for display, which is
 * null when the control is not one.
 */
using System.Windows.Controls;
using lorsadex.data.common;
using lorsadex.scope;

namespace lorsadex.dialogs
{
    public class dlgScopeDebugVM : CNotifyPropertyChanged
    {
        private ICtlRaw rawControl;
        private UserControl rawView;
        public ICtlRaw RawControl { get { return rawControl; } set { SetProperty(ref rawControl, value); } }
        public UserControl RawView { get { return rawView; } set { SetProperty(ref rawView, value); } }

    }
}
