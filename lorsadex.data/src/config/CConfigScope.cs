/*
 * Holds the scope settings: filter settings per channel, pressure limits for three site groups,
 * grade lists and behaviour flags, all kept in one serializable object that is read from and
 * written to a settings file. CConfigScope does not take the object from the return value of
 * CConfigScope_Serializable.Load; its OnVerify callback captures it, and if the stored version is
 * missing or older, CreateDefault refills it. Every CConfigScope property reads or writes a field
 * of that object by reference through SetProperty, so changes notify listeners and are saved as
 * they stand. CConfigSettings builds one instance of each settings section in Load, and its Save
 * writes every section that is not null.
 */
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
		/// <summary>
		/// Modality and AcquireMode together are the key that GetScopeChanSettings searches on, so
		/// each pair should appear once.
		/// </summary>
		public eModule Modality;
		public eAcquireMode AcquireMode;
		public int Position;
		public int Size;
		public int Volume;
		/// <summary>
		/// NormalizeHPF gives the range 0 to 5 rounded to two places, but these fields hold
		/// whatever is assigned to them.
		/// </summary>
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

	/// <summary>
	/// Pressure limits for one site group. The serializable class holds three of them, and Clear
	/// sets all three values to zero.
	/// </summary>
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
		/// <summary>
		/// CreateDefault fills this list with six entries: three wave channels and three pressure
		/// channels.
		/// </summary>
		public List<ScopeChanSettings>	ScopeChanSettings;
		/// <summary>
		/// Default, Metatarsal and LA_Digit are exposed as nine flat properties of CConfigScope,
		/// three for each group.
		/// </summary>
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

		/// <summary>
		/// CConfigScope.Load ignores the result of this call and takes the object from the onVerify
		/// callback instead.
		/// </summary>
		public static CConfigScope_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
		{
			return CSerialize.Load<CConfigScope_Serializable>(pathFileName, onVerify);
		}
		/// <summary>
		/// Calls the base CSerialize.Save overload and passes this object as the one to write.
		/// </summary>
		internal void Save(string pathFileName)
        {
			Save(pathFileName, this);
        }
		/// <summary>
		/// A stored version from 1 to 8 makes OnVerify discard the stored values and load the
		/// defaults.
		/// </summary>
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

        /// <summary>
        /// Construction reads every settings file at once, because Load builds each section.
        /// </summary>
        public CConfigSettings(CDirLORSADEX DirLORSADEX) 
		{ 
			this.Load(DirLORSADEX);
		}

		/// <summary>
		/// The constructor does not set this property, so it stays null until a caller assigns an
		/// instance.
		/// </summary>
		public static CConfigSettings ConfigSettings { get; set; }
	

		/// <summary>
		/// Replaces every section with a newly loaded one. The scope section comes from a factory
		/// method; the others come from constructors.
		/// </summary>
		public void Load(CDirLORSADEX DirLORSADEX)
		{
			// Each assignment goes through its property setter, so listeners are told each time a
			// section is replaced.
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
			// Sections are written in the same order Load reads them. CConfigScope.Save logs its
			// own errors instead of throwing them.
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

		/// <summary>
		/// SetProperty stores the new section and raises change notification for it.
		/// </summary>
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

namespace lorsadex.data.config
{
	/// <summary>
	/// Scope settings: channel filters, pressure limits, grade lists and behaviour flags. Reads and
	/// writes go through to CConfigScope_Serializable, like the other settings classes.
	/// </summary>
	public class CConfigScope : CNotifyPropertyChanged, IConfig
	{
		/// <summary>
		/// Only OnVerify sets this. Every property below dereferences it, so none of them can be
		/// used until a load has delivered an object.
		/// </summary>
		private CConfigScope_Serializable thisSerializable;

		public static CConfigScope Create(CDirLORSADEX DirLORSADEX)
		{
			CConfigScope tConfig = new CConfigScope();
			// Reads the file at PathSettingsScope. thisSerializable is set as a side effect
			// through OnVerify.
			tConfig.Load(DirLORSADEX.PathSettingsScope);
			return tConfig;
		}

		public void Load(string pathFileName)
		{
			// The returned object is discarded. OnVerify receives the same object and stores it.
			CConfigScope_Serializable.Load(pathFileName, OnVerify);
		}

		public void Save(CDirLORSADEX DirLORSADEX)
		{
			try
			{
				// Nothing is written when no object has been loaded. Exceptions are logged and not
				// passed on.
				thisSerializable?.Save(DirLORSADEX.PathSettingsScope);
			}
			catch (Exception ex)
			{
				CLogger.Log.Error(ex);
			}
		}

		/// <summary>
		/// A stored version older than the current one is reset to defaults, since the channel and
		/// pressure layouts changed between versions.
		/// </summary>
		private void OnVerify(CSerialize serialize, int version)
		{
			// When the object is of another type, the cast gives null and the method returns at
			// once, so thisSerializable stays null.
			thisSerializable = serialize as CConfigScope_Serializable;
			if (thisSerializable == null)
			{
				return;
			}
			// A stored 8 against current 9 is set to 0 here and reset below. A stored 9 is kept as
			// it is. A version of 0 or less also gets the defaults.
			if (version > 0 && version < thisSerializable.versionCurrent())
			{
				CLogger.Log.Info($"Resetting Config Scope because of obsolete version - old: {version} new: {thisSerializable.versionCurrent()}");
				version = 0;
			}
			if (version <= 0)
			{
				CreateDefault();
			}
		}

		/// <summary>
		/// Every value back to its default, for the Reset button.
		/// </summary>
		public void CreateDefault()
		{
			List<ScopeChanSettings> tList = new List<ScopeChanSettings>();
			// Every channel uses filter level 2 (Med). The order is Doppler, PPG, PVR as waves,
			// then Inflator, Doppler, PPG as pressures.
			foreach (eModule tModule in new[] { eModule.Doppler, eModule.PPG, eModule.PVR })
			{
				AddDefaultChan(tList, tModule, eAcquireMode.Wave);
			}
			AddDefaultChan(tList, eModule.Inflator, eAcquireMode.Pressure);
			AddDefaultChan(tList, eModule.Doppler, eAcquireMode.Pressure);
			AddDefaultChan(tList, eModule.PPG, eAcquireMode.Pressure);
			// Assigned through the property, so this one change raises its own notification.
			ScopeChanSettings = tList;

			// These fields are written directly, without notification; the empty-name call at the
			// end covers them.
			thisSerializable.ScopePressureSettingsDefault = new ScopePressureSettings { pressureMax = 200, pressureStart = 60, pvrPressure = 65 };
			thisSerializable.ScopePressureSettingsMetatarsal = new ScopePressureSettings { pressureMax = 180, pressureStart = 40, pvrPressure = 50 };
			thisSerializable.ScopePressureSettingsLA_Digit = new ScopePressureSettings { pressureMax = 160, pressureStart = 30, pvrPressure = 40 };
			// 3 lies inside the 1 to 10 range of NormalizePressureBleed.
			pressureBleedRate = 3;
			FreezeAutoDump = true;
			FreezeAutoMute = true;
			AutoUnmute = true;
			AutoInflatePVR = false;
			GridSizeHeightMM = 40;
			MpiEnabledFlags = 0;
			GradeDoppler = new ObservableCollection<string> { "Triphasic", "Biphasic", "Monophasic", "Absent" };
			GradePVR = new ObservableCollection<string> { "Normal", "Mildly Abnormal", "Moderately Abnormal", "Severely Abnormal", "Absent" };
			GradePressure = new ObservableCollection<string> { "NC", "Absent" };
			// By the INotifyPropertyChanged convention, an empty property name means all
			// properties changed, so bindings reread every value.
			OnPropertyChanged(string.Empty);
		}

		private static void AddDefaultChan(List<ScopeChanSettings> list, eModule module, eAcquireMode mode)
		{
			// Level 2 gives index 1 in GetDefaultFilter. For example, PPG with Wave gives HPF
			// 0.05, LPF 15 and order 2.
			GetDefaultFilter(2, module, mode, out decimal tHPF, out int tLPF, out int tLPFOrder);
			list.Add(new ScopeChanSettings { Modality = module, AcquireMode = mode, Position = 0, Size = 100, Volume = 50, HPF = tHPF, LPF = tLPF, LPFOrder = tLPFOrder });
		}

		/// <summary>
		/// The channel entry for the module and mode, or null.
		/// </summary>
		public ScopeChanSettings GetScopeChanSettings(eModule module, eAcquireMode mode)
		{
			// Returns the first match. Null entries are skipped, and a null list gives null.
			return ScopeChanSettings?.Find(s => s != null && s.Modality == module && s.AcquireMode == mode);
		}

		/// <summary>
		/// Filter defaults per level: 3 = Max (most filtering), 2 = Med, 1 = Min. Pressures are
		/// slow and need no high-pass; any other level gives Med.
		/// </summary>
		public static void GetDefaultFilter(int level, eModule module, eAcquireMode mode, out decimal HPF, out int LPF, out int LPFOrder)
		{
			// Maps level 3 to index 0, level 1 to index 2, and anything else, such as 2, 0 or 7,
			// to index 1.
			int i = level == 3 ? 0 : level == 1 ? 2 : 1;
			// The pressure check comes first, so Doppler with Pressure also gets no high-pass,
			// e.g. LPF 10 at Med.
			if (mode == eAcquireMode.Pressure || module == eModule.Inflator)
			{
				HPF = 0;
				LPF = new[] { 5, 10, 20 }[i];
			}
			else if ((module & (eModule.Doppler | eModule.DopplerHi | eModule.DopplerLo)) != 0)
			{
				// Any of the three Doppler bits selects this row. For example, Doppler Wave at Med
				// gives HPF 0.2 and LPF 20.
				HPF = new[] { 0.5m, 0.2m, 0m }[i];
				LPF = new[] { 10, 20, 40 }[i];
			}
			else
			{
				// Covers PPG, PVR and any other wave module. For example, Max gives HPF 0.1 and
				// LPF 10.
				HPF = new[] { 0.1m, 0.05m, 0m }[i];
				LPF = new[] { 10, 15, 30 }[i];
			}
			// The order depends only on the level: 4 for Max, 2 for Med, 1 for Min.
			LPFOrder = new[] { 4, 2, 1 }[i];
		}

		#region Value clamps

		public static decimal NormalizeHPF(decimal Fc)
		{
			// Clamps before rounding: 7.3 gives 5, and 0.126 gives 0.13. Math.Round on decimal
			// rounds halves to even, so 0.125 gives 0.12.
			return Math.Round(Math.Min(Math.Max(Fc, 0m), 5m), 2);
		}

		/// <summary>
		/// The low-pass cutoff stays between min (at least 1) and 100 Hz.
		/// </summary>
		public static int NormalizeLPF(int Fc, int min)
		{
			// Fc 0 with min 0 gives 1, and Fc 150 gives 100. The upper limit is applied last, so a
			// min above 100 still gives 100.
			return Math.Min(Math.Max(Fc, Math.Max(min, 1)), 100);
		}

		public static int NormalizeLPO(int Fo)
		{
			// The upper limit comes from CFilterExponential.FilterExpOrderMaxRequest, and the
			// lower limit is 1.
			return Math.Min(Math.Max(Fo, 1), lorsadex.data.filters.CFilterExponential.FilterExpOrderMaxRequest);
		}

		public static int NormalizePressureBleed(int rate)
		{
			return Math.Min(Math.Max(rate, 1), 10);
		}

		public static int NormalizePressurePVR(int pressure)
		{
			// For example, 10 gives 20 and 150 gives 100.
			return Math.Min(Math.Max(pressure, 20), 100);
		}

		#endregion

		#region Properties

		/// <summary>
		/// The field is passed by ref into the serializable object, so a set updates the stored
		/// value directly.
		/// </summary>
		public List<ScopeChanSettings> ScopeChanSettings
		{
			get { return thisSerializable.ScopeChanSettings; }
			set { SetProperty(ref thisSerializable.ScopeChanSettings, value); }
		}

		public ObservableCollection<string> GradeDoppler
		{
			get { return thisSerializable.GradeDoppler; }
			set { SetProperty(ref thisSerializable.GradeDoppler, value); }
		}

		public ObservableCollection<string> GradePVR
		{
			get { return thisSerializable.GradePVR; }
			set { SetProperty(ref thisSerializable.GradePVR, value); }
		}

		public ObservableCollection<string> GradePressure
		{
			get { return thisSerializable.GradePressure; }
			set { SetProperty(ref thisSerializable.GradePressure, value); }
		}

		public int pressureBleedRate
		{
			get { return thisSerializable.pressureBleedRate; }
			set { SetProperty(ref thisSerializable.pressureBleedRate, value); }
		}

		/// <summary>
		/// Each setter writes into the shared ScopePressureSettings object of its group by
		/// reference. For example, pressureMaxDigit changes
		/// ScopePressureSettingsLA_Digit.pressureMax.
		/// </summary>
		public int pressureMaxDefault		{ get { return thisSerializable.ScopePressureSettingsDefault.pressureMax; }		set { SetProperty(ref thisSerializable.ScopePressureSettingsDefault.pressureMax, value); } }
		public int pressureStartDefault		{ get { return thisSerializable.ScopePressureSettingsDefault.pressureStart; }	set { SetProperty(ref thisSerializable.ScopePressureSettingsDefault.pressureStart, value); } }
		public int pvrPressureDefault		{ get { return thisSerializable.ScopePressureSettingsDefault.pvrPressure; }		set { SetProperty(ref thisSerializable.ScopePressureSettingsDefault.pvrPressure, value); } }
		public int pressureMaxMetatarsal	{ get { return thisSerializable.ScopePressureSettingsMetatarsal.pressureMax; }	set { SetProperty(ref thisSerializable.ScopePressureSettingsMetatarsal.pressureMax, value); } }
		public int pressureStartMetatarsal	{ get { return thisSerializable.ScopePressureSettingsMetatarsal.pressureStart; }	set { SetProperty(ref thisSerializable.ScopePressureSettingsMetatarsal.pressureStart, value); } }
		public int pvrPressureMetatarsal	{ get { return thisSerializable.ScopePressureSettingsMetatarsal.pvrPressure; }	set { SetProperty(ref thisSerializable.ScopePressureSettingsMetatarsal.pvrPressure, value); } }
		public int pressureMaxDigit			{ get { return thisSerializable.ScopePressureSettingsLA_Digit.pressureMax; }		set { SetProperty(ref thisSerializable.ScopePressureSettingsLA_Digit.pressureMax, value); } }
		public int pressureStartDigit		{ get { return thisSerializable.ScopePressureSettingsLA_Digit.pressureStart; }	set { SetProperty(ref thisSerializable.ScopePressureSettingsLA_Digit.pressureStart, value); } }
		public int pvrPressureDigit			{ get { return thisSerializable.ScopePressureSettingsLA_Digit.pvrPressure; }		set { SetProperty(ref thisSerializable.ScopePressureSettingsLA_Digit.pvrPressure, value); } }

		public bool FreezeAutoDump
		{
			get { return thisSerializable.FreezeAutoDump; }
			set { SetProperty(ref thisSerializable.FreezeAutoDump, value); }
		}

		public bool FreezeAutoMute
		{
			get { return thisSerializable.FreezeAutoMute; }
			set { SetProperty(ref thisSerializable.FreezeAutoMute, value); }
		}

		public bool AutoUnmute
		{
			get { return thisSerializable.AutoUnmute; }
			set { SetProperty(ref thisSerializable.AutoUnmute, value); }
		}

		public bool AutoInflatePVR
		{
			get { return thisSerializable.AutoInflatePVR; }
			set { SetProperty(ref thisSerializable.AutoInflatePVR, value); }
		}

		public int GridSizeHeightMM
		{
			get { return thisSerializable.GridSizeHeightMM; }
			set { SetProperty(ref thisSerializable.GridSizeHeightMM, value); }
		}

		/// <summary>
		/// The property is ulong, the same type as the UInt64 field behind it.
		/// </summary>
		public ulong MpiEnabledFlags
		{
			get { return thisSerializable.mpiEnabledFlags; }
			set { SetProperty(ref thisSerializable.mpiEnabledFlags, value); }
		}

		#endregion
	}
}
