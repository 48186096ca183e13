/*
 * Holds the question and its answer choices for binding; both properties are set through the base
 * class's SetProperty.
 */
using System.Collections.ObjectModel;
using lorsadex.data.common;
using lorsadex.data.study;

namespace lorsadex.controls
{
    public class ctlHistoryQuestionVM : CNotifyPropertyChanged
    {
        //-----------------------------------------------
        #region privates
        //-----------------------------------------------
        private CQuestion                _Question;
        private ObservableCollection<string> _AnswerList;
        #endregion //privates

        //-----------------------------------------------
        #region publics
        //-----------------------------------------------
        public CQuestion Question
        {
            get { return this._Question; }
            set { this.SetProperty(ref _Question, value); }
        }
        /// <summary>
        /// Setting this property replaces the whole collection. Items added to or removed from the
        /// collection are reported by ObservableCollection itself, not through this setter.
        /// </summary>
        public ObservableCollection<string> AnswerList
        {
            get { return this._AnswerList; }
            set { this.SetProperty( ref this._AnswerList, value); }
        }
        #endregion //publics
    }
}
