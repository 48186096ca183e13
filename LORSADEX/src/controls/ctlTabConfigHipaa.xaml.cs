/*
 * Backs the HIPAA settings tab. The control is its own DataContext, so XAML bindings reach the
 * global HIPAA config through ConfigHipaa. Its wipe button erases patient data only after a Yes:
 * it detaches the open study, empties the in-memory study index, then clears the archive and DICOM
 * directories.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using drabetia.share.utils;

using lorsadex.data;
using lorsadex.data.config;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigHipaa.xaml
    /// </summary>
    public partial class ctlTabConfigHipaa : UserControl
    {
        public ctlTabConfigHipaa()
        {
            InitializeComponent();
            DataContext = this;
        }

        /// <summary>
        /// Read from the global settings on every get, so bindings follow whatever config object is
        /// current rather than one taken at construction.
        /// </summary>
        public CConfigHipaa ConfigHipaa
        {
            get { return CGlobalsLORSADEX.ConfigSettings.ConfigHipaa; }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
        }
        private void btnWipePatientData_Click(object sender, RoutedEventArgs e)
        {
            try
            {
                // Anything but Yes, including closing the box, leaves all data untouched.
                if (MessageBox.Show("Are you sure you want to delete all patient data?", "Wipe Data", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
                {
                    return;
                }

                App.Controller.Model.SetStudy(null);
                if (App.Controller?.Model?.FilerIndex?.StudyRecs != null)
                {
                    App.Controller?.Model?.FilerIndex?.StudyRecs.Clear();
                }

                CDirLORSADEX.WipeDir(CGlobalsLORSADEX.DirLORSADEX.DirArchives);
                CDirLORSADEX.WipeDir(CGlobalsLORSADEX.DirLORSADEX.DirDicom);

                MessageBox.Show(string.Format("You have deleted all patient data.\n" +
                    "Optimizing the 'C:' drive will perform a 'Trim' of the deleted data and prevent reconstruction.\n\n" +
                    "Click the Windows start button and type 'dfrgui.exe'."), "Wipe Data", MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                // Any failure lands here, including one partway through the directory wipes; the
                // later steps are skipped and the error is logged and shown.
                CLogger.Log.Error(ex);
                MessageBox.Show(string.Format("Error: {0}", ex.Message), "Wipe Data", MessageBoxButton.OK, MessageBoxImage.Error);
            }
        }

    }
}
