using System;
using lorsadex.data.study;

namespace lorsadex.data.filer
{
	/// <summary>
	/// One study in the index: its file and what the Open dialog shows.
	/// </summary>
	public class CFilerIndexRec
	{
		public string PathRelative { get; set; }
		public string NameLast { get; set; }
		public string NameFirst { get; set; }
		public DateTime StudyDateTimeCreated { get; set; }

		internal static CFilerIndexRec Create(CStudy Study)
		{
			return new CFilerIndexRec
			{
				PathRelative = CFiler.StudyPathRelative(Study),
				NameLast = Study.Patient?.PatientNameLast,
				NameFirst = Study.Patient?.PatientNameFirst,
				StudyDateTimeCreated = Study.StudyRec.StudyDateTimeCreated
			};
		}
	}
}
