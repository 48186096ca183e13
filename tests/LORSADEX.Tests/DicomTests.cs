/*
 * Runs the DICOM send, echo and worklist code end to end against dcmtk command-line peers
 * (storescp, wlmscpfs), which Peers starts on loopback, and then checks what they received with
 * dcmdump. Each test builds a CServerDicomMwl through Server. A store test also builds a
 * CTransaction whose DicomObject carries fixed patient and study data, so AssertPatientAndStudy
 * can check the same tags in every stored file. StartStorescp must run before the send, because it
 * is what gives the transaction its server. StoreOne does both and requires exactly one received
 * file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using drabetia.share.dicom;
using drabetia.share.dicom.SR;
using drabetia.share.utils;
using Xunit;

namespace LORSADEX.Tests
{
    /// <summary>
    /// DICOM jobs against dcmtk peers started on 127.0.0.1 and a free port.
    /// </summary>
    public class DicomTests : IDisposable
    {
        /// <summary>
        /// Each test instance gets its own temporary folder, so one test's storescp output and
        /// worklist files never mix with another's; Dispose deletes it recursively.
        /// </summary>
        private readonly string dir = Directory.CreateTempSubdirectory("dicomtest").FullName;
        private readonly Peers peers = new Peers();

        public void Dispose()
        {
            // The peers are killed before the folder is deleted, so no dcmtk process still has
            // files open in it.
            peers.Dispose();
            Directory.Delete(dir, true);
        }

        private static string Run(string exe, string args)
        {
            // Both redirected streams are read asynchronously before the wait, so a tool that
            // fills one pipe cannot block while the test waits for it to exit.
            using var p = Process.Start(new ProcessStartInfo(exe, args) { UseShellExecute = false, RedirectStandardOutput = true, RedirectStandardError = true });
            var output = p.StandardOutput.ReadToEndAsync();
            var error = p.StandardError.ReadToEndAsync();
            // A tool still running after 10 seconds is killed and fails the test instead of
            // hanging it. A nonzero exit code fails the test and reports everything the tool
            // printed.
            if (!p.WaitForExit(10000)) { p.Kill(); Assert.Fail(exe + " hung"); }
            Assert.True(p.ExitCode == 0, exe + " failed: " + output.Result + error.Result);
            // Standard output and standard error come back joined, so callers that search the
            // dump, or assert that it holds no "error", see messages from both streams.
            return output.Result + error.Result;
        }

        private static CServerDicomMwl Server(string calledAE, int port, params CTransferSyntax.eTransferSyntax[] syntaxes)
        {
            var server = new CServerDicomMwl();
            // Every requested transfer syntax is offered as enabled. Calling with none gives an
            // empty list, as the echo test against a closed port does.
            var list = syntaxes.Select(ts => new CTransferSyntaxRec { Enabled = true, TransferSyntax = ts }).ToList();
            server.InitAll("test", true, CServerDicomMwl.eServerType.DICOM, CServerDicomMwl.eTransportType.IP,
                calledAE, "LORSADEX", list, "127.0.0.1", port, 10, "");
            return server;
        }

        private static CTransaction Transaction(CServerDicomMwl server)
        {
            // Fixed UIDs under one root let every stored file be compared with the literal values
            // in AssertPatientAndStudy.
            var dcm = new DicomObject("1.2.826.0.1.3680043.9.7777", "LORSADEX_T", "Maker", 1, 2);
            // The server may be null here: the store tests pass null, and StartStorescp assigns
            // tx.server later, before anything is sent.
            dcm.InitServer(server);
            dcm.InitStudy("1.2.826.0.1.3680043.9.7777.1", "7", "1.2.826.0.1.3680043.9.7777.2", "3", "STATION", "ACC-9", "Op", "Reader", "Ref",
                new DateTime(2024, 6, 1, 10, 0, 0), "comments", "Lower arterial");
            // Born 1990-05-20 and studied 2024-06-01, the patient has 34 complete years, which
            // AssertPatientAndStudy expects as 034Y.
            dcm.InitPatient(server, "Jane", "Q", "Doe", "PID-42", new DateTime(1990, 5, 20), "", "F");
            return new CTransaction(dcm.ImplementationClassUID, dcm.ImplementationVersionName, "Maker", null, null) { server = server, dcmObj = dcm };
        }

        private static void AssertPatientAndStudy(string dump)
        {
            // The closing bracket makes this an exact match, so the name must be written as
            // last^first, with the middle name "Q" left out.
            Assert.Contains("(0010,0010) PN [Doe^Jane]", dump);
            Assert.Contains("(0010,0020) LO [PID-42]", dump);
            Assert.Contains("(0010,1010) AS [034Y]", dump);
            Assert.Contains("(0008,0050) SH [ACC-9]", dump);
            Assert.Contains("(0020,000d) UI [1.2.826.0.1.3680043.9.7777.1]", dump);
            Assert.Contains("(0020,000e) UI [1.2.826.0.1.3680043.9.7777.2]", dump);
        }

        /// <summary>Starts storescp writing into a fresh folder, which it returns, and points tx at it.</summary>
        private string StartStorescp(CTransaction tx, params CTransferSyntax.eTransferSyntax[] syntaxes)
        {
            // Every call uses the same "in" subfolder, so a test may start storescp only once if
            // it is to count the files received.
            string outDir = Directory.CreateDirectory(Path.Combine(dir, "in")).FullName;
            // The doubled braces in the interpolated string leave a literal {port}, which
            // Peers.Start replaces with the free port it picks and returns.
            tx.server = Server("STORESCP", peers.Start("storescp", $"-od {outDir} {{port}}"), syntaxes);
            return outDir;
        }

        /// <summary>
        /// Sends through storescp and dumps what it stored. storescp names the file after the
        /// SOP class that the association and C-STORE request announced.
        /// </summary>
        private string StoreOne(DicomUid.eSupportedSOPClass sendType, string announced, CTransaction tx, params CTransferSyntax.eTransferSyntax[] syntaxes)
        {
            string outDir = StartStorescp(tx, syntaxes);
            CDicomHelper.sendDicom(tx, sendType);
            // Assert.Single fails both when nothing was stored and when storescp wrote more than
            // one file.
            string file = Assert.Single(Directory.GetFiles(outDir));
            // The file name prefix is the only place the announced SOP class shows, so "SRc" or
            // "PDF" here proves which class the association used.
            Assert.StartsWith(announced + ".", Path.GetFileName(file));
            // dcmdump runs through Run, so a file it cannot parse fails the test before any tag is
            // checked.
            return Run("dcmdump", file);
        }

        [Fact]
        public void Echo_AgainstStorescp_Succeeds()
        {
            // The echo passes if sendCEcho returns without throwing; the test has no assertion of
            // its own.
            var server = Server("STORESCP", peers.Start("storescp", "{port}"), CTransferSyntax.eTransferSyntax.explicitVRLittleEndian);
            CEcho.sendCEcho(server, "1.2.826.0.1.3680043.9.7777", "LORSADEX_T");
        }

        [Fact]
        public void Echo_NothingListening_ThrowsDicomException()
        {
            // FreePort stops its listener before returning, so nothing accepts on this port and
            // the association has to fail.
            var server = Server("STORESCP", Peers.FreePort());
            var sw = Stopwatch.StartNew();
            Assert.Throws<DicomException>(() => CEcho.sendCEcho(server, "1.2.826.0.1.3680043.9.7777", "LORSADEX_T"));
            // The failure must come from the refused connection within 5 seconds, not from a long
            // connect or read timeout running out.
            Assert.True(sw.ElapsedMilliseconds < 5000);
        }

        [Fact]
        public void Store_ComprehensiveSR_BigEndian_ReceivedByStorescp()
        {
            // No server yet; StoreOne assigns the storescp server before the send.
            var tx = Transaction(null);
            var sr = new StructuredReporting();
            sr.CreateStudy("arterial", "Lower arterial report");
            StructuredReporting.AddNotes(sr.BuildSummary(null), "Summary", "normal flow");
            sr.BuildFindings().AddChild(StructuredReporting.AddSite(CCodedEntryDictionary.GetCodedEntry(CCodedEntryDictionary.eBodyMap.brachial),
                CCodedEntryDictionary.GetNodeCode(CCodedEntryDictionary.eLaterality.Right)));
            tx.dcmObj.SReport = sr;
            // With only explicit big endian offered, the association can settle on nothing else;
            // the (0002,0010) check below then confirms that syntax in the file meta header.
            string dump = StoreOne(DicomUid.eSupportedSOPClass.ComprehensiveSR, "SRc", tx, CTransferSyntax.eTransferSyntax.explicitVRBigEndian);
            AssertPatientAndStudy(dump);
            Assert.Contains("(0002,0010) UI =BigEndianExplicit", dump);
            Assert.Contains("(0008,0016) UI =ComprehensiveSRStorage", dump);
            Assert.Contains("(0008,0104) LO [Vascular Ultrasound Procedure Report]", dump);
            Assert.Contains("(0040,a160) UT [normal flow]", dump);
            Assert.Contains("(0008,0104) LO [Brachial Artery]", dump);
            Assert.Contains("(0008,0104) LO [Right]", dump);
            // Run joins dcmdump's standard error into the dump, so any parse warning or error it
            // prints fails this check.
            Assert.DoesNotContain("error", dump, StringComparison.OrdinalIgnoreCase);
        }

        [Fact]
        public void CreateStudyOldSchool_AddsGuidTypeAndNameOnce()
        {
            var sr = new StructuredReporting();
            sr.CreateStudyOldSchool_2020_05("arterial", "Lower arterial report");
            using var buf = new CMyBuf();
            sr.GetContainerBytes(buf, true);
            string text = System.Text.Encoding.ASCII.GetString(buf.ToBytes());
            // Splitting on a string gives one more part than it has occurrences, so 2 parts means
            // the GUID, and below the name, each appear exactly once in the serialized container.
            Assert.Equal(2, text.Split("{98D8C047-5872-4F0B-9796-C7EE037B898B}").Length);
            Assert.Equal(2, text.Split("Lower arterial report").Length);
        }

        [Fact]
        public void Store_EncapsulatedPdf_ReceivedByStorescp()
        {
            var tx = Transaction(null);
            tx.dcmObj.EncapsulatedDocument = new CMyBuf();
            tx.dcmObj.EncapsulatedDocument.WriteString("%PDF-1.4\n%%EOF\n");
            string dump = StoreOne(DicomUid.eSupportedSOPClass.EncapsulatedPDFStorage, "PDF", tx, CTransferSyntax.eTransferSyntax.explicitVRLittleEndian);
            AssertPatientAndStudy(dump);
            Assert.Contains("(0002,0002) UI =EncapsulatedPDFStorage", dump);
            Assert.Contains("(0008,0016) UI =EncapsulatedPDFStorage", dump);
            // The document's first four bytes, "%PDF", show up in hex as 25\50\44\46 in the
            // encapsulated document element.
            Assert.Contains("(0042,0011) OB 25\\50\\44\\46", dump);
            Assert.Contains("(0042,0012) LO [application/pdf]", dump);
        }

        [Fact]
        public void Store_FileTransport_WritesDcmFileUnderFilePath()
        {
            // Port 0 is never contacted: setting the transport type to File below makes sendDicom
            // write to disk under tx.FilePath instead of opening an association.
            var tx = Transaction(Server("FILE", 0, CTransferSyntax.eTransferSyntax.implicitVRLittleEndian));
            tx.server.TransportType = CServerDicomMwl.eTransportType.File;
            tx.FilePath = dir;
            tx.dcmObj.EncapsulatedDocument = new CMyBuf();
            tx.dcmObj.EncapsulatedDocument.WriteString("%PDF-1.4\n%%EOF\n");
            CDicomHelper.sendDicom(tx, DicomUid.eSupportedSOPClass.EncapsulatedPDFStorage);
            // The file is expected in a study UID folder, then a series UID folder, and named
            // after the SOP instance UID with a .dcm extension.
            string file = Path.Combine(dir, tx.dcmObj.StudyInstanceUID, tx.dcmObj.SeriesInstanceUID, tx.dcmObj.SopInstanceUID + ".dcm");
            string dump = Run("dcmdump", file);
            AssertPatientAndStudy(dump);
            Assert.Contains("(0002,0010) UI =LittleEndianImplicit", dump);
            Assert.Contains("(0042,0012) LO [application/pdf]", dump);

            // The reader used for converter output skips to the data set's first element.
            using var fs = File.OpenRead(file);
            // ReadDicomFileHeader must accept the file preamble, and Read02Header must then step
            // over the whole group 0002 meta header.
            Assert.True(DicomFile.ReadDicomFileHeader(fs));
            DicomFile.Read02Header(fs);
            var tag = new byte[4];
            fs.ReadExactly(tag);
            // These four bytes are tag (0008,0008) in little endian order, group first; a leftover
            // meta element would show group 0002 here instead.
            Assert.Equal(new byte[] { 0x08, 0x00, 0x08, 0x00 }, tag);
        }

        [Fact]
        public void Store_RefusedByStorescp_ThrowsDicomException()
        {
            var tx = Transaction(null);
            tx.dcmObj.EncapsulatedDocument = new CMyBuf();
            tx.dcmObj.EncapsulatedDocument.WriteString("%PDF-1.4\n%%EOF\n");
            string outDir = StartStorescp(tx, CTransferSyntax.eTransferSyntax.explicitVRLittleEndian);
            // With its output folder gone storescp answers the C-STORE with 0xA700 (out of resources).
            Directory.Delete(outDir);
            var ex = Assert.Throws<DicomException>(() => CDicomHelper.sendDicom(tx, DicomUid.eSupportedSOPClass.EncapsulatedPDFStorage));
            // 42752 is 0xA700 in decimal, so the exception message has to carry the peer's status
            // code.
            Assert.Contains("(42752)", ex.Message);
        }

        private class CancelledTransaction : CTransaction
        {
            /// <summary>
            /// Counts every CancellationPending call made during the send.
            /// </summary>
            public int checks;
            public CancelledTransaction(DicomObject dcm) : base(dcm.ImplementationClassUID, dcm.ImplementationVersionName, "Maker", null, null) { dcmObj = dcm; }
            // The first check passes and one fragment goes out; the send is cancelled from the second on.
            public override bool CancellationPending() { return ++checks >= 2; }
        }

        [Fact]
        public void Store_CancelledMidDataSet_ReleasesOnceWithoutError()
        {
            // Only the DicomObject built by Transaction is kept; the cancelling subclass wraps it
            // in its own transaction.
            var tx = new CancelledTransaction(Transaction(null).dcmObj);
            tx.dcmObj.EncapsulatedDocument = new CMyBuf();
            // 200000 zero bytes make the data set span several fragments, so the send is still in
            // the middle of the data set when the second check cancels it.
            tx.dcmObj.EncapsulatedDocument.Write(new byte[200000]);
            string outDir = StartStorescp(tx, CTransferSyntax.eTransferSyntax.explicitVRLittleEndian);
            // Reaching the next line at all shows that a cancelled send returns without throwing.
            CDicomHelper.sendDicom(tx, DicomUid.eSupportedSOPClass.EncapsulatedPDFStorage);
            // No file means storescp kept nothing of a data set whose transfer was cut short.
            Assert.Empty(Directory.GetFiles(outDir));
        }

        private void WriteWorklist(string aeDir, string name, string patient, string id)
        {
            // The text uses dcmdump's output format, which dump2dcm turns back into the binary .wl
            // file that wlmscpfs reads.
            string dumpFile = Path.Combine(aeDir, name + ".dump");
            // The study UID ends in the name's length, so "a" and "bb" get distinct UIDs; the
            // scheduled step is dated today.
            File.WriteAllText(dumpFile, string.Join("\n",
                "(0008,0005) CS [ISO_IR 100]", "(0008,0050) SH [ACC-" + id + "]", "(0010,0010) PN [" + patient + "]",
                "(0010,0020) LO [" + id + "]", "(0010,0030) DA [19630629]", "(0010,0040) CS [M]",
                "(0020,000d) UI [1.2.826.0.1.3680043.9.7777.3." + name.Length + "]", "(0032,1060) LO [US Lower Art]",
                "(0040,0100) SQ (Sequence with undefined length #=1)", "(fffe,e000) na (Item with undefined length #=6)",
                "(0008,0060) CS [US]", "(0040,0001) AE [LORSADEX]", "(0040,0002) DA [" + DateTime.Today.ToString("yyyyMMdd") + "]", "(0040,0003) TM [0900]",
                "(0040,0007) LO [Lower arterial]", "(0040,0009) SH [SPS-" + id + "]",
                "(fffe,e00d) na (ItemDelimitationItem)", "(fffe,e0dd) na (SequenceDelimitationItem)",
                "(0040,1001) SH [RP-" + id + "]") + "\n");
            Run("dump2dcm", $"{dumpFile} {Path.Combine(aeDir, name + ".wl")}");
        }

        [Fact]
        public void Worklist_AgainstWlmscpfs_ReturnsMatchingEntries()
        {
            string aeDir = Directory.CreateDirectory(Path.Combine(dir, "wl", "WLMSCP")).FullName;
            // wlmscpfs serves an AE title folder only if it holds a lockfile, and this folder's
            // name, WLMSCP, matches the called AE used below.
            File.WriteAllText(Path.Combine(aeDir, "lockfile"), "");
            WriteWorklist(aeDir, "a", "Doe^John", "PID-1");
            WriteWorklist(aeDir, "bb", "Roe^Jane", "PID-2");
            // -dfp points at the parent folder; wlmscpfs picks the AE subfolder by the called AE
            // title.
            var server = Server("WLMSCP", peers.Start("wlmscpfs", $"-dfp {Path.Combine(dir, "wl")} {{port}}"), CTransferSyntax.eTransferSyntax.explicitVRLittleEndian);
            string capture = Path.Combine(dir, "capture.bin");

            // The date range of a server made by Settings > DICOM "Add", as the worklist dialog queries it.
            server.InitMWL(true, true, -1, 1, "US", "", true, "", "");
            // A capture path is passed here, so the raw reply is written to capture.bin for the
            // replay below.
            var all = MWLHelper.GetMWL(server, new MWLQueryParameters(server), "1.2.826.0.1.3680043.9.7777", "LORSADEX_T", capture);
            // Results are sorted before they are compared, since wlmscpfs returns entries in no
            // fixed order. The PN Doe^John splits into last name Doe and first name John.
            Assert.Equal(new[] { "Doe John PID-1", "Roe Jane PID-2" },
                all.Select(r => $"{r.PatientNameLast} {r.PatientNameFirst} {r.PatientID}").OrderBy(s => s));

            // The captured reply replays through the DEBUGIN called AE.
            server.CalledAE = "DEBUGIN";
            // Empty query parameters still give both entries, so the count comes from the captured
            // reply and not from a fresh query.
            Assert.Equal(2, MWLHelper.GetMWL(server, new MWLQueryParameters(), "1.2.826.0.1.3680043.9.7777", "LORSADEX_T", capture).Count);

            server.CalledAE = "WLMSCP";
            // A patient ID that matches no worklist file must give an empty list rather than an
            // error.
            var none = MWLHelper.GetMWL(server, new MWLQueryParameters { patientId = "NOBODY" }, "1.2.826.0.1.3680043.9.7777", "LORSADEX_T", null);
            Assert.Empty(none);
        }

        // Years (034Y) come through every stored file above; a month age counts completed months.
        [Fact]
        public void GenerateAge_DayOfMonthBeforeBirthday_CountsCompletedMonths()
        {
            // January 2023 to March 2024 spans 14 calendar months, but the 10th comes before the
            // 20th, so only 13 are complete: 013M.
            Assert.Equal("013M", CDicomHelper.GenerateAge(new DateTime(2024, 3, 10), new DateTime(2023, 1, 20)));
        }
    }
}
