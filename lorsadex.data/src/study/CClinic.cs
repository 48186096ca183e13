using System;
using lorsadex.data.common;

namespace lorsadex.data.study
{
	/// <summary>
	/// Who examined, read and referred the study, and where.
	/// </summary>
	[Serializable]
	public class CClinic : CNotifyPropertyChanged
	{
		/// <summary>
		/// The class is [Serializable], so field-based serializers store these backing fields by
		/// name.
		/// </summary>
		string _ExaminedBy1;
		public string ExaminedBy1
		{
			get { return _ExaminedBy1; }
			set { SetProperty(ref _ExaminedBy1, value); }
		}

		string _ReadBy1;
		public string ReadBy1
		{
			get { return _ReadBy1; }
			set { SetProperty(ref _ReadBy1, value); }
		}

		string _ReferredBy1;
		public string ReferredBy1
		{
			get { return _ReferredBy1; }
			set { SetProperty(ref _ReferredBy1, value); }
		}

		string _ReferredBy2;
		public string ReferredBy2
		{
			get { return _ReferredBy2; }
			set { SetProperty(ref _ReferredBy2, value); }
		}

		string _Room;
		public string Room
		{
			get { return _Room; }
			set { SetProperty(ref _Room, value); }
		}

		string _StudyDescription;
		public string StudyDescription
		{
			get { return _StudyDescription; }
			set { SetProperty(ref _StudyDescription, value); }
		}

		string _PatientStudyID;
		public string PatientStudyID
		{
			get { return _PatientStudyID; }
			set { SetProperty(ref _PatientStudyID, value); }
		}

		/// <summary>
		/// Starts as an empty CNotes, so a new record always has notes until the setter replaces
		/// them.
		/// </summary>
		CNotes _Notes = new CNotes();
		public CNotes Notes
		{
			get { return _Notes; }
			set { SetProperty(ref _Notes, value); }
		}
	}
}
