/*
 * Binds the report summary block. The constructor loads the signature image, if any, into a
 * PhotoCache and formats the signature time, while the impressions section shows only when the
 * summary reports note data.
 */
using System.Windows;
using System.Windows.Controls;
using Newtonsoft.Json.Bson;
using lorsadex.data.common;
using lorsadex.data.study;
using lorsadex.controls;

namespace lorsadex.report.visuals
{
    /// <summary>
    /// Interaction logic for rptSummary.xaml
    /// </summary>
    public partial class rptSummary : UserControl
    {
        #region constructor
        public rptSummary()
        {
            InitializeComponent();
            this.DataContext = this;
        }


        public rptSummary(CDocument doc) : this()
        {
            this.doc = doc;

            this.SignatureDateTime = null;

            #region populate summary image
            InitSignatureImage(doc?.Study?.Summary?.SignatureImage);
            // Formatted with the general "G" pattern of the current culture; the string stays null
            // when the study or summary is missing.
            this.SignatureDateTime = doc?.Study?.Summary?.SignatureDateTime.ToString("G");
            #endregion
        }

        #endregion

        #region properties
        public CDocument doc
        {
            get;
            set;
        }

        public void InitSignatureImage( CCachedFile cachedFile )
        { 
            // No file means no cache is built and the signature area is collapsed; otherwise the
            // area is made visible and the image is loaded at once.
            if ( cachedFile == null )
            { 
                SignatureVisibility = Visibility.Collapsed; 
                return; 
            }

            SignatureVisibility = Visibility.Visible; 
            SignaturePhotoCache = new PhotoCache() { CachedFile = cachedFile } ;
            SignaturePhotoCache.LoadPhotoFromCache( );
        }

        public Visibility SignatureVisibility { get; set; }

        public PhotoCache SignaturePhotoCache { get; set; }

        public string SignatureDateTime { get; set; }

        public Visibility ImpressionsVisibility { get { return doc?.Study?.Summary?.HasDataNotes() == true ? Visibility.Visible : Visibility.Collapsed; } }
        #endregion
    }   // class rptSummary
}   // namespace lorsadex.report.visuals
