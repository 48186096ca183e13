using System;
using System.Collections.ObjectModel;

namespace lorsadex.data.study
{
	/// <summary>
	/// A named set of answers that questions point to by name.
	/// </summary>
	[Serializable]
	public class CAnswer
	{
		public string AnswerName { get; set; }

		public ObservableCollection<string> AnswerList { get; set; }

		public static CAnswer Create(string name, string[] answers)
		{
			return new CAnswer { AnswerName = name, AnswerList = new ObservableCollection<string>(answers) };
		}
	}
}
