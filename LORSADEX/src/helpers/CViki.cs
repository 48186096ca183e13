/*
 * Supports sending data to a fixed service mailbox: it builds unique timestamped names, creates
 * AES-256 encrypted zip archives with a fixed password, saves them, and emails a message with the
 * primary device's model, serial numbers and host name plus an optional attachment. The caller's
 * window shows a wait cursor during the send and then a message box reporting success or the
 * error.
 */
using drabetia.share.email;
using drabetia.share.utils;
using Ionic.Zip;
using System;
using System.Net;
using System.Net.Mail;
using System.Text;
using System.Windows;
using System.Windows.Input;

namespace lorsadex.helpers
{
    class CViki
    {
        const string zipPassword = "ZIP_PASSWORD_PLACEHOLDER";

        /// <summary>
        /// Example: root "log" at 14:03:09 gives log_&lt;yyyyMMdd&gt;_140309_&lt;guid&gt;; the GUID
        /// keeps names distinct even within one second.
        /// </summary>
        internal static string CreateUniqueName(string nameRoot)
        {
            return string.Format("{0}_{1}_{2}",
                nameRoot,
                DateTime.Now.ToString("yyyyMMdd_HHmmss"),
                Guid.NewGuid().ToString()
            );
        }

        internal static ZipFile CreateZipFile()
        {
            return new ZipFile() { Encryption = EncryptionAlgorithm.WinZipAes256, Password = zipPassword };
        }

        internal static void SendToVIKI(Window parent, string msgBoxTitle, string subject, Attachment data)
        {
            Cursor origCursor = parent.Cursor;
            parent.Cursor = Cursors.Wait;
            bool sslEnable = true;

            // Created outside the try so the catch block can still cancel it.
            var smtp = new CSMTP();
            try
            {
                string Host;
                int Port;
                NetworkCredential Credential;

                Host = @"smtp.gmail.com";
                Port = 587;
                Credential = new NetworkCredential("service@devicemaker.example", "SMTP_PASSWORD_PLACEHOLDER", "");
                MailAddress from = new MailAddress("service@devicemaker.example", "LORSADEX", Encoding.UTF8);

                string body = string.Format("Model: {0}\r\nSerial: {1}\r\nPCB: {2}\r\nHostName: {3}\r\n",
                    App.Controller.Model.PrimaryDeviceModel,
                    App.Controller.Model.PrimaryDeviceSerial,
                    App.Controller.Model.PrimaryDeviceSerialInternal,
                    System.Net.Dns.GetHostName()
                );
                smtp.To.Add(new MailAddress("service@devicemaker.example", subject));
                smtp.InitClient(Host, Port, Credential, sslEnable);
                smtp.InitMessage(from, subject, body);
                // The attachment is optional; null sends the device details body alone.
                if (data != null)
                {
                    smtp.Attachments.Add(data);
                }
                smtp.Send(false);
                // The cursor is restored before the modal message box on both the success and the
                // error path.
                parent.Cursor = origCursor;
                MessageBox.Show(String.Format("Email send complete."), msgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
            }
            catch (Exception ex)
            {
                CLogger.LogEcho.Error(ex);
                parent.Cursor = origCursor;
                MessageBox.Show(string.Format("Error: {0}", ex.Message), msgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                smtp.Cancel();
            }
        }

        internal static void ZipSave(ZipFile zip, string fileNameCompressed)
        {
            zip.Save(fileNameCompressed);
        }
    }
}
