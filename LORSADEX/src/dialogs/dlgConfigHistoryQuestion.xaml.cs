/*
 * Edits one history question in a dialog. Init copies the question text, answer list and three
 * study-type filter flags into plain properties bound to the window. btnCancel_Click writes them
 * back and rebuilds the exclude filter string from the checked flags.
 */
using System.Windows;
using drabetia.share.utils;
using lorsadex.data.study;
using lorsadex.data.config;

namespace lorsadex.dialogs
{
    public partial class dlgConfigHistoryQuestion : Window
    {
        public dlgConfigHistoryQuestion()
        {
            this.InitializeComponent();
        }

        /// <summary>
        /// Read from the global settings on each access rather than stored.
        /// </summary>
        public CConfigHistory ConfigHistory { get { return CGlobalsLORSADEX.ConfigSettings.ConfigHistory; } }
        
        /// <summary>
        /// Kept so the close handler writes the edits back onto the same object passed to Init.
        /// </summary>
        private CQuestion Question { get; set; }

        public string QuestionQuestion { get; set; }

        public string QuestionAnswerList { get; set; }

        public bool QuestionL { get; set; }

        public bool QuestionU { get; set; }

        public bool QuestionV { get; set; }

        public void Init(Window Owner, CQuestion Question)
        {
            this.Owner = Owner;
            this.Question = Question;

            QuestionQuestion = Question.Question;
            QuestionAnswerList = Question.AnswerList;
            // Each flag starts true when the question is currently filtered for that study type.
            QuestionL = Question.IsFiltered(eStudyType.BP_FORM);
            QuestionU = Question.IsFiltered(eStudyType.BLADDER_FORM);
            QuestionV = Question.IsFiltered(eStudyType.VOID_FORM);
            // Set last: the properties raise no change notice, so the bindings read them now.
            this.DataContext = this;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        private void SetFocus()
        {
            tbQuestion.Focus();
        }

        private void btnCancel_Click(object sender, RoutedEventArgs e)
        {
            Question.Question = QuestionQuestion;
            Question.AnswerList = QuestionAnswerList;
            // Rebuilt from empty as enum names joined with no separator; L and V checked give
            // "LLLV", the first declared names of their values.
            Question.FilterExclude = "";

            // The L flag stands for three study types, so it appends three names, while U and V
            // append one each.
            if (QuestionL)
            {
                Question.FilterExclude += eStudyType.STOP_MODE_FORM.FirstName();
                Question.FilterExclude += eStudyType.STOP_STUDY.FirstName();
                Question.FilterExclude += eStudyType.BP_FORM.FirstName();
            }

            if (QuestionU)
            {
                Question.FilterExclude += eStudyType.BLADDER_FORM.ToString();
            }

            if (QuestionV)
            {
                Question.FilterExclude += eStudyType.VOID_FORM.FirstName();
            }
        }
    }
} // end of namespace
