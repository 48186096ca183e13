using System;
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using Newtonsoft.Json;

namespace lorsadex.data.study
{
	/// <summary>
	/// One measuring site of a test. Values left at NotDefined fall back to the test's.
	/// </summary>
	[Serializable]
	[JsonObject(MemberSerialization.OptIn)]
	public class CSite : CNotifyPropertyChanged
	{
		public CSite()
		{
		}

		public CSite(eRegionLocation Location, eRegionAttribute LocationAttribute, eModule ModalityAvailableWave, eModule ModalityAvailablePressure)
		{
			_Region = new CRegion(Location, LocationAttribute);
			_ModalityAvailableWave = ModalityAvailableWave;
			_ModalityAvailablePressure = ModalityAvailablePressure;
		}

		CRegion _Region;
		[JsonProperty]
		public CRegion Region
		{
			get { return _Region; }
			set { SetProperty(ref _Region, value); }
		}

		eTestType _TestType;
		/// <summary>
		/// The test whose data the site shows; NotDefined means its own test.
		/// </summary>
		[JsonProperty]
		public eTestType TestType
		{
			get { return _TestType; }
			set { SetProperty(ref _TestType, value); }
		}

		eTestType _ImportResting;
		/// <summary>
		/// The test whose resting data (DataIndex 0) the site shows; NotDefined means none.
		/// </summary>
		[JsonProperty]
		public eTestType ImportResting
		{
			get { return _ImportResting; }
			set { SetProperty(ref _ImportResting, value); }
		}

		eAcquireMode _AcquireMode;
		[JsonProperty]
		public eAcquireMode AcquireMode
		{
			get { return _AcquireMode; }
			set { SetProperty(ref _AcquireMode, value); }
		}

		bool _Hide;
		[JsonProperty]
		public bool Hide
		{
			get { return _Hide; }
			set { SetProperty(ref _Hide, value); }
		}

		int _TabIndex;
		/// <summary>
		/// Zero or less means unset.
		/// </summary>
		[JsonProperty]
		public int TabIndex
		{
			get { return _TabIndex; }
			set { SetProperty(ref _TabIndex, value); }
		}

		int _MaxCol;
		/// <summary>
		/// Zero or less means every column.
		/// </summary>
		[JsonProperty]
		public int MaxCol
		{
			get { return _MaxCol; }
			set { SetProperty(ref _MaxCol, value); }
		}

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

		/// <summary>
		/// The side as "R " or "L ", then the region, e.g. "R Brachial".
		/// </summary>
		public string Name
		{
			get { return Region == null ? null : Side("R ", "L ") + Region.Description; }
		}

		public string ToolTipSite
		{
			get { return Region == null ? null : Side("Right ", "Left ") + Region.Description; }
		}

		string Side(string right, string left)
		{
			return Region.IsAttribute(eRegionAttribute.right) ? right : Region.IsAttribute(eRegionAttribute.left) ? left : "";
		}

		/// <summary>
		/// The same location on the other side.
		/// </summary>
		public bool IsBuddy(CSite Site)
		{
			const eRegionAttribute sides = eRegionAttribute.right | eRegionAttribute.left;
			return Site != null && Site != this && Region != null && Site.Region != null
				&& Region.Location == Site.Region.Location
				&& (Region.LocationAttribute ^ Site.Region.LocationAttribute) == sides;
		}

		/// <summary>
		/// Same location and attributes: the match between a site and its stored data.
		/// </summary>
		internal bool IsSameRegion(CSite Site)
		{
			return Site != null && Region != null && Site.Region != null
				&& Region.Location == Site.Region.Location && Region.LocationAttribute == Site.Region.LocationAttribute;
		}
	}
}
