/*
 * Hosts the settings tab that lists DICOM/MWL servers, loading them from the settings file when
 * the control is built and writing them back through Save. VerifyTransferSyntax normalizes each
 * server's transfer syntax list after loading and after each add. A per-row config button opens
 * dlgConfigDicomServer on the server held in the button's Tag, which may then remove or duplicate
 * that server. Two one-way multi-value converters colour a server by its enabled flag and format
 * its display text.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

using drabetia.share.dicom;
using drabetia.share.utils;
using lorsadex.data.config;

namespace lorsadex.dicom
{
   public partial class ctlTabConfigDicom : UserControl
   {
      public ctlTabConfigDicom()
      {
         InitializeComponent();

         Init();
      }
      public CServersDicomMwl ServersDicomMwl
      {
         get;
         private set;
      }
      public CConfigDicomMwl ConfigDicomMwl
      {
         get
         {
            // This is read live from the global settings on every access and is null while
            // ConfigSettings is not loaded.
            return CGlobalsLORSADEX.ConfigSettings?.ConfigDicomMwl;
         }
      }
      /// <summary>
      /// Servers are loaded only once, and only when DirLORSADEX is set. Otherwise ServersDicomMwl stays
      /// null and the add handler does nothing.
      /// </summary>
      private void Init()
      {
         DataContext = this;    // needed so that the binding will find CConfigDicomMwl.StudyRequestDelaySec

         if ((null == ServersDicomMwl) && (null != CGlobalsLORSADEX.DirLORSADEX))
         {
            ServersDicomMwl = new CServersDicomMwl(CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl);
            VerifyTransferSyntax();
         }
      }
      public void Save()
      {
         try
         {
            // Nothing is written when the list was never loaded. Any exception is logged and
            // swallowed, so callers cannot tell whether the save succeeded.
            if (ServersDicomMwl != null) ServersDicomMwl.Save(CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl);
         }
         catch (Exception ex)
         {
            CLogger.Log.Error(ex);
         }
      }
      /// <summary>
      /// Replaces each server's list with a fixed set of four syntaxes in a set order, keeping only
      /// the Enabled flags of saved entries that match one of them; saved entries of any other
      /// syntax are dropped. For example, a server saved with just implicitVRLittleEndian enabled
      /// ends with implicit LE on, explicit LE on, explicit BE on and JPEGProcess14SV1 off.
      /// </summary>
      private void VerifyTransferSyntax()
      {
         if (null == ServersDicomMwl) return;
         foreach (CServerDicomMwl server in ServersDicomMwl.Servers)
         {
            if (null == server) continue;
            List<CTransferSyntaxRec> tss = new List<CTransferSyntaxRec>();
            tss.Add(new CTransferSyntaxRec() { Enabled = false, TransferSyntax = CTransferSyntax.eTransferSyntax.implicitVRLittleEndian });
            tss.Add(new CTransferSyntaxRec() { Enabled = true, TransferSyntax = CTransferSyntax.eTransferSyntax.explicitVRLittleEndian });
            tss.Add(new CTransferSyntaxRec() { Enabled = true, TransferSyntax = CTransferSyntax.eTransferSyntax.explicitVRBigEndian });
            tss.Add(new CTransferSyntaxRec() { Enabled = false, TransferSyntax = CTransferSyntax.eTransferSyntax.JPEGProcess14SV1 });

            if (null != server.TransferSyntax)
            {
               foreach (CTransferSyntaxRec tsr in server.TransferSyntax)
               {
                  CTransferSyntaxRec match = tss.Find(tsrFind => { return tsrFind.TransferSyntax == tsr.TransferSyntax; });
                  if (null != match)
                  {
                     match.Enabled = tsr.Enabled;
                     match.TransferSyntax = tsr.TransferSyntax;
                  }
               }
            }
            server.TransferSyntax = tss;
         }
      }
      private void UserControl_Loaded(object sender, RoutedEventArgs e)
      {
         SetFocus();
      }
      private void SetFocus()
      {
      }

      private void ConfigItem(object sender)
      {
         Button button = sender as Button;
         if (null != button)
         {
            // Each row's button carries its server in Tag, and clicks from other senders are
            // ignored.
            drabetia.share.dicom.CServerDicomMwl cfg = button.Tag as drabetia.share.dicom.CServerDicomMwl;
            if (null != cfg)
            {
               dlgConfigDicomServer dlg = new dlgConfigDicomServer();
               dlg.Init(Window.GetWindow(this), cfg);
               if (dlg.ShowDialog() == true)
               {
                  // Only delete and duplicate are acted on here, and only when the dialog returns
                  // true.
                  if (dlg.DeleteServer)
                  {
                     ServersDicomMwl.Servers.Remove(cfg);
                  }

                  if (dlg.DuplicateServer)
                  {
                     // The copy comes from CDeepClone and starts disabled with " Duplicate"
                     // appended to its name, so "Main" becomes "Main Duplicate".
                     drabetia.share.dicom.CServerDicomMwl cfgDuplicate = CDeepClone.DeepClone(cfg);
                     cfgDuplicate.Name = cfgDuplicate.Name + " Duplicate";
                     cfgDuplicate.Enabled = false;
                     ServersDicomMwl.Servers.Add(cfgDuplicate);
                  }
               }
            }
         }
      }
      #region event handlers
      private void btnConfig_Click(object sender, RoutedEventArgs e)
      {
         ConfigItem(sender);
         // Marking the routed click handled stops it from bubbling to parent elements.
         e.Handled = true;
      }
      private void btnAdd_Click(object sender, RoutedEventArgs e)
      {
         if (null != ServersDicomMwl)
         {
            drabetia.share.dicom.CServerDicomMwl cfg = new drabetia.share.dicom.CServerDicomMwl();
            // The new server is created with transferSyntax null, and the VerifyTransferSyntax
            // call after adding it gives it the four default entries.
            cfg.InitAll(name: "TODO: configure me",
                         enabled: true,
                         ServerType: drabetia.share.dicom.CServerDicomMwl.eServerType.MWL_SCP,
                         transportType: drabetia.share.dicom.CServerDicomMwl.eTransportType.TCP,
                         calledAE: String.Empty,
                         callingAE: "LORSADEX",
                         transferSyntax: null,
                         ip: "localhost",
                         port: 104,
                         TimeoutSeconds: 10, path: String.Empty);
            cfg.InitDICOM(sendImage: true,
                           sendSR: false,
                           invertImage: false,
                           IncludeWavesInSR: false,
                           newSeriesInstanceUID: true,
                           useStringForGender: false);
            cfg.InitMWL(daysBackOn: true,
                         daysForwardOn: true,
                         numDaysBack: -1,
                         numDaysForward: 1,
                         modality: "US",
                         scheduledAETitle: String.Empty,
                         requestedProcedureDescriptionOn: true,
                         requestedProcedureDescription: String.Empty,
                         scheduledProcedureStepDescription: String.Empty);

            ServersDicomMwl.Servers.Add(cfg);
            VerifyTransferSyntax();
         }
         e.Handled = true;
      }


      #endregion event handlers
   }
   public class CConverterServerForeground : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         bool? enabled = null;
         try
         {
            // This is true only when the first value is a non-null bool true. A value of another
            // type throws on the cast, the exception is caught, and the result is Red.
            enabled = (null != values) && (1 <= values.Length) && (null != values[0]) && ((bool)values[0]);
         }
         catch { }
         return enabled.GetValueOrDefault() ? Brushes.Green : Brushes.Red;
      }
      public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         // Only source-to-display conversion is supported, and writing a value back throws.
         throw new NotSupportedException();
      }
   }
   public class CConverterServerConfigName : IMultiValueConverter
   {
      public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         try
         {
            drabetia.share.dicom.CServerDicomMwl cfg = (null != values) && (1 <= values.Length) && (null != values[0]) ? values[0] as drabetia.share.dicom.CServerDicomMwl : null;
            if (null != cfg)
            {
               // TCP servers show host and port, as in "Main, MWL_SCP (localhost:104)", and other
               // transports show the path instead. Anything that is not a server yields the
               // literal text "null".
               return string.Format("{0}, {1} ({2})", cfg.Name, cfg.ServerType, (drabetia.share.dicom.CServerDicomMwl.eTransportType.TCP == cfg.TransportType) ? string.Format("{0}:{1}", cfg.ipAddress, cfg.ipPort) : cfg.path);
            }
         }
         catch { }
         return "null";
      }
      public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
      {
         throw new NotSupportedException();
      }
   }
}
