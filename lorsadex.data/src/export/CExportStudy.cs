/*
 * Writes one study to disk as an XML file. ExportXML builds a Studies/Study tree in memory: name
 * and date fields first, then Patient, Clinic, History and Tests sections, and finally saves it as
 * master.xml in a folder named after the study. AppendElementXML adds each leaf element.
 * AppendHistoryXML adds only the questions that have answers. AppendTestsXML picks the segmental
 * pressure tests and hands each one to AppendSitesXML, which writes one Site per measured location
 * with at most one pressure Reading.
 */
using lorsadex.data.config;
using lorsadex.data.filer;
using lorsadex.data.study;
using lorsadex.dicom;
using System.Globalization;
using System.IO;
using System.Xml;
using System.Xml.Serialization;

namespace lorsadex.data.export
{
    public class CExportStudy
    {
        /// <summary>
        /// Builds the whole document before touching the file system, so a failure while reading
        /// study data leaves no partial file behind. The target folder is created on demand, and
        /// any existing master.xml in it is overwritten.
        /// </summary>
        public static void ExportXML(CStudy study, string path)
        {
            XmlDocument xmlDoc = new XmlDocument();
            XmlElement studiesNode = xmlDoc.CreateElement("Studies");
            XmlElement studyNode = xmlDoc.CreateElement("Study");

            // The root goes onto the document first; an XmlDocument accepts only one element
            // child, so every later section hangs under studyNode.
            xmlDoc.AppendChild(studiesNode);
            studiesNode.AppendChild(studyNode);

            AppendElementXML(xmlDoc, studyNode, "StudyName", study.StudyRec.StudyName);
            AppendElementXML(xmlDoc, studyNode, "CreateDate", study.FormattedStudyDate);

            // ---------- Patient section --------------

            XmlElement sectionNode = xmlDoc.CreateElement("Patient");
            studyNode.AppendChild(sectionNode);

            AppendElementXML(xmlDoc, sectionNode, "PatientID", study.Patient.PatientID);
            AppendElementXML(xmlDoc, sectionNode, "FirstName", study.Patient.PatientNameFirst);
            AppendElementXML(xmlDoc, sectionNode, "LastName", study.Patient.PatientNameLast);
            AppendElementXML(xmlDoc, sectionNode, "Gender", study.Patient.PatientGender);
            // The invariant culture keeps the slashes literal, so the date of birth reads the same
            // on every machine, for example 1970/03/09.
            AppendElementXML(xmlDoc, sectionNode, "DateOfBirth", study.Patient.PatientDOB.ToString("yyyy/MM/dd", CultureInfo.InvariantCulture));
            AppendElementXML(xmlDoc, sectionNode, "InfoFromMWL", study.StudyRec.StudyCreatedFromMWL.ToString());
            AppendElementXML(xmlDoc, sectionNode, "MWLStudyName", study.Clinic.StudyDescription);
            AppendElementXML(xmlDoc, sectionNode, "MWLStudyUID", study.StudyRec.StudyID);

            // ---------- Clinic section --------------

            sectionNode = xmlDoc.CreateElement("Clinic");
            studyNode.AppendChild(sectionNode);

            AppendElementXML(xmlDoc, sectionNode, "ExamByDoctor", study.Clinic.ExaminedBy1);
            AppendElementXML(xmlDoc, sectionNode, "ReadByDoctor", study.Clinic.ReadBy1);
            AppendElementXML(xmlDoc, sectionNode, "RefByDoctor1", study.Clinic.ReferredBy1);
            AppendElementXML(xmlDoc, sectionNode, "RefByDoctor2", study.Clinic.ReferredBy2);
            AppendElementXML(xmlDoc, sectionNode, "RoomField", study.Clinic.Room);
            AppendElementXML(xmlDoc, sectionNode, "RoomFieldTitle", "Room");
            // The case (accession) field reuses StudyID, the same value already written as
            // MWLStudyUID in the Patient section. The paired *Title elements carry fixed labels
            // for the fields.
            AppendElementXML(xmlDoc, sectionNode, "CaseField", study.StudyRec.StudyID);
            AppendElementXML(xmlDoc, sectionNode, "CaseFieldTitle", "Accession");
            AppendElementXML(xmlDoc, sectionNode, "ClinicNotes", study?.Clinic?.Notes?.NoteData);
            AppendElementXML(xmlDoc, sectionNode, "StudyDateTime", study.StudyRec.StudyDateTimeCreated.ToString("yyyy/MM/dd HH:mm:ss", CultureInfo.InvariantCulture));

            AppendElementXML(xmlDoc, sectionNode, "ImpressionsRTF", study.Summary.Notes?.NoteData);

            // ---------- History section --------------

            sectionNode = xmlDoc.CreateElement("History");
            studyNode.AppendChild(sectionNode);

            AppendHistoryXML(xmlDoc, sectionNode, study);

            // ---------- Test section --------------

            sectionNode = xmlDoc.CreateElement("Tests");
            studyNode.AppendChild(sectionNode);

            AppendTestsXML(xmlDoc, sectionNode, study);

            // The folder name is the study's relative path with its directory and extension
            // removed. For example, a relative path of studies/ABC123.dat becomes path/ABC123, and
            // the file is written to path/ABC123/master.xml.
            string fileName = Path.Combine(path, Path.GetFileNameWithoutExtension(CFiler.StudyPathRelative(study)));

            if (!Directory.Exists(fileName))
            {
                Directory.CreateDirectory(fileName);
            }

            xmlDoc.Save(Path.Combine(fileName, "master.xml"));
        }


