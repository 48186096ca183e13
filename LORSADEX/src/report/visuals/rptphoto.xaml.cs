/*
 * A report control that shows one photo and binds to its own properties; when given a cached file,
 * it wraps the file in a PhotoCache and loads the image immediately.
 */
using System.Windows;
using System.Windows.Controls;
using lorsadex.controls;
using lorsadex.data.common;

namespace lorsadex.report.visuals
{
    /// <summary>
    /// Interaction logic for rptPhoto.xaml
    /// </summary>
    public partial class rptPhoto : UserControl
    {
        public rptPhoto()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public rptPhoto(CDocument doc) : this()
        {
            this.doc = doc;
	    }   // rptPhoto( CDocument doc ) : this() 

        public rptPhoto( CDocument doc, lorsadex.data.common.CCachedFile cachedFile ) 
        : this( doc ) 
        { 
            // Chaining to the document constructor first means InitializeComponent and the
            // document are in place before the photo loads; the two shorter constructors leave
            // PhotoCache null.
            this.PhotoCache = new PhotoCache() { CachedFile = cachedFile }; 
            this.PhotoCache.LoadPhotoFromCache( ); 
        } 

        #region properties
        public CDocument doc
        {
            get;
            set;
        }

        public PhotoCache PhotoCache
        {
            get;
            set;
        }


        #endregion
    }   // class rptPhoto

}   // namespace lorsadex.report.visuals
