/*
 * Builds a DICOM structured report of pressure readings from a study. CreateSR is the entry point:
 * CreateStudy puts a root node on the report when the study record exists, and BuildPressures then
 * hangs one pressure container under that node. BuildPressures walks each test that has data and
 * hands each of its sites with data to AddReading. AddReading turns each of up to 11 readings at a
 * site into a coded container, using MapSiteCode and GetLaterality to pick site and side codes,
 * then appends numeric nodes for later readings to the shared pressure container. Node codes are
 * looked up by string in the Torralia and general coded-entry dictionaries.
 */
using System;
using drabetia.share.dicom;
using drabetia.share.dicom.SR;
using lorsadex.data.study;

namespace lorsadex.dicom
{
    /// <summary>
    /// Has only static methods and no fields; the report passed from call to call is the only state
    /// they share.
    /// </summary>
    public class CDicomSR_Torralia
    {
        /// <summary>
        /// Always returns a report object, never null, even for a null study.
        /// </summary>
        public static StructuredReporting CreateSR( CTransaction Transaction, CStudy Study)
        {
            StructuredReporting sr = new StructuredReporting();

            // This must run before BuildPressures, which adds its children to sr.container. When
            // Study or its study record is null, the report comes back with no container and no
            // readings.
            CreateStudy(sr, Study);
            if(Study != null && sr.container != null)
            {
                BuildPressures(Transaction, sr, Study);
            }

            return sr;
        }

        private static void CreateStudy(StructuredReporting sr, CStudy Study)
        {
            // StructuredReporting is only tested for null here, not read; the study node is built
            // from code "1" with false and null arguments.
            if (Study != null && Study.StudyRec != null)
            {
                sr.container = new CNodeStudy(
                        CCodedEntryDictionaryTorralia.GetCodedEntry("1"), false, null);
            }
        }

        /// <summary>
        /// Passes the clinic note text only when the clinic and its Notes are non-null and HasData
        /// is true. In every other case, including a null Study, it passes null to
        /// sr.BuildPatientCharacteristics.
        /// </summary>
        private static void BuildPatientCharacteristics(StructuredReporting sr, CStudy Study)
        {
            string note = null;
            CClinic clinic = Study?.Clinic;
            if (clinic?.Notes != null && clinic.Notes.HasData())
            {
                note = clinic.Notes.NoteData;
            }

            sr.BuildPatientCharacteristics(note);
        }

        private static void BuildPressures(CTransaction Transaction, StructuredReporting sr, CStudy Study)
        {
            // Study itself is not checked here because CreateSR only calls this with a non-null
            // study.
            if (Study.Tests == null || Study.Tests.Tests == null)
            {
                return;
            }

            // The "20500" container is added before any test is checked, so a study whose tests
            // all lack data still gets an empty pressure container.
            CNodeContainer nc = new CNodeContainer(CCodedEntryDictionaryTorralia.GetCodedEntry("20500"));
            sr.container.AddChild(nc);

            // Each key is resolved through GetTest rather than read from the dictionary value;
            // tests that are null or have no data are skipped.
            foreach (eTestType t in Study.Tests.Tests.Keys)
            {
                CTest test = Study.Tests.GetTest(t);

                if (test != null && test.HasData())
                {
                    BuildPressureSites(Transaction, sr, Study, nc, test);
                }
            }
        }

