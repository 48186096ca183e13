/*
 * Drives the data-test screen. It keeps one ctlTestZ control per test type in a dictionary and
 * switches the bound TestView among them as SetTestView is called. A control seen for the first
 * time gets its site rows from the study's test through AddSiteRows, while a cached one only has
 * its control data refreshed. Notes are read and written through the study's group test (DIDITESTS
 * or PVRTESTS) for the current TestType, so TestType must be set before TestView. Init takes the
 * scope view and its view-model from a global, and the constructor builds the commands and their
 * key bindings.
 */
using drabetia.share.devstream;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using lorsadex.Common;
using lorsadex.data.scope;
using lorsadex.View;
using lorsadex.data.study;
using lorsadex.data;
using lorsadex.controls;
using lorsadex.scope.controls;
using lorsadex.data.config;

namespace lorsadex.ViewModel
{
    public class DataTestVM : DataBaseVM
    {
        private DataTestView dataTestView;
        private ctlTestZ testView;
        private ctlScopeWindow scopeView;
        private ctlScopeWindowVM scopeViewVM;
        private eTestType testType;

        /// <summary>
        /// Cache of test controls keyed by test type. An entry is added the first time SetTestView
        /// meets that type, and entries are only dropped all together by ClearTestViews, so a
        /// type's control and its rows are reused on every later visit.
        /// </summary>
        private Dictionary<eTestType, ctlTestZ> TestList = new Dictionary<eTestType, ctlTestZ>();

        public DataTestVM(Controller.PrimaryController Controller) : base(Controller)
        {
            // Commands and InputBindingList are filled during construction, so the bindings exist
            // before Init or any SetTestView call.
            CreateCommands();
        }

        #region Controllers 

        /// <summary>
        /// Casts the base DataBaseController, so this returns null when the assigned controller is
        /// not a DataTestController.
        /// </summary>
        public Controller.DataTestController DataTestController { get { return DataBaseController as Controller.DataTestController; } set { DataBaseController = value; } }
        #endregion

        #region Views

        public DataTestView DataTestView
        {
            get { return dataTestView; }
            set { SetProperty(ref dataTestView, value); }
        }

        public ctlTestZ TestView
        {
            get { return testView; }
            set { SetProperty(ref testView, value); }
        }

        /// <summary>
        /// The scope window and its view-model both come from the global CGlobalsLORSADEX.ScopeWindow,
        /// so this VM never owns them.
        /// </summary>
        public void Init()
        {
            // ScopeView stays null until this runs, so IsScopeActive returns false before Init.
            ScopeView = CGlobalsLORSADEX.ScopeWindow;
            ScopeViewVM = CGlobalsLORSADEX.ScopeWindow.ViewModel;
        }

        /// <summary>
        /// Selects the control for TestType. Example: the first call with PVRFLOW builds a new
        /// ctlTestZ, fills its site rows and caches it. A second PVRFLOW call reuses that control
        /// and only refreshes its data.
        /// </summary>
        public void SetTestView(eTestType TestType)
        {


            // Compares the enum values numerically, so every type valued below DIDIFLOWRATE means
            // no test view.
            if (TestType < eTestType.DIDIFLOWRATE)
            {
                TestView = null;
                // Resetting TestType to the enum's default 0 stops ViewName and Notes from
                // resolving against the previous test.
                this.TestType = 0;
                return;
            }


            if (TestList.ContainsKey(TestType))
            {
                ctlTestZ dataTestView = TestList[TestType];

                // Site rows are not rebuilt on this path. RefreshTestView, or ClearTestViews
                // followed by a new SetTestView, is what repopulates them.
                RefreshTestViewData(dataTestView);
            }
            else
            {
                ctlTestZ dataTestView = new ctlTestZ();
                // Rows are built before the control is cached and shown.
                RefreshTestView(dataTestView, TestType);
                TestList[TestType] = dataTestView;
            }

            this.TestType = TestType; // needs to be set before setting TestView because VM uses this to look up the Notes ..i.e DIDITESTS comment
            // Both branches end by reading the control back from the cache, so TestView is always
            // the cached instance.
            TestView = TestList[TestType];
        }

        /// <summary>
        /// Rebuilds the rows of the current view for the current TestType. With no view selected,
        /// nothing happens.
        /// </summary>
        public void RefreshTestView()
        {
            RefreshTestView(TestView, TestType);
        }

