using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using lorsadex.data.study;

namespace lorsadex.report.visuals
{
	/// <summary>
	/// Grid cell helpers shared by the report visuals. A span of 0 leaves the cell unspanned.
	/// </summary>
	public static class rptHelpers
	{
		public static FrameworkElement AddSiteElement(Grid grid, FrameworkElement element, int row, int column, int columnSpan = 0)
		{
			Grid.SetRow(element, row);
			Grid.SetColumn(element, column);
			if (columnSpan > 0)
				Grid.SetColumnSpan(element, columnSpan);
			grid.Children.Add(element);
			return element;
		}

		public static TextBlock AddHeaderLabel(Grid grid, int row, int column, int columnSpan, string text, Brush background, int rowSpan = 0, Thickness margin = default)
		{
			TextBlock label = new TextBlock { Text = text, Background = background, FontWeight = FontWeights.Bold, Margin = margin };
			if (rowSpan > 0)
				Grid.SetRowSpan(label, rowSpan);
			AddSiteElement(grid, label, row, column, columnSpan);
			return label;
		}

		/// <summary>
		/// The other site of a pair (left of a right site, distal of a proximal one); null if the
		/// test has none.
		/// </summary>
		public static CSite FindBuddySite(List<CSite> sites, CSite site)
		{
			if (sites == null || site == null)
				return null;
			foreach (CSite s in sites)
			{
				if (s != site && site.IsBuddy(s))
					return s;
			}
			return null;
		}
	}
}
