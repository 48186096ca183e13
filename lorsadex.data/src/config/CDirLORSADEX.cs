using System;
using System.IO;
using drabetia.share.utils;

namespace lorsadex.data.config
{
	/// <summary>
	/// The program's folders and settings files, all under the data folder. The paths are built on
	/// every read, so they follow a later Init; Reload creates every folder.
	/// </summary>
	public class CDirLORSADEX : CBaseDir
	{
		public CDirLORSADEX(string baseDirExe, string baseDirData) : base(baseDirExe, baseDirData)
		{
		}

		public override void Reload()
		{
			base.Reload();
			// Only these folders are created. A new folder property must be added here, or it will
			// not exist on a fresh data folder.
			foreach (string dir in new[] { DirSettings, DirSettingsColors, DirSettingsReportHeaders, DirSettingsNotes,
				DirSettingsSignatures, DirArchives, DirDicom, DirTmp, DirInstall, DirMwl })
			{
				VerifyPathExist(dir);
			}
		}

		#region Folders

		public string DirSettings				{ get { return BuildPathData("Settings"); } }
		public string DirSettingsColors			{ get { return BuildPath(DirSettings, "Colors"); } }
		public string DirSettingsReportHeaders	{ get { return BuildPath(DirSettings, "ReportHeaders"); } }
		public string DirSettingsNotes			{ get { return BuildPath(DirSettings, "Notes"); } }
		public string DirSettingsSignatures		{ get { return BuildPath(DirSettings, "Signatures"); } }
		public string DirArchives				{ get { return BuildPathData("Archives"); } }
		public string DirDicom					{ get { return BuildPathData("Dicom"); } }
		public string DirTmp					{ get { return BuildPathData("Tmp"); } }
		public string DirInstall				{ get { return BuildPathData("Install"); } }
		/// <summary>
		/// Private; it is reached only through the two worklist file paths below.
		/// </summary>
		string DirMwl							{ get { return BuildPathData("Mwl"); } }

		#endregion

		#region Settings files (CSerialize writes them as .json)

		public string PathSettingsAppColor			{ get { return BuildPath(DirSettings, "AppColor.json"); } }
		public string PathSettingsDicomMwl			{ get { return BuildPath(DirSettings, "DicomMwl.json"); } }
		public string PathSettingsServersDicomMwl	{ get { return BuildPath(DirSettings, "ServersDicomMwl.json"); } }
		public string PathSettingsEmail				{ get { return BuildPath(DirSettings, "Email.json"); } }
		public string PathSettingsHipaa				{ get { return BuildPath(DirSettings, "Hipaa.json"); } }
		public string PathSettingsHistory			{ get { return BuildPath(DirSettings, "History.json"); } }
		public string PathSettingsPatient			{ get { return BuildPath(DirSettings, "Patient.json"); } }
		public string PathSettingsReport			{ get { return BuildPath(DirSettings, "Report.json"); } }
		public string PathSettingsScope				{ get { return BuildPath(DirSettings, "Scope.json"); } }
		public string PathSettingsTests				{ get { return BuildPath(DirSettings, "Tests.json"); } }

		#endregion

		#region Modality worklist files

		public string PathMwlCache		{ get { return BuildPath(DirMwl, "MwlCache.zip"); } }
		public string PathMwlCapture	{ get { return BuildPath(DirMwl, "MwlCapture.txt"); } }

		#endregion

		/// <summary>
		/// Deletes every file and folder inside dir; the folder itself stays.
		/// </summary>
		public static void WipeDir(string dir)
		{
			// A missing dir throws. A failure partway leaves some entries already deleted.
			DirectoryInfo info = new DirectoryInfo(dir);
			// GetFiles returns only the top level; nested files go with their folders below.
			foreach (FileInfo file in info.GetFiles())
			{
				file.Delete();
			}
			foreach (DirectoryInfo sub in info.GetDirectories())
			{
				// Recursive, so each subfolder is removed with all its contents.
				sub.Delete(true);
			}
		}
	}
}
