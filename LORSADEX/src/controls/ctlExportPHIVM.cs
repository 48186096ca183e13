/*
 * Bindable view model holding two export choices, each set through the base class's SetProperty.
 */
using lorsadex.data.common;

namespace lorsadex.controls
{
    public class ctlExportPHIVM : CNotifyPropertyChanged
    {
        //---------------------------------------------------
        #region privates
        //---------------------------------------------------
        //------------
        private bool showPHI;
        //------------
        private eIncludeExclude iephi;
        #endregion //privates

        //---------------------------------------------------
        public enum eIncludeExclude
        {
            /// <summary>
            /// Include is the first member, so IEPHI starts as Include on a new instance until set,
            /// and ShowPHI starts as false.
            /// </summary>
            Include,
            Exclude
        }

        public bool ShowPHI
        {
            get { return showPHI; }
            set { this.SetProperty(ref showPHI, value); }
        }
        public eIncludeExclude IEPHI
        {
            get { return iephi; }
            set { this.SetProperty(ref iephi, value); }
        }

    }
}
