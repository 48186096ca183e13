/*
 * Defines the numbered test types and view types, and CTest, which is one test of a study or one
 * entry of the configured test list. Only members marked JsonProperty are stored; names, study
 * type and the sweep speed and acquisition fallbacks are worked out again from TestType each time
 * they are read. Site data is looked up by region. A site that points at another test or at
 * imported resting data is followed into that test through the study, and typed pressures are
 * stored as waves entries, from which a brachial index is calculated. Column visibility lives in
 * bit masks, one for both sides and one for each side. The static CreateDefault members build a
 * complete test, with its sites, headers and modules, from the test type alone.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using drabetia.share.utils;
using Newtonsoft.Json;

using lorsadex.data.common;
using lorsadex.data.config;
using lorsadex.data.scope.wave;

namespace lorsadex.data.study
{
	/// <summary>
	/// Values below 100 are non-test pages. l tests are in the 100s, u tests in the 200s, v tests
	/// in the 300s, and the complete tests are at 150 and 250. Stored settings hold these numbers,
	/// so existing values must not change.
	/// </summary>
	public enum eTestType
	{
		/// <summary>
		/// The page types that follow take 1 to 4 implicitly. Being below 100, they get NotDefined
		/// from GetStudyType and count as valid for every study.
		/// </summary>
		NotDefined		= 0,
		Patient,
		History,
		Summary,
		Photos,

		/// <summary>
		/// The l tests take 100 to 111. lComplete, at 150, still falls in the L range of 100 to
		/// 199.
		/// </summary>
		lABI			= 100,
		lPulses			= 101,
		lDoppler		= 102,
		lPVR			= 103,
		lSegPressures	= 104,
		lExercise		= 105,
		lReactiveHyperemia = 106,
		lDigits         = 107,
        lRaynauds		= 108,
        lPenile         = 109,
        lPoplitealEntrapment    = 110,
        lSteal          = 111,

        lComplete		= 150,

        /// <summary>
        /// The u tests take 200 to 212, and uComplete at 250 is still in the U range.
        /// </summary>
        uWBI			= 200,
		uPulses			= 201,
		uDoppler		= 202,
		uPVR			= 203,
		uSegPressures	= 204,
		uExercise		= 205,
		uReactiveHyperemia = 206,
		uDigits			= 207,
		uRaynauds		= 208,
		uPalmarArch		= 209,
        uSteal			= 210,
        uTOS			= 211,
        uCompressedPressures = 212,

		uComplete		= 250,

		/// <summary>
		/// The v tests start at 301. No member has the value 300.
		/// </summary>
		vLimbMeasure	= 301,
		vDopplerLegs	= 302,
		vDopplerArms	= 303,
        vReflux			= 304,

		// Names the callers use for the members above
		Unknown = NotDefined, UNKNOWN = NotDefined, Modes = NotDefined,
		LorsadexPatient = Patient, LorsadexHistory = History, LorsadexPhotos = Photos, Photo = Photos,
		/// <summary>
		/// An alias has the same value as its member, so the two compare equal, and a switch may
		/// name only one of them in its case labels.
		/// </summary>
		XBIconstant = lABI, XComplete = lComplete, XQuickData = lDoppler, XDopplerPVR = lPVR, XPressures = lSegPressures,
		UBIconstant = uWBI, UComplete = uComplete, UQuickData = uDoppler, UDopplerPVR = uPVR, UPressures = uSegPressures,
		Pulses_lower = lPulses, LowerPulses = lPulses, Pulses_upper = uPulses, UpperPulses = uPulses,
		SegPressures_lower = lSegPressures, LowerSegmentalPressures = lSegPressures, SegPressures_upper = uSegPressures, UpperSegmentalPressures = uSegPressures,
		Doppler_lower = lDoppler, LowerDoppler = lDoppler, Doppler_upper = uDoppler, UpperDoppler = uDoppler,
		PVR_lower = lPVR, LowerPVR = lPVR, PVR_upper = uPVR, UpperPVR = uPVR,
		ToePressure_lower = lDigits, LowerDigits = lDigits, ToePressure_upper = uDigits, UpperDigits = uDigits,
		Exercise_lower = lExercise, LowerExercise = lExercise, Exercise_upper = uExercise, UpperExercise = uExercise,
		ReactiveHyperemia_lower = lReactiveHyperemia, LowerReactiveHyperemia = lReactiveHyperemia, ReactiveHyperemia_upper = uReactiveHyperemia, UpperReactiveHyperemia = uReactiveHyperemia,
		RaynaudsPercussion_lower = lRaynauds, LowerRaynauds = lRaynauds, RaynaudsPercussion_upper = uRaynauds, UpperRaynauds = uRaynauds,
		Penile = lPenile, LowerPenile = lPenile, PenileTimulation = lPenile, PopilealEntrapment = lPoplitealEntrapment, PopliteaEntrapment = lPoplitealEntrapment,
		PalmarArch = uPalmarArch, UpperPalmarArch = uPalmarArch, SubclavianSteal = uSteal, UpperSteal = uSteal, StealTest = uSteal,
		TOS = uTOS, UpperTOS = uTOS, uThoracicOutletSyndrome = uTOS, uRadialCompressed = uCompressedPressures,
		Venous_LimbMeasurements = vLimbMeasure, VenousLimbMeasure = vLimbMeasure, vLimbSurfMeasure = vLimbMeasure,
		Venous_DopplerLegs = vDopplerLegs, VenousDopplerLegs = vDopplerLegs, Venous_DopplerArms = vDopplerArms, VenousDopplerArms = vDopplerArms,
		Venous_Reflux = vReflux, VenousReflux = vReflux,

		// Test types the callers name that have no member above. DIDIFLOWRATE must stay the lowest
		// test type (DataTestVM.SetTestView), so it sits below lABI; the others are negative, so they
		// fall in no study type's range and get no test page.
		DIDIFLOWRATE = 99,
		/// <summary>
		/// The values count up by one from -100, so the last name, eTestTypeDistalDiastolicText, is
		/// -63. The 63rd name added after it would reach 0, the value of NotDefined.
		/// </summary>
		DIDINASAL = -100, DIDITESTS, PVRFLOW, PVRPRESSURES, PVRTESTS, Epap, Pap, STOP, CountSTOP, STOPBANG, CountSTOPBANG,
		EpotMvcL, EpotMvcR, RomePotMvcL, RomePotMvcR, RomeL, Ape1L, Strength, StrengthExercise, Neurologic,
		CEREBRAL_TCD_D, CEREBRAL_TCD_P, CEREBRAL_TCD_V, CEREBRAL_TEN_D, CEREBRAL_TEN_P, CEREBRAL_TEN_V, CPT_ABI_MI2,
		ArteryLowerPVR, ArteryLowerNotes, ArteryUpperPVR, ArteryUpperNotes,
		eTestTypeSystolicWave, eTestTypeSystolicText, eTestTypeDiastolicText, eTestTypeDistalSystolicWave, eTestTypeDistalSystolicText, eTestTypeDistalDiastolicText,
    }

	/// <summary>
	/// TestViewType is a JSON property, and Json.NET writes enums as numbers by default, so these
	/// values must not change.
	/// </summary>
	public enum eTestViewType
	{
		NotDefined					= 0,
		T1S1						= 257,
		TnS1Fold					= 65794,
		TnS1Split					= 131330,
		T1Sn						= 513,

		// Names the callers use for the members above
		Unknown = NotDefined, Z1 = T1S1, S1T1 = T1S1, TestResting = T1S1, ZN = TnS1Fold, STnFold = TnS1Fold, TestResting1Wave = TnS1Fold,
		ZnRL = TnS1Split, RL = TnS1Split, TestSymmetry = TnS1Split, Resting_Stressed = TnS1Split, Peripheral_Stressed_Post = TnS1Split,
		TestPalmarHyper = T1Sn,
		// View types the callers name that have no member above
		Carotid_Stressed_BySide = 1, Carotid_Stressed_Post
	}
}

namespace lorsadex.data.study
{
	/// <summary>
	/// One test of a study, and one entry of the configured test list: its sites, columns, display
	/// settings and, in a study, the data stored per site.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class CTest : CNotifyPropertyChanged
	{
		#region Identity

		/// <summary>
		/// With opt-in serialization, only members marked JsonProperty are written, so TestName,
		/// StudyType and StudyName below are never stored.
		/// </summary>
		eTestType _TestType;
		[JsonProperty]
		public eTestType TestType
		{
			get { return _TestType; }
			set { SetProperty(ref _TestType, value); }
		}

		public string TestName => GetTestNameFromTestType(TestType);
		public eStudyType StudyType => GetStudyType(TestType);
		public string StudyName => CStudy.GetStudyNameFromStudyType(StudyType, false);

		eTestViewType _TestViewType;
		[JsonProperty]
		public eTestViewType TestViewType
		{
			get { return _TestViewType; }
			set { SetProperty(ref _TestViewType, value); }
		}

		/// <summary>
		/// CConfigTests.IsTestVisible reads this flag, and a test type with no entry counts as
		/// visible.
		/// </summary>
		bool _Hide;
		[JsonProperty]
		public bool Hide
		{
			get { return _Hide; }
			set { SetProperty(ref _Hide, value); }
		}

		bool _IsCustomSequence;
		[JsonProperty]
		public bool IsCustomSequence
		{
			get { return _IsCustomSequence; }
			set { SetProperty(ref _IsCustomSequence, value); }
		}

		/// <summary>
		/// Starts as an empty object, but loaded JSON can replace it with null, which is why
		/// HasDataNotes checks for null.
		/// </summary>
		CNotes _Notes = new CNotes();
		[JsonProperty]
		public CNotes Notes
		{
			get { return _Notes; }
			set { SetProperty(ref _Notes, value); }
		}

		/// <summary>
		/// Has no JsonProperty, so it is not saved.
		/// </summary>
		bool _ConfigChanged;
		/// <summary>
		/// Only its toggling matters: bindings on it redraw the columns.
		/// </summary>
		public bool ConfigChanged
		{
			get { return _ConfigChanged; }
			set { SetProperty(ref _ConfigChanged, value); }
		}

		#endregion

		#region Display and acquisition

		decimal _SweepSpeed;
		/// <summary>
		/// Only 5, 12.5 or 25 mm/s are kept; anything else reads as the test type's default.
		/// </summary>
		[JsonProperty]
		public decimal SweepSpeed
		{
			// A stored 10 reads as 25 for lPVR and as 5 for vReflux. The raw value is still what
			// gets serialized.
			get { return _SweepSpeed == 5m || _SweepSpeed == 12.5m || _SweepSpeed == 25m ? _SweepSpeed : CreateDefaultSweepSpeed(TestType); }
			set { SetProperty(ref _SweepSpeed, value); }
		}

		/// <summary>
		/// 200 is what a new object starts with; a stored value overwrites it on load.
		/// </summary>
		int _GridSizeWidthMM = 200;
		[JsonProperty]
		public int GridSizeWidthMM
		{
			get { return _GridSizeWidthMM; }
			set { SetProperty(ref _GridSizeWidthMM, value); }
		}

		eAcquireMode _AcquireModePreferred;
		/// <summary>
		/// Bits outside Any are dropped; with none left the test type's default is returned.
		/// </summary>
		[JsonProperty]
		public eAcquireMode AcquireModePreferred
		{
			// A stored 16 (FRAME) masks to 0 and falls back to the default. A stored 18 (FRAME
			// plus Wave) reads as Wave.
			get { return (_AcquireModePreferred & eAcquireMode.Any) != eAcquireMode.NotDefined ? (_AcquireModePreferred & eAcquireMode.Any) : CreateDefaultAcquireModePreferred(TestType); }
			set { SetProperty(ref _AcquireModePreferred, value); }
		}

		/// <summary>
		/// Unlike the preferred mode, this is returned and stored without masking.
		/// </summary>
		eAcquireMode _AcquireModeAvailable;
		[JsonProperty]
		public eAcquireMode AcquireModeAvailable
		{
			get { return _AcquireModeAvailable; }
			set { SetProperty(ref _AcquireModeAvailable, value); }
		}

		/// <summary>
		/// These values are test-wide. A site's own modality overrides them whenever it is not
		/// NotDefined; see GetModality and GetModalityAvailable.
		/// </summary>
		eModule _ModalityWave;
		[JsonProperty]
		public eModule ModalityWave
		{
			get { return _ModalityWave; }
			set { SetProperty(ref _ModalityWave, value); }
		}

		eModule _ModalityPressure;
		[JsonProperty]
		public eModule ModalityPressure
		{
			get { return _ModalityPressure; }
			set { SetProperty(ref _ModalityPressure, value); }
		}

		eModule _ModalityAvailableWave;
		[JsonProperty]
		public eModule ModalityAvailableWave
		{
			get { return _ModalityAvailableWave; }
			set { SetProperty(ref _ModalityAvailableWave, value); }
		}

		eModule _ModalityAvailablePressure;
		[JsonProperty]
		public eModule ModalityAvailablePressure
		{
			get { return _ModalityAvailablePressure; }
			set { SetProperty(ref _ModalityAvailablePressure, value); }
		}

		#endregion

		#region Sites and headers

		/// <summary>
		/// Both lists can be null after loading, so the readers below guard them with ?? or ?.
		/// </summary>
		[JsonProperty]
		public List<CSite> Sites { get; set; }

		[JsonProperty]
		public List<CSiteData> SitesData { get; set; }

		/// <summary>
		/// CreateDefaultTest sets this to a single entry, the test name.
		/// </summary>
		[JsonProperty]
		public List<string> Headers0 { get; set; }

		/// <summary>
		/// Column headers; with HeadersMax set, the test view fills them from slot 2 (automatic)
		/// or slot 0 (custom).
		/// </summary>
		[JsonProperty]
		public List<string> Headers1 { get; set; }

		ObservableCollection<string> _HeadersCustom1;
		[JsonProperty]
		public ObservableCollection<string> HeadersCustom1
		{
			get { return _HeadersCustom1; }
			set { SetProperty(ref _HeadersCustom1, value); }
		}

		bool _HeadersUseCustom1;
		[JsonProperty]
		public bool HeadersUseCustom1
		{
			get { return _HeadersUseCustom1; }
			set { SetProperty(ref _HeadersUseCustom1, value); }
		}

		/// <summary>
		/// Exercise-style defaults set this to 6, with HeadersAutoIncrement set to 1.
		/// </summary>
		int _HeadersMax;
		[JsonProperty]
		public int HeadersMax
		{
			get { return _HeadersMax; }
			set { SetProperty(ref _HeadersMax, value); }
		}

		int _HeadersAutoIncrement;
		[JsonProperty]
		public int HeadersAutoIncrement
		{
			get { return _HeadersAutoIncrement; }
			set { SetProperty(ref _HeadersAutoIncrement, value); }
		}

		#endregion

		#region Column masks (bit n = column n)

		/// <summary>
		/// These fields are private, yet JsonProperty still makes Json.NET serialize them.
		/// HideColumns hides a column for both sides, and the other two hide it for one side only.
		/// </summary>
		[JsonProperty]
		ulong HideColumns;
		[JsonProperty]
		ulong HideColumnsRight;
		[JsonProperty]
		ulong HideColumnsLeft;

		/// <summary>
		/// Columns whose header toggles the column per side.
		/// </summary>
		[JsonProperty]
		public ulong HideColumnAllowRL { get; set; }

		public void ColumnHide(ulong mask)
		{
			// Hide and show change only the mask for both sides. The per-side masks are left as
			// they are.
			HideColumns |= mask;
		}

		public void ColumnShow(ulong mask)
		{
			HideColumns &= ~mask;
		}

		/// <summary>
		/// True when every column of the mask is hidden for both sides.
		/// </summary>
		public bool IsColumnHidden(ulong mask)
		{
			// Every bit must be set. For mask 0b110, columns 1 and 2 must both be hidden, and a
			// mask of 0 is never hidden.
			return mask != 0 && (HideColumns & mask) == mask;
		}

		/// <summary>
		/// RightLeft 0 toggles the right side, 1 the left side.
		/// </summary>
		public void ColumnToggleRL(ulong mask, int RightLeft)
		{
			if (RightLeft == 0)
			{
				// XOR toggles the bits, so the same call made twice restores them. Any RightLeft
				// other than 0 acts on the left side.
				HideColumnsRight ^= mask;
			}
			else
			{
				HideColumnsLeft ^= mask;
			}
		}

		/// <summary>
		/// Hidden for both sides, or for the site's side.
		/// </summary>
		public bool IsColumnHiddenRL(ulong mask, CSite site)
		{
			if (IsColumnHidden(mask))
			{
				return true;
			}
			if (site?.Region == null)
			{
				return false;
			}
			// A site with neither the right nor the left attribute uses 0, so only the mask for
			// both sides can hide its columns.
			ulong side = site.Region.IsAttribute(eRegionAttribute.right) ? HideColumnsRight : site.Region.IsAttribute(eRegionAttribute.left) ? HideColumnsLeft : 0;
			// Unlike IsColumnHidden, one bit is enough. For example, HideColumnsRight 0b100 with
			// mask 0b110 hides the column for a right site.
			return (side & mask) != 0;
		}

		#endregion

		#region Data access

		/// <summary>
		/// The data stored for the site; null when there is none, unless save creates it. A site
		/// showing another test's data is looked up in that test of the study.
		/// </summary>
		public CSiteData GetSiteData(CStudy Study, CSite Site, bool save = false)
		{
			if (Site == null)
			{
				return null;
			}
			// The nested call gets a null Study, so it cannot redirect again, and with save set it
			// may create the entry in the other test.
			if (Site.TestType != eTestType.NotDefined && Site.TestType != TestType && Study?.Tests != null)
			{
				return Study.Tests.GetTest(Site.TestType, save)?.GetSiteData(null, Site, save);
			}
			// Entries are matched by region, and the first match is used.
			CSiteData tData = SitesData?.Find(d => Site.IsSameRegion(d.Site));
			// With save set, both the list and the entry are created when they are missing, so
			// later reads find them.
			if (tData == null && save)
			{
				if (SitesData == null)
				{
					SitesData = new List<CSiteData>();
				}
				tData = new CSiteData(Site);
				SitesData.Add(tData);
			}
			return tData;
		}

		public CSiteData GetSiteData(CSite Site)
		{
			// No study is passed, so a site pointing to another test is looked up only in this
			// test.
			return GetSiteData(null, Site);
		}

		/// <summary>
		/// At DataIndex 0 a site with ImportResting shows the resting waves of that test.
		/// </summary>
		public CWaves GetSiteWaves(CStudy Study, CSite Site, int index, eAcquireMode AcquireMode)
		{
			// Only index 0 is imported from the other test, and it reads that test's index 0.
			// Later indexes come from this test.
			if (index == 0 && Site != null && Site.ImportResting != eTestType.NotDefined && Study?.Tests != null)
			{
				return Study.Tests.GetTest(Site.ImportResting)?.GetSiteData(Study, Site)?.GetWaves(AcquireMode, 0);
			}
			return GetSiteData(Study, Site)?.GetWaves(AcquireMode, index);
		}

		/// <summary>
		/// Stores a typed pressure such as "120" or "NC"; a blank value removes it.
		/// </summary>
		public void SaveManualPressure(CStudy Study, CSite Site, int index, string value)
		{
			SaveManual(Study, Site, index, eAcquireMode.Pressure, value);
		}

		public void SaveManualTemperature(CStudy Study, CSite Site, int index, string value)
		{
			SaveManual(Study, Site, index, eAcquireMode.Temperature, value);
		}

		void SaveManual(CStudy Study, CSite Site, int index, eAcquireMode AcquireMode, string value)
		{
			// save is true so there is an entry to write to; it is null only when no entry can be
			// found or made, for example when Site is null.
			CSiteData tData = GetSiteData(Study, Site, true);
			if (tData == null)
			{
				return;
			}
			// When no waves are stored at this index, a new empty container holds the typed value.
			CWaves tWaves = tData.GetWaves(AcquireMode, index) ?? new CWaves();
			if (AcquireMode == eAcquireMode.Pressure)
			{
				// A null value is stored as an empty string.
				tWaves.ManualPressure = value ?? string.Empty;
			}
			else
			{
				tWaves.ManualTemperature = value ?? string.Empty;
			}
			// A blank value with no recorded waves deletes the entry. A blank value beside waves
			// keeps the waves and clears only the text.
			if (string.IsNullOrWhiteSpace(value) && tWaves.Waves.Count == 0)
			{
				tData.DeleteWaves(AcquireMode, index, true);
			}
			else
			{
				tData.SaveWaves(AcquireMode, tWaves, index);
			}
			if (Study != null)
			{
				// Marks the study as changed, so its data counts as needing a save.
				Study.IsDataDirty = true;
			}
		}

		/// <summary>
		/// The site's pressure text and its index against the higher brachial pressure, e.g.
		/// "110" and "0.92" for 110 over 120. Brachial sites get no index, nor does a pressure
		/// without digits ("NC") or a missing brachial pressure. The index is also stored with the
		/// pressure for the DICOM reports. Both values are always assigned.
		/// </summary>
		public void CalculatePressureBI(CConfigSettings ConfigSettings, CStudy Study, CSite Site, int index, ref string pressure, ref string BI)
		{
			// Both outputs are cleared first, so every early return leaves them null.
			pressure = null;
			BI = null;
			CSiteData tData = GetSiteData(Study, Site);
			if (tData == null || !tData.GetPressure(index, out string tPressure, out string tComment, out string tStoredBI))
			{
				return;
			}
			// The pressure text and its comment are joined with no separator.
			pressure = tPressure + tComment;
			// Parsing uses the current culture. A value such as "NC" fails, so it gets no index.
			if (Site.Region.IsLocation(eRegionLocation.brachial) || !float.TryParse(tPressure, out float tValue))
			{
				return;
			}
			// When no brachial pressure exists at this index, the one at index 0 is used instead.
			float tBrachial = GetBrachialPressure(Study, index);
			if (tBrachial <= 0 && index != 0)
			{
				tBrachial = GetBrachialPressure(Study, 0);
			}
			if (tBrachial > 0)
			{
				// 110 over 120 is 0.9166, which "F2" formats as "0.92". The decimal mark follows
				// the current culture.
				BI = (tValue / tBrachial).ToString("F2");
			}
			// Runs even when BI is null, so a missing brachial pressure also clears an index
			// stored earlier.
			tData.SetPressureBI(index, BI);
		}

		/// <summary>
		/// The higher of the brachial pressures in this test, else in any test of the study.
		/// </summary>
		float GetBrachialPressure(CStudy Study, int index)
		{
			// This test comes first, and then the study's other tests in the order the collection
			// gives them.
			IEnumerable<CTest> tTests = new[] { this };
			if (Study?.Tests?.Tests != null)
			{
				tTests = tTests.Concat(Study.Tests.Tests.Values.Where(t => t != null && t != this));
			}
			foreach (CTest tTest in tTests)
			{
				// Both values are reset for each test, so one test's brachial pressures never mix
				// with another's.
				float tMax = 0, tValue = 0;
				foreach (CSite tSite in tTest.Sites ?? new List<CSite>())
				{
					if (tSite.Region != null && tSite.Region.IsLocation(eRegionLocation.brachial)
						&& tTest.GetSiteData(Study, tSite) is CSiteData tData && tData.GetPressure(index, ref tValue))
					{
						tMax = Math.Max(tMax, tValue);
					}
				}
				// The first test with any positive brachial pressure decides. For example, 120 and
				// 130 here give 130, even if another test holds 140.
				if (tMax > 0)
				{
					return tMax;
				}
			}
			return 0;
		}

		/// <summary>
		/// The sites at that location and attribute, in the mode (NotDefined matches any). The
		/// flags limit the result to visible sites and to sites holding data.
		/// </summary>
		public List<CSite> FindSites(bool onlyVisible, bool onlyWithData, eAcquireMode AcquireMode, eRegionAttribute LocationAttribute, eRegionLocation Location)
		{
			// Location and attribute must match exactly, so the attribute must include every flag
			// of the site, such as right, lower and artery.
			return (Sites ?? new List<CSite>()).Where(s => s.Region != null
				&& s.Region.Location == Location && s.Region.LocationAttribute == LocationAttribute
				&& (AcquireMode == eAcquireMode.NotDefined || AcquireModeContains(SiteAcquireModePreferred(s), AcquireMode))
				&& (!onlyVisible || !s.Hide)
				&& (!onlyWithData || (GetSiteData(s)?.HasData() ?? false))).ToList();
		}

		#endregion

		#region Presence of data

		public bool HasData()
		{
			// Notes alone are enough for the test to count as having data.
			return HasDataNotes() || HasDataSites();
		}

		public bool HasDataNotes()
		{
			return Notes != null && Notes.HasData();
		}

		public bool HasDataSites()
		{
			return HasDataSites(eAcquireMode.Any);
		}

		public bool HasDataSites(eAcquireMode AcquireMode)
		{
			return HasDataSites(AcquireMode, eRegionAttribute.Any);
		}

		public bool HasDataSites(eAcquireMode AcquireMode, eRegionAttribute side)
		{
			// The shorter overloads pass Any for both mode and side.
			return SitesData != null && SitesData.Any(d => d.Region != null && d.Region.IsAttribute(side) && HasData(d, AcquireMode));
		}

		public bool HasDataSite(CSite Site, eAcquireMode AcquireMode)
		{
			return HasData(GetSiteData(Site), AcquireMode);
		}

		static bool HasData(CSiteData SiteData, eAcquireMode AcquireMode)
		{
			if (SiteData == null)
			{
				return false;
			}
			// Each of the four mode bits in AcquireMode is checked separately. Bits outside them,
			// such as FRAME, are never checked.
			foreach (eAcquireMode tMode in new[] { eAcquireMode.Text, eAcquireMode.Wave, eAcquireMode.Pressure, eAcquireMode.Temperature })
			{
				if ((AcquireMode & tMode) != 0 && SiteData.HasData(tMode))
				{
					return true;
				}
			}
			return false;
		}

		#endregion

		#region Modality

		/// <summary>
		/// Two scope channels for wave tests, one otherwise.
		/// </summary>
		public int GetChannelsMax()
		{
			// Uses the getter with its fallback, so a stored 0 still follows the test type, and a
			// pressure test gets 1.
			return AcquireModeContains(AcquireModePreferred, eAcquireMode.Wave) ? 2 : 1;
		}

		public eModule GetModality(eAcquireMode AcquireMode, CSite Site)
		{
			// Pressure is checked before Temperature, so a mode holding both bits, such as Any,
			// gives the pressure module.
			if (AcquireModeContains(AcquireMode, eAcquireMode.Pressure))
			{
				return Site != null && Site.ModalityPressure != eModule.NotDefined ? Site.ModalityPressure : ModalityPressure;
			}
			if (AcquireModeContains(AcquireMode, eAcquireMode.Temperature))
			{
				return eModule.Temperature;
			}
			return GetModalityWave(Site);
		}

		public eModule GetModalityAvailable(eAcquireMode AcquireMode, CSite Site)
		{
			if (AcquireModeContains(AcquireMode, eAcquireMode.Pressure))
			{
				return Site != null && Site.ModalityAvailablePressure != eModule.NotDefined ? Site.ModalityAvailablePressure : ModalityAvailablePressure;
			}
			// Anything without the Pressure bit, Temperature included, returns the wave
			// availability.
			return Site != null && Site.ModalityAvailableWave != eModule.NotDefined ? Site.ModalityAvailableWave : ModalityAvailableWave;
		}

		public eModule GetModalityPreferred()
		{
			return ModalityWave;
		}

		public eModule GetModalityWave(CSite Site)
		{
			return Site != null && Site.ModalityWave != eModule.NotDefined ? Site.ModalityWave : ModalityWave;
		}

		/// <summary>
		/// The site's own mode, else the test's.
		/// </summary>
		public eAcquireMode SiteAcquireModePreferred(CSite Site)
		{
			// The test's mode is itself the masked and defaulted getter value.
			return Site != null && Site.AcquireMode != eAcquireMode.NotDefined ? Site.AcquireMode : AcquireModePreferred;
		}

		#endregion

		#region Defaults per test type

		public static CTest CreateDefaultTest(eTestType TestType)
		{
			CTest tTest = new CTest();
			// TestType is set first, because the setters and defaults below read it.
			tTest.TestType = TestType;
			tTest.TestViewType = CreateDefaultTestViewType(TestType);
			tTest.SweepSpeed = CreateDefaultSweepSpeed(TestType);
			tTest.AcquireModePreferred = CreateDefaultAcquireModePreferred(TestType);
			tTest.AcquireModeAvailable = CreateDefaultAcquireModeAvailable(TestType);
			bool venous = GetStudyType(TestType) == eStudyType.V;
			// AcquireModePreferred is read back after it is set. lABI (pressure), vReflux (venous)
			// and lDoppler get Doppler, while lPVR gets PVR.
			tTest.ModalityWave = tTest.AcquireModePreferred == eAcquireMode.Pressure || venous || TestType == eTestType.lDoppler || TestType == eTestType.uDoppler ? eModule.Doppler : eModule.PVR;
			tTest.ModalityPressure = eModule.Doppler;
			tTest.ModalityAvailableWave = eModule.Doppler | eModule.PPG | eModule.PVR;
			tTest.ModalityAvailablePressure = eModule.Doppler | eModule.PPG;
			tTest.Headers0 = new List<string> { tTest.TestName };
			tTest.Headers1 = new List<string> { "Resting" };
			// Only the exercise and reactive hyperemia defaults use this view, so only they get
			// the extra headers.
			if (tTest.TestViewType == eTestViewType.TnS1Split)
			{
				// Resting, then minutes after exercise or release: 0, 1, 2 ...
				tTest.Headers1.Add("0");
				tTest.HeadersMax = 6;
				tTest.HeadersAutoIncrement = 1;
				// Every column except column 0 may be toggled per side.
				tTest.HideColumnAllowRL = ~1UL;
			}
			tTest.Sites = new List<CSite>();
			foreach ((eRegionLocation location, eRegionAttribute attribute) in DefaultSites(TestType))
			{
				// For lABI, brachial becomes artery, upper and one side, while the ankle sites
				// become artery, lower and one side.
				eRegionAttribute tAttribute = attribute | (venous ? eRegionAttribute.vein : eRegionAttribute.artery)
					| (GetStudyType(TestType) == eStudyType.U || location == eRegionLocation.brachial ? eRegionAttribute.upper : eRegionAttribute.lower);
				// A penile artery gets one site with no side. Every other location gets a right
				// site and then a left site.
				if (location == eRegionLocation.penileArtery)
				{
					tTest.Sites.Add(new CSite(location, tAttribute, tTest.ModalityAvailableWave, tTest.ModalityAvailablePressure));
					continue;
				}
				tTest.Sites.Add(new CSite(location, tAttribute | eRegionAttribute.right, tTest.ModalityAvailableWave, tTest.ModalityAvailablePressure));
				tTest.Sites.Add(new CSite(location, tAttribute | eRegionAttribute.left, tTest.ModalityAvailableWave, tTest.ModalityAvailablePressure));
			}
			return tTest;
		}

		/// <summary>
		/// These arrays are shared by several test types; DefaultSites only reads them.
		/// </summary>
		static readonly eRegionLocation[] SitesLowerSeg = { eRegionLocation.brachial, eRegionLocation.thighHigh, eRegionLocation.thighLow, eRegionLocation.calf, eRegionLocation.ankleTibialPosterior, eRegionLocation.anklePedisDorsalis, eRegionLocation.metatarsal, eRegionLocation.dt1 };
		static readonly eRegionLocation[] SitesLowerWave = { eRegionLocation.femoral, eRegionLocation.popliteal, eRegionLocation.tibialPosterior, eRegionLocation.pedisDorsalis, eRegionLocation.metatarsal, eRegionLocation.dt1 };
		static readonly eRegionLocation[] SitesUpperSeg = { eRegionLocation.brachial, eRegionLocation.forearm, eRegionLocation.wristRadial, eRegionLocation.wristUlnar, eRegionLocation.df2 };
		static readonly eRegionLocation[] SitesUpperWave = { eRegionLocation.subclavian, eRegionLocation.axillary, eRegionLocation.brachial, eRegionLocation.forearmRadial, eRegionLocation.forearmUlnar, eRegionLocation.df2 };

		/// <summary>
		/// The sites of each test type, one location per row; each gets a right and a left site.
		/// </summary>
		static IEnumerable<(eRegionLocation, eRegionAttribute)> DefaultSites(eTestType TestType)
		{
			eRegionLocation[] tLocations;
			switch (TestType)
			{
				// Types not listed, such as the pages below 100 and the negative values, fall to
				// the default branch and get no sites.
				case eTestType.lABI: tLocations = new[] { eRegionLocation.brachial, eRegionLocation.ankleTibialPosterior, eRegionLocation.anklePedisDorsalis }; break;
				case eTestType.lPulses:
				case eTestType.lDoppler: tLocations = SitesLowerWave; break;
				case eTestType.lPVR:
				case eTestType.lSegPressures:
				case eTestType.lComplete: tLocations = SitesLowerSeg; break;
				case eTestType.lExercise:
				case eTestType.lReactiveHyperemia:
				case eTestType.lSteal: tLocations = new[] { eRegionLocation.brachial, eRegionLocation.ankleTibialPosterior, eRegionLocation.anklePedisDorsalis }; break;
				case eTestType.lDigits:
				case eTestType.lRaynauds: tLocations = new[] { eRegionLocation.brachial, eRegionLocation.dt1, eRegionLocation.dt2, eRegionLocation.dt3, eRegionLocation.dt4, eRegionLocation.dt5 }; break;
				case eTestType.lPenile: tLocations = new[] { eRegionLocation.brachial, eRegionLocation.penileArtery }; break;
				case eTestType.lPoplitealEntrapment: tLocations = new[] { eRegionLocation.popliteal, eRegionLocation.tibialPosterior, eRegionLocation.pedisDorsalis }; break;
				case eTestType.uWBI: tLocations = new[] { eRegionLocation.brachial, eRegionLocation.wristRadial, eRegionLocation.wristUlnar }; break;
				case eTestType.uPulses:
				case eTestType.uDoppler: tLocations = SitesUpperWave; break;
				case eTestType.uPVR:
				case eTestType.uSegPressures:
				case eTestType.uComplete: tLocations = SitesUpperSeg; break;
				case eTestType.uExercise:
				case eTestType.uReactiveHyperemia:
				case eTestType.uSteal:
				case eTestType.uTOS:
				case eTestType.uCompressedPressures: tLocations = new[] { eRegionLocation.brachial, eRegionLocation.wristRadial, eRegionLocation.wristUlnar }; break;
				case eTestType.uDigits:
				case eTestType.uRaynauds: tLocations = new[] { eRegionLocation.brachial, eRegionLocation.df1, eRegionLocation.df2, eRegionLocation.df3, eRegionLocation.df4, eRegionLocation.df5 }; break;
				case eTestType.uPalmarArch: tLocations = new[] { eRegionLocation.wristRadial, eRegionLocation.wristUlnar, eRegionLocation.palmarArchSuperficial, eRegionLocation.palmarArchDeep }; break;
				case eTestType.vLimbMeasure: tLocations = new[] { eRegionLocation.thigh, eRegionLocation.calf, eRegionLocation.ankle }; break;
				case eTestType.vDopplerLegs:
				case eTestType.vReflux: tLocations = new[] { eRegionLocation.CommonFemoralVein, eRegionLocation.SuperficialFemoralVein, eRegionLocation.GreatSaphenousVein, eRegionLocation.PoplitealVein, eRegionLocation.PosteriorTibialVein }; break;
				case eTestType.vDopplerArms: tLocations = new[] { eRegionLocation.InternalJugularVein, eRegionLocation.SubclavianVein, eRegionLocation.AxillaryVein, eRegionLocation.BrachialVein }; break;
				default: tLocations = new eRegionLocation[0]; break;
			}
			// Every row comes out with NotDefined; CreateDefaultTest adds the side, vessel and
			// limb attributes.
			return tLocations.Select(l => (l, eRegionAttribute.NotDefined));
		}

		static bool IsPressureTest(eTestType TestType)
		{
			// Types not listed here, such as lPulses, lDoppler, lPVR, lPoplitealEntrapment,
			// uPalmarArch and the v tests, are not pressure tests.
			switch (TestType)
			{
				case eTestType.lABI:
				case eTestType.lSegPressures:
				case eTestType.lExercise:
				case eTestType.lReactiveHyperemia:
				case eTestType.lDigits:
				case eTestType.lRaynauds:
				case eTestType.lPenile:
				case eTestType.lSteal:
				case eTestType.lComplete:
				case eTestType.uWBI:
				case eTestType.uSegPressures:
				case eTestType.uExercise:
				case eTestType.uReactiveHyperemia:
				case eTestType.uDigits:
				case eTestType.uRaynauds:
				case eTestType.uSteal:
				case eTestType.uTOS:
				case eTestType.uCompressedPressures:
				case eTestType.uComplete:
					return true;
			}
			return false;
		}

		/// <summary>
		/// 5 mm/s for the slow venous reflux trace, 25 mm/s otherwise.
		/// </summary>
		public static decimal CreateDefaultSweepSpeed(eTestType TestType)
		{
			// Every other type, the page types included, gets 25.
			return TestType == eTestType.vReflux ? 5m : 25m;
		}

		public static eAcquireMode CreateDefaultAcquireModePreferred(eTestType TestType)
		{
			// This check covers the page types, DIDIFLOWRATE at 99 and every negative value.
			if ((int)TestType < 100)
			{
				return eAcquireMode.NotDefined;
			}
			if (TestType == eTestType.vLimbMeasure)
			{
				return eAcquireMode.Text;
			}
			return IsPressureTest(TestType) ? eAcquireMode.Pressure : eAcquireMode.Wave;
		}

		/// <summary>
		/// Pressure tests may also record waves; Raynaud's tests also take temperatures.
		/// </summary>
		public static eAcquireMode CreateDefaultAcquireModeAvailable(eTestType TestType)
		{
			// lRaynauds gives Pressure, then Pressure and Wave, then Temperature as well, which is
			// 14. The complete tests are set to Any, 15, whatever came before.
			eAcquireMode tMode = CreateDefaultAcquireModePreferred(TestType);
			if (tMode == eAcquireMode.Pressure)
			{
				tMode |= eAcquireMode.Wave;
			}
			if (TestType == eTestType.lRaynauds || TestType == eTestType.uRaynauds)
			{
				tMode |= eAcquireMode.Temperature;
			}
			if (TestType == eTestType.lComplete || TestType == eTestType.uComplete)
			{
				tMode = eAcquireMode.Any;
			}
			return tMode;
		}

		/// <summary>
		/// Exercise-like tests have one column per minute after the stress; Raynaud's folds
		/// before/after into one site row; the rest show one column per site.
		/// </summary>
		public static eTestViewType CreateDefaultTestViewType(eTestType TestType)
		{
			switch (TestType)
			{
				case eTestType.lExercise:
				case eTestType.lReactiveHyperemia:
				case eTestType.uExercise:
				case eTestType.uReactiveHyperemia:
					return eTestViewType.TnS1Split;
				case eTestType.lRaynauds:
				case eTestType.uRaynauds:
					return eTestViewType.TnS1Fold;
				case eTestType.NotDefined:
					return eTestViewType.NotDefined;
			}
			// Negative values and 99 get NotDefined, and every other test type gets T1S1.
			return (int)TestType < 100 ? eTestViewType.NotDefined : eTestViewType.T1S1;
		}

		/// <summary>
		/// l tests are in the 100s, u tests in the 200s, v tests in the 300s.
		/// </summary>
		public static eStudyType GetStudyType(eTestType TestType)
		{
			int n = (int)TestType;
			// 150 and 111 give L, 212 and 250 give U, 304 gives V, and negative values give
			// NotDefined.
			return n >= 300 ? eStudyType.V : n >= 200 ? eStudyType.U : n >= 100 ? eStudyType.L : eStudyType.NotDefined;
		}

		/// <summary>
		/// Pages below 100 belong to every study; a test needs its study type's bit.
		/// </summary>
		public static bool IsTestTypeValidForStudyType(eTestType TestType, eStudyType StudyType)
		{
			eStudyType tType = GetStudyType(TestType);
			// This is a bitwise test, so a StudyType holding several study bits accepts tests of
			// each of them.
			return tType == eStudyType.NotDefined || (StudyType & tType) != 0;
		}

		public static bool AcquireModeContains(eAcquireMode AcquireMode, eAcquireMode contains)
		{
			// True when any bit is shared, not all of them: Any contains Wave, while NotDefined
			// contains nothing.
			return (AcquireMode & contains) != 0;
		}

		public static string GetTestNameFromTestType(eTestType TestType)
		{
			switch (TestType)
			{
				// l and u tests of the same kind share a name. NotDefined gives an empty string.
				case eTestType.lABI: return "ABI";
				case eTestType.lPulses:
				case eTestType.uPulses: return "Pulses";
				case eTestType.lDoppler:
				case eTestType.uDoppler: return "Doppler";
				case eTestType.lPVR:
				case eTestType.uPVR: return "PVR";
				case eTestType.lSegPressures:
				case eTestType.uSegPressures: return "Segmental Pressures";
				case eTestType.lExercise:
				case eTestType.uExercise: return "Exercise";
				case eTestType.lReactiveHyperemia:
				case eTestType.uReactiveHyperemia: return "Reactive Hyperemia";
				case eTestType.lDigits:
				case eTestType.uDigits: return "Digits";
				case eTestType.lRaynauds:
				case eTestType.uRaynauds: return "Raynaud's";
				case eTestType.lPenile: return "Penile";
				case eTestType.lPoplitealEntrapment: return "Popliteal Entrapment";
				case eTestType.lSteal:
				case eTestType.uSteal: return "Steal";
				case eTestType.lComplete:
				case eTestType.uComplete: return "Complete";
				case eTestType.uWBI: return "WBI";
				case eTestType.uPalmarArch: return "Palmar Arch";
				case eTestType.uTOS: return "TOS";
				case eTestType.uCompressedPressures: return "Compressed Pressures";
				case eTestType.vLimbMeasure: return "Limb Measure";
				case eTestType.vDopplerLegs: return "Venous Doppler Legs";
				case eTestType.vDopplerArms: return "Venous Doppler Arms";
				case eTestType.vReflux: return "Venous Reflux";
				case eTestType.NotDefined: return "";
			}
			// Every other value, such as the page types and the negative types, goes to FirstName.
			return TestType.FirstName();
		}

		#endregion
	}
}
