/*
 * Holds the last remote key name for the test dialog; SetProperty raises the change so the bound
 * display updates.
 */
using lorsadex.data.common;

namespace lorsadex.scope.devices.lorsadexRemote
{
    public class dlgTestVM : CNotifyPropertyChanged
    {
        #region properties

        private string _RemoteKeyPressed;
        public string RemoteKeyPressed
        {
            get { return _RemoteKeyPressed; }
            set { SetProperty(ref _RemoteKeyPressed, value, nameof(RemoteKeyPressed)); }
        }
        #endregion
    }
}
