using lorsadex.data.study;
using System.Windows;
using System.Windows.Controls;




namespace lorsadex.controls
{
    /// <summary>
    /// Links a button or control back to its parent test display and the data cell it renders.
    /// </summary>
    public class CTestCtlRoot
    {
        /// <summary>
        /// This object is a way to link the parent DisplayCtl with the object on this control
        /// This way the parent object can query the display control for more information and any updates
        /// By using this, when a control needs to refersh its data, it calls back (via: ITestCWaveCanvasButton) and 
        /// we re-read the results and refresh
        /// </summary>
        /// <param name="ParentCtlTest"></param>
        /// <param name="Site"></param>
        /// <param name="ParentControl"></param>
        /// <param name="DataIndex">this index is used as a mapper</param>
        public CTestCtlRoot(ICtlTest ParentCtlTest, CSite Site, Control ParentControl, int DataIndex, int ColumnIndex)
        {
            this.ParentCtlTest   = ParentCtlTest;
            this.Site            = Site;
            this.ParentControl   = ParentControl;
            this.DataIndex       = DataIndex;
            this.ColumnIndex     = ColumnIndex;
            // There is no buddy and the scope channel is 0 until the caller sets them after
            // construction.
            this.DualChannelBuddy = null;
            this.ScopeChannel    = 0;
        }


        //--------------------------------------------------------
        #region publics
        //--------------------------------------------------------
        public CSite Site { get; set; }
        /// <summary>
        /// this index is for the source of the data for this control.  This allow functions like update graphic to pull the right date to be able to render a line
        /// or enable/disable the control based on data conditions.
        /// 
        /// This is currently the row index
        /// </summary>
        public int DataIndex { get; set; }   // this index is used as a mapper
        /// <summary>
        /// this index is for the source of the data for this control.  This allow functions like update graphic to pull the right date to be able to render a line
        /// or enable/disable the control based on data conditions.
        /// 
        /// This is currently the column index
        /// </summary>
        public int ColumnIndex { get; set; }   // this index is used as a mapper

        /// <summary>
        /// used to keep track of visibility
        /// </summary>
        public Control ParentControl { get; set; }

        // this makes it easier if we want to communicate with the base
        internal ICtlTest ParentCtlTest { get; set; }

        public CTestCtlRoot DualChannelBuddy { get; set; }

        public int ScopeChannel { get; set; }

        #endregion //publics


        /// <summary>
        /// Does nothing when the parent control does not implement ITestControls.
        /// </summary>
        public void RefreshDataOnParentControl()
        {
            ITestControls ctl = ParentControl as ITestControls;
            if (ctl != null)
            {
                ctl.RefreshData();
            }
        }


        /// <summary>
        /// Both this control and a DualChannelBuddy must be Visible. A missing buddy or parent
        /// counts as not visible, so this returns false.
        /// </summary>
        public bool IsControlAndBuddyVisible()
        {
            if (ParentControl == null 
                || ParentControl.Visibility != Visibility.Visible
                || DualChannelBuddy == null 
                || DualChannelBuddy.ParentControl == null 
                || DualChannelBuddy.ParentControl.Visibility != Visibility.Visible)
            {
                return false;
            }
            return true;
        }
    }
}
