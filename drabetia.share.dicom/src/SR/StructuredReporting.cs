/*
 * Assembles a structured-report content tree whose root is the container property and serialises
 * it into a CMyBuf. One of the CreateStudy methods must run first: it replaces the root and gives
 * it GUID, report type and report name children. The Build methods then hang section containers
 * off that root and throw NullReferenceException while it is null. The static Add helpers take any
 * parent node, or return an unattached container, and fill it with coded child nodes whose codes
 * come from the coded-entry dictionaries. GetContainerBytes writes the finished tree after setting
 * the static CNode.BigEndian flag.
 */
using System;

using System.Net.Sockets;
using drabetia.share.utils;

namespace drabetia.share.dicom.SR
{
	public class StructuredReporting
	{
		//--------------------------------------------------------------------------------
		public StructuredReporting() { }
		/// <summary>
		/// Root of the report tree, null until a CreateStudy method or a caller assigns it; each
		/// CreateStudy call replaces it, dropping any sections built under the old root.
		/// </summary>
		public CNodeStudy container { get; set; }

		//--------------------------------------------------------------------------------
		public void GetContainerBytes(CMyBuf myBuf, bool isExplicit, bool bigEndian = false)
		{
			// This is set before the null check and through the type, so the byte order changes
			// for every CNode serialised afterwards, even when this call writes nothing.
			CNode.BigEndian = bigEndian;
			// With no buffer or no root, the call returns without output and without signalling
			// it.
			if (myBuf == null || container == null)
				return;
			// The whole tree is written from the root down into the caller's buffer, with the
			// explicit flag passed through unchanged.
			container.DumpAsBytes(myBuf, isExplicit);
		}

		//--------------------------------------------------------------------------------
		public void CreateStudy(string reportType, string reportName)
		{
			// The default root concept is the DCM code 125100 with the meaning shown; the private
			// overload then adds the same three children as the older method.
			CCodedEntry ce = new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "125100", "DCM", "Vascular Ultrasound Procedure Report");
			CreateStudy(reportType, reportName, ce);
		}

		//--------------------------------------------------------------------------------
		public void CreateStudyOldSchool_2020_05(string reportType, string reportName)
		{
			// The root is created directly here, and the GUID, report type and name children are
			// added below, once each.
			CCodedEntry ce = new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "18760-9", "LN", "Ultrasound Report");
			// The root is created with the LN concept instead; the remaining steps match the
			// private overload.
			container = new CNodeStudy(ce, false, null);

