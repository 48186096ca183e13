/*
 * Serializable field store for one report header, loaded and saved through CSerialize's generic
 * Load and Save, reporting version 1.
 */
using System;
using System.Text.Json;
using drabetia.share.utils;

namespace lorsadex.data.config
{
	[Serializable]
	class CConfigReportHeader_Serializable : CSerialize
	{
		/// <summary>
		/// These must stay public fields with the wrapper's names, because CConfigReportHeader
		/// passes them by ref to SetProperty, which C# does not allow for properties.
		/// </summary>
		public String TextBlock00;
		public String TextBlock01;
		public String TextBlock02;

		public String TextBlock10;
		public String TextBlock11;
		public String TextBlock12;

		public String ImageName0;
		public String ImageName2;

		public int ImageMaxHeight0;
		public int ImageMaxHeight2;

		public string FontFamily;
		public int FontSize0;
		public int FontSize1;

		public string MarginWidth0;
		public string MarginWidth1;

		public string ColumnWidth0;
		public string ColumnWidth1;
		public string ColumnWidth2;

		public string TextColor0;
		public string TextColor1;
	

		public static CConfigReportHeader_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
		{
			return Load<CConfigReportHeader_Serializable>(pathFileName, onVerify);
		}

		internal void Save(string pathFileName)
		{
			Save(pathFileName, this);
		}

		public override int versionCurrent()
		{
			return 1;
		}



	}
}