        /// <summary>
        /// A missing study or test list gives a null test, but AddSiteRows is still called, and the
        /// study passed may be null. GetTest receives true, the same value NotesTest passes as
        /// createIfNull when notes are set.
        /// </summary>
        public void RefreshTestView(ICtlTest ICtlTest, eTestType TestType)
        {
            if (ICtlTest != null)
            {
                CTest test = this.Model.Study != null && this.Model.Study.Tests != null ? this.Model.Study.Tests.GetTest(TestType, true) : null;

                ICtlTest.AddSiteRows(this.Model.Study, test);
            }
        }

        public void RefreshTestViewData(ICtlTest ICtlTest)
        {
            if (ICtlTest != null)
            {
                ICtlTest.UpdateControlsData();
            }
        }

        /// <summary>
        /// Switches to no view first, then empties the cache, so the next SetTestView for each type
        /// builds a fresh control.
        /// </summary>
        public void ClearTestViews()
        {
            SetTestView(eTestType.UNKNOWN);
            TestList.Clear();
        }
        public ctlScopeWindow ScopeView
        {
            get { return scopeView; }
            set { SetProperty(ref scopeView, value); }
        }
        public ctlScopeWindowVM ScopeViewVM
        {
            get { return scopeViewVM; }
            set { SetProperty(ref scopeViewVM, value); }
        }
        #endregion

        #region Global Data

        /// <summary>
        /// Read from the global on every access, so configuration changes show up without touching
        /// this VM.
        /// </summary>
        public CConfigScope ConfigScope { get { return CGlobalsLORSADEX.ConfigSettings.ConfigScope; } }
        #endregion

        #region Commands

        /// <summary>
        /// Commands are created without handlers in this class. TextGesture is only a label, and
        /// the keys that actually trigger each command come from the InputBinding entries in
        /// CreateCommands. The two need not match: SmartCommand's label lists Space and Enter, but
        /// only Enter is bound.
        /// </summary>
        public SimpleCommand AddMarkerMeasurementCommand { get; private set; }
        public SimpleCommand ScopeDebugCommand { get; private set; }
        public SimpleCommand ToggleWaveCommand { get; private set; }

        public SimpleCommand DeleteWaveCommand { get; private set; }
        public SimpleCommand RunFreezeCommand { get; private set; }

        public SimpleCommand SaveEditCommand { get; private set; }
        public SimpleCommand ExitEditCommand { get; private set; }

        public SimpleCommand InflateCommand { get; private set; }
        public SimpleCommand DeflateCommand { get; private set; }
        public SimpleCommand SmartCommand { get; private set; }

        public SimpleCommand PositionUpCommand { get; private set; }
        public SimpleCommand PositionDnCommand { get; private set; }
        public SimpleCommand SizeUpCommand { get; private set; }
        public SimpleCommand SizeDnCommand { get; private set; }
        public SimpleCommand SizeAutoCommand { get; private set; }

        public SimpleCommand HPF_Fc_UpCommand { get; private set; }
        public SimpleCommand HPF_Fc_DnCommand { get; private set; }
        public SimpleCommand LPF_Fc_UpCommand { get; private set; }
        public SimpleCommand LPF_Fc_DnCommand { get; private set; }
        public SimpleCommand LPF_Fo_UpCommand { get; private set; }
        public SimpleCommand LPF_Fo_DnCommand { get; private set; }
        public SimpleCommand ResetFilterMaxCommand { get; private set; }
        public SimpleCommand ResetFilterMedCommand { get; private set; }
        public SimpleCommand ResetFilterMinCommand { get; private set; }
        public SimpleCommand ResetFilterSaveAsDefault { get; private set; }

        public SimpleCommand pvrPressure_UpCommand { get; private set; }
        public SimpleCommand pvrPressure_DnCommand { get; private set; }
        public SimpleCommand OneTouchPressureCommand { get; private set; }

        public SimpleCommand SpectralCommand { get; private set; }
        public SimpleCommand InvertCommand { get; private set; }
        public SimpleCommand ResetSpectralSaveAsDefault { get; private set; }

        public SimpleCommand VolUpCommand { get; private set; }
        public SimpleCommand VolDnCommand { get; private set; }
        public SimpleCommand VolMuteCommand { get; private set; }

        public SimpleCommand AudioDeviceCommand { get; private set; }

