/*
 * Modal picker for a study type. NewStudyType opens it over an owner with a suggested type,
 * Window_Loaded focuses the button that matches that type, and each button click stores its own
 * type and closes the window with DialogResult true. Closing it any other way returns
 * eStudyType.None, the same value as a None choice.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Markup;

using lorsadex.data.study;

namespace lorsadex.dialogs
{
    public partial class dlgStudyType : Window
    {
        #region Constructors / Destructors
        public dlgStudyType()
        {
            InitializeComponent();
            // Stays None until Init or a button click sets it.
            StudyType = eStudyType.None;
        }
        #endregion

        #region Properties
        public eStudyType StudyType { get; set; }
        #endregion

        #region Initialization
        public void Init(eStudyType StudyType)
        {
            this.Title = CGlobalsLORSADEX.AppName;
            this.StudyType = StudyType;
        }
        #endregion

        #region Event Handlers
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }
        #endregion

        #region Private Support
        private void SetFocus()
        {
            switch (StudyType)
            {
                case eStudyType.ABR: btnA.Focus(); break;
                case eStudyType.EABR: btnE.Focus(); break;
                case eStudyType.RESTINGLU: btnLU.Focus(); break;
                default:
                // default shares the None branch, so Left, None and any unlisted value focus btnL,
                // the button that picks Left.
                case eStudyType.None: btnL.Focus(); break;
                case eStudyType.Right: btnU.Focus(); break;
                case eStudyType.RESTING: btnV.Focus(); break;
            }
        }
        public static eStudyType NewStudyType(Window Owner, eStudyType StudyType)
        {
            dlgStudyType dlg = new dlgStudyType();
            dlg.Init(StudyType);
            dlg.Owner = Owner;
            // ShowDialog returns false or null when the window closes without a button click;
            // GetValueOrDefault turns null into false.
            if (dlg.ShowDialog().GetValueOrDefault())
            { return dlg.StudyType; }
            return eStudyType.None;
        }

        private void btnL_Click(object sender, RoutedEventArgs e)
        {
            StudyType = eStudyType.Left;
            // Setting DialogResult on a window opened with ShowDialog closes it.
            DialogResult = true;
        }

        private void btnU_Click(object sender, RoutedEventArgs e)
        {
            StudyType = eStudyType.Right;
            DialogResult = true;
        }

        private void btnV_Click(object sender, RoutedEventArgs e)
        {
            StudyType = eStudyType.RESTING;
            DialogResult = true;
        }

        private void btnA_Click(object sender, RoutedEventArgs e)
        {
            StudyType = eStudyType.ABR;
            DialogResult = true;
        }

        private void btnE_Click(object sender, RoutedEventArgs e)
        {
            StudyType = eStudyType.EABR;
            DialogResult = true;
        }

        private void btnLU_Click(object sender, RoutedEventArgs e)
        {
            StudyType = eStudyType.RESTINGLU;
            DialogResult = true;
        }
        #endregion
    }
}