			//Add in the Peripheral Report Guid Type
			CNode nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("GUID", "Peripheral Vascular Report"), "{98D8C047-5872-4F0B-9796-C7EE037B898B}");
			// The GUID text child has the same fixed value for every report built here.
			container.AddChild(nt);

			//add report type
			CNode nc = new CNodeCode(CCodedEntryDictionaryVIP.GetCodedEntryName("type", "report type"), CCodedEntryDictionaryVIP.GetCodedEntryValue(reportType));
			// The report type is looked up through the VIP dictionary and stored as a coded value
			// rather than as the reportType text.
			container.AddChild(nc);

			//add a name
			nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("name", "report name"), reportName);
			// reportName is stored as given; unlike the notes helpers, it is not checked for blank
			// values.
			container.AddChild(nt);
		}

		//--------------------------------------------------------------------------------
		void CreateStudy(string reportType, string reportName, CCodedEntry codedEntry)
		{

			//create structure report conceptname codevalue
			container = new CNodeStudy(codedEntry, false, null);

			//Add in the Peripheral Report Guid Type
			CNode nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("GUID", "Peripheral Vascular Report"), "{98D8C047-5872-4F0B-9796-C7EE037B898B}");
			// Same fixed GUID child as the older method, so both kinds of root carry it.
			container.AddChild(nt);

			//add report type
			CNode nc = new CNodeCode(CCodedEntryDictionaryVIP.GetCodedEntryName("type", "report type"), CCodedEntryDictionaryVIP.GetCodedEntryValue(reportType));
			container.AddChild(nc);

			//add a name
			nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("name", "report name"), reportName);
			container.AddChild(nt);
		}

		//--------------------------------------------------------------------------------
		public CNodeContainer BuildPatientCharacteristics(string notes)
		{
			// Each Build method creates a fresh section and attaches it to the root at once, so
			// calling one twice adds two sections with the same concept.
			CNodeContainer nodeCharacteristics = new CNodeContainer(new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "121118", "DCM", "Patient Characteristics"));
			container.AddChild(nodeCharacteristics);

			//Notes
			if (!string.IsNullOrWhiteSpace(notes))
				AddNotes(nodeCharacteristics, "Patient", notes);

			// Returned so the caller can add more children; with blank notes the section stays
			// empty but is still present in the tree.
			return nodeCharacteristics;
		}

		//--------------------------------------------------------------------------------
		public CNodeContainer BuildHistory(string notes)
		{
			CNodeContainer nodeHistory = new CNodeContainer(new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "121060", "DCM", "History"));
			container.AddChild(nodeHistory);

			//notes - only write the data if it's avaliable
			if (!string.IsNullOrWhiteSpace(notes))
				AddNotes(nodeHistory, "History", notes);

			// The History section is returned already attached, like the other sections.
			return nodeHistory;
		}

		//--------------------------------------------------------------------------------
		public CNodeContainer BuildSummary(string notes)
		{
			CNodeContainer nodeFindings = new CNodeContainer(new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "121111", "DCM", "Summary"));
			container.AddChild(nodeFindings);

			//notes - only write the data if it's avaliable
			if (!string.IsNullOrWhiteSpace(notes))
				AddNotes(nodeFindings, "Summary", notes);

			return nodeFindings;
		}

		//--------------------------------------------------------------------------------
		public CNodeContainer BuildFindings()
		{
			//container for the reports
			CNodeContainer nodeFindings = new CNodeContainer(new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "121070", "DCM", "Findings"));
			// Findings never gets notes here; the caller fills it through the returned container.
			container.AddChild(nodeFindings);

			return nodeFindings;
		}

		//--------------------------------------------------------------------------------
		public static void AddNotes(CNode nodeParent, string CodeMeaning, string notes)
		{
			// The concept name uses the notes key with a meaning built from CodeMeaning, so
			// "History" gives "Notes History".
			CNodeText nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("notes", string.Format("Notes {0}", CodeMeaning)), notes);
			nodeParent.AddChild(nt);
		}

		//--------------------------------------------------------------------------------
		public static CNodeContainer AddQuestion(CNode nodeParent, string question, string answer)
		{
			// The question container is attached before its children are added, and prompt and
			// answer are both added every time, even when either string is null or empty.
			CNodeContainer nodeQ = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("question"));
			nodeParent.AddChild(nodeQ);
			{
				CNodeText nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("prompt"), question);
				nodeQ.AddChild(nt);

				nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("answer"), answer);
				nodeQ.AddChild(nt);
			}
			return nodeQ;
		}

		//--------------------------------------------------------------------------------
		public static CNodeContainer AddSite(CCodedEntry CodedEntrySite, CNodeCode sideCode)
		{
			// Unlike the other Add helpers, this site container is not attached to any parent, so
			// the caller must add the returned node itself.
			CNodeContainer nodeSite = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("site"));
			AddSiteTags(nodeSite, CodedEntrySite, sideCode, null);
			return nodeSite;
		}

		//--------------------------------------------------------------------------------
		public static void AddSiteTags(CNodeContainer nc, CCodedEntry CodedEntrySite, CNodeCode sideCode, CNodeCode selectionCode, CNode.eRelationshipType relationshipType = CNode.eRelationshipType.Contains)
		{
			// A null container makes the call do nothing and ignores the other arguments.
			if (nc == null)
				return;

			// A site is recorded as a code pair, with the Finding Site concept as the name and
			// CodedEntrySite as the value, under the given relationship.
			if (CodedEntrySite != null)
			{
				//use Finding site code from SNOMED CT to indicate the anatomic location where an abnormal finding was found
				CCodedEntry cce = new CCodedEntry(TagId.eGroupElement.ConceptNameCodeSequence, "G-C0E3", "SRT", "Finding Site");
				nc.AddChild(new CNodeCode(cce, CodedEntrySite, relationshipType));
			}
			if (sideCode != null)
			{
				// The caller's node is changed in place: its relationship type is overwritten
				// before it is attached and keeps the new type afterwards.
				sideCode.RelationshipType = relationshipType;
				nc.AddChild(sideCode);
			}
			if (selectionCode != null)
			{
				// Same in-place overwrite as for the side code.
				selectionCode.RelationshipType = relationshipType;
				nc.AddChild(selectionCode);
			}
		}

		//--------------------------------------------------------------------------------
		public static CNodeContainer AddReading(CNode nodeParent, int index, string dataText, string dataGrade, float dataTemp, CCodedEntryDictionary.eUnitsOfMeasure degrees)
		{
			//add reading container
			CNodeContainer nodeReading = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("reading"));
			// The reading container is attached before its children, and its index child is added
			// every time.
			nodeParent.AddChild(nodeReading);

			//add reading index
			{
				// The index is written as a numeric with the unary unit, so index 3 becomes the
				// string "3".
				CNodeNum nn = new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("index"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.unary), index.ToString());
				nodeReading.AddChild(nn);
			}

			//add reading text
			if (!string.IsNullOrWhiteSpace(dataText))
			{
				// Text and grade children are skipped when null, empty or whitespace.
				CNodeText nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("text"), dataText);
				nodeReading.AddChild(nt);
			}

			//add grade
			if (!string.IsNullOrWhiteSpace(dataGrade))
			{
				CNodeText nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("grade"), dataGrade);
				nodeReading.AddChild(nt);
			}

			//add temperature
			if (dataTemp > 0.0f)
			{
				// Only positive temperatures are written, so 0 means absent. The value has one
				// decimal in the invariant culture, so 37f gives "37.0" and 36.5f gives "36.5"
				// whatever the locale, and the unit code comes from the degrees argument.
				CNodeNum nn = new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("temperature"), CCodedEntryDictionary.GetCodedEntry(degrees), dataTemp.ToString("F1", System.Globalization.CultureInfo.InvariantCulture));
				nodeReading.AddChild(nn);
			}

			return nodeReading;
		}

		//--------------------------------------------------------------------------------
		public static CNodeContainer AddPressure(CNode nodeParent, string dataPres, string dataPresBI, float dataPres_float)
		{
			//add pressure container
			CNodeContainer nodePressure = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("pressure"));
			// Attached to the parent before the tags are added; the tag logic is shared with
			// callers that pass their own node to AddPressureTags.
			nodeParent.AddChild(nodePressure);

			AddPressureTags(nodePressure, dataPres, dataPresBI, dataPres_float);

			return nodePressure;
		}

		//--------------------------------------------------------------------------------
		public static void AddPressureTags(CNode pc, string dataPres, string dataPresBI, float dataPres_float)
		{
            // Each of the three children is optional: the strings are skipped when null or empty,
            // and the float only when below zero, so -1 leaves it out while 0 is still written.
            // The float is rounded to whole mmHg, so 120.6f gives "121".
            if (!string.IsNullOrEmpty(dataPres))
            {
                //add pressure - not used by legacy code.
                CNodeText nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("F-008EC", "Systolic Blood Pressure"), dataPres);
                pc.AddChild(nt);
            }

			// dataPresBI goes in as text with the ratio unit, with no parsing or formatting.
			if (!string.IsNullOrEmpty(dataPresBI))
			{
				//add pressure index - not used by legacy code
				CNodeNum nn = new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntryName("F-008ECBI", "SBP Brachial Index"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.ratio), dataPresBI);
				pc.AddChild(nn);
			}

			//add pressure value
			if (dataPres_float >= 0.0f)
				pc.AddChild(new CNodeNum(CCodedEntryDictionary.GetCodedEntryName(CCodedEntryDictionary.eNumeric.SystolicBloodPressure), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.mmHg), dataPres_float.ToString("F0")));
		}

		/// <summary>
		/// The overload is chosen by argument types: a string and two floats select this one, where
		/// the pressure value is written every time and the index is a float formatted here.
		/// </summary>
		public static void AddPressureTags(CNode pc, string dataPresComment, float dataPres, float dataPresBI)
		{
			if (!string.IsNullOrEmpty(dataPresComment))
			{
				//add pressure - not used by legacy code.
				CNodeText nt = new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntryName("F-008EC", "Systolic Blood Pressure"), dataPresComment, CNode.eRelationshipType.HasConceptModifier);
				// Passes an explicit HasConceptModifier relationship, which the other overload
				// does not pass for its text node.
				pc.AddChild(nt);
			}
			if (dataPresBI >= 0)
			{
				//add pressure index - not used by legacy code
				CNodeNum nn = new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntryName("F-008ECBI", "SBP Brachial Index"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.ratio), dataPresBI.ToString("F2", System.Globalization.CultureInfo.InvariantCulture));
				// The index is written only when it is zero or more, with two decimals in the
				// invariant culture, so 1.1f gives "1.10".
				pc.AddChild(nn);
			}

			//add pressure value
			CNodeNum nnp = new CNodeNum(CCodedEntryDictionary.GetCodedEntryName(CCodedEntryDictionary.eNumeric.SystolicBloodPressure), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.mmHg), dataPres.ToString("F0"));
			// Written every time and rounded to whole units, so a negative value such as -1f is
			// written as "-1".
			pc.AddChild(nnp);
		}

		//--------------------------------------------------------------------------------
		public static CNodeContainer AddWave(CNode nodeParent, decimal sampleRate, decimal sweepSpeed, int position, double waveSize, string wavePoints)
		{
			//start section for the wave
			CNodeContainer nodeWave = new CNodeContainer(CCodedEntryDictionaryVIP.GetCodedEntry("wave"));
			// Children follow in a fixed order: sample rate in Hz, sweep speed, position in mm,
			// size as a percent, then the point text. Sample rate and sweep speed keep their
			// decimal digits in invariant form, and waveSize is scaled by 100 and rounded, so
			// 0.456 becomes "46".
			nodeParent.AddChild(nodeWave);

			//frequency of the wave samples
			nodeWave.AddChild(new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("WaveSampleRate"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.Hz), sampleRate.ToString(System.Globalization.CultureInfo.InvariantCulture)));

			// Velocity mm/sec, e.g., 300
			nodeWave.AddChild(new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("WaveSweepSpeed"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.mms), sweepSpeed.ToString(System.Globalization.CultureInfo.InvariantCulture)));

			// Position mm from x-axis.
			nodeWave.AddChild(new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("WavePosition"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.mm), position.ToString()));

			// Size of the Wave (0.0 to 1.0)            
			nodeWave.AddChild(new CNodeNum(CCodedEntryDictionaryVIP.GetCodedEntry("WaveSize"), CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.percent), (waveSize * 100.0).ToString("F0")));

			//points in the wave
			nodeWave.AddChild(new CNodeText(CCodedEntryDictionaryVIP.GetCodedEntry("WavePoints"), wavePoints));

			// Returned already attached to nodeParent, so the caller need not add it.
			return nodeWave;
		}

		//--------------------------------------------------------------------------------
	} //end class StructuredReporting
}
