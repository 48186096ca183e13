using System;
using System.IO;
using System.Linq;
using System.Windows.Documents;
using drabetia.share.utils;
using Ionic.Zip;
using lorsadex.data.common;
using lorsadex.data.config;
using lorsadex.data.study;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace lorsadex.data.filer
{
	/// <summary>
	/// Reads and writes study files. A study file (recNNNNNNNN.LORSADEX in DirArchives) is an
	/// AES-256 zip holding the study as JSON and, when there is one, the report as XPS.
	/// </summary>
	public static class CFiler
	{
		public const string FileExtensionStudy = "LORSADEX";
		const string EntryStudy = nameof(CStudy) + ".json";
		const string EntryReport = "report.xps";

		/// <summary>
		/// The study's file name relative to DirArchives, the same for every save of the study.
		/// </summary>
		public static string StudyPathRelative(CStudy Study)
		{
			uint number = BitConverter.ToUInt32(Study.StudyRec.StudyGUID.ToByteArray(), 0) % 100000000;
			return string.Format("rec{0:D8}.{1}", number, FileExtensionStudy);
		}

		/// <summary>
		/// The normal save into the archive, carrying the report XPS made for it if there is one.
		/// The study is then no longer dirty and the quick save is dropped.
		/// </summary>
		public static void StudyWrite(CStudy Study, CDirLORSADEX DirLORSADEX)
		{
			Study.StudyRec.StudyDateTimeModified = DateTime.Now;
			string xps = File.Exists(Study.xpsDocumentArchiveTo) ? Study.xpsDocumentArchiveTo : null;
			Write(ToJson(Study, Formatting.None), Path.Combine(DirLORSADEX.DirArchives, StudyPathRelative(Study)), xps);
			Study.IsDataDirty = false;
			CFilerQuick.DeleteQuick(DirLORSADEX);
		}

		/// <summary>
		/// Writes the study to any path (export); withReport adds the current report as XPS.
		/// </summary>
		public static void StudyWriteAbsolute(CStudy Study, CDirLORSADEX DirLORSADEX, bool withReport, string pathFileName)
		{
			Write(ToJson(Study, Formatting.None), pathFileName, withReport ? ReportXps(Study, DirLORSADEX) : null);
		}

		/// <summary>
		/// The archived report, or the study's current report written to a temporary XPS file.
		/// </summary>
		static string ReportXps(CStudy Study, CDirLORSADEX DirLORSADEX)
		{
			if (File.Exists(Study.xpsDocumentArchiveTo))
			{
				return Study.xpsDocumentArchiveTo;
			}
			string xps = GetTempFileNameXps(DirLORSADEX);
			FixedDocument document = Study.DocumentPaginatorSource as FixedDocument;
			return document != null && CMyXpsDocument.ConvertToXpsFile(document, xps) ? xps : null;
		}

		internal static void Write(string json, string pathFileName, string xpsFile)
		{
			using (ZipFile zipFile = new ZipFile())
			{
				zipFile.Encryption = EncryptionAlgorithm.WinZipAes256;
				zipFile.Password = Zippy.ZipPassword;
				zipFile.AddEntry(EntryStudy, json);
				if (xpsFile != null)
				{
					zipFile.AddEntry(EntryReport, File.ReadAllBytes(xpsFile));
				}
				zipFile.Save(pathFileName);
			}
		}

		/// <summary>
		/// Null when the file is missing or holds no study. Parts that cannot be read are skipped
		/// and counted in CountFileReadErrors. A carried report is unpacked into DirTmp.
		/// </summary>
		public static CStudy StudyRead(CDirLORSADEX DirLORSADEX, CFilerIndexRec rec)
		{
			return rec == null ? null : Read(DirLORSADEX, Path.Combine(DirLORSADEX.DirArchives, rec.PathRelative));
		}

		internal static CStudy Read(CDirLORSADEX DirLORSADEX, string pathFileName, bool withReport = true)
		{
			if (!File.Exists(pathFileName))
			{
				return null;
			}
			using (ZipFile zipFile = ZipFile.Read(pathFileName))
			{
				zipFile.Password = Zippy.ZipPassword;
				ZipEntry entry = zipFile[EntryStudy];
				if (entry == null)
				{
					return null;
				}
				CStudy study;
				int errors;
				using (StreamReader reader = new StreamReader(entry.OpenReader()))
				{
					study = FromJson(reader.ReadToEnd(), out errors);
				}
				ZipEntry report = zipFile[EntryReport];
				if (report != null && withReport)
				{
					string xps = GetTempFileNameXps(DirLORSADEX);
					using (FileStream stream = File.Create(xps))
					{
						report.Extract(stream);
					}
					study.xpsDocumentNameArchiveFrom = xps;
					study.xpsDocumentArchiveFromExists = true;
				}
				study.History?.VerifyData();
				study.CountFileReadErrors = errors;
				study.IsDataDirty = false;
				study.IsReportDirty = report == null;
				return study;
			}
		}

		/// <summary>
		/// The study's stored parts as a JSON object. CStudy itself is not reflected over, since
		/// it also holds the report document.
		/// </summary>
		internal static string ToJson(CStudy Study, Formatting formatting)
		{
			JsonSerializer serializer = JsonSerializer.CreateDefault();
			JObject jObject = new JObject();
			foreach ((string name, object value) in new (string, object)[] { (nameof(CStudy.StudyRec), Study.StudyRec),
				(nameof(CStudy.Patient), Study.Patient), (nameof(CStudy.Clinic), Study.Clinic), (nameof(CStudy.History), Study.History),
				(nameof(CStudy.Summary), Study.Summary), (nameof(CStudy.Tests), Study.Tests) })
			{
				jObject.Add(name, value == null ? JValue.CreateNull() : JToken.FromObject(value, serializer));
			}
			// Tests are keyed by the first declared name of their test type, not by an alias of it.
			if (jObject.SelectToken(nameof(CStudy.Tests) + "." + nameof(CTests.Tests)) is JObject tests)
				foreach (JProperty test in tests.Properties().ToList())
					test.Replace(new JProperty(Enum.Parse<eTestType>(test.Name).FirstName(), test.Value));
			return jObject.ToString(formatting);
		}

		/// <summary>
		/// A part that cannot be read is counted in errors and keeps its new-study value.
		/// </summary>
		internal static CStudy FromJson(string json, out int errors)
		{
			int count = 0;
			JsonSerializer serializer = JsonSerializer.CreateDefault(new JsonSerializerSettings
			{
				Error = (sender, args) => { count++; args.ErrorContext.Handled = true; }
			});
			JObject jObject = JObject.Parse(json);
			CStudy study = new CStudy(eStudyType.NotDefined);
			study.StudyRec = jObject[nameof(CStudy.StudyRec)]?.ToObject<CStudyRec>(serializer) ?? study.StudyRec;
			study.Patient = jObject[nameof(CStudy.Patient)]?.ToObject<CPatient>(serializer) ?? study.Patient;
			study.Clinic = jObject[nameof(CStudy.Clinic)]?.ToObject<CClinic>(serializer) ?? study.Clinic;
			study.History = jObject[nameof(CStudy.History)]?.ToObject<CHistory>(serializer) ?? study.History;
			study.Summary = jObject[nameof(CStudy.Summary)]?.ToObject<CSummary>(serializer) ?? study.Summary;
			study.Tests = jObject[nameof(CStudy.Tests)]?.ToObject<CTests>(serializer) ?? study.Tests;
			errors = count;
			return study;
		}

		public static string GetTempFileNamePDF(CDirLORSADEX DirLORSADEX)
		{
			return GetTempFileName(DirLORSADEX, "pdf");
		}

		public static string GetTempFileNameXps(CDirLORSADEX DirLORSADEX)
		{
			return GetTempFileName(DirLORSADEX, "xps");
		}

		static string GetTempFileName(CDirLORSADEX DirLORSADEX, string extension)
		{
			return Path.Combine(DirLORSADEX.DirTmp, Guid.NewGuid().ToString("N") + "." + extension);
		}

		/// <summary>
		/// Adds obj as a JSON entry under dirEntry. The entry name carries the type, "string" for
		/// text, which is how the reader picks the type back.
		/// </summary>
		public static void SaveOject(ZipFile zipFile, string dirEntry, object obj)
		{
			string type = obj is string ? "string" : obj.GetType().Name;
			zipFile.AddEntry(dirEntry + type + ".json", JsonConvert.SerializeObject(obj));
		}
	}
}
