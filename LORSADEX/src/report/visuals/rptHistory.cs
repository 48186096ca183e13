using System.Windows;
using System.Windows.Controls;
using lorsadex.data.study;

namespace lorsadex.report.visuals
{
	/// <summary>
	/// Report block of the patient history: primary indication, the answered questions and the
	/// history notes (the same content the structured reports carry).
	/// </summary>
	public class rptHistory : UserControl
	{
		public rptHistory(CDocument doc)
		{
			CHistory history = doc.Study.History;

			Grid grid = new Grid { Margin = new Thickness(0, 4, 0, 4) };
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = GridLength.Auto });
			grid.ColumnDefinitions.Add(new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) });
			Content = grid;

			// A null text makes the heading label span both columns; rows with text keep the label
			// in column 0.
			AddRow(grid, "History", null);
			if (history.HasDataPrimaryIndication())
				AddRow(grid, "Primary Indication:", history.PrimaryIndication.Answer);
			if (history.HasDataQuestions())
			{
				foreach (CQuestion q in history.QuestionList)
				{
					// Questions without an answer are left out of the report.
					if (!string.IsNullOrEmpty(q.Answer))
						AddRow(grid, q.Question, q.Answer);
				}
			}
			if (history.HasDataNotes())
				AddRow(grid, "Notes:", history.Notes.NoteData);
		}

		private static void AddRow(Grid grid, string label, string text)
		{
			// The new row's index is the row count before adding, so rows appear in call order.
			int row = grid.RowDefinitions.Count;
			grid.RowDefinitions.Add(new RowDefinition { Height = GridLength.Auto });
			rptHelpers.AddSiteElement(grid, new TextBlock { Text = label, FontWeight = FontWeights.Bold, Margin = new Thickness(0, 0, 8, 0), TextWrapping = TextWrapping.Wrap }, row, 0, text == null ? 2 : 0);
			if (text != null)
				rptHelpers.AddSiteElement(grid, new TextBlock { Text = text, TextWrapping = TextWrapping.Wrap }, row, 1);
		}
	}
}
