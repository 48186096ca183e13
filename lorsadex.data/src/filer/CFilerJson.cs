using System;
using drabetia.share.utils;
using lorsadex.data.study;
using Newtonsoft.Json;

namespace lorsadex.data.filer
{
	/// <summary>
	/// The study as readable JSON, for export.
	/// </summary>
	public static class CFilerJson
	{
		/// <summary>
		/// Empty when the study cannot be converted.
		/// </summary>
		public static string ConvertToJson(CStudy Study)
		{
			try
			{
				return CFiler.ToJson(Study, Formatting.Indented);
			}
			catch (Exception ex)
			{
				CLogger.Log.Error(ex);
				return string.Empty;
			}
		}
	}
}