        private void CreateCommands()
        {

            ScopeDebugCommand = new SimpleCommand();
            ToggleWaveCommand = new SimpleCommand { TextGesture = "F3" };

            DeleteWaveCommand = new SimpleCommand { TextGesture = "Del" };
            RunFreezeCommand = new SimpleCommand { TextGesture = "F9" };

            SaveEditCommand = new SimpleCommand { TextGesture = "F10" };
            ExitEditCommand = new SimpleCommand();
            InflateCommand = new SimpleCommand { TextGesture = "F11" };
            DeflateCommand = new SimpleCommand { TextGesture = "F12" };
            SmartCommand = new SimpleCommand { TextGesture = "Space\nEnter" };

            PositionUpCommand = new SimpleCommand { TextGesture = "PgUp" };
            PositionDnCommand = new SimpleCommand { TextGesture = "PgDn" };
            SizeUpCommand = new SimpleCommand { TextGesture = "Ctrl +" };
            SizeDnCommand = new SimpleCommand { TextGesture = "Ctrl -" };
            SizeAutoCommand = new SimpleCommand { TextGesture = "Alt+A" };

            AddMarkerMeasurementCommand = new SimpleCommand();
            HPF_Fc_UpCommand = new SimpleCommand();
            HPF_Fc_DnCommand = new SimpleCommand();
            LPF_Fc_UpCommand = new SimpleCommand();
            LPF_Fc_DnCommand = new SimpleCommand();
            LPF_Fo_UpCommand = new SimpleCommand();
            LPF_Fo_DnCommand = new SimpleCommand();
            ResetFilterMaxCommand = new SimpleCommand();
            ResetFilterMedCommand = new SimpleCommand();
            ResetFilterMinCommand = new SimpleCommand();
            ResetFilterSaveAsDefault = new SimpleCommand();

            pvrPressure_UpCommand = new SimpleCommand { TextGesture = "+5 mmHg" };
            pvrPressure_DnCommand = new SimpleCommand { TextGesture = "-5 mmHg" };
            OneTouchPressureCommand = new SimpleCommand();
            SpectralCommand = new SimpleCommand();
            InvertCommand = new SimpleCommand { TextGesture = "F8" };
            ResetSpectralSaveAsDefault = new SimpleCommand();

            VolUpCommand = new SimpleCommand { TextGesture = "+" };
            VolDnCommand = new SimpleCommand { TextGesture = "-" };
            VolMuteCommand = new SimpleCommand { TextGesture = "Back\nSpace" };

            AudioDeviceCommand = new SimpleCommand();

            // Clears whatever the list held before, so this VM's list contains only the gestures
            // added below.
            InputBindingList.Clear();
            // Ctrl+Shift+D has no TextGesture label on its command.
            InputBindingList.Add(new InputBinding(ScopeDebugCommand, new KeyGesture(Key.D, ModifierKeys.Control | ModifierKeys.Shift)));
            InputBindingList.Add(new InputBinding(ToggleWaveCommand, new KeyGesture(Key.F3)));

            InputBindingList.Add(new InputBinding(DeleteWaveCommand, new KeyGesture(Key.Delete)));
            InputBindingList.Add(new InputBinding(RunFreezeCommand, new KeyGesture(Key.F9)));

            InputBindingList.Add(new InputBinding(SaveEditCommand, new KeyGesture(Key.F10)));
            // Escape goes to ExitEditCommand in this list, while DataVM binds Escape to its own
            // ExitCommand.
            InputBindingList.Add(new InputBinding(ExitEditCommand, new KeyGesture(Key.Escape)));
            InputBindingList.Add(new InputBinding(InflateCommand, new KeyGesture(Key.F11)));
            InputBindingList.Add(new InputBinding(DeflateCommand, new KeyGesture(Key.F12)));
            InputBindingList.Add(new InputBinding(SmartCommand, new KeyGesture(Key.Enter)));

            InputBindingList.Add(new InputBinding(PositionUpCommand, new KeyGesture(Key.PageUp)));
            // Several commands get a second binding on F13 to F21 besides their usual key.
            InputBindingList.Add(new InputBinding(PositionUpCommand, new KeyGesture(Key.F16)));
            InputBindingList.Add(new InputBinding(PositionDnCommand, new KeyGesture(Key.PageDown)));
            InputBindingList.Add(new InputBinding(PositionDnCommand, new KeyGesture(Key.F17)));
            // Numpad and main-keyboard plus and minus are both bound. With Ctrl they change the
            // size, and without Ctrl they change the volume.
            InputBindingList.Add(new InputBinding(SizeUpCommand, new KeyGesture(Key.Add, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeUpCommand, new KeyGesture(Key.OemPlus, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeUpCommand, new KeyGesture(Key.F19)));
            InputBindingList.Add(new InputBinding(SizeDnCommand, new KeyGesture(Key.Subtract, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeDnCommand, new KeyGesture(Key.OemMinus, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeDnCommand, new KeyGesture(Key.F20)));
            InputBindingList.Add(new InputBinding(SizeAutoCommand, new KeyGesture(Key.A, ModifierKeys.Alt)));
            InputBindingList.Add(new InputBinding(SizeAutoCommand, new KeyGesture(Key.F21)));

            InputBindingList.Add(new InputBinding(InvertCommand, new KeyGesture(Key.F8)));

            InputBindingList.Add(new InputBinding(VolUpCommand, new KeyGesture(Key.Add)));
            InputBindingList.Add(new InputBinding(VolUpCommand, new KeyGesture(Key.OemPlus)));
            // Shift+OemPlus is bound as well, so the plus typed with Shift on the main keyboard
            // also raises the volume.
            InputBindingList.Add(new InputBinding(VolUpCommand, new KeyGesture(Key.OemPlus, ModifierKeys.Shift)));
            InputBindingList.Add(new InputBinding(VolUpCommand, new KeyGesture(Key.F13)));
            InputBindingList.Add(new InputBinding(VolDnCommand, new KeyGesture(Key.Subtract)));
            InputBindingList.Add(new InputBinding(VolDnCommand, new KeyGesture(Key.OemMinus)));
            InputBindingList.Add(new InputBinding(VolDnCommand, new KeyGesture(Key.OemMinus, ModifierKeys.Shift)));
            InputBindingList.Add(new InputBinding(VolDnCommand, new KeyGesture(Key.F14)));
            // Mute is bound to Backspace and F15, matching the two-part "Back\nSpace" label.
            InputBindingList.Add(new InputBinding(VolMuteCommand, new KeyGesture(Key.Back)));
            InputBindingList.Add(new InputBinding(VolMuteCommand, new KeyGesture(Key.F15)));
        }

        #endregion

        #region Base Overrides

        /// <summary>
        /// The name follows TestType, so it changes whenever SetTestView switches the type.
        /// </summary>
        public override string ViewName { get { return CTest.GetTestNameFromTestType(TestType); } }

        /// <summary>
        /// Maps a single test to the group test that holds its notes, for example DIDINASAL to
        /// DIDITESTS and PVRPRESSURES to PVRTESTS. Other types are used as they are. For UNKNOWN it
        /// returns null without reading the study, and otherwise it passes createIfNull through to
        /// GetTest.
        /// </summary>
        private CTest NotesTest(bool createIfNull)
        {
            CTest ltest = null;
            eTestType lTestType = TestType;

            /* our notes are kept under the TESTS even if were accessing them from "under" a TEST */
            switch (lTestType)
            {
                case eTestType.DIDIFLOWRATE:
                case eTestType.DIDINASAL:
                    lTestType = eTestType.DIDITESTS;
                    break;

                case eTestType.PVRFLOW:
                case eTestType.PVRPRESSURES:
                    lTestType = eTestType.PVRTESTS;
                    break;
            }
            if (lTestType != eTestType.UNKNOWN)
            {
                ltest = this.Model.Study.Tests.GetTest(lTestType, createIfNull);
            }
            return ltest;
        }

        /// <summary>
        /// The getter passes false and returns null when no group test is found. The setter passes
        /// true, so assigning notes may add the group test to the study. If GetTest still returns
        /// null, the value is dropped.
        /// </summary>
        public override CNotes Notes
        {
            get
            {
                CTest ltest = NotesTest(false);
                return ltest != null ? ltest.Notes : null;
            }
            set
            {
                CTest ltest = NotesTest(true);
                if (ltest != null)
                {
                    ltest.Notes = value;
                }
            }
        }

        /// <summary>
        /// Every test type shown here reports the Tests notes group.
        /// </summary>
        public override eNotesGroup NotesGroup { get { return eNotesGroup.Tests; } }

        #endregion

        #region Properties

        /// <summary>
        /// Setting this directly changes the ViewName and Notes lookups without changing TestView.
        /// </summary>
        public eTestType TestType { get { return testType; } set { SetProperty(ref testType, value); } }
        /// <summary>
        /// The same object as TestView, seen through its ICtlTest interface.
        /// </summary>
        public ICtlTest ICtlTest { get { return TestView; } }
        /// <summary>
        /// Null whenever no test view is selected.
        /// </summary>
        public CTest Test { get { return TestView != null ? TestView.Test : null; } }

        /// <summary>
        /// Returns false before Init and whenever the scope window is hidden or collapsed.
        /// </summary>
        public bool IsScopeActive()
        {
            return ScopeView != null && ScopeView.Visibility == Visibility.Visible;
        }
        #endregion
    }
}
