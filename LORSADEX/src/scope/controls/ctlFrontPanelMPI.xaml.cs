/*
 * Code-behind for a user control whose constructor only loads the layout defined in its XAML.
 */
using System.Windows;
using System.Windows.Media.Effects;

using System.Windows.Controls;

namespace lorsadex.scope.controls
{
	/// <summary>
	/// Interaction logic for ctlFrontPanelMPI.xaml
	/// </summary>
	public partial class ctlFrontPanelMPI : UserControl
	{
		public ctlFrontPanelMPI()
		{
			this.InitializeComponent();
		}
	}
}
