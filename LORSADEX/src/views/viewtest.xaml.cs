/*
 * A WPF user control that hosts the site-entry control for one test, shows that test's notes, and
 * routes function keys and commands to the global scope window. SetStudy chooses the test, either
 * from the study by TestType or from a custom sequence given at construction, and then refreshes
 * the notes and site rows. The hosted control exists only after Init has run; until then every
 * call that goes through it is skipped. Whether a command is enabled, which key maps to which
 * command, and what a command does all depend on the shared scope window's view model: its
 * visibility, acquire mode, modality, frozen state and edit mode. Saving ends edit mode, freezes
 * the scope, saves the hosted control and writes the study to disk asynchronously.
 */
using lorsadex.commands;

using Xceed.Wpf.Toolkit;
using lorsadex.data.study;
using lorsadex.data.scope.wave;
using lorsadex.scope;
using lorsadex.controls;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows;
using lorsadex.data.filer;
using System.Collections.Generic;

namespace lorsadex.views
{
    /// <summary>
    /// Interaction logic for viewTest.xaml
    /// </summary>
    public partial class viewTest : UserControl, IViewTest
    {
        /// <summary>
        /// Interface view of the hosted control. It stays null until Init runs, or if the created
        /// control does not implement ICtlTest, and every caller checks it before use.
        /// </summary>
        private ICtlTest _ICtlTest;
        /// <summary>
        /// The test currently shown. SetStudy sets it, and scope sizing, save and auto-scale read
        /// it.
        /// </summary>
        private CTest Test;
        /// <summary>
        /// Test supplied by the CTest constructor. It is used in place of a study lookup whenever
        /// TestType is Unknown.
        /// </summary>
        private CTest TestCustomSequence;
        public viewTest()
        {
            // Setting DataContext to the control itself lets the XAML bind straight to properties
            // such as ViewName and Notes.
            InitializeComponent(); DataContext = this;
        }

        public viewTest(eTestType TestType) : this()
        {
            this.TestType = TestType;
            TestCustomSequence = null;
        }
        public viewTest(CTest Test) : this()
        {
            TestType = eTestType.Unknown;
            TestCustomSequence = Test;
            Init();
        }
        public eTestType TestType { get; set; }
        /// <summary>
        /// Sets TestType from the first site whose type is not Unknown. It leaves TestType
        /// unchanged when there is no hosted control, no test, no sites, or no site with a known
        /// type.
        /// </summary>
        public eTestType TestTypeFromSites()
        {
            if (_ICtlTest != null)
            {
                if (_ICtlTest.Test != null)
                {
                    if (_ICtlTest.Test.Sites != null)
                    {
                        foreach (CSite Site in _ICtlTest.Test.Sites)
                        {
                            if (Site.TestType != eTestType.Unknown)
                            {
                                TestType = Site.TestType;
                                break;
                            }
                        }
                    }
                }
            }
            return eTestType.Unknown;
        }
        public Control? ctlTest { get; set; }
        public CStudy? Study { get; set; }
        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            // Focus is moved only once WPF reports the control as loaded, because the hosted
            // control must be in the visual tree before it can take focus.
            LoadComplete();
        }
        private void LoadComplete()
        {
            SetFocus();
        }
        public void Init()
        {
            // Creates the hosted control and adds it to the grid. Calling Init a second time would
            // add another instance and drop the reference to the first.
            ctlTest = new ctlTestZ();
            _ICtlTest = ctlTest as ICtlTest;
            ctlTestGrid.Children.Add(ctlTest);
        }
        public void SetStudy(CStudy study)
        {
            // Study must be stored first, because Notes and RefreshTest both read it.
            Study = study;

            // Unknown means a custom-sequence view, so the test comes from the constructor rather
            // than from the study.
            if (TestType == eTestType.Unknown)
            { 
                Test = TestCustomSequence;
            }
            else
            {
                // The test is looked up by type with the flag set to true. It is null when there
                // is no study or the study has no test collection.
                Test = Study != null && Study.Tests != null ? Study.Tests.GetTest(TestType, true) : null;
            }
            ShowNotes();
            RefreshTest();
        }

