/*
 * Collects the attributes of one outgoing DICOM object in a mutable holder that callers fill
 * through a set of Init methods. InitServer picks the calling AE title and the transfer syntax.
 * InitManufacturer, InitClinic, InitStudy and InitPatient copy descriptive values. InitPayload
 * sets the SOP class, the modality, the image and a fresh instance UID. The constructor stamps the
 * creation date and time from a single clock read and then hands the object to
 * DicomImage.InitDicomObject. InitStudy resets InstanceNumber and InitPayload reads SendType, so
 * both should run before InitPayload.
 */
using System;
using drabetia.share.dicom.SR;
using drabetia.share.utils;
using NLog;
using static System.Net.Mime.MediaTypeNames;
using static drabetia.share.dicom.ModalityType;
using System.Collections.Generic;
using System.Drawing;
using System.Formats.Tar;
using Image = System.Drawing.Image;


namespace drabetia.share.dicom
{
	public class DicomObject
	{
		/// <summary>
		/// Overwrites callingAE and transferSyntax on every call. A null server gives an empty AE
		/// title and explicit little endian. Otherwise the server's list is scanned in order and
		/// the first non-null enabled entry wins. If no entry is enabled, the default stays.
		/// </summary>
		public void InitServer(CServerDicomMwl server)
		{
			callingAE = (server == null) ? "" : server.CallingAE;
			transferSyntax = CTransferSyntax.LittleEndianExplicit;
			if (server != null && server.TransferSyntax != null)
			{
				foreach (var ts in server.TransferSyntax)
				{
					if (ts != null && ts.Enabled)
					{
						transferSyntax = ts.UID;
						break;
					}
				}
			}
		}
		public void InitManufacturer(string model, string deviceSerialNumber, string softwareVersion)
		{
			ManufacturerModelName = model;
			ModelName = model;
			DeviceSerialNumber = deviceSerialNumber;
			SoftwareVersions = softwareVersion;
		}
		public void InitClinic(string institutionName, string institutionAddress, string institutionalDepartmentName)
		{
			InstitutionName = institutionName;
			InstitutionAddress = institutionAddress;
			InstitutionalDepartmentName = institutionalDepartmentName;
		}

		public void InitStudy(string studyInstanceUID, string studyID, string seriesInstanceUID, string seriesNumber, string stationName, string accessionNum,
							  string operatorName, string phyReadStudy, string referingDoctorName,
							  DateTime studyDateTime, string studyComments, string studyDescription)
		{
			StudyInstanceUID = studyInstanceUID;
			StudyID = studyID;
			SeriesInstanceUID = seriesInstanceUID;
			SeriesNumber = seriesNumber;
			// Starting a study resets the counter that InitPayload increments, so the next payload
			// gets instance number 1.
			InstanceNumber = 0;
			StationName = stationName;
			AccessionNum = accessionNum;
			OperatorName = operatorName;
			PhyReadStudy = phyReadStudy;
			ReferingDoctorName = referingDoctorName;
			StudyDate = studyDateTime;
			StudyTime = studyDateTime;

			StudyComments = studyComments;
			StudyDescription = studyDescription;
		}

		/// <summary>
		/// Normalises gender and builds the person name. Blank gender becomes O. With
		/// UseStringForGender, a one-letter code expands case-insensitively, so "f" gives "Female".
		/// Other letters such as "X" stay as given, and longer values are kept. Without that flag,
		/// or with a null server, a longer value is cut to its first character, so "Female" gives
		/// "F".
		/// </summary>
		public void InitPatient(CServerDicomMwl server, string firstName, string middleInitial, string lastName,
								string patientID, DateTime patientBirthDate, string patientsAge, string patientGender)
		{
			FirstName = firstName;
			MiddleInitial = middleInitial;
			LastName = lastName;
			PatientID = patientID;
			PatientBirthDate = patientBirthDate;
			PatientsAge = patientsAge;
			PatientGender = patientGender;
			if (string.IsNullOrWhiteSpace(PatientGender))
			{
				PatientGender = "O";
			}

			if (server?.UseStringForGender == true)
			{
				if (PatientGender.Length == 1)
				{
					switch (PatientGender.ToUpper())
					{
						case "F":
							PatientGender = "Female";
							break;
						case "M":
							PatientGender = "Male";
							break;
						case "O":
							PatientGender = "Other";
							break;
					}
				}
			}
			else
			{
				if (PatientGender.Length > 1)
				{
					PatientGender = PatientGender.Substring(0, 1);
				}
			}

			// MiddleInitial is left out of the name. Last and first name are joined with a caret,
			// so Doe and John give "Doe^John", and a null part becomes empty.
			PatientsName = string.Format("{0}^{1}", LastName, FirstName);
		}

