/*
 * Email settings tab that binds to itself and exposes the global CConfigEmail. The password box is
 * filled on Loaded and copied back in Save by hand. The test button saves first, then sends a
 * short test message.
 */
using System;
using System.Net.Mail;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using drabetia.share.utils;
using lorsadex.data.config;
using lorsadex.helpers;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigEmail.xaml
    /// </summary>
    public partial class ctlTabConfigEmail : UserControl
    {
        public ctlTabConfigEmail()
        {
            InitializeComponent();
            this.DataContext = this;
        }

        public CConfigEmail ConfigEmail
        {
            get
            {
                if (CGlobalsLORSADEX.ConfigSettings != null)
                {
                    return CGlobalsLORSADEX.ConfigSettings.ConfigEmail;
                }
                return null;
            }
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            if (ConfigEmail != null)
            {
                // PasswordBox.Password is not a dependency property, so it cannot be data-bound
                // and is copied by hand here and in Save.
                pbUserP.Password = ConfigEmail.UserPassword;
            }
        }

        public void Save()
        {
            try
            {
                // Any exception here, such as one raised when settings are not loaded, is logged
                // and swallowed.
                ConfigEmail.UserPassword               = pbUserP.Password;
            }
            catch (Exception exc)
            {
                CLogger.Log.Error(exc);
            }
        }

        #region handleevent_mouse

        //----------------
        private void ListBox_KeyDown(object sender, KeyEventArgs e)
        {
            if (e.Key == Key.Delete)
            {
                e.Handled = true;
                // The Delete key removes the selected item from the ListBox that raised the event.
                CListBox.ListBox_Delete_SelectedIndex(sender as ListBox);
            }
        }
        #endregion //handleevent_mouse

        private void btnTestEmailSettings_Click(object sender, RoutedEventArgs e)
        {
            // Saving first makes the test use the password just typed.
            Save();
            Attachment[] attachments = null;

            string strBody = "ping";
            // Sends from the configured user name to a fixed support address, with no attachments.
            CEmail.Send(Window.GetWindow(this), "Email Test", ConfigEmail.UserName, "support@vendor.example", "LORSADEX email Config Test", strBody,
                        attachments);
        }
    }
}
