using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using drabetia.share.utils;

namespace lorsadex.data.config
{
	using common;

	/// <summary>
	/// Report layout settings: header, fonts, colours and page size. Reads and writes go through
	/// to CConfigReport_Serializable.
	/// </summary>
	public class CConfigReport : CNotifyPropertyChanged, IConfig
	{
		/// <summary>
		/// Set only in OnVerify. Every property reads and writes through it, so none can be used
		/// before a load has delivered an object.
		/// </summary>
		private CConfigReport_Serializable thisSerializable;

		public CConfigReport(CDirLORSADEX DirLORSADEX)
		{
			// The loaded object comes back through OnVerify, which keeps it and applies defaults
			// when needed.
			CConfigReport_Serializable.Load(DirLORSADEX.PathSettingsReport, OnVerify);
		}

		public void Save(CDirLORSADEX DirLORSADEX)
		{
			try
			{
				// Nothing is written if no settings were loaded. Errors are only logged, so a
				// failed save does not stop the caller.
				thisSerializable?.Save(DirLORSADEX.PathSettingsReport);
			}
			catch (Exception ex)
			{
				CLogger.Log.Error(ex);
			}
		}

		/// <summary>
		/// A stored version older than the current one is reset to defaults.
		/// </summary>
		private void OnVerify(CSerialize serialize, int version)
		{
			thisSerializable = serialize as CConfigReport_Serializable;
			// Anything that is not a report settings object leaves the settings unloaded.
			if (thisSerializable == null)
			{
				return;
			}
			// Only versions from 1 to current - 1 are reset. With current 3, stored 2 gets
			// defaults, while stored 3 or 4 is kept as read.
			if (version > 0 && version < thisSerializable.versionCurrent())
			{
				CLogger.Log.Info($"Resetting Config Report because of obsolete version - old: {version} new: {thisSerializable.versionCurrent()}");
				version = 0;
			}
			// Version 0 or below, including an obsolete one, gets every default.
			if (version <= 0)
			{
				// These go through the property setters, so change notification fires for each
				// reset value.
				HeaderEnabled = false;
				HeaderName = null;
				AlwaysPrintTextSegPressures = false;
				ResetFonts();
				ResetColors();
				ResetPageDimensions();
			}
		}

		public void ResetFonts()
		{
			FontsEnabled = false;
			FontFamily = "Segoe UI";
			FontSize = 12;
			FontSizeFooter = 9;
			FontSizePatient = 12;
			FontSizeNotes = 12;
		}

		public void ResetColors()
		{
			ForegroundImpressions = "Black";
			ForegroundNotes = "Black";
		}

		/// <summary>
		/// US letter in inches with half-inch margins.
		/// </summary>
		public void ResetPageDimensions()
		{
			PageDimensionsEnabled = false;
			// This leaves a printable area of 7.5 by 10 inches inside the margins.
			PageHeight = 11m;
			PageWidth = 8.5m;
			MarginLeft = 0.5m;
			MarginRight = 0.5m;
			MarginTop = 0.5m;
			MarginBottom = 0.5m;
		}

		/// <summary>
		/// The header file names (.xaml, .bin or .json) in the report headers folder.
		/// </summary>
		public static IEnumerable<string> GetValidHeaderNames(CDirLORSADEX DirLORSADEX)
		{
			// The extension is lowercased before the compare, so ".XAML" also matches.
			string[] tExt = { ".xaml", ".bin", ".json" };
			// Only file names are returned, sorted and copied to a list. Directory.GetFiles throws
			// if the headers folder does not exist yet.
			return Directory.GetFiles(DirLORSADEX.DirSettingsReportHeaders).Where(f => tExt.Contains(Path.GetExtension(f).ToLowerInvariant()))
				.Select(Path.GetFileName).OrderBy(f => f).ToList();
		}

		#region Properties

		public bool HeaderEnabled			{ get { return thisSerializable.HeaderEnabled; }			set { SetProperty(ref thisSerializable.HeaderEnabled, value); } }
		public string HeaderName			{ get { return thisSerializable.HeaderName; }				set { SetProperty(ref thisSerializable.HeaderName, value); } }
		public bool FontsEnabled			{ get { return thisSerializable.FontsEnabled; }				set { SetProperty(ref thisSerializable.FontsEnabled, value); } }
		public string FontFamily			{ get { return thisSerializable.FontFamily; }				set { SetProperty(ref thisSerializable.FontFamily, value); } }
		public decimal FontSize				{ get { return thisSerializable.FontSize; }					set { SetProperty(ref thisSerializable.FontSize, value); } }
		public decimal FontSizeFooter		{ get { return thisSerializable.FontSizeFooter; }			set { SetProperty(ref thisSerializable.FontSizeFooter, value); } }
		public decimal FontSizePatient		{ get { return thisSerializable.FontSizePatient; }			set { SetProperty(ref thisSerializable.FontSizePatient, value); } }
		public decimal FontSizeNotes		{ get { return thisSerializable.FontSizeNotes; }			set { SetProperty(ref thisSerializable.FontSizeNotes, value); } }
		public string ForegroundImpressions	{ get { return thisSerializable.ForegroundImpressions; }	set { SetProperty(ref thisSerializable.ForegroundImpressions, value); } }
		public string ForegroundNotes		{ get { return thisSerializable.ForegroundNotes; }			set { SetProperty(ref thisSerializable.ForegroundNotes, value); } }
		public bool PageDimensionsEnabled	{ get { return thisSerializable.PageDimensionsEnabled; }	set { SetProperty(ref thisSerializable.PageDimensionsEnabled, value); } }
		public decimal PageHeight			{ get { return thisSerializable.PageHeight; }				set { SetProperty(ref thisSerializable.PageHeight, value); } }
		public decimal PageWidth			{ get { return thisSerializable.PageWidth; }				set { SetProperty(ref thisSerializable.PageWidth, value); } }
		public decimal MarginLeft			{ get { return thisSerializable.MarginLeft; }				set { SetProperty(ref thisSerializable.MarginLeft, value); } }
		public decimal MarginRight			{ get { return thisSerializable.MarginRight; }				set { SetProperty(ref thisSerializable.MarginRight, value); } }
		public decimal MarginTop			{ get { return thisSerializable.MarginTop; }				set { SetProperty(ref thisSerializable.MarginTop, value); } }
		public decimal MarginBottom			{ get { return thisSerializable.MarginBottom; }				set { SetProperty(ref thisSerializable.MarginBottom, value); } }
		public bool AlwaysPrintTextSegPressures { get { return thisSerializable.AlwaysPrintTextSegPressures; } set { SetProperty(ref thisSerializable.AlwaysPrintTextSegPressures, value); } }

		#endregion
	}
}
