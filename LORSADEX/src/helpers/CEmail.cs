/*
 * Sends one email through CSMTP using the server, port and credentials from the global email
 * settings, with SSL always on. It shows a wait cursor while sending, restores the previous cursor
 * on both success and failure, and reports the outcome in a message box.
 */
namespace lorsadex.helpers;

using System;
using System.Windows;
using System.Windows.Input;
using drabetia.share.email;
using drabetia.share.utils;
using System.Net;
using System.Net.Mail;

internal class CEmail
{
	internal static void Send(Window parent, string msgBoxTitle, string strFrom, string strTo, string subject, string body, params Attachment[] data) {
		Cursor cursor = parent.Cursor;
		parent.Cursor = Cursors.Wait;
		CSMTP csmtp = new CSMTP();
		try
		{
			string serverAddress = CGlobalsLORSADEX.ConfigSettings.ConfigEmail.ServerAddress;
			int serverPort = CGlobalsLORSADEX.ConfigSettings.ConfigEmail.ServerPort;
			bool useSSL = true;
			NetworkCredential credentials = new NetworkCredential(CGlobalsLORSADEX.ConfigSettings.ConfigEmail.UserName, CGlobalsLORSADEX.ConfigSettings.ConfigEmail.UserPassword, "");
			MailAddress mailFrom = new MailAddress(strFrom);
			if (!string.IsNullOrWhiteSpace(strTo))
			{
				// Recipients come as a semicolon-separated list; blank pieces are skipped, so
				// "a@x;;b@x" adds two addresses.
				string[] array = strTo.Split(';');
				if (array != null)
				{
					foreach (string text in array)
					{
						if (!string.IsNullOrWhiteSpace(text))
						{
							csmtp.To.Add(new MailAddress(text));
						}
					}
				}
			}
			csmtp.InitClient(serverAddress, serverPort, credentials, useSSL);
			csmtp.InitMessage(mailFrom, subject, body);
			// Null attachments in the params array are ignored.
			if (data != null)
			{
				Attachment[] array2 = data;
				foreach (Attachment attachment in array2)
				{
					if (attachment != null)
					{
						csmtp.Attachments.Add(attachment);
					}
				}
			}
			csmtp.Send(false);
			// The cursor is restored before the modal message box so the box is not shown under a
			// wait cursor.
			parent.Cursor = cursor;
			MessageBox.Show($"Email send complete.", msgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Information);
		}
		catch (Exception ex)
		{
			CLogger.LogEcho.Error(ex);
			parent.Cursor = cursor;
			MessageBox.Show($"Error: {ex.Message}", msgBoxTitle, MessageBoxButton.OK, MessageBoxImage.Error);
			// Cancel runs only after the user dismisses the error box.
			csmtp.Cancel();
		}
	}
}
