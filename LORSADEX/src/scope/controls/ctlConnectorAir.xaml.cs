/*
 * Shows an air connector whose ring colour follows the assigned port state.
 */
using System.Windows.Controls;
using System.Windows.Media;

namespace lorsadex.scope.controls
{
	public partial class ctlConnectorAir : UserControl
	{
		public ctlConnectorAir() {
			InitializeComponent();
			// Sets the field directly, so the ring keeps its markup fill until Port is first
			// assigned.
			_Port = CModuleInflator.ePortMask.Off;
		}
		private CModuleInflator.ePortMask _Port;
		public CModuleInflator.ePortMask Port { get {
		return _Port;
		}
		set {
			_Port = value;
			CBrushesMPI.PortBrush(_Port, out Brush ringBrush, out _);
			Ring.Fill = ringBrush;
		}}
	}
}
