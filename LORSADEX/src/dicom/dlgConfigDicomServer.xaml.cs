/*
 * A modal window for editing and testing one DICOM/MWL server entry that the caller passes to
 * Init. Init fills the pick lists from enum values and makes the window its own DataContext. The
 * test buttons all act on that same Server: PowerShell ping and tracert, a C-ECHO, a demo study
 * send, and an MWL query dialog. Remove and Duplicate only set a flag and close with DialogResult
 * true. The caller reads DeleteServer or DuplicateServer after ShowDialog returns true and changes
 * its own list.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Windows;
using System.Windows.Controls;

using lorsadex.report;
using lorsadex.data.study;
using drabetia.share.dicom;
using drabetia.share.utils;

namespace lorsadex.dicom
{
   public partial class dlgConfigDicomServer : Window
   {
      /// <summary>
      /// Backing field for StationNameDefault. It stays null until Init builds the label text.
      /// </summary>
      private string stationNameDefault = null;
      public dlgConfigDicomServer()
      {
         InitializeComponent();
      }
      /// <summary>
      /// Call before ShowDialog. Server holds the caller's instance, not a copy.
      /// </summary>
      public void Init(Window Owner, drabetia.share.dicom.CServerDicomMwl Server)
      {
         // The label shows this computer's name.
         StationNameDefault = $"Station Name ({CSysInfo.ComputerName}):";

         // Set before the lists are filled, so the bindings see this window's properties, such as
         // Server, ServerTypes and TransportTypes.
         DataContext = this;
         this.Owner = Owner;
         this.Server = Server;
         FileFormatsSR = new List<drabetia.share.dicom.SR.CCodedEntryDictionary.FileFormatType>();
         // Enum.GetValues gives one entry per member name, so two names with the same value would
         // show up twice. Distinct compares the boxed values, so each value appears only once.
         foreach (object o in Enum.GetValues(typeof(drabetia.share.dicom.SR.CCodedEntryDictionary.FileFormatType)).Cast<object>().Distinct())
         {
            FileFormatsSR.Add((drabetia.share.dicom.SR.CCodedEntryDictionary.FileFormatType)o);
         }
         // Two members of eSupportedSOPClass are kept out of the image send list.
         SendTypeImage = new List<drabetia.share.dicom.DicomUid.eSupportedSOPClass>();
         foreach (object o in Enum.GetValues(typeof(drabetia.share.dicom.DicomUid.eSupportedSOPClass)).Cast<object>().Distinct())
         {
            // Inside the foreach, continue skips the Add and moves on to the next enum value.
            // Every other member reaches default and is added.
            switch ((drabetia.share.dicom.DicomUid.eSupportedSOPClass)o)
            {
               case drabetia.share.dicom.DicomUid.eSupportedSOPClass.eUID_ExplicitVRBigEndian:
               case drabetia.share.dicom.DicomUid.eSupportedSOPClass.eUID_JPEGLosslessSV1:
                  continue;    // reject from list
               default:
                  SendTypeImage.Add((drabetia.share.dicom.DicomUid.eSupportedSOPClass)o);
                  break;
            }
         }
         ServerTypes = new List<drabetia.share.dicom.CServerDicomMwl.eServerType>();
         foreach (object o in Enum.GetValues(typeof(drabetia.share.dicom.CServerDicomMwl.eServerType)).Cast<object>().Distinct())
         {
            ServerTypes.Add((drabetia.share.dicom.CServerDicomMwl.eServerType)o);
         }
         TransportTypes = new List<drabetia.share.dicom.CServerDicomMwl.eTransportType>();
         foreach (object o in Enum.GetValues(typeof(drabetia.share.dicom.CServerDicomMwl.eTransportType)).Cast<object>().Distinct())
         {
            TransportTypes.Add((drabetia.share.dicom.CServerDicomMwl.eTransportType)o);
         }
      }
      /// <summary>
      /// Stays null until Init is called. IsServerValid and btnSend_Click check it.
      /// </summary>
      public CServerDicomMwl Server
      {
         get;
         private set;
      }
      /// <summary>
      /// Only btnRemove_Click sets this, and nothing resets it. It is meaningful only after
      /// ShowDialog has returned true.
      /// </summary>
      public bool DeleteServer
      {
         get;
         private set;
      }
      /// <summary>
      /// Only btnDuplicate_Click sets this. It and DeleteServer are never both set in one showing
      /// of the dialog.
      /// </summary>
      public bool DuplicateServer
      {
         get;
         private set;
      }
      public string StationNameDefault
      {
         get
         {
            return stationNameDefault;
         }
         private set
         {
            stationNameDefault = value;
         }
      }
      public List<drabetia.share.dicom.SR.CCodedEntryDictionary.FileFormatType> FileFormatsSR
      {
         get;
         private set;
      }
      public List<drabetia.share.dicom.DicomUid.eSupportedSOPClass> SendTypeImage
      {
         get;
         private set;
      }
      public List<drabetia.share.dicom.CServerDicomMwl.eServerType> ServerTypes
      {
         get;
         private set;
      }
      public List<drabetia.share.dicom.CServerDicomMwl.eTransportType> TransportTypes
      {
         get;
         private set;
      }
      public bool IsServerValid
      {
         get
         {
            return null != Server;
         }
      }
      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         SetFocus();
      }
      private void SetFocus()
      {
         tbServerName.Focus();
      }

      private void btnConformance_Click(object sender, RoutedEventArgs e)
      {
      }

      /// <summary>
      /// Does nothing when the address is null, empty or not a valid host name or IP. -NoExit keeps
      /// the window open so the output can be read.
      /// </summary>
      private void LaunchPowerShell(string util)
      {
         if (Uri.CheckHostName(Server?.ipAddress) == UriHostNameType.Unknown) return;
         string cmdLineArgs = "-NoExit " + util + " " + Server.ipAddress;
         // The shell opens at a fixed path, and the dialog does not wait for it to exit.
         Process.Start(new ProcessStartInfo { FileName = @"C:\Windows\System32\WindowsPowerShell\v1.0\powershell.exe", Arguments = cmdLineArgs });
      }
      private void btnPing_Click(object sender, RoutedEventArgs e)
      {
         // The event is marked handled first, so it is handled even if the launch returns early.
         e.Handled = true;
         LaunchPowerShell("ping");
      }
      private void btnTraceRt_Click(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         LaunchPowerShell("tracert");
      }
      /// <summary>
      /// The pass message appears only when sendCEcho returns without throwing.
      /// </summary>
      private void btnEcho_Click(object sender, RoutedEventArgs e)
      {
         try
         {
            // A failure shows up only as an exception, so the message box below is the one place
            // the result is reported.
            CDicomHelpers.sendCEcho(Server);
            MessageBox.Show(string.Format("Echo passed: ({0}:{1})\nCalledAE (SCP): {2}\nCallingAE (SCU): {3}", Server.ipAddress, Server.ipPort, Server.CalledAE, Server.CallingAE));
         }
         catch (Exception ex)
         {
            MessageBox.Show(string.Format("Echo failed: ({0}:{1})\nCalledAE (SCP): {2}\nCallingAE (SCU): {3}\n{4}", Server.ipAddress, Server.ipPort, Server.CalledAE, Server.CallingAE, ex.Message));
         }
      }

      /// <summary>
      /// The demo study is built on the first send and reused for later sends from this dialog.
      /// </summary>
      CStudy Study = null;
      private void btnSend_Click(object sender, RoutedEventArgs e)
      {
         // With no server, the click does nothing and shows no message.
         if (null == Server) return;
         try
         {
            if (null == Study)
            {
               Study = new CStudy(lorsadex.data.study.eStudyType.Demo);
               // Fixed test values for the patient and clinic, so every test send carries the same
               // identity.
               Study.Patient.PatientID = "123456789test";
               Study.Patient.PatientNameLast = "NameLast";
               Study.Patient.PatientNameFirst = "NameFirst";
               Study.Patient.PatientNameMiddle = "Middle";
               Study.Patient.PatientGender = "Other";
               // Date of birth is 69 years back from today, with the time dropped.
               DateTime dt = DateTime.Now.AddYears(-69);
               Study.Patient.PatientDOB = new DateTime(dt.Year, dt.Month, dt.Day);
               Study.Clinic.ExaminedBy1 = "ExaminedBy1";
               Study.Clinic.ReadBy1 = "ReadBy1";
               Study.Clinic.ReferredBy1 = "ReferredBy1";
               Study.Clinic.PatientStudyID = "Accession#";
            }
            // Owner here is the window that owns this dialog, not the dialog itself.
            CReport.Dicom(Owner, Server, Study, null);
         }
         catch (Exception ex)
         {
            // The same text is logged and shown, so a failed test also leaves a log entry.
            string msg = string.Format("Send test failed: ({0}:{1})\nCalledAE (SCP): {2}\nCallingAE (SCU): {3}\n{4}", Server.ipAddress, Server.ipPort, Server.CalledAE, Server.CallingAE, ex.Message);
            CLogger.Log.Error(msg);
            MessageBox.Show(msg);
         }
      }
      private void btnReceive_Click(object sender, RoutedEventArgs e)
      {
         // The MWL test dialog gets this dialog's owner and the same Server. Its result is
         // ignored.
         dlgTestMWL dlg = new dlgTestMWL();
         dlg.Init(Owner, Server);
         dlg.ShowDialog();
      }
      private void btnFilePath_Click(object sender, RoutedEventArgs e)
      {
      }
      private void btnCancel_Click(object sender, RoutedEventArgs e)
      {
      }

      /// <summary>
      /// Setting DialogResult closes the dialog. The caller then removes the server from its list.
      /// </summary>
      private void btnRemove_Click(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         // Any answer other than Yes leaves the dialog open and DeleteServer false.
         if (MessageBox.Show("Are you sure you want to delete the DICOM Server?", "DICOM Delete Server", MessageBoxButton.YesNo, MessageBoxImage.Question) != MessageBoxResult.Yes)
         {
            return;
         }

         // The flag is set before DialogResult closes the window, so it is already true when the
         // caller's ShowDialog returns.
         DeleteServer = true;
         DialogResult = true;
      }
      /// <summary>
      /// No confirmation is asked. The caller adds a disabled copy.
      /// </summary>
      private void btnDuplicate_Click(object sender, RoutedEventArgs e)
      {
         e.Handled = true;
         // Same order as for delete: the flag comes first, then the close that returns true to the
         // caller.
         DuplicateServer = true;
         DialogResult = true;
      }
   }
}
