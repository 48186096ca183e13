/*
 * Supplies the footer of a report page. It is its own DataContext and exposes read-only strings,
 * built on each get from the CDocument it holds, that fall back to empty or default values while
 * doc, its study or the patient is null.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.study;

namespace lorsadex.report.visuals
{ 
    public partial class rptFooter : UserControl
    {
        public rptFooter()
        {
            this.InitializeComponent();
            DataContext = this;        //Not our viewModel, but must set so the bindings can find the view model
        }

        public rptFooter(CDocument doc) : this()
        {

            this.doc = doc;

        }

        public CDocument doc { get; set; }

		/// <summary>
		/// Falls back to 720 when no document is set.
		/// </summary>
		public double PageImageWidth
		{
			get
			{
				if (doc != null)
					return doc.PageImageWidth;
				return 720;
			}
		}

		/// <summary>
		/// Gives the formatted name, then the trimmed patient ID in parentheses when it is not
		/// blank, e.g. a name followed by " (1234)".
		/// </summary>
		public string?NameID
		{
			get
			{
				string name = "";
				string id = "";
				if (doc != null && doc.Study != null && doc.Study.Patient != null)
				{
					name = doc.Study.Patient.FormatPatientName();
					if (string.IsNullOrEmpty(doc?.Study?.Patient?.PatientID) == false)
						id = doc.Study.Patient.PatientID.Trim();
				}
				return string.Format("{0}{1}", name, string.IsNullOrWhiteSpace(id) ? "" : string.Format(" ({0})", id));
			}
		}

		/// <summary>
		/// Collapses the date-of-birth field when DOB is blank.
		/// </summary>
		public Visibility Visibility_DOB
		{
			get
			{
				if (string.IsNullOrWhiteSpace(this.DOB))
					return Visibility.Collapsed;
				else
					return Visibility.Visible;
			}
		}

		public string?DOB
		{
			get
			{
				if (doc != null && doc.Study != null && doc.Study.Patient != null)
					return doc.Study.Patient.FormatDOB();
				return "";
			}
		}

		public string?Date
		{
			get
			{
				if (doc != null && doc.Study != null && doc.Study.StudyRec != null)
					return doc.Study.FormattedStudyDate;
				return "";
			}
		}

		public string?Page
		{
			get
			{
				if (doc != null)
					return string.Format("{0}", doc.pageNum);
				return "";
			}
		}

		public string?ReportVersion
		{
			get
			{
				// Joins the application name and version with a space.
				return string.Format("{0} {1}", CGlobalsLORSADEX.AppName, CGlobalsLORSADEX.AppVersion);
			}
		}

    }//End class
}
