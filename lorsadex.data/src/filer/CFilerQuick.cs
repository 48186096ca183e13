using System.IO;
using System.Threading.Tasks;
using drabetia.share.utils;
using lorsadex.data.config;
using lorsadex.data.study;
using Newtonsoft.Json;

namespace lorsadex.data.filer
{
	/// <summary>
	/// Crash recovery: the open study is quick-saved after each test page; at the next start an
	/// unsaved study is read back once. A normal save drops the quick save.
	/// </summary>
	public static class CFilerQuick
	{
		static string PathQuick(CDirLORSADEX DirLORSADEX)
		{
			return Path.Combine(DirLORSADEX.DirTmp, "StudyQuick." + CFiler.FileExtensionStudy);
		}

		/// <summary>
		/// The study is taken as it is now; the file is written in the background.
		/// </summary>
		public static Task StudyWriteQuickAsync(CStudy Study, CDirLORSADEX DirLORSADEX)
		{
			string json = CFiler.ToJson(Study, Formatting.None);
			string path = PathQuick(DirLORSADEX);
			return Task.Run(() =>
			{
				lock (typeof(CFilerQuick))
				{
					CFiler.Write(json, path, null);
				}
			});
		}

		/// <summary>
		/// The unsaved study, or null; the quick file is gone afterwards. The study comes back
		/// dirty so that it gets saved.
		/// </summary>
		public static CStudy StudyReadQuick(CDirLORSADEX DirLORSADEX)
		{
			CStudy study = null;
			try
			{
				study = CFiler.Read(DirLORSADEX, PathQuick(DirLORSADEX));
			}
			catch (System.Exception ex)
			{
				CLogger.Log.Error(ex);
			}
			DeleteQuick(DirLORSADEX);
			if (study != null)
			{
				study.IsDataDirty = true;
			}
			return study;
		}

		internal static void DeleteQuick(CDirLORSADEX DirLORSADEX)
		{
			lock (typeof(CFilerQuick))
			{
				File.Delete(PathQuick(DirLORSADEX));
			}
		}
	}
}
