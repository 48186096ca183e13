/*
 * Holds one report header's settings (text, image names and height limits, font, margin and column
 * widths, colours) in a serializable object and exposes each as a property. Loading hands OnVerify
 * to the serializable type's Load; OnVerify stores the object, fills defaults for a version of
 * zero or less, then repairs blank or non-positive values. The properties read and write that one
 * object, so edits go straight into what Save writes to the header's .bin file.
 */
using drabetia.share.utils;
using System;
using System.IO;
using System.Windows.Media;
using lorsadex.data.common;

namespace lorsadex.data.config
{
	public class CConfigReportHeader : CNotifyPropertyChanged
	{
		/// <summary>
		/// Assigned only in OnVerify; until a load calls back with a
		/// CConfigReportHeader_Serializable it stays null, and every property below would then
		/// throw a NullReferenceException.
		/// </summary>
		CConfigReportHeader_Serializable thisSerializable;

		public CConfigReportHeader()
		{
            // Passes a null path, so no header file name is built; thisSerializable is filled only
            // if the load calls OnVerify.
            Load(null);
		}

		public CConfigReportHeader(CDirLORSADEX DirLORSADEX, string HeaderName)
		{
            var pathFileName = buildPathFileName(DirLORSADEX, HeaderName);
            Load(pathFileName);
		}

		static string buildPathFileName(CDirLORSADEX DirLORSADEX, string HeaderName)
		{
			// For example, HeaderName "Clinic" or "Clinic.txt" becomes "Clinic.bin" inside
			// DirSettingsReportHeaders, because ChangeExtension adds or replaces the extension.
			return Path.Combine(DirLORSADEX.DirSettingsReportHeaders, Path.ChangeExtension(HeaderName, ".bin"));
		}

		public void Load(string pathFileName)
		{
            // The return value is discarded; thisSerializable is set only if Load passes the
            // object to OnVerify.
            CConfigReportHeader_Serializable.Load(pathFileName, OnVerify);
		}

		public void Save(CDirLORSADEX DirLORSADEX, string HeaderName)
		{
			var pathFileName = buildPathFileName(DirLORSADEX, HeaderName);
			if(thisSerializable != null)
				thisSerializable.Save(pathFileName);
		}

		void VerifyData()
		{
			// A font size of zero or below becomes 28 or 16, and a null or blank colour, margin or
			// column width gets "#FF000000", "*" or "auto"; ColumnWidth2, FontFamily and the image
			// heights are not checked.
			if(FontSize0 <= 0)
				FontSize0 = 28;

			if(FontSize1 <= 0)
				FontSize1 = 16;

			if (string.IsNullOrWhiteSpace(TextColor0))
				TextColor0 = Colors.Black.ToString();

			if (string.IsNullOrWhiteSpace(TextColor1))
				TextColor1 = Colors.Black.ToString();

			if (string.IsNullOrWhiteSpace(MarginWidth0))
				MarginWidth0 = "*";

			if (string.IsNullOrWhiteSpace(MarginWidth1))
				MarginWidth1 = "*";

			if(string.IsNullOrWhiteSpace(ColumnWidth0))
				ColumnWidth0 = "auto";

			if(string.IsNullOrWhiteSpace(ColumnWidth1))
				ColumnWidth1 = "auto";

		}

		public void InitDefaults()
		{
			// Also sets ColumnWidth2 and the image height limits of 200, which VerifyData never
			// repairs; text blocks, image names and FontFamily are untouched.
			FontSize0 = 28;
			FontSize1 = 16;
			TextColor0 = TextColor1 = Colors.Black.ToString();
			MarginWidth0 = MarginWidth1 = "*";
			ColumnWidth0 = ColumnWidth1 = ColumnWidth2 = "auto";
			ImageMaxHeight0 = ImageMaxHeight2 = 200;
		}

		void OnVerify(CSerialize serialize, int version)
		{
			thisSerializable = serialize as CConfigReportHeader_Serializable;
			if(thisSerializable == null)
				return;

			// Defaults run before the repair pass, so with a version of 0 a stored FontSize0 of 40
			// ends up as 28.
			if(version <= 0)
				InitDefaults();

			VerifyData();
		}

		/// <summary>
		/// Each property passes its thisSerializable field by reference to the base class's
		/// SetProperty, so the change lands in the object Save writes.
		/// </summary>
		public String TextBlock00 { get { return thisSerializable.TextBlock00; } set { SetProperty(ref thisSerializable.TextBlock00, value); } }
		public String TextBlock01 { get { return thisSerializable.TextBlock01; } set { SetProperty(ref thisSerializable.TextBlock01, value); } }
		public String TextBlock02 { get { return thisSerializable.TextBlock02; } set { SetProperty(ref thisSerializable.TextBlock02, value); } }

		public String TextBlock10 { get { return thisSerializable.TextBlock10; } set { SetProperty(ref thisSerializable.TextBlock10, value); } }
		public String TextBlock11 { get { return thisSerializable.TextBlock11; } set { SetProperty(ref thisSerializable.TextBlock11, value); } }
		public String TextBlock12 { get { return thisSerializable.TextBlock12; } set { SetProperty(ref thisSerializable.TextBlock12, value); } }

		public String ImageName0 { get { return thisSerializable.ImageName0; } set { SetProperty(ref thisSerializable.ImageName0, value); } }
		public String ImageName2 { get { return thisSerializable.ImageName2; } set { SetProperty(ref thisSerializable.ImageName2, value); } }

		public int ImageMaxHeight0 { get { return thisSerializable.ImageMaxHeight0; } set { SetProperty(ref thisSerializable.ImageMaxHeight0, value); } }
		public int ImageMaxHeight2 { get { return thisSerializable.ImageMaxHeight2; } set { SetProperty(ref thisSerializable.ImageMaxHeight2, value); } }

		public string FontFamily { get { return thisSerializable.FontFamily; } set { SetProperty(ref thisSerializable.FontFamily, value); } }
		public int FontSize0 { get { return thisSerializable.FontSize0; } set { SetProperty(ref thisSerializable.FontSize0, value); } }
		public int FontSize1 { get { return thisSerializable.FontSize1; } set { SetProperty(ref thisSerializable.FontSize1, value); } }

		public string MarginWidth0 { get { return thisSerializable.MarginWidth0; } set { SetProperty(ref thisSerializable.MarginWidth0, value); } }
		public string MarginWidth1 { get { return thisSerializable.MarginWidth1; } set { SetProperty(ref thisSerializable.MarginWidth1, value); } }

		public string ColumnWidth0 { get { return thisSerializable.ColumnWidth0; } set { SetProperty(ref thisSerializable.ColumnWidth0, value); } }
		public string ColumnWidth1 { get { return thisSerializable.ColumnWidth1; } set { SetProperty(ref thisSerializable.ColumnWidth1, value); } }
		public string ColumnWidth2 { get { return thisSerializable.ColumnWidth2; } set { SetProperty(ref thisSerializable.ColumnWidth2, value); } }

		public string TextColor0 { get { return thisSerializable.TextColor0; } set { SetProperty(ref thisSerializable.TextColor0, value); } }
		public string TextColor1 { get { return thisSerializable.TextColor1; } set { SetProperty(ref thisSerializable.TextColor1, value); } }




	}
}
