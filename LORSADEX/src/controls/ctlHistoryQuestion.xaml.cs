/*
 * Shows one question with a drop-down of answers. The parameterless constructor always creates a
 * ctlHistoryQuestionVM as DataContext, and InitHistoryQuestion fills it. Focusing the answer
 * element opens its drop-down.
 */
using System.Collections.ObjectModel;
using System.Windows.Controls;
using System.Windows;
using lorsadex.data.study;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlHistoryQuestion.xaml
    /// </summary>
    public partial class ctlHistoryQuestion : UserControl
    {
        public ctlHistoryQuestion()
        {
            InitializeComponent();
            // Created here because InitHistoryQuestion writes through ViewModel without a null
            // check.
            this.ViewModel = new ctlHistoryQuestionVM();
        }

        /// <summary>
        /// Chains to this() first, so the view model exists before InitHistoryQuestion runs.
        /// </summary>
        public ctlHistoryQuestion(CQuestion   Question, ObservableCollection<string> AnswerList) :
            this()
        {
            InitHistoryQuestion( Question, AnswerList) ;
        }

        public ctlHistoryQuestionVM ViewModel
        {
            get { return this.DataContext as ctlHistoryQuestionVM; }
            set { this.DataContext       = value; }
        }
        public void InitHistoryQuestion( CQuestion   Question, ObservableCollection<string> AnswerList)
        {
            this.ViewModel.Question   = Question;
            this.ViewModel.AnswerList = AnswerList;
        }

        public void FocusAnswer()
        {
            ctlAnswer.Focus();
        }

        private void ctlAnswer_GotFocus(object sender, RoutedEventArgs e)
        {
            // Opening on focus shows the choices as soon as FocusAnswer or keyboard navigation
            // reaches ctlAnswer.
            ctlAnswer.IsDropDownOpen = true;
        }
    }
}
