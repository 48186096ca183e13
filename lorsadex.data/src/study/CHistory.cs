using System;
using System.Collections.ObjectModel;
using System.Linq;
using lorsadex.data.common;
using lorsadex.data.config;

namespace lorsadex.data.study
{
	/// <summary>
	/// The patient history of a study: the primary indication, the answered questions and notes.
	/// </summary>
	[Serializable]
	public class CHistory : CNotifyPropertyChanged
	{
		CQuestion _PrimaryIndication;
		public CQuestion PrimaryIndication
		{
			get { return _PrimaryIndication; }
			set { SetProperty(ref _PrimaryIndication, value); }
		}

		ObservableCollection<CQuestion> _QuestionList;
		public ObservableCollection<CQuestion> QuestionList
		{
			get { return _QuestionList; }
			set { SetProperty(ref _QuestionList, value); }
		}

		CNotes _Notes;
		public CNotes Notes
		{
			get { return _Notes; }
			set { SetProperty(ref _Notes, value); }
		}

		public CHistory()
		{
			VerifyData();
		}

		/// <summary>
		/// Creates any part that is missing, e.g. after reading an older study.
		/// </summary>
		public void VerifyData()
		{
			if (PrimaryIndication == null)
			{
				PrimaryIndication = new CQuestion { Question = "Primary Indication" };
			}
			if (QuestionList == null)
			{
				QuestionList = new ObservableCollection<CQuestion>();
			}
			if (Notes == null)
			{
				Notes = new CNotes();
			}
		}

		public bool HasData()
		{
			return HasDataNotes() || HasDataPrimaryIndication() || HasDataQuestions();
		}

		public bool HasDataNotes()
		{
			return Notes != null && Notes.HasData();
		}

		public bool HasDataPrimaryIndication()
		{
			return !string.IsNullOrWhiteSpace(PrimaryIndication?.Answer);
		}

		public bool HasDataQuestions()
		{
			return QuestionList != null && QuestionList.Any(q => !string.IsNullOrWhiteSpace(q?.Answer));
		}

		/// <summary>
		/// True while the config asks for a merge and holds a question this study lacks.
		/// </summary>
		public bool IsMergeQuestionsNeeded(CConfigHistory ConfigHistory)
		{
			if (ConfigHistory?.QuestionList == null || !ConfigHistory.IsMergeQuestionsNeeded)
			{
				return false;
			}
			return ConfigHistory.QuestionList.Any(q => q != null && FindQuestion(q.Question) == null);
		}

		/// <summary>
		/// Brings the study's questions into the config's order: config questions missing here are
		/// added unanswered; answers and questions only the study has are kept. Called after
		/// VerifyData and IsMergeQuestionsNeeded, which checks the config's list.
		/// </summary>
		public void MergeQuestions(CConfigHistory ConfigHistory)
		{
			ObservableCollection<CQuestion> tList = new ObservableCollection<CQuestion>();
			foreach (CQuestion tConfig in ConfigHistory.QuestionList.Where(q => q != null))
			{
				CQuestion tQuestion = FindQuestion(tConfig.Question) ?? new CQuestion { Question = tConfig.Question };
				tQuestion.AnswerList = tConfig.AnswerList;
				tQuestion.FilterInclude = tConfig.FilterInclude;
				tQuestion.FilterExclude = tConfig.FilterExclude;
				tList.Add(tQuestion);
			}
			foreach (CQuestion tQuestion in QuestionList.Where(q => q != null && !tList.Contains(q)))
			{
				tList.Add(tQuestion);
			}
			QuestionList = tList;
		}

		CQuestion FindQuestion(string question)
		{
			return QuestionList?.FirstOrDefault(q => q != null && q.Question == question);
		}
	}
}
