namespace lorsadex.views
{
    /// <summary>
    /// Interaction logic for ViewTests.xaml
    /// </summary>
    public partial class viewTests
    {
        /// <summary>
        /// Only loads the XAML; this view has no logic of its own.
        /// </summary>
        public viewTests()
        {
            InitializeComponent();
        }
    }
}