        private static void BuildPressureSites(CTransaction Transaction, StructuredReporting sr,
                                                CStudy Study, CNodeContainer nc, CTest Test)
        {
            // SitesData is enumerated only after HasDataSites confirms there is something to read.
            if (!Test.HasDataSites())
            {
                return;
            }

            // Sites of every test write into the same nc, so readings from different tests end up
            // as siblings.
            foreach (CSiteData sd in Test.SitesData)
            {
                if (sd != null && sd.HasData())
                {
                    AddReading(Transaction, nc, Study, Test, sd);
                }
            }

        }
        /// <summary>
        /// Returns the Torralia site code for a region's location and side; branches are tested in
        /// order and the first match wins. Left and Right pick separate codes, and N_A leaves the
        /// result empty. For example, a left elbow gives "382" and a right one "384". An unlisted
        /// location gives "", and AddReading then skips every reading of that site.
        /// </summary>
        private static string MapSiteCode(CSiteData SiteData)
        {
            string code = "";

            CCodedEntryDictionary.eLaterality i = GetLaterality(SiteData);

            if (SiteData.Region.IsLocation(eRegionLocation.APILCR))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "345";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "366";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.ELBOW))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "382";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "384";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.FINGER))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "383";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "385";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.FOREARMDISTAL,
                                                  eRegionLocation.FOREARMVOLAR))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "378";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "376";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.FOREARMDORSAL,
                                                  eRegionLocation.FOREARMPROXIMAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "379";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "377";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.FOREARMLATERAL,
                                                  eRegionLocation.FOREARMMEDIAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "390";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "391";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.HAND_BACK))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "333";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "354";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.HAND_PALM))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "334";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "355";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.HAND_DORSAL))
            {
                // HAND_DORSAL reuses HAND_BACK's codes "333" and "354".
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "333";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "354";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.HAND_VENTRAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "335";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "356";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.APTLCR) ||
                        SiteData.Region.IsLocation(eRegionLocation.APTMCR))
            {
                // Either of the two locations yields "348" on the left or "369" on the right.
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "348";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "369";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.SPTINDEX))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "349";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "370";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.IPTINDEX))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "350";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "371";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.SPTLITTLE))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "351";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "372";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.IPTLITTLE))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "352";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "373";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.HUMERUSPROXIMAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "340";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "361";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.SPTINDEX_DORSAL))
            {
                // The *_DORSAL finger branches reuse the codes of their plain counterparts above.
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "349";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "370";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.IPTINDEX_DORSAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "350";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "371";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.SPTLITTLE_DORSAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "351";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "372";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.IPTLITTLE_DORSAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "352";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "373";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.LIGALTERAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "346";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "367";
            }
            else if (SiteData.Region.IsLocation(eRegionLocation.LIGMEDIAL))
            {
                if (i == CCodedEntryDictionary.eLaterality.Left) code = "347";
                else if (i == CCodedEntryDictionary.eLaterality.Right) code = "368";
            }

            return code;
        }

        private static CCodedEntryDictionary.eLaterality GetLaterality(CSiteData SiteData)
        {
            CCodedEntryDictionary.eLaterality i;

            // LEFT is tested first, so a region flagged with both sides counts as Left.
            if (SiteData.Region.IsAttribute(eRegionAttribute.LEFT))
            {
                i = CCodedEntryDictionary.eLaterality.Left;
            }
            else if (SiteData.Region.IsAttribute(eRegionAttribute.RIGHT))
            {
                i = CCodedEntryDictionary.eLaterality.Right;
            }
            else
            {
                // N_A makes MapSiteCode return "" and both side-code helpers return null.
                i = CCodedEntryDictionary.eLaterality.N_A;
            }
            return i;
        }
        /// <summary>
        /// This gives the side from the general dictionary, and SideCodeTorralia the same side from
        /// the Torralia dictionary. Both return null for N_A, so no side node is added then.
        /// </summary>
        private static CNodeCode SideCode(CSiteData SiteData)
        {
            CCodedEntryDictionary.eLaterality i = GetLaterality(SiteData);

            if (i == CCodedEntryDictionary.eLaterality.N_A)
                return null;

            return CCodedEntryDictionary.GetNodeCode(i);
        }
        private static CNodeCode SideCodeTorralia(CSiteData SiteData)
        {
            CCodedEntryDictionary.eLaterality i = GetLaterality(SiteData);

            if (i == CCodedEntryDictionary.eLaterality.N_A)
                return null;

            return CCodedEntryDictionaryTorralia.GetNodeCode(i);
        }

        private static void AddReading(CTransaction Transaction, CNode nc, CStudy study, CTest test, CSiteData siteData)
        {

            // The three pillar flags are OR-combined into one value for a single IsAttribute call.
            // NAttribute runs before any code is mapped, so any change it makes to the region is
            // seen by MapSiteCode, GetLaterality and the LEFT test further down.
            if (siteData.Region.IsAttribute((eRegionAttribute)(eRegionAttribute.PILLAR301020 |
                                                               eRegionAttribute.PILLAR401020 |
                                                               eRegionAttribute.PILLAR501020)))
            {
                siteData.Region.NAttribute();
            }

            // Holds, per reading index, the description of each reading that produced a node;
            // skipped readings leave their entry null.
            string[] press = new string[11];

            // Index 0 is the first reading; each later index j is timed j*30 seconds after it.
            for (int j = 0; j < 11; j++)
            {
                siteData.GetPressure(j, out string pstr, out string pbi, out string pdesc);

                string code = MapSiteCode(siteData);

                if (string.IsNullOrWhiteSpace(pstr) == false &&
                    string.IsNullOrWhiteSpace(code) == false)
                {
                    string cm = CCodedEntryDictionaryTorralia.GetCodeMeaning(code);

                    // Each reading gets its own container, so a site with three readings adds
                    // three sibling containers under nc with the same site code, each with its own
                    // side and value nodes.
                    CNodeContainer n = new CNodeContainer(CCodedEntryDictionaryTorralia.GetCodedEntry(code));

                    nc.AddChild(n);
                    // A side node is added from each dictionary, the general one first; for N_A
                    // neither is added.
                    CNodeCode c = SideCode(siteData);

                    if (c != null) n.AddChild(c);

                    c = SideCodeTorralia(siteData);

                    if (c != null) n.AddChild(c);


                    if (string.IsNullOrWhiteSpace(pstr) == false)
                    {
                        float p = 0;

                        // The numeric pressure comes from a separate GetPressure overload; pstr
                        // only decided whether to read it.
                        siteData.GetPressure(j, ref p);

                        // Stores pdesc, not pstr, so the block after the loop works from
                        // descriptions; a reading with an empty description ends that block at its
                        // index.
                        press[j] = pdesc;

                        // True for every reading after the first and passed to each dictionary
                        // helper below.
                        bool readingRepeated = j > 0;

                        n.AddChild(CCodedEntryDictionaryTorralia.GetNodeCode_Stress(readingRepeated, "214"));

                        if (readingRepeated)
                        {
                            // Offset example: j = 2 gives a TimeSpan of 60 seconds, which
                            // CNodeTime.Convert turns into the time value.
                            n.AddChild(new CNodeTime(
                                CCodedEntryDictionaryTorralia.GetCodedEntry("215"),
                                CNodeTime.Convert(new TimeSpan(0, 0, j * 30))));
                        }

                        n.AddChild(CCodedEntryDictionaryTorralia.GetNodeNum_Pressure(p, cm, readingRepeated));

                        if (string.IsNullOrEmpty(pdesc) == false)
                        {
                            // The BI node is added only when the reading has a description.
                            n.AddChild(CCodedEntryDictionaryTorralia.GetNodeNum_BI(pdesc, readingRepeated));
                        }

                        // This second stress node uses the one-argument overload, without the
                        // "214" code.
                        n.AddChild(CCodedEntryDictionaryTorralia.GetNodeCode_Stress(readingRepeated));

                        if (readingRepeated)
                        {
                            n.AddChild(new CNodeTime(
                                CCodedEntryDictionaryTorralia.GetCodedEntry("20009"),
                                CNodeTime.Convert(new TimeSpan(0, 0, j * 30))));
                        }
                    }
                }
            }

            // Runs only for non-APILCR sites whose second reading left a description; press[0] is
            // never used here.
            if (siteData.Region.IsLocation(eRegionLocation.APILCR) == false &&
                    string.IsNullOrWhiteSpace(press[1]) == false)
            {
                int pid;

                // Any site not flagged LEFT, including one with no side, uses the 20101 base.
                if (siteData.Region.IsAttribute(eRegionAttribute.LEFT))
                {
                    pid = 20100;
                }
                else
                {
                    pid = 20101;
                }

                // pid grows by 10 before each lookup: a left site gives "20110" for i = 1 and
                // "20120" for i = 2, other sites "20111" and "20121". The first blank entry stops
                // the loop, so a gap cuts off all later readings.
                for (int i = 1; i < 11; i++)
                {
                    if (string.IsNullOrWhiteSpace(press[i]))
                        break;

                    pid += 10;

                    CCodedEntry ce = CCodedEntryDictionaryTorralia.GetCodedEntry(pid.ToString());

                    // A missing coded entry skips only that node; pid has already advanced, so
                    // later indices keep their own codes.
                    if (ce != null)
                    {
                        // These nodes go onto the shared nc, not the per-reading container, and
                        // carry press[i] as text with an mmHg unit.
                        nc.AddChild(new CNodeNum(
                                ce,
                                CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eUnitsOfMeasure.mmHg),
                                press[i]));
                    }
                }
            }
        }
    }
}
