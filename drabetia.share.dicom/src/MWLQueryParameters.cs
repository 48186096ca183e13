/*
 * Holds the matching values for a worklist query. The empty constructor starts every text key
 * except patientSex as an empty string, which matches anything, and sets
 * RequestedProcedureDescriptionOn. The server constructor copies the server's filters and derives
 * the date range. The copy constructor duplicates another instance key by key, and a null source
 * leaves the defaults in place.
 */
using System;

namespace drabetia.share.dicom
{
	public class MWLQueryParameters
	{

		public MWLQueryParameters()
		{
			this.accessionNumber = "";
			this.patientName = "";
			this.patientId = "";
			this.patientDOB = "";
			this.scheduledAeTitle = "";
			this.modality = "";
			this.startDate = "";
			this.RequestedProcedureDescriptionOn = true;
			this.RequestedProcedureDescription = "";
			this.ScheduledProcedureStepDescription = "";
		}

		public MWLQueryParameters(CServerDicomMwl server) : this()
		{
			if (server != null)
			{
				this.modality = server.Modality;
				this.scheduledAeTitle = server.ScheduledAETitle;
				this.RequestedProcedureDescriptionOn = server.RequestedProcedureDescriptionOn;
				this.RequestedProcedureDescription = server.RequestedProcedureDescription;
				this.ScheduledProcedureStepDescription = server.ScheduledProcedureStepDescription;
				this.SetStartDate(server.DaysBackOn, server.DaysForwardOn, server.NumDaysBack, server.NumDaysForward);
			}
		}

		public MWLQueryParameters(MWLQueryParameters queryParams) : this()
		{
			if (queryParams != null)
			{
				this.accessionNumber = queryParams.accessionNumber;
				this.patientName = queryParams.patientName;
				this.patientId = queryParams.patientId;
				this.patientDOB = queryParams.patientDOB;
				this.scheduledAeTitle = queryParams.scheduledAeTitle;
				this.modality = queryParams.modality;
				this.startDate = queryParams.startDate;
				this.RequestedProcedureDescriptionOn = queryParams.RequestedProcedureDescriptionOn;
				this.RequestedProcedureDescription = queryParams.RequestedProcedureDescription;
				this.ScheduledProcedureStepDescription = queryParams.ScheduledProcedureStepDescription;
			}
		}


		public string accessionNumber { get; set; }
		public string patientName { get; set; }
		public string patientId { get; set; }
		public string patientDOB { get; set; }
		public string patientSex { get; set; }
		public string scheduledAeTitle { get; set; }
		public string modality { get; set; }
		public string startDate { get; set; }

		public bool RequestedProcedureDescriptionOn { get; set; }
		public string RequestedProcedureDescription { get; set; }
		public string ScheduledProcedureStepDescription{ get; set; }
		public void SetStartDate(bool daysBackOn, bool daysForwardOn, int numDaysBack, int numDaysForward)
		{
			startDate = GetStartDate(daysBackOn, daysForwardOn, numDaysBack, numDaysForward);
		}
		/// <summary>
		/// Builds a "from-to" range in yyyyMMdd format. Both counts are added to today, so a past
		/// start needs a negative numDaysBack: -3 gives three days ago. With only one side on, the
		/// other side is left empty, giving an open range such as "yyyyMMdd-". With neither side
		/// on, the result is an empty string and no date filter applies.
		/// </summary>
		public static string GetStartDate(bool daysBackOn, bool daysForwardOn, int numDaysBack, int numDaysForward)
		{
			string dateFmt = "yyyyMMdd";
			// One clock read serves both ends, so they cannot straddle midnight.
			DateTime now = DateTime.Now;
			if (!(daysBackOn || daysForwardOn))
			{
				return "";
			}


			string DaysBeforeString;
			if (daysBackOn)
			{
				DaysBeforeString = now.AddDays(numDaysBack).ToString(dateFmt);
			}
			else
			{
				DaysBeforeString = "";
			}

			string DaysAfterString;
			if (daysForwardOn)
			{
				DaysAfterString = now.AddDays(numDaysForward).ToString(dateFmt);
			}
			else
			{
				DaysAfterString = "";
			}

			return string.Format("{0}-{1}", DaysBeforeString, DaysAfterString);
		}
	}
}
