/*
 * Backs the VL4000 configuration window with properties bound to a shared config dictionary. The
 * parent device, config, transport text and active device raise change notices through
 * SetProperty. HostAudioOn and the six MPI checkboxes keep no state of their own and go through
 * mdVL4000's parse and set helpers on every access. Model, version, serial and active state are
 * computed from MedDeviceActive and raise no notice, so the window refreshes them by resetting its
 * DataContext.
 */
using System.Collections.Generic;
using lorsadex.data.common;
using lorsadex.scope.dialogs;


namespace lorsadex.scope.devices.lorsadexVL4000
	{
	public class dlgConfigureVM : CNotifyPropertyChanged
		{
		#region PropertyChanged
		private IMedDevice medDeviceParent;
		public IMedDevice MedDeviceParent
			{
			get { return medDeviceParent; }
			set { SetProperty(ref medDeviceParent, value); }
			}

		private Dictionary<string, string> config;
		public Dictionary<string, string> Config
			{
			get { return config; }
			// Each new dictionary also rebuilds TextTransport, so the summary matches the config
			// just assigned.
			set { SetProperty(ref config, value); SetTextTransport(); }
			}

		private string textTransport;
		public string TextTransport
			{
			get { return textTransport; }
			set { SetProperty(ref textTransport, value); }
			} 
		public void SetTextTransport()
			{
			TextTransport = dlgConfigureTransport.TextTransport(Config);
			}

		private IMedDevice medDeviceActive;
		public IMedDevice MedDeviceActive
			{
			get { return medDeviceActive; }
			set { SetProperty(ref medDeviceActive, value); }
			}
		public string DeviceModel
			{
			get { return (MedDeviceActive != null) ? MedDeviceActive.Model : string.Empty; }
			}
		public string DeviceVersion
			{
			get { return (MedDeviceActive != null) ? MedDeviceActive.Version : string.Empty; }
			}
		public string DeviceSerial
			{
			get { return (MedDeviceActive != null) ? MedDeviceActive.Serial : string.Empty; }
			}
		public bool IsDeviceActive
			{
			get { return MedDeviceActive != null && MedDeviceActive.IsActive; }
		}
		public bool HostAudioOn
			{
			get { return mdVL4000.ParseHostAudioOn(config); }
			// bool.ToString gives "True" or "False", which ParseHostAudioOn reads back through
			// Convert.ToBoolean; no change notice is raised here.
			set { mdVL4000.SetHostAudioOn(config, value.ToString()); }
			}

		/// <summary>
		/// Plain auto-properties with no notice; dlgConfigure fills them before it rebinds.
		/// </summary>
		public string DopRomHi { get; set; }
		public string DopRomLo { get; set; }


		private bool IsCheckedMpiGet(byte mask)
			{
			byte mpiPortMask = mdVL4000.ParseMpiPortMask(config);
			return ((mpiPortMask & mask) != 0);
			}
		/// <summary>
		/// Example: a stored mask of 0x3f with mask 0x02 and set false gives 0x3f &amp; ~0x02 =
		/// 0x3d, written back as "0x3d"; set true on 0x3d restores 0x3f.
		/// </summary>
		private void IsCheckedMpiSet(byte mask, bool set)
			{
			byte mpiPortMask = mdVL4000.ParseMpiPortMask(config);
			if (set)
				mpiPortMask |= mask;
			else
				mpiPortMask &= (byte)~mask;
			mdVL4000.SetMpiPortMask(config, mpiPortMask);
			}
		//! MPI Pass:  Brachial, Ankle, Digit, High Thigh, Low Thigh, Calf
		//! Required:  Brachial, Ankle
		//! Optional:  Digit, High Thigh, Low Thigh, Calf

		public bool IsCheckedMpiBrachial
			{
			// The six properties use bits 0x01 through 0x20, so all of them checked is 0x3f, the
			// default mask.
			get { return IsCheckedMpiGet(0x01); }
			set { IsCheckedMpiSet(0x01, value); OnPropertyChanged("IsCheckedMpiBrachial"); }
			}
		public bool IsCheckedMpiAnkle
			{
			get { return IsCheckedMpiGet(0x02); }
			set { IsCheckedMpiSet(0x02, value); OnPropertyChanged("IsCheckedMpiAnkle"); }
			}
		public bool IsCheckedMpiDigit
			{
			get { return IsCheckedMpiGet(0x04); }
			set { IsCheckedMpiSet(0x04, value); OnPropertyChanged("IsCheckedMpiDigit"); }
			}
		public bool IsCheckedMpiHThigh
			{
			get { return IsCheckedMpiGet(0x08); }
			set { IsCheckedMpiSet(0x08, value); OnPropertyChanged("IsCheckedMpiHThigh"); }
			}
		public bool IsCheckedMpiLThigh
			{
			get { return IsCheckedMpiGet(0x10); }
			set { IsCheckedMpiSet(0x10, value); OnPropertyChanged("IsCheckedMpiLThigh"); }
			}
		public bool IsCheckedMpiCalf
			{
			get { return IsCheckedMpiGet(0x20); }
			set { IsCheckedMpiSet(0x20, value); OnPropertyChanged("IsCheckedMpiCalf"); }
			}
		#endregion
		}
	}
