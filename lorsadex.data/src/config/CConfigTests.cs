/*
 * Holds the per-test configuration list, loads it through CSerialize with a version check, and
 * tracks whether it has been edited since the last save. CConfigTest describes one test's settings
 * and falls back to CTest defaults for an invalid sweep speed or acquire mode. CConfigTests
 * receives its loaded payload in the OnVerify callback, rebuilds the defaults when the stored data
 * is missing or from an older version, and sets IsDirty on any change to the list, so
 * SaveOnlyIfDirty writes only after an edit.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;

using lorsadex.data.common;
using drabetia.share.utils;
using lorsadex.data.study;

namespace lorsadex.data.config
{
	[Serializable]
	public class CConfigTest
	{
		private eTestType	_TestType = eTestType.NotDefined;
		private decimal 	_SweepSpeed;
		private scope.wave.eAcquireMode _AcquireModePreferred = scope.wave.eAcquireMode.NotDefined;
		private ObservableCollection<CSite> _SiteList;
		public	bool 						_HideTest;
		private ObservableCollection<CQuestion>	_QuestionList;
		private ObservableCollection<eRegionLocation> _HideSiteList;
		private bool						_HideResting;
		private bool						_BrachialLast;

		public String				StudyName		{ get { return CStudy.GetStudyNameFromStudyType(StudyType, false); } }
		public eStudyType			StudyType		{ get { return CTest.GetStudyType(TestType); } }
		public String				TestName		{ get { return CTest.GetTestNameFromTestType(TestType); } }

		public eTestType			TestType		{ get { return _TestType; } 	set { _TestType = value;} }
		/// <summary>
		/// Only 5, 12.5 and 25 pass through. Any other stored value, such as 0 in a new instance or
		/// 10, reads back as CTest.CreateDefaultSweepSpeed(TestType), while the setter stores
		/// whatever it is given.
		/// </summary>
		public decimal				SweepSpeed		{ get { return _SweepSpeed == 5m || _SweepSpeed == 12.5m || _SweepSpeed == 25m ? _SweepSpeed : CTest.CreateDefaultSweepSpeed(TestType); } 	set { _SweepSpeed = value; } }
		/// <summary>
		/// Masking with Any keeps only the Text, Wave, Pressure and Temperature bits. A stored
		/// FRAME (16) masks to 0 and so yields the CTest default, while Wave|FRAME reads back as
		/// Wave.
		/// </summary>
		public scope.wave.eAcquireMode AcquireModePreferred { get { return (_AcquireModePreferred & scope.wave.eAcquireMode.Any) != scope.wave.eAcquireMode.NotDefined ? (_AcquireModePreferred & scope.wave.eAcquireMode.Any) : CTest.CreateDefaultAcquireModePreferred(TestType); } set { _AcquireModePreferred = value; } }

		public ObservableCollection<CSite>	SiteList			{ get { return _SiteList; } set { _SiteList = value; } }
		public ObservableCollection<CSite>	GetSiteList()		{ return SiteList == null ? null : SiteList;}
		public	bool 							HideTest			{ get { return _HideTest; } 	set { _HideTest = value;} }
		public ObservableCollection<CQuestion> QuestionList		{ get { return _QuestionList; } set { _QuestionList = value; } }
		public ObservableCollection<eRegionLocation> HideSiteList	{ get { return _HideSiteList; } set { _HideSiteList = value; } }

		public ObservableCollection<eRegionLocation> GetHideSiteList()		{ return HideSiteList; }
		public bool										HideResting		{ get { return _HideResting; } 	set { _HideResting = value; } }
		public bool										BrachialLast	{ get { return _BrachialLast; } 	set { _BrachialLast = value; } }
	}

	public class CConfigTests : IConfig
	{
		CConfigTests_Serializable thisSerializable;

		public CConfigTests()
		{
			Load(null);
        }

		public CConfigTests(CDirLORSADEX DirLORSADEX)
		{
			Load(DirLORSADEX.PathSettingsTests);
		}

		/// <summary>
		/// Load's return value is discarded, and the loaded object reaches this instance only
		/// through OnVerify.
		/// </summary>
		public void Load(string pathFileName)
		{
			IsDirty = false;
			CConfigTests_Serializable.Load(pathFileName, OnVerify);
		}

		public void Save(CDirLORSADEX DirLORSADEX)
		{
			try
			{
				// IsDirty is cleared before writing, and nothing is written when thisSerializable
				// is null.
				IsDirty = false;
				thisSerializable?.Save(DirLORSADEX.PathSettingsTests);
			}
			catch (Exception e)
			{
				CLogger.Log.Error(e);
			}
		}

		/// <summary>
		/// Set by assigning ConfigTestList or by adding, removing, replacing or resetting items in
		/// the list. Changing a property of a CTest already in the list does not set it.
		/// </summary>
		public bool IsDirty { get; private set; }

		private void OnConfigTestListChanged(object sender, NotifyCollectionChangedEventArgs e)
		{
			IsDirty = true;
		}

		public void SaveOnlyIfDirty(CDirLORSADEX DirLORSADEX)
		{
			if (IsDirty)
			{
				Save(DirLORSADEX);
			}
		}

		/// <summary>
		/// Reuses the given list after clearing it, or creates a new one when it is null. The
		/// result holds lABI, lComplete, uWBI and uComplete first, then every type in
		/// CTests.TestTypesOrderedByScreen, in that order.
		/// </summary>
		public static ObservableCollection<CTest> CreateDefaultTestList(ObservableCollection<lorsadex.data.study.CTest> ConfigTestList)
		{
			if (ConfigTestList == null)
				ConfigTestList = new();
			ConfigTestList.Clear();
			ConfigTestList.Add(CTest.CreateDefaultTest(eTestType.lABI));
			ConfigTestList.Add(CTest.CreateDefaultTest(eTestType.lComplete));
			ConfigTestList.Add(CTest.CreateDefaultTest(eTestType.uWBI));
			ConfigTestList.Add(CTest.CreateDefaultTest(eTestType.uComplete));

			foreach (eTestType tType in CTests.TestTypesOrderedByScreen)
			{
				ConfigTestList.Add(CTest.CreateDefaultTest(tType));
			}

			return ConfigTestList;
		}

		/// <summary>
		/// A test type that has no entry in the list counts as visible.
		/// </summary>
		public bool IsTestVisible(eTestType TestType)
		{
			CTest tTest = ConfigTest(TestType);
			return tTest == null ? true : !tTest.Hide;
		}

		private void VerifyData()
		{
		}

		public void InitDefaults()
		{
			ConfigTestList = CreateDefaultTestList(null);
		}

		private void OnVerify(CSerialize serialize, int version)
		{
			thisSerializable = serialize as CConfigTests_Serializable;
			if (thisSerializable == null)
				return;

			// A missing list, or a positive version below versionCurrent, resets version to 0 so
			// the defaults are rebuilt. For example, data saved at version 6 is logged and
			// replaced, while version 7 keeps its list. InitDefaults goes through the setter, so
			// it also sets IsDirty.
			if (ConfigTestList == null || (version > 0 && version < thisSerializable.versionCurrent()))
			{
				CLogger.Log.Info(String.Format("Resetting Config Tests because of obsolete version - old: {0} new: {1}", version, thisSerializable.versionCurrent()));
				version = 0;
			}

			if (version <= 0)
			{
				InitDefaults();
			}

			VerifyData();
			// Removing the handler before adding it keeps exactly one subscription when OnVerify
			// runs again on the same list.
			ConfigTestList.CollectionChanged -= OnConfigTestListChanged;
			ConfigTestList.CollectionChanged += OnConfigTestListChanged;
		}

		public ObservableCollection<CTest> ConfigTestList
		{
			get { return thisSerializable.ConfigTestList; }
			set
			{
				thisSerializable.ConfigTestList = value;
				if (value != null)
				{
					value.CollectionChanged -= OnConfigTestListChanged;
					value.CollectionChanged += OnConfigTestListChanged;
				}
				IsDirty = true;
			}
		}

		public CTest ConfigTest(CTest Test)
		{
			if (Test != null)
			{
				return ConfigTest(Test.TestType);
			}
			else
			{
				return null;
			}
		}

		/// <summary>
		/// Linear scan that returns the first non-null entry with a matching type, or null.
		/// </summary>
		public CTest ConfigTest(eTestType TestType)
		{

			if (ConfigTestList != null)
			{
				foreach (CTest cTest in ConfigTestList)
				{
					if (cTest != null && cTest.TestType == TestType)
					{
						return cTest;
					}
				}
			}

			return null;
		}
	}

	[Serializable]
	class CConfigTests_Serializable	: CSerialize
	{
		public ObservableCollection<CTest> ConfigTestList;

		public static CConfigTests_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
		{
			return CSerialize.Load<CConfigTests_Serializable>(pathFileName, onVerify);
		}
		internal void Save(string pathFileName)
        {
			Save(pathFileName, this);
        }

		public override int versionCurrent()
		{
			// Raising this number makes OnVerify discard data saved under any lower positive
			// version and rebuild the defaults.
			return 7;
		}
	}
}
