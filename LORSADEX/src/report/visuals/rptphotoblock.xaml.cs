/*
 * Lays report photos out side by side in a single row, creating the inner grid on the first Add
 * and giving each photo its own column.
 */
using System.Windows;
using System.Windows.Controls;
using lorsadex.controls;

namespace lorsadex.report.visuals
{
    /// <summary>
    /// Interaction logic for rptPhotoBlock.xaml
    /// </summary>
    public partial class rptPhotoBlock : UserControl
    {
        public rptPhotoBlock()
        {
            InitializeComponent();
            this.DataContext = this;
        }


        public rptPhotoBlock(CDocument doc) : this()
        {
            this.doc = doc;
        }

        #region properties

        public CDocument doc
        {
            get;
            set;
        }

        public CctlBaseGrid PhotoBlock
        {
            get;
            set;
        }

        /// <summary>
        /// Index of the column the next photo goes into; Add advances it after each placement.
        /// </summary>
        public int col { get; set; }

        #endregion

        #region methods
        public void Add(rptPhoto photo)
        {
            // A null photo is ignored and uses up no column. Three successful calls fill columns
            // 0, 1 and 2 and leave col at 3.
            if (photo == null)
                return;

            if (PhotoBlock == null)
            {
                PhotoBlock = new CctlBaseGrid() { HorizontalAlignment = HorizontalAlignment.Center };
                baseGrid.Children.Add(PhotoBlock);
            }

            PhotoBlock.ColumnDefinitionX(GridUnitType.Auto, 1.0);

            PhotoBlock.AddSiteElement(photo, 0, col++);
        }

        #endregion
    }

}
