/*
 * Shows an air port connector whose ring colour follows the assigned port mask. Setting Port looks
 * up the brushes for that mask and repaints the ring.
 */
namespace lorsadex.scope.controls
{
    /// <summary>
    /// Interaction logic for ctlConnectorAir.xaml
    /// </summary>
    public partial class ctlConnectorAir : System.Windows.Controls.UserControl
    {
        private CModuleInflator.ePortMask _Port;

        /// <summary>
        /// The constructor writes the backing field directly, so the ring keeps its XAML fill until
        /// Port is first assigned.
        /// </summary>
        public ctlConnectorAir()
        {
            InitializeComponent();
            _Port = CModuleInflator.ePortMask.Off;
        }

        public CModuleInflator.ePortMask Port
        {
            get { return _Port; }
            set
            {
                _Port = value;
                System.Windows.Media.Brush brushRing, brushBar;
                // Only the ring brush is applied here.
                CBrushesMPI.PortBrush(_Port, out brushRing, out brushBar);
                Ring.Fill = brushRing;
            }
        }

    }
}
