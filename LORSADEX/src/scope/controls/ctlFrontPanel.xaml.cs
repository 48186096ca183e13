/*
 * Front panel control that only loads its markup.
 */
using drabetia.share.utils;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.scope.controls
{
	public partial class ctlFrontPanel : UserControl
	{
		public ctlFrontPanel() {
			InitializeComponent();
		}
	}
}