		/// <summary>
		/// Each call produces a new instance. InstanceNumber is raised to at least zero and then
		/// incremented, so both -5 and 0 become 1. A new SopInstanceUID comes from a fresh GUID. If
		/// SendType was left at Default, SopClassUID becomes an empty string.
		/// </summary>
		public void InitPayload(eModality modality, Bitmap image)
		{
			SopClassUID = DicomUid.GetSOPClassUID(SendType);
			Modality = modality.ToString();
			ReportImage = image;
			if (InstanceNumber < 0)
			{
				InstanceNumber = 0;
			}

			InstanceNumber++;
			GenerateUID(out var UID, out string dUID);
			SopInstanceUID = UID;
		}

		private string Generate_dUID(uint serialSourceID, uint serialID, DateTime dt)
		{
			TimeSpan diff;
			diff = new TimeSpan(dt.DayOfYear, dt.Hour, dt.Minute, dt.Second);
			return string.Format("{0}{1}", dt.Year % 100, diff.TotalSeconds);
		}

		/// <summary>
		/// UID is built from a new random GUID, so repeated calls give distinct values. dUID is set
		/// to an empty string.
		/// </summary>
		public void GenerateUID(out string UID, out string dUID)
		{
			Guid g = Guid.NewGuid();

			UID = DicomUuid.ConvertGuidToUuidInteger(ref g);
			dUID = string.Empty;
		}
		public DicomUid.eSupportedSOPClass SendType { get; set; }
		public List<Bitmap> images { get; set; }
		public StructuredReporting SReport { get; set; }

		private string _callingAE;
		/// <summary>
		/// Null or whitespace becomes empty. Longer values keep only their first 16 characters, so
		/// an 18-character title is cut to 16. Shorter values pass unchanged, trailing spaces
		/// included.
		/// </summary>
		public string callingAE
		{
			get => _callingAE;
			set => _callingAE = string.IsNullOrWhiteSpace(value) == true ? "" : value[..Math.Min(16, value.Length)];
		}
		public string transferSyntax { get; set; }

		private uint _MaximumLength;
		/// <summary>
		/// Reads never fall below 16384. A stored 4096, or the unset 0, reads as 16384, while 32768
		/// reads back as 32768. The stored value itself is not changed.
		/// </summary>
		public uint MaximumLength
		{
			get => _MaximumLength >= 16384U ? _MaximumLength : 16384U;
			set => _MaximumLength = value;
		}

		public string ImageType { get; set; }
		public string InstanceCreationDate { get; set; }
		public string InstanceCreationTime { get; set; }

		public string SopClassUID { get; set; }
		public string SopInstanceUID { get; set; }
		public string Modality { get; set; }
		public string ConversionType { get; set; }
		public string Manufacturer { get; set; }
		public string ManufacturerModelName { get; set; }
		public string StationName { get; set; }
		public string PatientsName { get; set; }
		public string PatientsAge { get; set; }
		public string IssuerOfPatientID { get; set; }
		public string DeviceSerialNumber { get; set; }
		public string SoftwareVersions { get; set; }
		public string DigitalImageFormatAcquired { get; set; }


