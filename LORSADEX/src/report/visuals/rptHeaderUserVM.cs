using lorsadex.data.common;
using lorsadex.data.config;

namespace lorsadex.report.visuals
{
	/// <summary>
	/// What the user report header shows: the header settings and its two images.
	/// </summary>
	public class rptHeaderUserVM : CNotifyPropertyChanged
	{
		private CDocument doc;
		private CConfigReportHeader reportHeader;
		private PhotoCache photoCache0;
		private PhotoCache photoCache2;

		/// <summary>
		/// Setters go through SetProperty, so the header refreshes when an object is replaced.
		/// Edits inside Doc or ReportHeader are not raised here.
		/// </summary>
		public CDocument Doc
		{
			get { return doc; }
			set { SetProperty(ref doc, value); }
		}

		public CConfigReportHeader ReportHeader
		{
			get { return reportHeader; }
			set { SetProperty(ref reportHeader, value); }
		}

		public PhotoCache PhotoCache0
		{
			get { return photoCache0; }
			set { SetProperty(ref photoCache0, value); }
		}

		public PhotoCache PhotoCache2
		{
			get { return photoCache2; }
			set { SetProperty(ref photoCache2, value); }
		}
	}
}
