/*
 * Serializable field store for general report settings, such as header choice, fonts, page size
 * and margins, with a flag for each group; it loads and saves through CSerialize's generic Load
 * and Save and reports version 2.
 */
using System;
using System.Text.Json;
using drabetia.share.utils;

namespace lorsadex.data.config
{
	[Serializable]
	class CConfigReport_Serializable : CSerialize
	{
		public bool HeaderEnabled;
		public string HeaderName;
		public bool FontsEnabled;
		public string FontFamily;
		public decimal FontSize;
		public decimal FontSizeFooter;
		public decimal FontSizePatient;
		public decimal FontSizeNotes;
		public string ForegroundImpressions;
		public string ForegroundNotes;

		public bool PageDimensionsEnabled;
		public decimal PageHeight;
		public decimal PageWidth;
		public decimal MarginLeft;
		public decimal MarginRight;
		public decimal MarginTop;
		public decimal MarginBottom;

		public bool AlwaysPrintTextSegPressures;

		/// <summary>
		/// onVerify is the caller's hook for checking or defaulting the loaded values, as
		/// CConfigReportHeader does with its OnVerify.
		/// </summary>
		public static CConfigReport_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify)
		{
            return Load<CConfigReport_Serializable>(pathFileName, onVerify);
		}

		internal void Save(string pathFileName)
		{
            Save(pathFileName, this);
		}

		public override int versionCurrent()
		{
			return 2;
		}



	}
}