		public string StudyInstanceUID { get; set; }
		public string SeriesInstanceUID { get; set; }
		public string StudyID { get; set; }
		public string SeriesNumber { get; set; }
		public int InstanceNumber { get; set; }

		public string PhotometricInterpretation { get; set; }
		public string WindowCenter { get; set; }
		public string WindowWidth { get; set; }
		public int SamplesPerPixel { get; set; }
		public int PlanarConfiguration { get; set; }
		public int Rows { get; set; }
		public int Columns { get; set; }
		public int BitsAllocated { get; set; }
		public int BitsStored { get; set; }
		public int HighBit { get; set; }
		public int PixelRepresentation { get; set; }

		public string StudyComments { get; set; }
		public DateTime StudyDate { get; set; }
		public DateTime StudyTime { get; set; }
		public DateTime ImageDate { get; set; }
		public DateTime ImageTime { get; set; }
		public string StudyDescription { get; set; }

		public string InstitutionName { get; set; }
		public string InstitutionAddress { get; set; }
		public string InstitutionalDepartmentName { get; set; }
		public string ReferingDoctorName { get; set; }
		public string PhyReadStudy { get; set; }
		public string OperatorName { get; set; }
		public string ModelName { get; set; }

		public string FirstName { get; set; }
		public string LastName { get; set; }
		public string MiddleInitial { get; set; }
		public string PatientID { get; set; }
		public DateTime PatientBirthDate { get; set; }
		public string AccessionNum { get; set; }
		private string patientGender;
		/// <summary>
		/// Reads return O whenever the stored value is null or whitespace, so callers never see a
		/// blank gender.
		/// </summary>
		public string PatientGender
		{
			get => string.IsNullOrWhiteSpace(patientGender) ? "O" : patientGender;

			set => patientGender = value;
		}
		public Image ReportImage { get; set; }

		private uint _serialSourceID;
		private uint _serialID;


		/// <summary>
		/// DateTime.Now is read once into _now, so the creation date, creation time, ImageDate and
		/// ImageTime all agree. Modality starts as US, StudyID as 1 and InstanceNumber as 0.
		/// SetReportImageCooked runs last, so InitDicomObject sees every field already set above.
		/// </summary>
		public DicomObject(string implementationClassUID, string implementationVersionName, string manufacturer, uint serialSourceID, uint serialID)
		{
			_now = DateTime.Now;
			SReport = null;
			ImplementationClassUID = implementationClassUID;
			ImplementationVersionName = implementationVersionName;
			Manufacturer = manufacturer;
			_serialSourceID = serialSourceID;
			_serialID = serialID;
			InstanceCreationDate = _now.ToString("yyyyMMdd");
			InstanceCreationTime = _now.ToString("HHmmss");

			Modality = eModality.US.ToString();
			ImageDate = _now;
			ImageTime = _now;
			StudyID = "1";
			InstanceNumber = 0;
			SetReportImageCooked(true);
		}

		public CMyBuf EncapsulatedDocument { get; set; }
		public string EncapsulatedDocumentMIME { get; set; }

		public void SetReportImageCooked(bool forceCooking)
		{
			DicomImage.InitDicomObject(this);
		}
		public CMyBuf reportImageCooked { get; set; }

		/// <summary>
		/// These flags are derived from transferSyntax on every read, so changing transferSyntax
		/// (for example through InitServer) changes them at once. explicitVr and UseBigEndian are
		/// plain negations of the other two.
		/// </summary>
		public bool implicitVr => CTransferSyntax.ImplicitVr(transferSyntax);
		public bool explicitVr => !implicitVr;
		public bool UseLittleEndian => CTransferSyntax.UseLittleEndian(transferSyntax);
		public bool UseBigEndian => !UseLittleEndian;


		public string ImplementationClassUID { get; set; }
		public string ImplementationVersionName { get; set; }

		private static DateTime _lastDateTimeUID = DateTime.Now;
		private DateTime _now;

	}
}