        /// <summary>
        /// Only the document, the parent and the element name are checked. A null or empty data
        /// value is still passed to CreateTextNode and appended, so the element appears even when
        /// the value is missing.
        /// </summary>
        private static void AppendElementXML(XmlDocument doc, XmlElement rootNode, string name, string data)
        {
            if (doc == null || rootNode == null || string.IsNullOrEmpty(name))
            {
                return;
            }

            XmlElement node = doc.CreateElement(name);
            XmlText xText = doc.CreateTextNode(data);

            node.AppendChild(xText);

            rootNode.AppendChild(node);
        }

        private static void AppendHistoryXML(XmlDocument xmlDoc, XmlElement sectionNode, CStudy study)
        {
            CHistory history = study?.History;

            if (history == null)
            {
                return;
            }

            // These three elements are written for every study that has a history, even when their
            // values are null.
            AppendElementXML(xmlDoc, sectionNode, "PrimaryIndication", history.PrimaryIndication?.Answer);
            AppendElementXML(xmlDoc, sectionNode, "NotesType", "txt");
            AppendElementXML(xmlDoc, sectionNode, "Notes", history.Notes?.NoteData);

            if (history.QuestionList != null)
            {
                foreach (CQuestion question in history.QuestionList)
                {
                    // Unanswered questions are left out entirely, so the number of Question
                    // elements equals the number of answered questions, not the size of
                    // QuestionList.
                    if (!string.IsNullOrEmpty(question.Answer))
                    {
                        XmlElement questionNode = xmlDoc.CreateElement("Question");

                        sectionNode.AppendChild(questionNode);

                        AppendElementXML(xmlDoc, questionNode, "CategoryName", "History");
                        AppendElementXML(xmlDoc, questionNode, "QuestionText", question.Question);
                        AppendElementXML(xmlDoc, questionNode, "AnswerText", question.Answer);
                    }
                }
            }
        }


        private static void AppendTestsXML(XmlDocument xmlDoc, XmlElement sectionNode, CStudy study)
        {
            if (study?.Tests == null)
            {
                return; // Nothing to do.
            }

            // Tests without data are skipped, and only the lower and upper segmental pressure
            // tests are exported. Every other test type adds nothing under Tests.
            foreach (eTestType key in study.Tests.Tests.Keys)
            {
                CTest test = study.Tests.GetTest(key, false);

                if (test != null && test.HasData())
                {
                    if (key == eTestType.lSegPressures || key == eTestType.uSegPressures)
                    {
                        AppendSitesXML(xmlDoc, sectionNode, study, test);
                    }
                }
            }
        }


        private static void AppendSitesXML(XmlDocument xmlDoc, XmlElement sectionNode, CStudy study, CTest test)
        {
            XmlElement testNode = xmlDoc.CreateElement("Test");

            sectionNode.AppendChild(testNode);

            AppendElementXML(xmlDoc, testNode, "TestName", test.TestName);
            AppendElementXML(xmlDoc, testNode, "NotesType", "text");
            AppendElementXML(xmlDoc, testNode, "Notes", test.Notes?.NoteData);

            // SiteName and Description both come from the region description. SiteName
            // dereferences Region directly, while Description uses the null-conditional operator.
            foreach (CSiteData site in test.SitesData)
            {
                XmlElement siteNode = xmlDoc.CreateElement("Site");

                testNode.AppendChild(siteNode);

                AppendElementXML(xmlDoc, siteNode, "SiteName", site.Region.Description);

                // The site's body map is looked up in the coded-entry dictionary, and its
                // CodeValue becomes SiteID.
                drabetia.share.dicom.SR.CCodedEntry body = drabetia.share.dicom.SR.CCodedEntryDictionary.GetCodedEntry(CDicomSR.GetBodyMap(site));

                AppendElementXML(xmlDoc, siteNode, "SiteID", body.CodeValue);
                AppendElementXML(xmlDoc, siteNode, "SampleType", "Pressure");
                AppendElementXML(xmlDoc, siteNode, "Description", site.Region?.Description);
                AppendElementXML(xmlDoc, siteNode, "NumberOfSamples", "1"); // We don't have number of samples. Enter 1 as a placeholder

                string side = string.Empty;

                // Right is checked before left, so a region carrying both attributes exports as
                // Right. A region with neither exports an empty Side element.
                if (site.Region.IsAttribute(eRegionAttribute.right))
                {
                    side = "Right";
                }
                else if (site.Region.IsAttribute(eRegionAttribute.left))
                {
                    side = "Left";
                }

                AppendElementXML(xmlDoc, siteNode, "Side", side);

                float pressure;
                float pressureIndex;
                string pressureIndexUnits;
                bool isPressureStatic;

                // Only sample 0 is read. When GetPressure returns false, the Site has no Reading
                // element at all. The static-pressure flag and the index units are received but
                // not exported.
                if (CDicomSR.GetPressure(site, 0, out pressure, out pressureIndex, out pressureIndexUnits, out isPressureStatic))
                {
                    XmlElement readingNode = xmlDoc.CreateElement("Reading");

                    siteNode.AppendChild(readingNode);

                    AppendElementXML(xmlDoc, readingNode, "ReadingID", "");
                    // The floats are formatted with the current culture, unlike the
                    // invariant-culture dates above, so the decimal separator follows the
                    // machine's settings.
                    AppendElementXML(xmlDoc, readingNode, "ReadingValue", pressure.ToString());
                    AppendElementXML(xmlDoc, readingNode, "ReadingIndex", pressureIndex.ToString());
                    AppendElementXML(xmlDoc, readingNode, "WaveformID", "");
                }
            }
        }
    }
}
