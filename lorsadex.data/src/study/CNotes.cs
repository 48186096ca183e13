using System;
using System.Windows.Controls;

namespace lorsadex.data.study
{
	/// <summary>
	/// Plain-text notes of a study, test, history or clinic.
	/// </summary>
	[Serializable]
	public class CNotes
	{
		public string NoteData { get; set; }

		public bool HasData()
		{
			return !string.IsNullOrWhiteSpace(NoteData);
		}

		/// <summary>
		/// Shows the notes in a TextBlock; null notes show empty.
		/// </summary>
		public static void GetFlowDocument(CNotes notes, TextBlock textBlock)
		{
			if (textBlock != null)
			{
				textBlock.Text = notes?.NoteData ?? string.Empty;
			}
		}

		public static CNotes SetFlowDocument(string text)
		{
			return new CNotes { NoteData = text };
		}
	}
}
