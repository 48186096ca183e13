/*
 * Builds a paginated WPF FixedDocument report from a CStudy. CreateDocument reads font and page
 * settings from the global report config, then stacks report visuals down each FixedPage through
 * AddTop, which lays out every element and shrinks PageImageRect, the free area still left on the
 * current page. When an element does not fit, the page is spread out by SpacePageEvenly and handed
 * to AddPage. A new page is then started with its footer anchored at the bottom. Summary photos
 * are paired into blocks, and test results become text and wave blocks queued in BlocksToPrint.
 * PageImageRect, pageNum and BlocksToPrint are reset by each CreateDocument call and shared by all
 * the helpers, so one instance must not build two documents at once.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Documents;
using System.Windows.Controls;
using lorsadex.data;
using lorsadex.data.study;
using lorsadex.data.export;
using lorsadex.report.visuals;
using lorsadex.data.scope.wave;
using INT32 = System.Int32;
using UINT32 = System.UInt32;
using REAL32 = System.Single;

namespace lorsadex.report
{
    public class CDocument
    {
        //fonts
        public const string DefaultFontFamily = "Calibri";
        /// <summary>
        /// Appended to the font family list as a fallback after the configured family and Calibri.
        /// </summary>
        public const string DefaultFontFamilyBackup1 = "Arial";
        /// <summary>
        /// Default sizes are decimals to match the config values, and they are cast to double when
        /// copied into the properties below.
        /// </summary>
        public const decimal DefaultFontSize = 14;
        public const decimal DefaultFontSizeFooter = 14;
        public const decimal DefaultFontSizePatient = 16;
        public const decimal DefaultFontSizeNotes = 16;
        public const decimal DefaultFontSizeHeaderView = 20;
        /// <summary>
        /// Comma-separated fallback list that SetFonts resolves, for example "Calibri, Arial" when
        /// fonts are not configured.
        /// </summary>
        public string defaultFontFamily { get; set; }
        public double defaultFontSize { get; set; }
        public double defaultFontSizeFooter { get; set; }
        public double defaultFontSizePatient { get; set; }
        public double defaultFontSizeNotes { get; set; }
        public double defaultFontSizeHeaderView { get; set; }
        /// <summary>
        /// Colour name used when the config leaves the impressions foreground blank.
        /// </summary>
        public static string DefaultForegroundImpressions { get { return "Black"; } }
        public string ForegroundImpressions { get; set; }
        public static string DefaultForegroundNotes { get { return "Red"; } }
        public string ForegroundNotes { get; set; }

        //study
        public CStudy Study { get; set; }

        //document
        public const decimal DefaultPageDPI = 96;
        /// <summary>
        /// Page and margin defaults are in inches and are multiplied by PageDPI to give
        /// device-independent units; 8.5 x 11 at 96 DPI gives 816 x 1056, and each 0.25 margin
        /// gives 24.
        /// </summary>
        public const decimal DefaultPageWidth = 8.5m;
        public const decimal DefaultPageHeight = 11m;
        public const decimal DefaultMarginLeft = 0.25m;
        public const decimal DefaultMarginRight = 0.25m;
        public const decimal DefaultMarginTop = 0.25m;
        public const decimal DefaultMarginBottom = 0.25m;
        /// <summary>
        /// The values below are in device-independent units once SetPageSizes has run.
        /// </summary>
        public decimal PageDPI { get; set; }
        public double PageWidth { get; set; }
        public double PageHeight { get; set; }
        public double PageImageWidth { get; set; }
        public double PageImageHeight { get; set; }
        public double MarginLeft { get; set; }
        public double MarginRight { get; set; }
        public double MarginTop { get; set; }
        public double MarginBottom { get; set; }
        /// <summary>
        /// Reset to zero by CreateDocument and incremented only by UpdateLayoutComplete.
        /// </summary>
        private int UpdateLayoutCompleteCount = 0;
        /// <summary>
        /// Free area of the current page, kept as a field so its Y and Height can be changed in
        /// place. AddTop moves Y down and shrinks Height, AddBottom shrinks Height from below, and
        /// CreateFixedPage resets it to MarginRect.
        /// </summary>
        public Rect PageImageRect;
        /// <summary>
        /// Printable area inside the margins; it stays fixed once SetPageSizes has run.
        /// </summary>
        public Rect MarginRect;
        public Rect PageRect;
        public Size PageSize;
        /// <summary>
        /// Queue of blocks waiting to be placed: photo blocks first, then the test blocks appended
        /// by GenerateBlocksToPrint.
        /// </summary>
        public List<FrameworkElement> BlocksToPrint;
        /// <summary>
        /// When false, diastolic text tests are left out if the matching systolic test has captured
        /// data.
        /// </summary>
        public bool AlwaysPrintTextSegPressures { get; set; }
        /// <summary>
        /// One-based count of pages created, including pages later dropped because they fall
        /// outside pageRange, so the page layout does not depend on the range.
        /// </summary>
        public int pageNum { get; set; }
        /// <summary>
        /// Page range used by the one-argument CreateDocument overload.
        /// </summary>
        public static PageRange DefaultPageRange = new PageRange(1, 100);
        public PageRange pageRange { get; private set; }

        private delegate void UpdateLayoutDelegate();

        /// <summary>
        /// The first page gets the user header, patient, optional history and summary, then photo
        /// blocks. If every photo block fits, the test blocks that follow on that page are moved by
        /// FlipElements above the summary and photos. From the first page break onward, elements
        /// simply stack in order.
        /// </summary>
        public FixedDocument CreateDocument(CStudy Study, PageRange pageRange)
        {
            var doc = new FixedDocument() { };

            this.Study = Study;
            this.pageRange = pageRange;

            SetFonts();
            SetPageSizes();

            PageImageRect = new Rect();
            BlocksToPrint = new List<FrameworkElement>();

            // Reset per document, since the same instance may build several documents.
            UpdateLayoutCompleteCount = 0;

            pageNum = 0;

            bool EmptyPage;
            FixedPage fixedPage;

            CreateFixedPage(out fixedPage, out EmptyPage);
            int AddTopInsertIdx = 0;

            AddTop(fixedPage, new visuals.rptHeaderUser(this), ref EmptyPage);
            AddTop(fixedPage, new visuals.rptPatient(this), ref EmptyPage);

            if (Study.History.HasData())
            {
                AddTop(fixedPage, new visuals.rptHistory(this), ref EmptyPage);
            }

            if (Study.Summary.HasData())
            {
                AddTop(fixedPage, new visuals.rptSummary(this), ref EmptyPage);

                GeneratePhotosToPrint();

                // Counts the summary plus each photo block placed on the first page; it becomes
                // the number of positions each later test block is moved up by FlipElements.
                int CountTop = 1;

                while (BlocksToPrint.Count > 0)
                {
                    var element = BlocksToPrint[0];

                    if (AddTop(fixedPage, element, ref EmptyPage, AddTopInsertIdx))
                    {
                        BlocksToPrint.RemoveAt(0);
                        CountTop++;
                    }
                    else
                    {
                        // A page break stops the reordering, and the photo blocks still queued are
                        // placed by the foreach below, ahead of the tests.
                        CountTop = 0;
                        SpacePageEvenly(fixedPage);
                        AddPage(doc, fixedPage);
                        CreateFixedPage(out fixedPage, out EmptyPage);
                        // After the break, the unplaced photo blocks stay in BlocksToPrint.
                        break;
                    }
                }

                AddTopInsertIdx = CountTop;
            }

            GenerateBlocksToPrint();

            foreach (var element in BlocksToPrint)
            {
                if (!AddTop(fixedPage, element, ref EmptyPage, AddTopInsertIdx))
                {
                    AddTopInsertIdx = 0;
                    SpacePageEvenly(fixedPage);
                    AddPage(doc, fixedPage);
                    CreateFixedPage(out fixedPage, out EmptyPage);
                    // This AddTop always succeeds because the new page is empty; an oversized
                    // block is kept even if it overflows.
                    AddTop(fixedPage, element, ref EmptyPage);
                }
            }

            // Closes the last page, which always holds at least the footer.
            SpacePageEvenly(fixedPage);
            AddPage(doc, fixedPage);

            return doc;
        }

        public FixedDocument CreateDocument(CStudy Study)
        {
            return (CreateDocument(Study, DefaultPageRange));
        }

        /// <summary>
        /// Moves each content child down by a growing step so leftover space is spread between
        /// blocks. Example: 200 units left and 3 movable children gives a step of 200/4 = 50, so
        /// the children shift by 50, 100 and 150. The step is capped at 50, so 600 units left with
        /// 3 children still gives 50.
        /// </summary>
        private void SpacePageEvenly(FixedPage fixedPage)
        {
            int FEcount = 0;
            foreach (var element in fixedPage.Children)
            {
                var fe = (FrameworkElement)element;
                FEcount++;
            }

            // Children are in insertion order: the footer is always first, and on page one the
            // user header and patient visuals follow it and stay put.
            int SkipCount = pageNum <= 1 ? 3 : 1;  // header / footer

            if (FEcount <= SkipCount)
            {
                return;
            }

            // Dividing by the count plus one leaves one step of space below the last moved child.
            double addY = PageImageRect.Height / (FEcount - SkipCount + 1);
            if (addY > 50)
            {
                addY = 50;
            }
            double incY = addY;

            int fecount = 0;
            foreach (var element in fixedPage.Children)
            {
                var fe = (FrameworkElement)element;
                if (fecount >= SkipCount)
                {
                    var top = FixedPage.GetTop(fe);
                    FixedPage.SetTop(fe, top + incY);
                    incY += addY;
                }
                fecount++;
            }
        }

        /// <summary>
        /// Font settings come from the config only when FontsEnabled is set; the colours are read
        /// from the config whenever it has a non-blank value.
        /// </summary>
        private void SetFonts()
        {
            var st = CGlobalsLORSADEX.ConfigSettings.ConfigReport;

            var FontsEnabled = st != null && st.FontsEnabled;

            defaultFontFamily = FontsEnabled ? st.FontFamily : DefaultFontFamily;
            defaultFontSize = (double)(FontsEnabled ? st.FontSize : DefaultFontSize);
            defaultFontSizeFooter = (double)(FontsEnabled ? st.FontSizeFooter : DefaultFontSizeFooter);
            defaultFontSizePatient = (double)(FontsEnabled ? st.FontSizePatient : DefaultFontSizePatient);
            defaultFontSizeNotes = (double)(FontsEnabled ? st.FontSizeNotes : DefaultFontSizeNotes);
            defaultFontSizeHeaderView = (double)DefaultFontSizeHeaderView;

            // The case-insensitive substring checks make sure Calibri and then Arial appear in the
            // list. A configured "Segoe UI" becomes "Segoe UI, Calibri, Arial", and a null or
            // blank family becomes "Calibri, Arial".
            if (defaultFontFamily == null || !defaultFontFamily.ToLower().Contains(DefaultFontFamily.ToLower()))
            {
                if (!String.IsNullOrWhiteSpace(defaultFontFamily))
                {
                    defaultFontFamily += ", ";
                }
                defaultFontFamily += DefaultFontFamily;
            }
            if (!defaultFontFamily.ToLower().Contains(DefaultFontFamilyBackup1.ToLower()))
            {
                if (!String.IsNullOrWhiteSpace(defaultFontFamily))
                {
                    defaultFontFamily += ", ";
                }
                defaultFontFamily += DefaultFontFamilyBackup1;
            }

            // Sizes below 4 are raised to 4, so a zero or negative value from the config still
            // gives readable text.
            int min = 4;
            if (defaultFontSize < min) { defaultFontSize = min; }
            if (defaultFontSizeFooter < min) { defaultFontSizeFooter = min; }
            if (defaultFontSizePatient < min) { defaultFontSizePatient = min; }
            if (defaultFontSizeNotes < min) { defaultFontSizeNotes = min; }
            if (defaultFontSizeHeaderView < min) { defaultFontSizeHeaderView = min; }

            ForegroundImpressions = String.IsNullOrWhiteSpace(st?.ForegroundImpressions) ? DefaultForegroundImpressions : st?.ForegroundImpressions;
            ForegroundNotes = String.IsNullOrWhiteSpace(st?.ForegroundNotes) ? DefaultForegroundNotes : st?.ForegroundNotes;
        }

        /// <summary>
        /// Page size and margins come from the config only when PageDimensionsEnabled is set. With
        /// the defaults the result is an 816 x 1056 page, 24-unit margins and a 768 x 1008
        /// printable area.
        /// </summary>
        private void SetPageSizes(decimal pageDPI = DefaultPageDPI)
        {
            var st = CGlobalsLORSADEX.ConfigSettings.ConfigReport;

            var PageDimensionsEnabled = st != null && st.PageDimensionsEnabled;

            PageDPI = pageDPI;

            if (PageDimensionsEnabled)
            {
                // The clamp writes back into the shared config object, so the minimum of 4.25 x
                // 5.5 inches is kept there too; the margins are not clamped.
                if (st.PageWidth < 4.25m) { st.PageWidth = 4.25m; };
                if (st.PageHeight < 5.5m) { st.PageHeight = 5.5m; };
            }

            PageWidth = (double)(PageDPI * (PageDimensionsEnabled ? st.PageWidth : DefaultPageWidth));
            PageHeight = (double)(PageDPI * (PageDimensionsEnabled ? st.PageHeight : DefaultPageHeight));

            MarginLeft = (double)(PageDPI * (PageDimensionsEnabled ? st.MarginLeft : DefaultMarginLeft));
            MarginRight = (double)(PageDPI * (PageDimensionsEnabled ? st.MarginRight : DefaultMarginRight));
            MarginTop = (double)(PageDPI * (PageDimensionsEnabled ? st.MarginTop : DefaultMarginTop));
            MarginBottom = (double)(PageDPI * (PageDimensionsEnabled ? st.MarginBottom : DefaultMarginBottom));

            PageSize = new Size(PageWidth, PageHeight);
            PageRect = new Rect(0,0,PageWidth,PageHeight);

            PageImageWidth = PageWidth - MarginLeft - MarginRight;
            PageImageHeight = PageHeight - MarginTop - MarginBottom;
            MarginRect = new Rect(MarginLeft, MarginTop, PageImageWidth, PageImageHeight);

            AlwaysPrintTextSegPressures = st != null && st.AlwaysPrintTextSegPressures;
        }

        /// <summary>
        /// Every page is created here, so pageNum counts pages in creation order and PageImageRect
        /// starts from the full printable area. Because the footer is added first, it is child 0
        /// and reduces the free height before any content is placed.
        /// </summary>
        private void CreateFixedPage(out FixedPage fixedPage, out bool EmptyPage)
        {
            EmptyPage = true;
            pageNum++;

            fixedPage = new FixedPage();
            fixedPage.Width = PageWidth;
            fixedPage.Height = PageHeight;

            PageImageRect.Location = MarginRect.Location;
            PageImageRect.Size = MarginRect.Size;

            AddFooter(fixedPage);
        }

        private void AddPage(FixedDocument doc, FixedPage fixedPage)
        {
            if (doc == null || fixedPage == null)
                return;

            // Pages outside the range are still built and counted but left out of the document.
            if (pageNum < pageRange.PageFrom || pageNum > pageRange.PageTo)
            {
                return;
            }

            // The layout pass runs before the page is wrapped in PageContent, so the page's
            // elements are measured and arranged when it is added.
            fixedPage.Measure(PageSize);
            fixedPage.Arrange(PageRect);
            fixedPage.UpdateLayout();

            PageContent pageContent = new PageContent();
            ((System.Windows.Markup.IAddChild)pageContent).AddChild(fixedPage);

            doc.Pages.Add(pageContent);
        }

        /// <summary>
        /// Images are paired two to a rptPhotoBlock. With 3 images the blocks are [1,2] and [3];
        /// with an even count the block is null after the loop, and BlocksToPrintAdd ignores it.
        /// </summary>
        private void GeneratePhotosToPrint()
        {
            if (!Study.Summary.HasDataImages())
                return;

            visuals.rptPhotoBlock block = null;

            for (int iM = 0; iM < Study.Summary.Images.Count; iM++)
            {
                visuals.rptPhoto rptPhoto = new visuals.rptPhoto(this, Study.Summary.Images[iM]);

                if (block == null)
                {
                    block = new visuals.rptPhotoBlock(this);
                    block.Add(rptPhoto);
                }
                else
                {
                    block.Add(rptPhoto);

                    BlocksToPrintAdd(block);
                    block = null;
                }
            }
            BlocksToPrintAdd(block);
        }

        /// <summary>
        /// Tests are visited in CTests.TestTypesOrderedByReport order. For each test, its text
        /// blocks are queued before its wave elements.
        /// </summary>
        private void GenerateBlocksToPrint()
        {
            if (Study == null)
                return;

            if (Study.Tests.Tests != null)
            {
                foreach (var testType in CTests.TestTypesOrderedByReport)
                {
                    var test = Study.Tests.GetTest(testType, false);

                    if (test != null)
                    {
                        // A diastolic text test is skipped when either systolic test has captured
                        // sites, unless AlwaysPrintTextSegPressures is set; the distal branch
                        // below follows the same rule.
                        if (testType == eTestType.eTestTypeDiastolicText)
                        {
                            if (!AlwaysPrintTextSegPressures)
                            {
                                var test_SystolicWave = Study.Tests.GetTest(eTestType.eTestTypeSystolicWave, false);
                                var test_SystolicText = Study.Tests.GetTest(eTestType.eTestTypeSystolicText, false);
                                if (test_SystolicWave != null && test_SystolicWave.HasDataSites(eAcquireMode.Capture))
                                {
                                    continue;
                                }
                                if (test_SystolicText != null && test_SystolicText.HasDataSites(eAcquireMode.Capture))
                                {
                                    continue;
                                }
                            }
                        }
                        else if (testType == eTestType.eTestTypeDistalDiastolicText)
                        {
                            if (!AlwaysPrintTextSegPressures)
                            {
                                var test_DistalSystolicWave = Study.Tests.GetTest(eTestType.eTestTypeDistalSystolicWave, false);
                                var test_DistalSystolicText = Study.Tests.GetTest(eTestType.eTestTypeDistalSystolicText, false);
                                if ((test_DistalSystolicWave != null && test_DistalSystolicWave.HasDataSites(eAcquireMode.Capture))
                                    || (test_DistalSystolicText != null && test_DistalSystolicText.HasDataSites(eAcquireMode.Capture)))
                                {
                                    continue;
                                }
                            }
                        }

                        List<FrameworkElement> testWavesElements = null;
                        eAcquireMode acquireModeRPT = eAcquireMode.None;
                        if (test.HasDataSites(eAcquireMode.Capture))
                        {
                            // acquireModeRPT returns the modes the wave report already covers, and
                            // those modes get no separate text block. It stays None when there is
                            // no captured data, so all three text modes are tried.
                            testWavesElements = rptTestWaves.CreateReport(this, test, out acquireModeRPT);
                        }

                        if ((acquireModeRPT & eAcquireMode.Calibrate) == eAcquireMode.None)
                        {
                            GenerateBlocksToPrintTests(test, eAcquireMode.Calibrate);
                        }

                        if ((acquireModeRPT & eAcquireMode.Compute) == eAcquireMode.None)
                        {
                            GenerateBlocksToPrintTests(test, eAcquireMode.Compute);
                        }

                        if ((acquireModeRPT & eAcquireMode.Freeze) == eAcquireMode.None)
                        {
                            GenerateBlocksToPrintTests(test, eAcquireMode.Freeze);
                        }

                        BlocksToPrintAdd(testWavesElements);
                    }
                }
            }
        }

        /// <summary>
        /// Adds nothing when the test is null, has no sites for the mode, or the mode is not one of
        /// the four handled cases.
        /// </summary>
        private void GenerateBlocksToPrintTests(CTest test, eAcquireMode AcquireMode)
        {
            if (test == null) { return; }
            if (!test.HasDataSites(AcquireMode)) { return; }

            switch (AcquireMode)
            {
                case eAcquireMode.Calibrate:
                case eAcquireMode.Compute:
                case eAcquireMode.Freeze:
                    BlocksToPrintAdd(new rptTestText(this, test, AcquireMode));
                    return;

                case eAcquireMode.Capture:
                    BlocksToPrintAdd(rptTestWaves.CreateReport(this, test, out _));
                    return;

                default:
                    return;
            }
        }

        private void BlocksToPrintAdd(FrameworkElement element)
        {
            if (element == null)
            {
                return;
            }
            BlocksToPrint.Add(element);
        }

        private void BlocksToPrintAdd(List<FrameworkElement> elements)
        {
            if (elements == null)
            {
                return;
            }
            foreach (FrameworkElement element in elements)
            {
                BlocksToPrint.Add(element);
            }
        }

        /// <summary>
        /// Only increments the counter that CreateDocument resets.
        /// </summary>
        private void UpdateLayoutComplete()
        {
            UpdateLayoutCompleteCount++;
        }

        /// <summary>
        /// ActualHeight is only meaningful after a Measure and Arrange pass, which every caller
        /// runs first.
        /// </summary>
        private static double ElementHeight(FrameworkElement element)
        {
            return element.ActualHeight;
        }

        /// <summary>
        /// Lays the element out on a scratch page to get its height, then compares it with the free
        /// height of the current page. The element is added as a child of that scratch page, and
        /// WPF allows an element only one parent.
        /// </summary>
        private bool RoomOnPage(FrameworkElement element)
        {
            if (element == null)
            {
                return false;
            }

            FixedPage FP = new FixedPage() { Width = PageWidth, Height = PageHeight };

            FixedPage.SetLeft(element, 0);
            FixedPage.SetTop(element, 0);
            FP.Children.Add(element);

            FP.Measure(PageSize);
            FP.Arrange(PageRect);
            FP.UpdateLayout();

            return ElementHeight(element) <= PageImageRect.Height;
        }

        /// <summary>
        /// Moves the last child up by AddTopInsertIdx positions, one swap at a time. At each swap,
        /// the later element takes the earlier element's top and the earlier element moves just
        /// below it. Each test block therefore lands after the earlier tests and above the summary
        /// and photo blocks.
        /// </summary>
        private void FlipElements(FixedPage fixedPage, int AddTopInsertIdx)
        {
            // Zero or a negative value leaves the order unchanged.
            if (AddTopInsertIdx <= 0) { return; }

            var idx = fixedPage.Children.Count - 1;

            while (AddTopInsertIdx-- > 0)
            {
                var idxA = idx - 1;

                var elementA = (UIElement)fixedPage.Children[idx];
                var elementB = (UIElement)fixedPage.Children[idxA];

                fixedPage.Children.RemoveAt(idx);
                fixedPage.Children.RemoveAt(idxA);

                fixedPage.Children.Insert(idxA, elementA);
                fixedPage.Children.Insert(idx, elementB);

                var top =  FixedPage.GetTop(elementA);
                var topB = FixedPage.GetTop(elementB);
                FixedPage.SetTop(elementA, topB);
                FixedPage.SetTop(elementB, topB + ElementHeight((FrameworkElement)elementA));

                idx--;
            }
        }

        /// <summary>
        /// The element is laid out in place to learn its size. It is accepted if it fits the free
        /// height or if the page is still empty, so a block taller than the page is never retried
        /// forever. On rejection it is removed from the page so it can be added to the next one.
        /// </summary>
        private bool AddTop(FixedPage fixedPage, FrameworkElement element, ref bool EmptyPage, int AddTopInsertIdx = 0)
        {
            if (fixedPage == null || element == null)
                return false;

            FixedPage.SetLeft(element, MarginLeft);
            FixedPage.SetTop(element, PageImageRect.Top);

            fixedPage.Children.Add(element);

            fixedPage.Measure(PageSize);
            fixedPage.Arrange(PageRect);
            fixedPage.UpdateLayout();

            if (element.HorizontalAlignment == System.Windows.HorizontalAlignment.Center)
            {
                // Centers the element inside the margins. Example: page width 816, margins 24 and
                // element width 400 gives a left of 24 + (768 - 400) / 2 = 208.
                FixedPage.SetLeft(element, MarginLeft + (PageWidth - MarginRight - MarginLeft - element.ActualWidth) / 2);
            }

            if (EmptyPage || (PageImageRect.Height >= ElementHeight(element)))
            {
                EmptyPage = false;
                if (PageImageRect.Height >= ElementHeight(element))
                {
                    PageImageRect.Height -= ElementHeight(element);
                }
                else
                {
                    // Only an oversized element on an empty page reaches here, and it leaves no
                    // free height.
                    PageImageRect.Height = 0;
                }
                PageImageRect.Y += ElementHeight(element);

                FlipElements(fixedPage, AddTopInsertIdx);
                return true;
            }
            else
            {
                fixedPage.Children.Remove(element);
                return false;
            }
        }

        /// <summary>
        /// Stacks elements upward from the bottom of the free area. Example: Y 24 and height 1008
        /// give a bottom of 1032, and a footer 40 tall ends with height 968 and its top at 992. The
        /// next bottom element goes above it.
        /// </summary>
        private void AddBottom(FixedPage fixedPage, FrameworkElement element)
        {
            if (fixedPage == null || element == null)
                return;

            FixedPage.SetLeft(element, MarginLeft);
            FixedPage.SetTop(element, PageImageRect.Bottom);

            fixedPage.Children.Add(element);

            fixedPage.Measure(PageSize);
            fixedPage.Arrange(PageRect);
            fixedPage.UpdateLayout();

            if (PageImageRect.Height > ElementHeight(element))
            {
                PageImageRect.Height -= ElementHeight(element);
            }
            else
            {
                PageImageRect.Height = 0;
            }
            // Sets the top again after the height shrinks, so the element sits directly above the
            // space reserved earlier.
            FixedPage.SetTop(element, PageImageRect.Bottom);
        }

        private void AddReportVersion(FixedPage fixedPage)
        {
            rptReportVersion reportVersion = new rptReportVersion();
            AddBottom(fixedPage, reportVersion);
        }

        private void AddFooter(FixedPage fixedPage)
        {
            rptFooter footer = new rptFooter(this);
            AddBottom(fixedPage, footer);
        }
    }

}
