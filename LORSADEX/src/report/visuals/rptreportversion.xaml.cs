/*
 * Shows the application name and version as one line, read from the global settings, with the
 * control as its own binding source.
 */
using System.Windows.Controls;

namespace lorsadex.report.visuals
{
    /// <summary>
    /// Interaction logic for rptReportVersion.xaml
    /// </summary>
    public partial class rptReportVersion : UserControl
    {
        public rptReportVersion()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public string ReportVersion
        {
            get { return $"{CGlobalsLORSADEX.AppName} {CGlobalsLORSADEX.AppVersion}"; }
        }
    }
}
