/*
 * Stores objects as JSON inside an AES-256 encrypted zip at the given path with its extension
 * changed to zip. Saving writes one entry named after the object's runtime type, and loading
 * deserializes the first entry it finds. Both methods log errors instead of throwing, and a load
 * that fails with an exception deletes the zip.
 */
using System;
using System.IO;

using Newtonsoft.Json;

using Ionic.Zip;

namespace lorsadex.data.common
{
	public class Zippy
	{
        #region Fields

        public const string	FileExtensionZip = "zip";

		internal static readonly string ZipPassword = "ZIP_PASSWORD_PLACEHOLDER";

		#endregion

		#region Methods
		public static String GetFileName(string serverPathFileName)
		{
            // ChangeExtension replaces any existing extension, so "a/b.json" and "a/b" both map to
            // "a/b.zip".
            return System.IO.Path.ChangeExtension(serverPathFileName, FileExtensionZip);
		}

		public static void SaveObjectUsingJson(string serverPathFileName, Object obj)
		{
			try
			{
				String	tServerPathFileName = GetFileName(serverPathFileName);
				string	tJson				= Newtonsoft.Json.JsonConvert.SerializeObject(obj);

				using (var tZipFile	= new ZipFile())
				{
					tZipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
					tZipFile.Password	= ZipPassword;
					// The entry name is only a label, because LoadObjectUsingJson ignores it and
					// reads whichever entry comes first.
					tZipFile.AddEntry(obj.GetType().ToString(), tJson);
					tZipFile.Save(tServerPathFileName);
				}

			}
			catch (Exception e)
			{
				drabetia.share.utils.CLogger.Log.Error(e);
			}
		}

		/// <summary>
		/// Returns default(T) when the path is blank, the zip is absent or has no entries, or
		/// reading or parsing throws. In the last case the zip file is also deleted.
		/// </summary>
		public static T LoadObjectUsingJson<T> (string	serverPathFileName, string errMsg)
		{
			try
			{
				String	tServerPathFileName = GetFileName(serverPathFileName);

				if (!String.IsNullOrWhiteSpace(tServerPathFileName) && File.Exists(tServerPathFileName))
				{
					using (var tZipFile	= ZipFile.Read(tServerPathFileName))
					{
						tZipFile.Password			= ZipPassword;
						foreach (ZipEntry tZipEntry in tZipFile)
						{
							using (var tZipStream	= tZipEntry.OpenReader())
							using (var tStreamReader= new StreamReader(tZipStream))
							{
								return JsonConvert.DeserializeObject<T>(tStreamReader.ReadToEnd());
							}
						}
					}
				}
			}
			catch (Exception e)
			{
				drabetia.share.utils.CLogger.Log.Error(e);

				//
				// Have not been able to figure how to fix the broken files, so just remove them
				//
				drabetia.share.utils.CLogger.Log.Warn($"Deleting broken {errMsg} File:{serverPathFileName}");
				try
				{
					System.IO.File.Delete(GetFileName(serverPathFileName));
				}
				catch (Exception e1)
				{
					drabetia.share.utils.CLogger.Log.Error(e1);
				}
			}

			return default(T);
		}
		#endregion
	}
}
