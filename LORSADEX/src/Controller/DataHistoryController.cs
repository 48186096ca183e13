/*
 * Drives the history data view. On Show it adds input bindings, rebuilds the question controls
 * from the study's history and the history configuration, and renders notes; on Hide it removes
 * bindings, moves focus off the view, and saves the primary indication answer and the history
 * configuration. It binds no commands of its own.
 */
using lorsadex.controls;
using lorsadex.data.study;
using lorsadex.ViewModel;
using System.Windows.Controls;
using System.Windows.Input;

namespace lorsadex.Controller
{
    public class DataHistoryController : DataBaseController
    {
        public DataHistoryController(PrimaryController Controller)
            : base(Controller)
        {
        }

        /// <summary>
        /// Typed view of DataBaseVM; null if the stored view model is not a DataHistoryVM.
        /// </summary>
        public DataHistoryVM vm
        {
            get { return DataBaseVM as DataHistoryVM; }
            protected set { DataBaseVM = value; }
        }

        public void HookCommands(DataHistoryVM vm)
        {
            this.vm = vm;
        }

        public override void RaiseCanExecuteChanged()
        {
            if (vm == null)
                return;
        }
        public override void Hide(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList)
        {
            base.Hide(InputBindingsList);
            vm.DataHistoryView.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));

            if (Model.Study != null && Model.Study.History != null)
            {
                if (Model.Study.History.PrimaryIndication != null)
                    vm.ConfigHistory.SavePrimaryIndication(Model.Study.History.PrimaryIndication.Answer);
            }
            // Written to the LORSADEX directory only if the configuration changed, and this runs
            // even when there is no study.
            vm.ConfigHistory.SaveOnlyIfDirty(CGlobalsLORSADEX.DirLORSADEX);
        }
        public override void Show(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList)
        {
            base.Show(InputBindingsList);
            InitQuestions();
            ShowNotes();
        }
        public override void SetFocus()
        {
        }
        public override void ShowNotes() 
        {
            var notes = vm.Notes;
            var ctl = vm.DataHistoryView.ctlNotes;

            CNotes.GetFlowDocument(notes, ctl);
        }

        /// <summary>
        /// The old controls are cleared first, so with no study the list stays empty. Otherwise the
        /// history is verified, the primary indication control is set up, configured questions are
        /// merged in when needed, and one control is added per question not filtered out for the
        /// current study type, with its answers resolved through the configuration.
        /// </summary>
        private void InitQuestions()
        {
            var ctlQuestionList = vm.DataHistoryView.ctlQuestions;
            ctlQuestionList.Children.Clear();
            if (Model.Study == null)
                return;

            Model.Study.History.VerifyData();

            vm.DataHistoryView.ctlPrimaryIndication.InitHistoryQuestion(Model.Study.History.PrimaryIndication, vm.ConfigHistory.PrimaryIndicationList);

            if (Model.Study.History.IsMergeQuestionsNeeded(vm.ConfigHistory))
                Model.Study.History.MergeQuestions(vm.ConfigHistory);

            if (Model.Study.History.QuestionList != null)
            {
                foreach (var question in Model.Study.History.QuestionList)
                {
                    if (QuestionFiltered(question))
                        continue;

                    var ctlQuestion = new ctlHistoryQuestion(question, vm.ConfigHistory.GetAnswerList(question.AnswerList));
                    ctlQuestionList.Children.Add(ctlQuestion);
                }
            }
        }
        private bool QuestionFiltered(lorsadex.data.study.CQuestion question)
        {
            return question.IsFiltered(Model.GetStudyType());
        }
    }
}
