using System;
using System.Linq;
using lorsadex.data.common;

namespace lorsadex.data.study
{
	/// <summary>
	/// The patient's identity. A new, empty CPatient also replaces the real one when a study is
	/// exported without patient data.
	/// </summary>
	[Serializable]
	public class CPatient : CNotifyPropertyChanged
	{
		string _PatientID;
		public string PatientID
		{
			get { return _PatientID; }
			set { SetProperty(ref _PatientID, value); }
		}

		string _PatientNameFirst;
		public string PatientNameFirst
		{
			get { return _PatientNameFirst; }
			set { SetProperty(ref _PatientNameFirst, value); }
		}

		string _PatientNameMiddle;
		public string PatientNameMiddle
		{
			get { return _PatientNameMiddle; }
			set { SetProperty(ref _PatientNameMiddle, value); }
		}

		string _PatientNameLast;
		public string PatientNameLast
		{
			get { return _PatientNameLast; }
			set { SetProperty(ref _PatientNameLast, value); }
		}

		string _PatientGender;
		public string PatientGender
		{
			get { return _PatientGender; }
			set { SetProperty(ref _PatientGender, value); }
		}

		DateTime _PatientDOB;
		public DateTime PatientDOB
		{
			get { return _PatientDOB; }
			set { SetProperty(ref _PatientDOB, value); }
		}

		/// <summary>
		/// "Last, First Middle", leaving out blank parts.
		/// </summary>
		public string FormatPatientName()
		{
			string first = string.Join(" ", new[] { PatientNameFirst, PatientNameMiddle }.Where(s => !string.IsNullOrWhiteSpace(s)));
			if (string.IsNullOrWhiteSpace(PatientNameLast))
			{
				return first;
			}
			return string.IsNullOrEmpty(first) ? PatientNameLast : PatientNameLast + ", " + first;
		}

		public string FormatDOB()
		{
			return FormatDOB(PatientDOB);
		}

		/// <summary>
		/// Short date; an unset date gives an empty string.
		/// </summary>
		public static string FormatDOB(DateTime dob)
		{
			return dob == DateTime.MinValue ? string.Empty : dob.ToShortDateString();
		}

		/// <summary>
		/// Whole years from dob to at.
		/// </summary>
		public static int CalculateAge(DateTime dob, DateTime at)
		{
			int age = at.Year - dob.Year;
			if (at.Date < dob.Date.AddYears(age))
			{
				age--;
			}
			return age;
		}
	}
}
