/*
 * User control for editing a list of DICOM and worklist servers. On first load it reads the server
 * collection from the settings path, rebuilds each server's transfer syntax list and selects the
 * first server. It exposes the collection and the selected Server as properties that notify data
 * binding. Its buttons add, rename and remove servers, and run an echo, a test send or a worklist
 * test against the selected server. Save writes the collection back to the same settings path.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;

using drabetia.share.dicom;
using drabetia.share.utils;
using lorsadex.data.study;

using lorsadex.dicom;
using System.Windows.Threading;
using lorsadex.helpers;
using System.ComponentModel;
using lorsadex.report;

namespace lorsadex.BraroRio.dicom
{
	/// <summary>
	/// Interaction logic for tabConfigDicom.xaml
	/// </summary>
	[Obsolete]
	public partial class tabConfigDicom : UserControl, INotifyPropertyChanged
	{
		/// <summary>
		/// Owner window for the dialogs opened here; set in UserControl_Loaded, so it is null until
		/// then.
		/// </summary>
		private Window parentWindow { get; set; }

		/// <summary>
		/// Placeholder study built by the first test send and reused by every later send.
		/// </summary>
		private CStudy Study;

		private CServersDicomMwl _ServersDicomMwl = null;
		public CServersDicomMwl ServersDicomMwl {
			get => _ServersDicomMwl;
			set {
				_ServersDicomMwl = value;
				OnPropertyChanged("ServersDicomMwl");
			}
		}

		private CServerDicomMwl _Server = null;
		public CServerDicomMwl Server {
			get => _Server;
			set {
				_Server = value;
				OnPropertyChanged("Server");
				// IsServerValid is derived from Server, so its change must be raised here too or
				// bindings on it would go stale.
				OnPropertyChanged("IsServerValid");
			}
		}

		public bool IsServerValid => Server != null;

		public tabConfigDicom() {
			InitializeComponent();
		}

		public event PropertyChangedEventHandler PropertyChanged;

		private void OnPropertyChanged(string propertyName) {
			if (PropertyChanged != null)
				PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
		}

		/// <summary>
		/// Does nothing if the control was never loaded, because the collection is still null then.
		/// </summary>
		public void Save() {
			if (ServersDicomMwl != null)
				ServersDicomMwl.Save(CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl);
		}

		/// <summary>
		/// Replaces every server's list with exactly four entries in a fixed order and with default
		/// flags; a saved entry only supplies the Enabled flag of its matching syntax, saved
		/// syntaxes outside these four are dropped, and a duplicated saved entry leaves the last
		/// one's flag in place.
		/// </summary>
		private void VerifyTransferSyntax() {
			if (ServersDicomMwl == null)
				return;
			foreach (CServerDicomMwl Server in ServersDicomMwl.Servers)
				if (Server != null) {
					List<CTransferSyntaxRec> LookUp = new List<CTransferSyntaxRec>();
					LookUp.Add(new CTransferSyntaxRec() { Enabled = false, TransferSyntax = CTransferSyntax.eTransferSyntax.TransferSyntaxJpeg2000Lossless }); //0
					LookUp.Add(new CTransferSyntaxRec() { Enabled = true, TransferSyntax = CTransferSyntax.eTransferSyntax.TransferSyntaxLittleEndianImplicit });
					LookUp.Add(new CTransferSyntaxRec() { Enabled = true, TransferSyntax = CTransferSyntax.eTransferSyntax.TransferSyntaxLittleEndianExplicit });
					LookUp.Add(new CTransferSyntaxRec() { Enabled = false, TransferSyntax = CTransferSyntax.eTransferSyntax.TransferSyntaxJpegBaseline8Bits });
					if (Server.TransferSyntax != null)
						foreach (var tsr in Server.TransferSyntax) {
							// Example: a saved list holding only LittleEndianImplicit with Enabled
							// false yields implicit off, explicit on, and both JPEG entries off.
							var fnd = LookUp.Find(tsrFind => tsrFind.TransferSyntax == tsr.TransferSyntax);
							if (fnd != null) {
								fnd.Enabled = tsr.Enabled;
								fnd.TransferSyntax = tsr.TransferSyntax;
							}
						}
					Server.TransferSyntax = LookUp;
				}
		}

		private void UserControl_Loaded(object sender, RoutedEventArgs e) {
			parentWindow = System.Windows.Window.GetWindow(this);
			// Loaded can fire more than once, for example on tab switches, so settings are read
			// only when no collection exists yet.
			if (ServersDicomMwl == null) {
				ServersDicomMwl = new CServersDicomMwl(CGlobalsLORSADEX.DirLORSADEX.PathSettingsServersDicomMwl);
				VerifyTransferSyntax();
				if (ServersDicomMwl.Servers.Count > 0)
					Server = ServersDicomMwl.Servers[0];
			}
			// DataContext is assigned later through the dispatcher at Render priority rather than
			// directly in this handler.
			Dispatcher.BeginInvoke(DispatcherPriority.Render, new LoadDelegate(LoadComplete));
		}

		private delegate void LoadDelegate();
		private void LoadComplete() {
			DataContext = this;
		}

		/// <summary>
		/// Clamps to the last remaining item. Example: removing index 2 of three servers leaves
		/// two, so index 2 becomes 1; with no items left the selection is not touched.
		/// </summary>
		private void SetIndex(int index) {
			if (index >= cbServerName.Items.Count)
				index = cbServerName.Items.Count - 1;
			if (cbServerName.Items.Count > 0)
				cbServerName.SelectedIndex = index;
		}

		private void btnAdd_Click(object sender, RoutedEventArgs e) {
			CServerDicomMwl Server = new CServerDicomMwl();
			Server.InitAll("", true, CServerDicomMwl.eServerType.dicom, CServerDicomMwl.eTransportType.tcp, "", "LORSADEX", null, "localhost", 104, 10, null);
			Server.InitDICOM(true, false, false, false, true, false);
			Server.InitMWL(true, true, -1, 1, "US", "", true, "", "");
			// The new server joins the collection only if the name dialog returns true; it is then
			// normalized and selected.
			if (Rename(Server, "Add Server") == true) {
				ServersDicomMwl.Servers.Add(Server);
				VerifyTransferSyntax();
				this.Server = Server;
			}
		}

		private void btnRemove_Click(object sender, RoutedEventArgs e) {
			int index = cbServerName.SelectedIndex;
			if (index >= 0) {
				// Assumes the combo box order matches the Servers list order.
				ServersDicomMwl.Servers.RemoveAt(index);
				SetIndex(index);
			}
		}

		/// <summary>
		/// Returns the dialog result unchanged. The name is applied when the dialog is confirmed or
		/// when its name is blank, and a blank name becomes the current time text.
		/// </summary>
		private bool? Rename(CServerDicomMwl Server, string Title) {
			dlgDicomName dlg = new dlgDicomName();
			dlg.Init(parentWindow, Title, Server.Name);
			bool? result = dlg.ShowDialog();
			if (result == true || string.IsNullOrWhiteSpace(dlg.ServerName)) {
				Server.Name = dlg.ServerName;
				if (string.IsNullOrWhiteSpace(Server.Name))
					Server.Name = DateTime.Now.ToString();
			}
			return result;
		}

		private void btnRename_Click(object sender, RoutedEventArgs e) {
			Rename(Server, "Rename Server");
		}

		private void btnConformance_Click(object sender, RoutedEventArgs e) {

		}

		private void btnEcho_Click(object sender, RoutedEventArgs e) {
			try {
				// The success message appears only if the echo call returns without throwing.
				CDicomHelpers.sendCEcho(Server);
				System.Windows.MessageBox.Show("Echo passed");
			} catch (Exception ex) {
				System.Windows.MessageBox.Show($"Echo failed: {ex.Message}");
			}
		}

		private void btnSend_Click(object sender, RoutedEventArgs e) {
			if (Server == null) return;
			try {
				// Placeholder patient and clinic data; the date of birth is 69 years before today
				// with the time part stripped.
				if (Study == null) {
					Study = new CStudy(eStudyType.Legacy);
					Study.Patient.PatientID = $"123456789test";
					Study.Patient.PatientNameLast = "NameLast";
					Study.Patient.PatientNameFirst = "NameFirst";
					Study.Patient.PatientNameMiddle = "Middle";
					Study.Patient.PatientGender = "Other";
					DateTime dob = DateTime.Now.AddYears(-69);
					Study.Patient.PatientDOB = new DateTime(dob.Year, dob.Month, dob.Day);
					Study.Clinic.ExaminedBy1 = "ExaminedBy1";
					Study.Clinic.ReadBy1 = "ReadBy1";
					Study.Clinic.ReferredBy1 = "ReferredBy1";
					Study.Clinic.PatientStudyID = $"Accession#";
				}
				CReport.Dicom(parentWindow, Server, Study);
			} catch (Exception ex) {
				string msg = $"Send test failed: {ex.Message}";
				// Failures are logged as well as shown, unlike the echo test, which only shows
				// them.
				CLogger.Log.Error(msg);
				System.Windows.MessageBox.Show($"{msg}");
			}
		}

		private void btnReceive_Click(object sender, RoutedEventArgs e) {
			dlgTestMWL dlg = new dlgTestMWL();
			dlg.Init(parentWindow, Server);
			dlg.ShowDialog();
		}

		private void btnFilePath_Click(object sender, RoutedEventArgs e) {

		}

	}
}
