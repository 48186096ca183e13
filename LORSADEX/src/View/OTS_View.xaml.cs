/*
 * Shows the results of the startup checks: the constructor copies every error and then every
 * warning from CVerifyStartup into TextVerifyStartup, each with a prefix and a line break. It then
 * binds the control to itself so that VisibilityVerifyStartup shows the text only when
 * CVerifyStartup.TestsMessages is true.
 */
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows;
using lorsadex.report;
using lorsadex.views;

namespace lorsadex.View
{
    public partial class OTS_View : UserControl
    {

        public OTS_View()
        {
            InitializeComponent();
            Init();
            // The class raises no change notification, so the XAML reads VisibilityVerifyStartup
            // from this binding and gets no later updates.
            this.DataContext = this;
        }

        private void Init()
        {
            CheckVerifyStartup();
        }

        public Visibility VisibilityVerifyStartup
        {
            get
            {
                if (!CVerifyStartup.TestsMessages)            
                {
                    return Visibility.Collapsed;
                }
                return Visibility.Visible;
            }
        }

        private void CheckVerifyStartup()
        {
            foreach (string error in CVerifyStartup.ErrorList)
            {
                TextVerifyStartup.Inlines.Add("Error: ");
                TextVerifyStartup.Inlines.Add(error);
                TextVerifyStartup.Inlines.Add(new LineBreak());
            }
            foreach (string warning in CVerifyStartup.WarningList)
            {
                TextVerifyStartup.Inlines.Add("Warning: ");
                TextVerifyStartup.Inlines.Add(warning);
                TextVerifyStartup.Inlines.Add(new LineBreak());
            }
        }
    }
}