        void IViewTest.Show()
        {
            eAcquireMode AcquireMode = Test.AcquireModePreferred;
            // The scope is shown only if the preferred acquire mode has at least one of the Wave,
            // Pressure or Temperature flags set. For example, a mode with none of those bits gives
            // 0 after masking and collapses the scope.
            Visibility VisibilityPromptReplay = ((AcquireMode & (eAcquireMode.Wave|eAcquireMode.Pressure|eAcquireMode.Temperature)) == 0) ? Visibility.Collapsed : Visibility.Visible;
            CGlobalsLORSADEX.ScopeWindow.SetScopeWindowVisibility(VisibilityPromptReplay);
            CGlobalsLORSADEX.ScopeWindow.SetFrozenKeyChannelMask(3, 0);
            // Each time the view is shown it starts outside edit mode, whatever state an earlier
            // view left the shared scope in.
            CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = false;
            UpdateScopeViews();
            if (_ICtlTest != null)
            {
                _ICtlTest.UpdateControlsData();
            }
        }
        public string ViewName
        {
            get
            {
                // Named tests use the name derived from their type, custom tests with an Unknown
                // type use their own TestName, and the result is empty when no test is set.
                return Test != null ? (Test.TestType != eTestType.Unknown ? CTest.GetTestNameFromTestType(Test.TestType) : Test.TestName) : "";
            }
        }
        public void SetFocus()
        {
            if (_ICtlTest != null)
            {
                _ICtlTest.SetFocus();
            }
        }

        void IViewTest.Hide()
        {

        }
        /// <summary>
        /// Finds the test that stores notes for this view. The two PVR types keep their notes in
        /// separate Notes tests, and every other type keeps them in a test of its own type. With
        /// createIfNull false, reading never creates a notes test; with true, writing may create
        /// one.
        /// </summary>
        private CTest NotesTest(bool createIfNull)
        {
            CTest TestNotes = null;
            eTestType NotesTestType = TestType;
            switch (NotesTestType)
            {
                case eTestType.ArteryLowerPVR:
                    NotesTestType = eTestType.ArteryLowerNotes; break;
                case eTestType.ArteryUpperPVR:
                    NotesTestType = eTestType.ArteryUpperNotes; break;
                default: break;
            }
            // An Unknown type or a missing study yields null. Because of this, custom-sequence
            // views never have notes.
            if (NotesTestType != eTestType.Unknown && Study != null && Study.Tests != null)
            {
                TestNotes = Study.Tests.GetTest(NotesTestType, createIfNull);
            }
            return TestNotes;
        }
        /// <summary>
        /// The getter never creates a notes test, and the setter quietly drops the value when no
        /// notes test can be obtained.
        /// </summary>
        public CNotes? Notes
        {
            get
            {
                CTest TestNotes = NotesTest(false);
                return TestNotes != null ? TestNotes.Notes : null;
            }
            set
            {
                CTest TestNotes = NotesTest(true);
                if (TestNotes != null)
                {
                    TestNotes.Notes = value;
                }
            }
        }
        eNotesGroup IViewTest.NotesGroup
        {
            get { return eNotesGroup.Tests; }
        }
        public void ShowNotes()
        {
            CNotes? Notes = this.Notes; 
            // The notes panel appears only when notes exist and contain data. Its width follows
            // the test grid's current rendered width, which is 0 before the first layout pass.
            ctlNotes.Visibility = Notes != null && Notes.HasData() == true ? Visibility.Visible : Visibility.Collapsed;
            ctlNotes.Width = ctlTestGrid.ActualWidth;
            CNotes.GetFlowDocument(Notes, ctlNotes);
        }
        private bool IsScopeActive
        {
            get { return CGlobalsLORSADEX.ScopeWindow != null && CGlobalsLORSADEX.ScopeWindow.Visibility == Visibility.Visible; }
        }
        private bool IsInflateActive
        {
            // Inflation needs a visible scope plus either the NIBP modality or the Pressure
            // acquire mode.
            get { return IsScopeActive && (CGlobalsLORSADEX.ScopeWindow.ViewModel.Modality == eModule.NIBP || CGlobalsLORSADEX.ScopeWindow.ViewModel.AcquireMode == eAcquireMode.Pressure); }
        }
        private bool IsToggleWaveActive
        {
            // Toggling the wave count only makes sense when both the scope's modality and the
            // current test allow more than one channel.
            get { return IsScopeActive && (CGlobalsLORSADEX.ScopeWindow.ModalityNumOfChannels() > 1) && (Test.GetChannelsMax() > 1); }
        }
        /// <summary>
        /// Notes is always enabled. Every other command first needs a visible scope and then passes
        /// any extra check for its own type. Commands not listed below stay enabled exactly when
        /// the scope is visible. Handled is always set, so no outer binding gets to decide.
        /// </summary>
        public void CommandBinding_CanExecuteFKey(object sender, CanExecuteRoutedEventArgs e)
        {
            RoutedUICommand uic = e.Command as RoutedUICommand;
            if (uic == cmdView.Notes)
            {
                e.CanExecute = true;
            }
            else
            {
                e.CanExecute = IsScopeActive;

                if (e.CanExecute)
                {
                    if (uic == cmdView.RunFreeze || uic == cmdView.SaveEdit || uic == cmdView.Deflate)
                    {
                        //always true when active
                    }
                    else if (uic == cmdView.Inflate)
                    {
                        e.CanExecute = IsInflateActive;
                    }
                    else if (uic == cmdView.ToggleWave)
                    {
                        e.CanExecute = IsToggleWaveActive;
                    }
                    else if (uic == cmdView.DeleteWave)
                    {
                        // Deleting is offered only when the scope reports that saved waves exist.
                        e.CanExecute = CGlobalsLORSADEX.ScopeWindow.ViewModel.SavedWaves;
                    }
                }
            }

            e.Handled = true;
        }
        /// <summary>
        /// Volume keys work only while the scope shows its volume control.
        /// </summary>
        private bool CanExecuteVolKey { get { return CGlobalsLORSADEX.ScopeWindow.ViewModel.VolumeVisibility == Visibility.Visible; } }

