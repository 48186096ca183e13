using System;
using System.Collections.Generic;

using lorsadex.data.common;
using drabetia.share.utils;
using lorsadex.data.scope;
using NLog.LayoutRenderers;
using System.Collections.ObjectModel;
using lorsadex.data.scope.wave;

namespace lorsadex.data.config
{
	/// <summary>
	/// Settings for one signal channel. Every field is a value type, so a copy shares no state with
	/// its source.
	/// </summary>
	[Serializable]
	public class ScopeChanSettings
	{
		public eModule Modality;
		public eAcquireMode AcquireMode;
		public int Position;
		public int Size;
		public int Volume;
		public decimal HPF;
		public int LPF;
		public int LPFOrder;

		/// <summary>
		/// Copies field by field. A field added to the class must be added here too, or clones get
		/// its default value.
		/// </summary>
		public ScopeChanSettings Clone()
		{
			ScopeChanSettings tClone = new ScopeChanSettings
			{
				Modality = Modality,
				AcquireMode = AcquireMode,
				Position = Position,
				Size = Size,
				Volume = Volume,
				HPF = HPF,
				LPF = LPF,
				LPFOrder = LPFOrder
			};
			return tClone;
		}
	}

	[Serializable]
	public class ScopePressureSettings
	{
		public int pvrPressure;
		public int pressureMax;
		public int pressureStart;

		public void Clear()
		{
			this.pvrPressure = 0;
			this.pressureMax = 0;
			this.pressureStart = 0;
		}
	}

	/// <summary>
	/// Stored form of the scope settings, with format version 9. mpiEnabledFlags is a 64-bit
	/// unsigned value, the same width as eModule.
	/// </summary>
	[Serializable]
	class CConfigScope_Serializable : CSerialize
	{
		public List<ScopeChanSettings>	ScopeChanSettings;
		public ScopePressureSettings	ScopePressureSettingsDefault;
		public ScopePressureSettings	ScopePressureSettingsMetatarsal;
		public ScopePressureSettings	ScopePressureSettingsLA_Digit;
		public bool						FreezeAutoDump;
		public bool						FreezeAutoMute;
		public int						GridSizeHeightMM;
		public ObservableCollection<string> GradeDoppler;
		public ObservableCollection<string> GradePVR;
		public bool AutoUnmute;
		public ObservableCollection<string> GradePressure;
		public int pressureBleedRate;
		public UInt64 mpiEnabledFlags;

		public int pressureNC;
		public bool SpectralIsOn;
		public bool SpectralReflectionsIsOn;
		public int SpectralNoiseFloor;
		public int SpectralIntensity;
		public int SpectralFilter;
		public bool AutoInflatePVR;
		public bool InvertPPG;
		public bool AutoGainPPG;

		public static CConfigScope_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
		{
			return CSerialize.Load<CConfigScope_Serializable>(pathFileName, onVerify);
		}
		internal void Save(string pathFileName)
        {
			Save(pathFileName, this);
        }
		public override int versionCurrent()
		{
			return 9;
		}
	}

	/// <summary>
	/// Groups every settings section. The static ConfigSettings holds one shared instance that
	/// callers assign.
	/// </summary>
	public class CConfigSettings : CNotifyPropertyChanged
	{
		private CConfigAppColor configAppColor;
		private CConfigDicomMwl configDicomMwl;
		private CConfigHipaa configHipaa;
		private CConfigEmail configEmail;
		private CConfigPatient configPatient;
		private CConfigHistory configHistory;
		private CConfigReport configReport;
		private CConfigScope configScope;
		private CConfigTests configTests;

        public CConfigSettings(CDirLORSADEX DirLORSADEX) 
		{ 
			this.Load(DirLORSADEX);
		}

		public static CConfigSettings ConfigSettings { get; set; }
	

		/// <summary>
		/// Replaces every section with a newly loaded one. The scope section comes from a factory
		/// method; the others come from constructors.
		/// </summary>
		public void Load(CDirLORSADEX DirLORSADEX)
		{
			ConfigAppColor	= new CConfigAppColor(DirLORSADEX);
			ConfigDicomMwl	= new CConfigDicomMwl(DirLORSADEX);
			ConfigHipaa		= new CConfigHipaa(DirLORSADEX);
			ConfigEmail		= new CConfigEmail(DirLORSADEX);
			ConfigPatient	= new CConfigPatient(DirLORSADEX);
			ConfigHistory	= new CConfigHistory(DirLORSADEX);
			ConfigReport	= new CConfigReport(DirLORSADEX);
			ConfigScope		= CConfigScope.Create(DirLORSADEX);
			ConfigTests		= new CConfigTests(DirLORSADEX);
		}

		/// <summary>
		/// A section that is null is skipped, so a settings object that is only partly filled can
		/// still be saved.
		/// </summary>
		public void Save(CDirLORSADEX DirLORSADEX)
		{
			if (ConfigAppColor != null)
			{
				ConfigAppColor.Save(DirLORSADEX);
			}

			if (ConfigDicomMwl != null)
			{
				ConfigDicomMwl.Save(DirLORSADEX);
			}

			if (ConfigHipaa != null)
			{
				ConfigHipaa.Save(DirLORSADEX);
			}

			if (ConfigEmail != null)
			{
				ConfigEmail.Save(DirLORSADEX);
			}

			if (ConfigPatient != null)
			{
				ConfigPatient.Save(DirLORSADEX);
			}

			if (ConfigHistory != null)
			{
				ConfigHistory.Save(DirLORSADEX);
			}

			if (ConfigReport != null)
			{
				ConfigReport.Save(DirLORSADEX);
			}

			if (ConfigScope != null)
			{
				ConfigScope.Save(DirLORSADEX);
			}

			if (ConfigTests != null)
			{
				ConfigTests.Save(DirLORSADEX);
			}
		}

		public CConfigAppColor ConfigAppColor
		{
			get { return configAppColor; }
			set { SetProperty(ref configAppColor, value); }
		}

		public CConfigDicomMwl ConfigDicomMwl
		{
			get { return configDicomMwl; }
			set { SetProperty(ref configDicomMwl, value); }
		}

		public CConfigHipaa ConfigHipaa
		{
			get { return configHipaa; }
			set { SetProperty(ref configHipaa, value); }
		}

		public CConfigEmail ConfigEmail
		{
			get { return configEmail; }
			set { SetProperty(ref configEmail, value); }
		}

		public CConfigPatient ConfigPatient
		{
			get { return configPatient; }
			set { SetProperty(ref configPatient, value); }
		}

		public CConfigHistory ConfigHistory
		{
			get { return configHistory; }
			set { SetProperty(ref configHistory, value); }
		}

		public CConfigReport ConfigReport
		{
			get { return configReport; }
			set { SetProperty(ref configReport, value); }
		}

		public CConfigScope ConfigScope
		{
			get { return configScope; }
			set { SetProperty(ref configScope, value); }
		}

		public CConfigTests ConfigTests
		{
			get { return configTests; }
			set { SetProperty(ref configTests, value); }
		}
	}
}
