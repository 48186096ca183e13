using System;
using System.Collections.Generic;
using System.Linq;
using lorsadex.data.common;
using lorsadex.data.config;
using Newtonsoft.Json;

namespace lorsadex.data.study
{
	/// <summary>
	/// The tests of a study by test type. A test is only created when asked for with forceExist.
	/// </summary>
	[Serializable]
	public class CTests : CNotifyPropertyChanged
	{
		Dictionary<eTestType, CTest> _Tests = new Dictionary<eTestType, CTest>();
		public Dictionary<eTestType, CTest> Tests
		{
			get { return _Tests; }
			set { SetProperty(ref _Tests, value); }
		}

		/// <summary>
		/// With forceExist a missing test is created as a copy of the configured test, or the
		/// default test when there is no config. Pages that are no test (patient, history, photos)
		/// get none.
		/// </summary>
		public CTest GetTest(eTestType TestType, bool forceExist = false)
		{
			if (Tests == null)
			{
				Tests = new Dictionary<eTestType, CTest>();
			}
			if (!Tests.TryGetValue(TestType, out CTest tTest) && forceExist && CTest.GetStudyType(TestType) != eStudyType.NotDefined)
			{
				CTest tConfig = CConfigSettings.ConfigSettings?.ConfigTests?.ConfigTest(TestType);
				tTest = tConfig != null ? JsonConvert.DeserializeObject<CTest>(JsonConvert.SerializeObject(tConfig)) : CTest.CreateDefaultTest(TestType);
				Tests[TestType] = tTest;
			}
			return tTest;
		}

		public bool HasData(eTestType TestType)
		{
			CTest tTest = GetTest(TestType);
			return tTest != null && tTest.HasData();
		}

		static IEnumerable<eTestType> AllTests => Enum.GetValues(typeof(eTestType)).Cast<eTestType>().Where(t => (int)t >= 100).Distinct();

		/// <summary>
		/// Screen order without the ABI/WBI and complete tests, which the config list puts first.
		/// </summary>
		public static IEnumerable<eTestType> TestTypesOrderedByScreen =>
			AllTests.Where(t => t != eTestType.lABI && t != eTestType.lComplete && t != eTestType.uWBI && t != eTestType.uComplete);

		/// <summary>
		/// Report order: every test type by number, so ABI comes before the other lower tests. Names
		/// that share a value (aliases) appear once.
		/// </summary>
		public static IEnumerable<eTestType> TestTypesOrderedByReport => AllTests;
	}
}