        public void CommandBinding_CanExecuteVolKey(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = CanExecuteVolKey;
            e.Handled = true;
        }
        /// <summary>
        /// Handled is set only when ExecutedCmd recognises the command, so unrecognised commands
        /// keep routing to other bindings.
        /// </summary>
        public void CommandBinding_ExecutedFKey(object sender, ExecutedRoutedEventArgs e)
        {
            if (e != null)
            {
                RoutedUICommand uic = e.Command as RoutedUICommand;
                if (CommandBinding_ExecutedCmd(uic))
                {
                    e.Handled = true;
                }
            }
        }
        /// <summary>
        /// Maps a function key to a command, or returns null. F3 and F9 to F12 depend on the scope
        /// state. If their condition fails, the result is null and the study-type branches are not
        /// tried. Any other key, F5 to F7 included, reaches the study-type branches, where F5, F6
        /// and F7 map to the Doppler, PVR and segmental pressure commands for a Lower or Upper
        /// study.
        /// </summary>
        public RoutedUICommand? CommandBinding_MapInputKey(Key key)
        {
            if (key == Key.F3)
            {
                if (IsToggleWaveActive)
                {
                    return cmdView.ToggleWave;
                }
            }
            else if (key == Key.F9)
            {
                if (IsScopeActive)
                {
                    return cmdView.RunFreeze;
                }
            }
            else if (key == Key.F10)
            {
                if (IsScopeActive)
                {
                    return cmdView.SaveEdit;
                }
            }
            else if (key == Key.F11)
            {
                if (IsInflateActive)
                {
                    return cmdView.Inflate;
                }
            }
            else if (key == Key.F12)
            {
                if (IsScopeActive)
                {
                    return cmdView.Deflate;
                }
            }
            else if (App.Controller.Model.Study.StudyRec.StudyType == eStudyType.Lower)
            {
                if (key == Key.F5)
                {
                    return cmdView.lDoppler;
                }
                else if (key == Key.F6)
                {
                    return cmdView.lPVR;
                }
                else if (key == Key.F7)
                {
                    return cmdView.lSegPressures;
                }
            }
            else if (App.Controller.Model.Study.StudyRec.StudyType == eStudyType.Upper)
            {
                if (key == Key.F5)
                {
                    return cmdView.uDoppler;
                }
                else if (key == Key.F6)
                {
                    return cmdView.uPVR;
                }
                else if (key == Key.F7)
                {
                    return cmdView.uSegPressures;
                }
            }
            return null;
        }
        /// <summary>
        /// Dispatches a scope command to its handler. It returns true when the command was
        /// recognised and false otherwise, and the FKey executed handler uses that result to set
        /// Handled.
        /// </summary>
        public bool CommandBinding_ExecutedCmd(RoutedUICommand uic)
        {
            if (uic == cmdView.ToggleWave)
            {
                CommandBinding_ExecutedToggleWave();
            }
            else if (uic == cmdView.Spectral)
            {
                CommandBinding_ExecutedSettings();
            }
            else if (uic == cmdView.Inflate)
            {
                CommandBinding_ExecutedInflate();
            }
            else if (uic == cmdView.Deflate)
            {
                CommandBinding_ExecutedDeflate();
            }
            else if (uic == cmdView.RunFreeze)
            {
                CommandBinding_ExecutedRunFreeze();
            }
            else if (uic == cmdView.SaveEdit)
            {
                CommandBinding_ExecutedSaveEdit();
            }
            else if (uic == cmdView.PositionUp)
            {
                CommandBinding_ExecutedPositionUp();
            }
            else if (uic == cmdView.PositionDn)
            {
                CommandBinding_ExecutedPositionDn();
            }
            else if (uic == cmdView.SizeAuto)
            {
                CommandBinding_ExecutedSizeAuto();
            }
            else if (uic == cmdView.SizeUp)
            {
                CommandBinding_ExecutedSizeUp();
            }
            else if (uic == cmdView.SizeDn)
            {
                CommandBinding_ExecutedSizeDn();
            }
            else if (uic == cmdView.DeleteWave)
            {
                CommandBinding_ExecutedDeleteWave();
            }
            else if (uic == cmdView.VolUp)
            {
                CommandBinding_ExecutedVolUp();
            }
            else if (uic == cmdView.VolDn)
            {
                CommandBinding_ExecutedVolDn();
            }
            else if (uic == cmdView.VolMute)
            {
                CommandBinding_ExecutedVolMute();
            }
            else if (uic == cmdView.Invert)
            {
                CommandBinding_ExecutedInvert();
            }
            else
            {
                return false;
            }
            return true;
        }
        private void RefreshTest()
        {
            if (_ICtlTest != null) _ICtlTest.AddSiteRows(Study, Test);
        }
        private void UpdateScopeViews()
        {
            if (Test != null)
            {
                // ChannelsMax comes from the current test, and nothing happens when there is no
                // test.
                CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax = (Test == null) ? 2
                : Test.GetChannelsMax();
            }
        }
        public void UpdateCtlWithFocus()
        {
            if (_ICtlTest != null) _ICtlTest.UpdateCtlWithFocus();
        }
        /// <summary>
        /// After the scope changes its channel count, the hosted control updates whichever of its
        /// controls has focus, so the new layout is reflected.
        /// </summary>
        private void SetChannelsCount()
        {
            CGlobalsLORSADEX.ScopeWindow.SetChannelsCount();
            UpdateCtlWithFocus();
        }
        private void CommandBinding_ExecutedToggleWave()
        {
            // Switches the channel count for the current acquire mode between 1 and ChannelsMax.
            // For example, with a count of 2 it becomes 1, and with a count of 1 and ChannelsMax 4
            // it becomes 4. In any other mode the method returns without touching the scope.
            switch (CGlobalsLORSADEX.ScopeWindow.ViewModel.AcquireMode)
            {
                case eAcquireMode.Pressure:
                    CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountPressure = CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountPressure > 1 ? 1 : CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax; break;
                case eAcquireMode.Wave:
                    CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountWave = CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountWave > 1 ? 1 : CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax; break;
                case eAcquireMode.Temperature:
                    CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountTemperature = CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountTemperature > 1 ? 1 : CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax; break;
                default: return;
            }
            SetChannelsCount();
        }
        private void CommandBinding_ExecutedSettings()
        {
        }
        private void CommandBinding_ExecutedInflate()
        {
            CGlobalsLORSADEX.ScopeWindow.Inflate();
        }
        private void CommandBinding_ExecutedDeflate()
        {
            CGlobalsLORSADEX.ScopeWindow.Deflate();
        }
        private void SetRunFreeze(bool frozen)
        {
            CGlobalsLORSADEX.ScopeWindow.SetRunFreeze(frozen);
        }
        /// <summary>
        /// The hosted control does the toggle; the frozen state is read back from the scope
        /// afterwards.
        /// </summary>
        private void ToggleRunFreeze()
        {
            if (_ICtlTest != null) _ICtlTest.ToggleRunFreeze();
        }
        /// <summary>
        /// Puts the scope into edit mode and sets its frozen-key channel mask. The first argument
        /// is 3 when more than one channel is shown in Wave mode, and 1 otherwise.
        /// </summary>
        private void DoDlgScopeEdit()
        {
            CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = true;
            if (CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCount > 1 && CGlobalsLORSADEX.ScopeWindow.ViewModel.AcquireMode == eAcquireMode.Wave)
            {
                CGlobalsLORSADEX.ScopeWindow.SetFrozenKeyChannelMask(3, 1);
            }
            else
            {
                CGlobalsLORSADEX.ScopeWindow.SetFrozenKeyChannelMask(1, 1);
            }
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // Alt combinations arrive as Key.System, so the real key is read from SystemKey.
            Key key = e.Key == Key.System ? e.SystemKey : e.Key;
            ModifierKeys modifiers = e.KeyboardDevice.Modifiers;
            // In edit mode the scope sees each key first, and if it consumes the key, nothing else
            // does. If it does not, Escape leaves edit mode through the same path as the SaveEdit
            // command.
            if (CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode)
            {
                e.Handled = CGlobalsLORSADEX.ScopeWindow.ProcessFrozenKey(key, modifiers, e.IsRepeat);
                if (e.Handled)
                {
                    return;
                }
                if (key == Key.Escape)
                {
                    CommandBinding_ExecutedSaveEdit();
                    e.Handled = true;
                    return;
                }
            }
            // Zero on either the main row or the numeric keypad toggles mute, but only while the
            // volume control is visible.
            if (key == Key.D0 || key == Key.NumPad0)
            {
                if (CanExecuteVolKey)
                {
                    CommandBinding_ExecutedVolMute();
                    e.Handled = true;
                }
            }
            // The base handler runs only for keys not consumed above, so consumed keys do not
            // reach the default handling.
            if (!e.Handled)
            {
                base.OnPreviewKeyDown(e);
            }
        }
        /// <summary>
        /// Toggles run/freeze through the hosted control. Freezing enters edit mode and running
        /// leaves it, so edit mode follows the frozen state.
        /// </summary>
        public void CommandBinding_ExecutedRunFreeze()
        {
            ToggleRunFreeze();
            if (CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen)
            {
                DoDlgScopeEdit();
            }
            else
            {
                CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = false;
            }
        }
        /// <summary>
        /// If edit mode is off and saved waves exist, this enters edit mode. Otherwise it ends edit
        /// mode, makes sure the scope is frozen, saves the hosted control and then awaits the quick
        /// study write. Because the method is async void, callers continue before the write
        /// finishes, and an exception thrown by the write is not returned to them.
        /// </summary>
        private async void CommandBinding_ExecutedSaveEdit()
        {
            if (!CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode && CGlobalsLORSADEX.ScopeWindow.ViewModel.SavedWaves)
            {
                DoDlgScopeEdit();
            }
            else
            {
                CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = false;
                if (!CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen)
                {
                    CGlobalsLORSADEX.ScopeWindow.SetRunFreeze(true);
                }
                if (_ICtlTest != null)
                {
                    _ICtlTest.Save();

                    await CFilerQuick.StudyWriteQuickAsync(this.Study, CGlobalsLORSADEX.DirLORSADEX);

                    // After the write, if the scope is running and the modality is NIBP, inflation
                    // starts again.
                    if (!CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen && CGlobalsLORSADEX.ScopeWindow.ViewModel.Modality == eModule.NIBP)
                    {
                        CommandBinding_ExecutedInflate();
                    }
                }
            }
        }
        private void CommandBinding_ExecutedPositionUp()
        {
            CGlobalsLORSADEX.ScopeWindow.PositionUpdate(CGlobalsLORSADEX.ScopeWindow.CheckPositionModifiers(ModifierKeys.None, false));
        }
        private void CommandBinding_ExecutedPositionDn()
        {
            // Same step as PositionUp, with the sign negated to move the other way.
            CGlobalsLORSADEX.ScopeWindow.PositionUpdate(-CGlobalsLORSADEX.ScopeWindow.CheckPositionModifiers(ModifierKeys.None, false));
        }
        /// <summary>
        /// While the scope is running, sizing is delegated to it. While frozen, each site's NIBP
        /// wave with a matching modality is auto-scaled, and the smallest result is applied to all
        /// of them.
        /// </summary>
        private void CommandBinding_ExecutedSizeAuto()
        {
            if (!CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen)
            {
                CGlobalsLORSADEX.ScopeWindow.SizeAuto();
                return;
            }
            if (Test != null && Test.Sites != null)
            {
                // autoM starts at 2.0, which is outside the accepted range below. If no wave
                // contributes a scale, nothing is changed.
                double autoM = 2.0;
                int GridSizeHeightMM = CGlobalsLORSADEX.ScopeWindow.ViewModel.GridSizeHeightMM;
                List<CSite> Sites = Test.Sites;
                eModule modality = CGlobalsLORSADEX.ScopeWindow.ViewModel.Modality;
                foreach (CSite Site in Sites)
                {
                    CWaves SiteWaves = Test.GetSiteWaves(Study, Site, 0, eAcquireMode.Wave);
                    if (SiteWaves != null)
                    {
                        CWave Wave = SiteWaves.GetWave(eModality.NIBP);
                        if (Wave != null && CModule.IsModuleMatch(modality, Wave.Modality))
                        {
                            double autoScale = SiteWaves.AutoScale(GridSizeHeightMM, true);
                            // Scales of 3.0 or more are ignored, and the rest are clamped to 0.1
                            // to 1.0. For example, results of 0.5, 1.7 and 4.0 give 0.5, 1.0 and
                            // nothing, so autoM becomes 0.5.
                            if (autoScale < 3.0)
                            {
                                if (autoScale > 1.0)
                                {
                                    autoScale = 1.0;
                                }
                                else if (autoScale < 0.1)
                                {
                                    autoScale = 0.1;
                                }
                                if (autoM > autoScale)
                                {
                                    autoM = autoScale;
                                }
                            }
                        }
                    }

                }
                // The minimum is applied only if it lies strictly between 0.02 and 1.01. Clamped
                // values always fall in that range, so this fails only when no wave contributed.
                if (autoM > 0.02 && autoM < 1.01)
                {
                    foreach (CSite Site2 in Sites)
                    {
                        CWaves SiteWaves2 = Test.GetSiteWaves(Study, Site2, 0, eAcquireMode.Wave);
                        if (SiteWaves2 != null)
                        {
                            CWave Wave2 = SiteWaves2.GetWave(eModality.NIBP);
                            if (Wave2 != null && CModule.IsModuleMatch(modality, Wave2.Modality))
                            {
                                Wave2.Scale = autoM;
                            }
                        }
                    }
                    if (_ICtlTest != null) _ICtlTest.UpdateControlsData();
                    // Focus is restored through the dispatcher after the control data has been
                    // refreshed.
                    LoadCompleteRequest(SetFocus);
                }
            }

        }
        private void CommandBinding_ExecutedSizeUp()
        {
            CGlobalsLORSADEX.ScopeWindow.SizeUpdate(CGlobalsLORSADEX.ScopeWindow.CheckSizeModifiers(ModifierKeys.None, false));
            if (_ICtlTest != null) _ICtlTest.UpdateControlsData();

        }
        private void CommandBinding_ExecutedSizeDn()
        {
            // Same step as SizeUp, negated to shrink. The hosted control then refreshes so it
            // matches the new scale.
            CGlobalsLORSADEX.ScopeWindow.SizeUpdate(-CGlobalsLORSADEX.ScopeWindow.CheckSizeModifiers(ModifierKeys.None, false));
            if (_ICtlTest != null) _ICtlTest.UpdateControlsData();
        }
        private void CommandBinding_ExecutedVolUp()
        {
            // While muted, the step is 0, so the volume is set to its current value.
            CGlobalsLORSADEX.ScopeWindow.SetVolume(CGlobalsLORSADEX.ScopeWindow.ViewModel.Volume + (CGlobalsLORSADEX.ScopeWindow.ViewModel.Mute ? 0 : 1));
        }
        private void CommandBinding_ExecutedVolDn()
        {
            CGlobalsLORSADEX.ScopeWindow.SetVolume(CGlobalsLORSADEX.ScopeWindow.ViewModel.Volume - (CGlobalsLORSADEX.ScopeWindow.ViewModel.Mute ? 0 : 1));
        }
        private void CommandBinding_ExecutedVolMute()
        {
            CGlobalsLORSADEX.ScopeWindow.ToggleMute();
        }
        private void CommandBinding_ExecutedInvert()
        {
            CGlobalsLORSADEX.ScopeWindow.ToggleInvert();
            if (_ICtlTest != null) _ICtlTest.UpdateControlsData();
        }
        private delegate void LoadDelegate();
        /// <summary>
        /// Queues the target at Loaded priority, which lets pending work of higher priority such as
        /// layout and rendering run first.
        /// </summary>
        private void LoadCompleteRequest(LoadDelegate target)
        {
            base.Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new LoadDelegate(target));
        }
        private void CommandBinding_ExecutedDeleteWave()
        {
            if (_ICtlTest != null) _ICtlTest.Delete();
        }

        private void View_PreviewKeyDown(object sender, KeyEventArgs e)
        {
            // Enter handling in the preview stage is left to the shared view helper.
            View.ViewHelper.PreviewKeyDown_Enter(sender, e);
        }
        
    }

}
