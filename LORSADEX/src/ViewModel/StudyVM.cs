/*
 * Holds the three menu views shown on the study screen, each stored through the inherited
 * SetProperty, and an extra OTS_View slot. The constructor sets nothing, so all four start null.
 */
using System.Windows;
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.View;
using System.Windows.Controls;

namespace lorsadex.ViewModel
{
    /// <summary>
    /// view model for the study screen
    /// </summary>
    public class StudyVM : RootVM
    {
        public StudyVM(PrimaryController Controller)
            : base(Controller)
        {
        }



        public MenuMainView MenuMainView
        {
            get => menuMainView;
            set => SetProperty(ref menuMainView, value);
        }
        private MenuMainView menuMainView;

        public MenuStudyCommonView MenuStudyCommonView
        {
            get => menuStudyCommonView;
            set => SetProperty(ref menuStudyCommonView, value);
        }
        private MenuStudyCommonView menuStudyCommonView;

        public MenuStudyTestView MenuStudyTestView
        {
            get => menuStudyTestView;
            set => SetProperty(ref menuStudyTestView, value);
        }
        private MenuStudyTestView menuStudyTestView;
        /// <summary>
        /// Unlike the menu views, OTS_View is a plain auto-property, so assigning it does not pass
        /// through SetProperty.
        /// </summary>
        public UserControl OTS_View { get; set; } = null;
    }
}
