/*
 * A WPF control that draws one horizontal rule on a report page and serves as its own binding
 * source. Both Y ends return the offset given at construction, and the far X end follows the
 * document's page image width.
 */
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.report.visuals
{
    /// <summary>
    /// Interaction logic for rptLine.xaml
    /// </summary>
    public partial class rptLine : UserControl
    {
        public rptLine()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public rptLine(CDocument doc, double OffsetY)
            : this()
        {
            this.doc = doc;
            this.OffsetY = OffsetY;
        }

        #region properties
        public CDocument doc
        {
            get;
            set;
        }

        private double OffsetY;
        public double LineX2
        {
            get
            {
                // With no document attached, as after the parameterless constructor, the line
                // extends to a fixed 720 instead.
                if (doc == null)
                    return 720;

                return doc.PageImageWidth;
            }
        }

        public double LineY1
        {
            get
            {
                return this.OffsetY;
            }
        }

        public double LineY2
        {
            get
            {
                return this.OffsetY;
            }
        }


        #endregion
    }
}
