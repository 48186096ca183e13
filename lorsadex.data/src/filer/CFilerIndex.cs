using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using drabetia.share.utils;
using lorsadex.data.config;
using lorsadex.data.study;

namespace lorsadex.data.filer
{
	/// <summary>
	/// The index of the study files in DirArchives, kept in index.json there. It can be rebuilt
	/// from the files themselves.
	/// </summary>
	public class CFilerIndex
	{
		readonly CDirLORSADEX DirLORSADEX;

		public CFilerIndex(CDirLORSADEX DirLORSADEX)
		{
			this.DirLORSADEX = DirLORSADEX;
			StudyRecs = new ObservableCollection<CFilerIndexRec>();
		}

		public ObservableCollection<CFilerIndexRec> StudyRecs { get; private set; }

		/// <summary>
		/// The number of study files found by the running rebuild.
		/// </summary>
		public int RebuildIndexCount { get; private set; }

		string PathIndex => Path.Combine(DirLORSADEX.DirArchives, "index.json");

		public void LoadIndex()
		{
			List<CFilerIndexRec> recs = CSerialize.LoadObject<List<CFilerIndexRec>>(PathIndex, "Study Index");
			StudyRecs.Clear();
			foreach (CFilerIndexRec rec in recs ?? new List<CFilerIndexRec>())
			{
				StudyRecs.Add(rec);
			}
		}

		public void SaveIndex()
		{
			CSerialize.SaveObject(PathIndex, StudyRecs.ToList());
		}

		/// <summary>
		/// Adds the study's record, or replaces the one for the same file, and saves the index.
		/// </summary>
		public void SaveStudyIndex(CStudy Study)
		{
			// Changes that may come from another thread (the DICOM send) hold StudyRecs' lock,
			// which dlgOpen registers with WPF for its view of the list.
			lock (StudyRecs)
			{
				AddFileToIndexGuiThread(CFilerIndexRec.Create(Study));
			}
			SaveIndex();
		}

		/// <summary>
		/// Called on the thread that owns StudyRecs (the rebuild's progress handler).
		/// </summary>
		public void AddFileToIndexGuiThread(CFilerIndexRec rec)
		{
			CFilerIndexRec old = StudyRecs.FirstOrDefault(r => string.Equals(r.PathRelative, rec.PathRelative, StringComparison.OrdinalIgnoreCase));
			if (old != null)
			{
				StudyRecs.Remove(old);
			}
			StudyRecs.Add(rec);
		}

		public void DeleteStudy(CFilerIndexRec rec)
		{
			if (rec == null)
			{
				return;
			}
			File.Delete(Path.Combine(DirLORSADEX.DirArchives, rec.PathRelative));
			StudyRecs.Remove(rec);
			SaveIndex();
		}

		/// <summary>
		/// Deletes the studies created more than days ago and returns how many.
		/// </summary>
		public int DeleteOldStudies(int days)
		{
			DateTime limit = DateTime.Now.AddDays(-days);
			List<CFilerIndexRec> old = StudyRecs.Where(r => r.StudyDateTimeCreated < limit).ToList();
			foreach (CFilerIndexRec rec in old)
			{
				lock (StudyRecs)
				{
					DeleteStudy(rec);
				}
			}
			return old.Count;
		}

		/// <summary>
		/// Empties the index and reads every study file again. The progress gets null once
		/// RebuildIndexCount is known, then one record per study; the handler adds it with
		/// AddFileToIndexGuiThread. A cancel ends it with OperationCanceledException.
		/// </summary>
		public Task RebuildIndexAsync(CancellationToken ct, IProgress<CFilerIndexRec> progress)
		{
			StudyRecs.Clear();
			return Task.Run(() =>
			{
				string[] files = StudyFiles(DirLORSADEX.DirArchives);
				RebuildIndexCount = files.Length;
				progress?.Report(null);
				foreach (string file in files)
				{
					ct.ThrowIfCancellationRequested();
					CStudy study = ReadOrLog(file);
					if (study != null)
					{
						progress?.Report(CFilerIndexRec.Create(study));
					}
				}
			}, ct);
		}

		/// <summary>
		/// Copies the study files found under folder that the archive does not hold yet into the
		/// archive and indexes them; returns how many were imported.
		/// </summary>
		public int WalkImport(string folder)
		{
			int count = 0;
			foreach (string file in StudyFiles(folder))
			{
				CStudy study = ReadOrLog(file);
				if (study != null && !File.Exists(Path.Combine(DirLORSADEX.DirArchives, CFiler.StudyPathRelative(study))))
				{
					File.Copy(file, Path.Combine(DirLORSADEX.DirArchives, CFiler.StudyPathRelative(study)), true);
					AddFileToIndexGuiThread(CFilerIndexRec.Create(study));
					count++;
				}
			}
			SaveIndex();
			return count;
		}

		static string[] StudyFiles(string folder)
		{
			return Directory.Exists(folder) ? Directory.GetFiles(folder, "*." + CFiler.FileExtensionStudy, SearchOption.AllDirectories) : new string[0];
		}

		CStudy ReadOrLog(string file)
		{
			try
			{
				return CFiler.Read(DirLORSADEX, file, false);
			}
			catch (Exception ex)
			{
				CLogger.Log.Error(ex);
				return null;
			}
		}
	}
}
