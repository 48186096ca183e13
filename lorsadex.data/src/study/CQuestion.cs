using System;
using drabetia.share.utils;
using lorsadex.data.common;

namespace lorsadex.data.study
{
	/// <summary>
	/// One history question with its chosen answer. AnswerList names the answer set; the filters
	/// hold eStudyType names joined with no separator.
	/// </summary>
	[Serializable]
	public class CQuestion : CNotifyPropertyChanged
	{
		string _Question;
		public string Question
		{
			get { return _Question; }
			set { SetProperty(ref _Question, value); }
		}

		string _Answer;
		public string Answer
		{
			get { return _Answer; }
			set { SetProperty(ref _Answer, value); }
		}

		string _AnswerList;
		public string AnswerList
		{
			get { return _AnswerList; }
			set { SetProperty(ref _AnswerList, value); }
		}

		string _FilterInclude;
		public string FilterInclude
		{
			get { return _FilterInclude; }
			set { SetProperty(ref _FilterInclude, value); }
		}

		string _FilterExclude;
		public string FilterExclude
		{
			get { return _FilterExclude; }
			set { SetProperty(ref _FilterExclude, value); }
		}

		/// <summary>
		/// Hidden for the study type when FilterExclude names it, or when FilterInclude is set and
		/// does not name it.
		/// </summary>
		public bool IsFiltered(eStudyType StudyType)
		{
			string name = StudyType.FirstName();
			if (!string.IsNullOrEmpty(FilterExclude) && FilterExclude.Contains(name))
			{
				return true;
			}
			return !string.IsNullOrEmpty(FilterInclude) && !FilterInclude.Contains(name);
		}
	}
}
