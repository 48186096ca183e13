/*
 * Coordinates the application's top-level views, medical device status and keyboard or remote
 * input. Init wires the model, the scope window and device callbacks. CreatePrimaryViewModel then
 * builds the study, data and report views, each paired with a view model and a controller that
 * hooks its commands. The SetActiveView methods switch which view the main window shows. Key
 * presses from the window and commands from a remote both go through one key-matching routine,
 * which runs the first bound command that fits. Device events are moved onto the UI dispatcher
 * before they refresh device, battery and calibration fields in the model.
 */
using System;
using System.Collections.Generic;
using System.Text.Json;
using System.Text.Json.Serialization;
using System.Windows;
using System.Windows.Input;
using Microsoft.Win32;
using lorsadex.scope;
using lorsadex.Common;
using lorsadex.data.study;
using lorsadex.View;
using lorsadex.ViewModel;
using drabetia.share.utils;

#pragma warning disable CS8604 //Possible null reference argument.
#pragma warning disable CS8602 // Dereference of a possibly null reference.
#pragma warning disable CS8618
#pragma warning disable CS8625

namespace lorsadex.Controller
{
    /// <summary>
    /// Owns the model, the root view model, every view controller, and the glue between them. Only
    /// Init and the Create methods assign these members.
    /// </summary>
    public class PrimaryController
    {
        public PrimaryController() 
        { 
        }

        /// <summary>
        /// Must run before CreatePrimaryViewModel, because CreateDataView reads
        /// CGlobalsLORSADEX.ScopeWindow, which is created here.
        /// </summary>
        public void Init()
        {
            this.MainWindow = System.Windows.Application.Current.MainWindow as mainWindow;

            this.Model = new lorsadex.Model.PrimaryModel();
            // Wired before any study can be set, so every later study or study-type change reaches
            // the menu and data controllers.
            this.Model.OnStudy_OR_StudyTypeChanged = RaiseStudy_OR_StudyTypeChanged;

            CMedDevices.Init(CGlobalsLORSADEX.DirLORSADEX.DirSettings);
            CMedDevices.GridSizeHeightMM = CGlobalsLORSADEX.ConfigSettings.ConfigScope.GridSizeHeightMM;
            // CreateDataView and OnPreviewKeyDown read CGlobalsLORSADEX.ScopeWindow, so they depend on
            // Init having created it.
            CGlobalsLORSADEX.ScopeWindow = new scope.controls.ctlScopeWindow();                      //create scope window
            CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax = 2;
            CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelScale = 2;
            CGlobalsLORSADEX.ScopeWindow.OnScopeChanged = RaiseMenuDataChanged;

            // Remote and device callbacks may arrive off the UI thread; both handlers re-post
            // their work onto the dispatcher.
            CMedDevices.Remote.EventAddDataEnqueued(RemoteEventHandler); 
            CMedDevices.OnMedDevicesChanged = OnMedDevicesChanged;

            // These refreshes can run before the controllers exist; the Raise methods skip null
            // controllers for that reason.
            this.RefreshDeviceStatus();
            this.RefreshBatteryStatus();
            this.RefreshInflatorCalibrationStatus();
        }

        public mainWindow MainWindow { get; private set; }

        public lorsadex.Model.PrimaryModel Model { get; private set; }

        public lorsadex.ViewModel.PrimaryVM PrimaryVM { get; private set; }

        public DataController DataController { get; private set; }

        public MenuMainController MenuMainController { get; private set; }

        public MenuStudyCommonController MenuStudyCommonController { get; private set; }

        public MenuStudyTestController MenuStudyTestController { get; private set; }

        public ReportController ReportController { get; private set; }

        /// <summary>
        /// Makes sure devices are open, then runs the startup checks once: a warning when
        /// requirements are relaxed, and recovery of a study that was saved quickly and never
        /// closed.
        /// </summary>
        public void SetFirstTimeFocus()
        {
            this.VerifyMedDevicesOpen();

            if (CVerifyStartup.TestsPass)
            {
                if (CVerifyStartup.IsOK_UseMinRequirements)
                { 
                    //LORSADEX-16   PLT-12575
                    MessageBox.Show("Configured for Demo. Requirements have been relaxed.", "LORSADEX", MessageBoxButton.OK, MessageBoxImage.Warning);
                }

                // A non-null result means a study was left over; it is loaded into the model after
                // the user is told.
                CStudy? study = lorsadex.data.filer.CFilerQuick.StudyReadQuick(CGlobalsLORSADEX.DirLORSADEX);
                if (study != null)
                {
                    MessageBox.Show(
"An unsaved study has been retrieved.\n" +
"This should not happen under normal conditions.\n" +
"Please call 800.555.0100 for assistance.", "LORSADEX Current Study");

                    this.Model.SetStudy(study);
                }
            }
        }

        /// <summary>
        /// Only the study view has a default focus target; for the data or report view this does
        /// nothing.
        /// </summary>
        public void SetDefaultFocus()
        {
            if (this.PrimaryVM.ActiveView is lorsadex.View.StudyView)
            {
                (this.PrimaryVM.ActiveView as lorsadex.View.StudyView).ViewModel.MenuMainView.SetDefaultFocus();
            }
        }

        /// <summary>
        /// Each SetActiveView method clears the window's ViewModel first and assigns the same
        /// PrimaryVM again at the end, so the window gets it anew once ActiveView and the
        /// controllers are in their new state. These methods need CreatePrimaryViewModel to have
        /// run, since DataController and ReportController are created there.
        /// </summary>
        public void SetActiveViewStudy()
        { 
            this.MainWindow.ViewModel = null;
            // Resets the data controller to test type zero when leaving the data view.
            this.DataController.SetActiveViewData((eTestType)0);
            this.PrimaryVM.ActiveView = this.PrimaryVM.StudyView;
            this.MainWindow.ViewModel = this.PrimaryVM;
            SetDefaultFocus();
        }

        public void SetActiveViewData(eTestType TestType)
        {
            this.MainWindow.ViewModel = null;
            this.PrimaryVM.ActiveView = this.PrimaryVM.DataView;
            this.DataController.SetActiveViewData(TestType);
            this.MainWindow.ViewModel = this.PrimaryVM;
        }

        public void SetActiveViewReport(CStudy study)
        { 
            this.MainWindow.ViewModel = null;
            this.DataController.SetActiveViewData((eTestType)0);
            this.ReportController.SetActiveView(study);
            this.PrimaryVM.ActiveView = this.PrimaryVM.ReportView;
            this.MainWindow.ViewModel = this.PrimaryVM;
        }

        /// <summary>
        /// Thresholds in hundredths of a volt, in ascending order, because BatteryPercent_12VSLA
        /// scans them against the voltage times 100. Reaching entry i but not entry i+1 maps to
        /// i*10 percent plus a share of the next 10 percent.
        /// </summary>
        public static int[] BatteryPercentTable_12VSLA = { 1050, 1131, 1158, 1175, 1190, 1206, 1220, 1232, 1242, 1250, 1270 };

        /// <summary>
        /// Invoked by the model whenever the study or the study type changes. Null checks let this
        /// run before the Create methods have built the controllers.
        /// </summary>
        public void RaiseStudy_OR_StudyTypeChanged()
        {
            if (this.MenuStudyCommonController != null)
            {
                this.MenuStudyCommonController.RaiseCanExecuteChanged();
            }

            if (this.MenuStudyTestController != null)
            {
                this.MenuStudyTestController.RaiseCanExecuteChanged();
            }

            if (this.DataController != null)
            {
                this.DataController.RaiseStudy_OR_StudyTypeChanged();
            }

            RaiseMenuDataChanged();
        }

        /// <summary>
        /// Asks the main-menu and data commands to re-query CanExecute. The scope window also calls
        /// it whenever the scope changes.
        /// </summary>
        public void RaiseMenuDataChanged()
        {
            if (this.MenuMainController != null)
            {
                this.MenuMainController.RaiseCanExecuteChanged();
            }

            if (this.DataController != null)
            {
                this.DataController.RaiseCanExecuteChanged();
            }
        }
        /// <summary>
        /// Builds the three top-level views in order. As a side effect it creates DataController,
        /// ReportController and the three menu controllers.
        /// </summary>
        internal lorsadex.ViewModel.PrimaryVM CreatePrimaryViewModel()
        {
            this.PrimaryVM = new lorsadex.ViewModel.PrimaryVM(this);
            this.PrimaryVM.StudyView = CreateStudyView();
            this.PrimaryVM.DataView = CreateDataView();
            this.PrimaryVM.ReportView = CreateReportView();

            return this.PrimaryVM;
        }

        internal lorsadex.View.StudyView CreateStudyView()
        { 
            lorsadex.ViewModel.StudyVM vm = new lorsadex.ViewModel.StudyVM(this);
            // The study view model's InputBindingsList also collects the main-menu and
            // study-common bindings below. OnPreviewKeyDown searches this list while the study
            // view is active.
            vm.AddInputBindings(vm.InputBindingsList);

            lorsadex.View.StudyView view = new lorsadex.View.StudyView();
            vm.OTS_View = new lorsadex.View.OTS_View();
            view.ViewModel = vm;

            vm.MenuMainView = CreateMenuMainView(view);
            vm.MenuStudyCommonView = CreateMenuStudyCommonView(view);
            // The study-test menu gets a controller but adds no key bindings to the study view's
            // list.
            vm.MenuStudyTestView = CreateMenuStudyTestView();

            return view;
        }

        internal lorsadex.View.DataView CreateDataView() 
        {
            lorsadex.ViewModel.DataVM vm = new lorsadex.ViewModel.DataVM(this);
            vm.AddInputBindings(vm.InputBindingsList);

            lorsadex.View.DataView view = new lorsadex.View.DataView();
            view.ViewModel = vm;

            this.DataController = new DataController(this);
            this.DataController.HookCommands(vm);

            // Shares the single scope window's view model, so the data view shows the scope
            // created in Init.
            vm.ScopeViewVM = CGlobalsLORSADEX.ScopeWindow.ViewModel;
            vm.MenuDataCommonView = new MenuDataCommonView() { ViewModel = vm };

            return view;
        }

        internal lorsadex.View.ReportView CreateReportView()
        {
            lorsadex.ViewModel.ReportVM vm = new lorsadex.ViewModel.ReportVM(this);
            vm.AddInputBindings(vm.InputBindingsList);

            lorsadex.View.ReportView view = new lorsadex.View.ReportView();
            view.ViewModel = vm;
            // The view model keeps a reference back to its view, which the other views do not.
            vm.ReportView = view;

            this.ReportController = new ReportController(this);
            this.ReportController.HookCommands(vm);

            return view;
        }

        internal lorsadex.View.MenuMainView CreateMenuMainView(lorsadex.View.StudyView owner)
        { 
            lorsadex.ViewModel.MenuMainVM vm = new lorsadex.ViewModel.MenuMainVM(this);
            // Registers the menu's bindings in the owning study view's list rather than its own,
            // so they work while the study view is active.
            vm.AddInputBindings(owner.ViewModel.InputBindingsList);

            this.MenuMainController = new MenuMainController(this);
            this.MenuMainController.HookCommands(vm);

            lorsadex.View.MenuMainView view = new lorsadex.View.MenuMainView();
            view.ViewModel = vm; 
            return view;
        }

        internal lorsadex.View.MenuStudyCommonView CreateMenuStudyCommonView(lorsadex.View.StudyView owner) 
        {
            lorsadex.ViewModel.MenuStudyCommonVM vm = new lorsadex.ViewModel.MenuStudyCommonVM(this);
            vm.AddInputBindings(owner.ViewModel.InputBindingsList);

            this.MenuStudyCommonController = new MenuStudyCommonController(this);
            this.MenuStudyCommonController.HookCommands(vm);

            lorsadex.View.MenuStudyCommonView view = new lorsadex.View.MenuStudyCommonView();
            view.ViewModel = vm;

            return view;
        }

        internal lorsadex.View.MenuStudyTestView CreateMenuStudyTestView()
        {
            lorsadex.ViewModel.MenuStudyTestVM vm = new lorsadex.ViewModel.MenuStudyTestVM(this);

            this.MenuStudyTestController = new MenuStudyTestController(this);
            this.MenuStudyTestController.HookCommands(vm);

            lorsadex.View.MenuStudyTestView view = new lorsadex.View.MenuStudyTestView();
            view.ViewModel = vm;

            return view;
        }

        /// <summary>
        /// Clears the current study, saves the filer index, then closes devices. Any exception is
        /// logged and not rethrown. An exception before MedDevicesClose skips that step.
        /// </summary>
        internal void Shutdown()
        {
            try
            {
                if (this.Model != null)
                {
                     this.Model.SetStudy((CStudy)null);
                    if (this.Model?.FilerIndex != null)
                    {
                        this.Model.FilerIndex.SaveIndex();
                    }
                }

                MedDevicesClose(); 
            }
            catch (Exception ex)
            { 
                CLogger.Log.Error(ex);
            }
        }

        public SimpleCommand LastCommand { get; set; }

        /// <summary>
        /// Triggers the CanExecute refresh even when no primary device is found. In that case the
        /// model's device fields keep their previous values.
        /// </summary>
        private void RefreshDeviceStatus()
        {
            RaiseMenuDataChanged(); // For EditMode
            IMedDevice? device = CMedDevices.GetMedDevicePrimaryActive(true);
            if (device != null)
            {
                this.Model.PrimaryDeviceModel = device.Model;
                this.Model.PrimaryDeviceSerial = device.Serial;
                this.Model.PrimaryDeviceSerialInternal = device.SerialInternal;
                this.Model.PrimaryDeviceFirmwareVersion = device.Version;
            }
        }

        /// <summary>
        /// Devices are only reopened when CMedDevices reports them closed. Closing first clears any
        /// partial state before CGlobalsLORSADEX.DevicesOpen.
        /// </summary>
        private void VerifyMedDevicesOpen() 
        {
            try
            {
                if (CMedDevices.IsOpen == false)
                {
                    this.MedDevicesClose();
                    CGlobalsLORSADEX.DevicesOpen();
                    this.RefreshDeviceStatus();
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        private void MedDevicesClose()
        {
            CGlobalsLORSADEX.DevicesClose();
        }

        /// <summary>
        /// Sends a right Control key press so that remote activity counts as user input for the
        /// system's idle timer. Failures are only logged.
        /// </summary>
        private void UpdateWindowsSleepTimer()
        {
            try
            {
                drabetia.share.win32.user32KeyBoard.SendKey((byte)0xA3); //VK_RCONTROL
            }
            catch (Exception ex)
            { 
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Injects a synthetic key-down and key-up pair through WPF's InputManager to the active
        /// input source, with timestamp 0. It does nothing if no source is active.
        /// </summary>
        public static void SendFakeKey(Key key)
        {
            try
            { 
            PresentationSource presentationSource = Keyboard.PrimaryDevice.ActiveSource;
            if (presentationSource != null)
            {
                    KeyEventArgs keyEventArgs = new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, key) { RoutedEvent = Keyboard.KeyDownEvent };
                    InputManager.Current.ProcessInput(keyEventArgs);

                    keyEventArgs = new KeyEventArgs(Keyboard.PrimaryDevice, presentationSource, 0, key) { RoutedEvent = Keyboard.KeyUpEvent };
                    InputManager.Current.ProcessInput(keyEventArgs);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
        }

        /// <summary>
        /// Returns true when the study already has data for this test type. Otherwise it returns
        /// true when the type is valid for the study type and either no test configuration exists
        /// or that configuration shows the test. It returns false with no study, record or test
        /// list, and on any exception.
        /// </summary>
        internal bool OnCanExecuteTest(eTestType testType)
        { 
            try
            {
                CStudy? study = this.Model.Study;
                if (study != null && study.StudyRec != null && study.Tests != null)
                {
                    lorsadex.data.config.CConfigTests? configTests = CGlobalsLORSADEX.ConfigSettings.ConfigTests;

                    if (study.Tests.HasData(testType) || 
                       (CTest.IsTestTypeValidForStudyType(testType, this.Model.GetStudyType()) && (configTests == null || configTests.IsTestVisible(testType))))
                    {
                        return true;
                    }
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }

            return false;
        }

        /// <summary>
        /// Window entry point for key presses. Events already handled are left alone, and the
        /// result of the matching routine decides whether the event is marked handled.
        /// </summary>
        internal void OnPreviewKeyDown(KeyEventArgs e) {

            try
            {
                if ((e == null) || e.Handled)
                {
                    return;
                }

                // With Alt held, WPF reports Key.System and puts the real key in SystemKey. Using
                // SystemKey lets gestures such as Alt+A match.
                Key key = e.Key == Key.System ? e.SystemKey : e.Key;
                ModifierKeys modifierKeys = e.KeyboardDevice.Modifiers;

                e.Handled = OnPreviewKeyDown(key, modifierKeys, e.IsRepeat);
            }
            catch (Exception ex)
            {
                CLogger.LogEcho.Error(ex);
            }
        }

        /// <summary>
        /// Shared by the window and the remote. Returns true once a command runs. In scope edit
        /// mode the scope window gets the key first. Otherwise the active view's binding lists are
        /// searched in order, and the first binding that matches runs. ActiveView must be a
        /// FrameworkElement for this lookup.
        /// </summary>
        internal bool OnPreviewKeyDown(Key key, ModifierKeys modifierKeys, bool IsRepeat)
        {
            if (CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode && CGlobalsLORSADEX.ScopeWindow.ProcessFrozenKey(key, modifierKeys, IsRepeat))
            {
                return true;
            }

            List<List<InputBinding>> inputBindingsList = ((this.PrimaryVM.ActiveView as FrameworkElement).DataContext as lorsadex.ViewModel.RootVM)?.InputBindingsList;
            if (inputBindingsList != null)
            {
                foreach (List<InputBinding> inputBindings in inputBindingsList)
                {
                    if (inputBindings == null)
                    {
                        continue;
                    }

                    foreach (InputBinding inputBinding in inputBindings)
                    {
                        if ((inputBinding != null) && (inputBinding.Command != null))
                        {
                            SimpleCommand? simpleCommand = inputBinding.Command as SimpleCommand;
                            // Bindings whose command cannot currently execute are skipped, so a
                            // later binding with the same gesture can still match.
                            if ((simpleCommand != null) && simpleCommand.CanExecute && (simpleCommand.OnExecute != null))
                            {
                                KeyGesture? keyGesture = inputBinding.Gesture as KeyGesture;
                                if (keyGesture != null)
                                {
                                    // A NumPad0 gesture also accepts the main-row D0 key, but a D0
                                    // gesture does not accept NumPad0.
                                    if (keyGesture.Key == key ||
                                        (keyGesture.Key == Key.NumPad0 && Key.D0 == key))
                                    {
                                        // Modifiers must match exactly. For example, a
                                        // Ctrl+OemPlus binding does not fire for a plain OemPlus,
                                        // which is VolumeU from the remote.
                                        if (keyGesture.Modifiers == modifierKeys)
                                        {
                                            simpleCommand.OnExecute?.Invoke(inputBinding.CommandParameter);
                                            return true;
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Posted at Send priority, the highest dispatcher priority, so remote commands run ahead
        /// of other queued UI work.
        /// </summary>
        private void RemoteEventHandler(object? sender, scope.CRemoteEventArgs args)
        {
            App.Current.Dispatcher.InvokeAsync(() => RemoteEventHandlerComplete(args), System.Windows.Threading.DispatcherPriority.Send);
        }

        /// <summary>
        /// Turns a remote command into a key and modifiers, then offers it to the bindings.
        /// Unmatched Tab and navigation keys fall back to focus moves or synthetic key presses, and
        /// other unmatched keys are dropped.
        /// </summary>
        private void RemoteEventHandlerComplete(scope.CRemoteEventArgs args)
        {
            Key key = Key.None;
            ModifierKeys modifierKeys = ModifierKeys.None;
            UpdateWindowsSleepTimer();
            
            switch (args.RemoteCommand)
            {
                case eRemoteCommand.Inflate: key = Key.F11; break; //Key_BSU_Start_V2
                case eRemoteCommand.Deflate: key = Key.F12; break; //Key_BSU_Stop_V2
                case eRemoteCommand.Save: key = Key.F10; break; //Key_BSU_Calibrate_V2
                case eRemoteCommand.Freeze: key = Key.F9; break; //Key_BSU_AutoSize_V2
                case eRemoteCommand.PositionU: key = Key.PageUp; break; //Key_BSU_Up
                case eRemoteCommand.PositionD: key = Key.PageDown; break; //Key_BSU_Down
                case eRemoteCommand.AutoSizePosition: key = Key.A; modifierKeys = ModifierKeys.Alt; break; //Key_BSU_START_V2
                case eRemoteCommand.SizeU: key = Key.OemPlus; modifierKeys = ModifierKeys.Control; break; //Key_BSU_Right
                case eRemoteCommand.SizeD: key = Key.OemMinus; modifierKeys = ModifierKeys.Control; break; //Key_BSU_Left
                case eRemoteCommand.Mute: key = Key.Back; break; //Key_BSU_Imp
                case eRemoteCommand.VolumeU: key = Key.OemPlus; break; //CrossFire Big Volume Button. Up. (Used for Speaker Volume)
                case eRemoteCommand.VolumeD: key = Key.OemMinus; break; //CrossFire Small Volume Button. Down. (Used for Speaker Volume)
                case eRemoteCommand.F5: key = Key.F5; break; //CrossFire Bring up menu
                case eRemoteCommand.F6: key = Key.F6; break;
                case eRemoteCommand.F7: key = Key.F7; break;
                case eRemoteCommand.F8: key = Key.F8; break;
                case eRemoteCommand.TabRight: key = Key.Tab; break;
                case eRemoteCommand.TabLeft: key = Key.Tab; modifierKeys = ModifierKeys.Shift; break;
                // Commands not listed leave the method here, before the sleep-timer key is the
                // only effect. The position of default among the cases does not change which case
                // matches.
                default: return;
                case eRemoteCommand.Escape: key = Key.Escape; break;
                case eRemoteCommand.Enter: key = Key.Enter; break;
                case eRemoteCommand.ArrowU: key = Key.Up; break;
                case eRemoteCommand.ArrowD: key = Key.Down; break;
                case eRemoteCommand.ArrowR: key = Key.Right; break;
                case eRemoteCommand.ArrowL: key = Key.Left; break;
            }

            // IsRepeat is passed through so the scope's frozen-key handling can treat held remote
            // buttons as repeats.
            if (OnPreviewKeyDown(key, modifierKeys, args.IsRepeat))
            {
                return;
            }

            // The app is brought to the top first so the focus move or synthetic key reaches its
            // window rather than another application.
            if (key == Key.Tab)
            {
                App.MakeAppTopMost();
                if ((modifierKeys & ModifierKeys.Shift) == 0)
                {
                    MoveFocusNext();
                }
                else
                {
                    MoveFocusPrevious();
                }
            }
            else if ((key == Key.Escape) || (key == Key.Enter) || (key == Key.Up) || (key == Key.Down) || (key == Key.Left) || (key == Key.Right))
            {
                App.MakeAppTopMost();
                SendFakeKey(key);
            }
        }

        public static void MoveFocusNext()
        {
            MoveFocus(FocusNavigationDirection.Next);
        }

        public static void MoveFocusPrevious()
        {
            MoveFocus(FocusNavigationDirection.Previous);
        }

        /// <summary>
        /// Does nothing when the focused element is not a UIElement. Whether the move succeeded is
        /// ignored.
        /// </summary>
        public static void MoveFocus(FocusNavigationDirection focusNavigationDirection) // FocusNavigationDirection.Next or FocusNavigationDirection.Previous
        {
            if (Keyboard.FocusedElement is UIElement element)
            {
                _ = element.MoveFocus(new TraversalRequest(focusNavigationDirection));
            }
        }

        /// <summary>
        /// Device events are posted at Background priority, so they run after pending input and
        /// rendering work.
        /// </summary>
        private void OnMedDevicesChanged(eMedDevicesChanged MedDevicesChanged)
        {
            App.Current.Dispatcher.InvokeAsync(() => OnMedDevicesChangedComplete(MedDevicesChanged), System.Windows.Threading.DispatcherPriority.Background);
        }

        /// <summary>
        /// Change kinds not listed here are ignored.
        /// </summary>
        private void OnMedDevicesChangedComplete(eMedDevicesChanged MedDevicesChanged)
        {
            switch (MedDevicesChanged)
            { 
                case eMedDevicesChanged.Status:
                    RefreshDeviceStatus();
                    break;

                case eMedDevicesChanged.StatusBattery:
                    RefreshBatteryStatus();
                    break;

                case eMedDevicesChanged.StatusInflatorCalibration:
                    RefreshInflatorCalibrationStatus();
                    break;
            }
        }

        /// <summary>
        /// A missing device is shown the same as an uncalibrated inflator: red.
        /// </summary>
        private void RefreshInflatorCalibrationStatus()
        {
            IMedDevice? device = CGlobalsLORSADEX.GetMedDevicePrimaryActive();
            if(device != null && device.IsCalibratedInflator)
            {
                this.Model.InflateForeground = System.Windows.Media.Brushes.Black;
            }
            else
            {
                this.Model.InflateForeground = System.Windows.Media.Brushes.Red;
            }
        }

        /// <summary>
        /// If the charger voltage exceeds the battery voltage, only the charger text is shown, in
        /// green. Otherwise the battery voltage and percent are shown, and the colour depends on
        /// the percent: 100 green, 70 to 99 black, 50 to 69 yellow, below 50 red. With no device,
        /// both texts are empty and the colours keep their previous values.
        /// </summary>
        private void RefreshBatteryStatus()
        {
            IMedDevice? device = CGlobalsLORSADEX.GetMedDevicePrimaryActive();
            if(device == null)
            { 
                this.Model.Battery = string.Empty;
                this.Model.Charger = string.Empty;
                return;
            }

            if(device.Charger > device.Battery)
            {
                this.Model.Charger = String.Format("{0:f2} Volts", device.Charger);
                this.Model.ChargerForeground = System.Windows.Media.Brushes.Green;
                this.Model.Battery = string.Empty;
                return;
            }

            this.Model.Charger = "Not Plugged In";
            // Copies BatteryForeground before it is recomputed below, so the charger text takes
            // the colour set by the previous refresh.
            this.Model.ChargerForeground = this.Model.BatteryForeground;
            int percent = BatteryPercent_12VSLA(device.Battery);
            this.Model.Battery = string.Format("{0:f2} Volts ({1}%)", device.Battery, percent);

            float battery = device.Battery;
            if (percent >= 100)
            {
                this.Model.BatteryForeground = System.Windows.Media.Brushes.Green;
            }
            else if (percent >= 70)
            {
                this.Model.BatteryForeground = System.Windows.Media.Brushes.Black;
            }
            else if(percent >= 50)
            {
                this.Model.BatteryForeground = System.Windows.Media.Brushes.Yellow;
            }
            else
            {
                this.Model.BatteryForeground = System.Windows.Media.Brushes.Red;
            }
        }

        /// <summary>
        /// Converts volts to a percent by linear interpolation between the table entries. The
        /// voltage is truncated to hundredths, so 11.999 V becomes 1199. For example, 12.00 V gives
        /// b=1200, and the scan stops at n=5 because 1200 &lt; 1206. Then c =
        /// 10*(1200-1190)/(1206-1190) = 100/16 = 6 with integer division, and the result is 4*10+6
        /// = 46. Below 1050, including negative input, the result is 0. At 1270 or above it is 100.
        /// </summary>
        public static int BatteryPercent_12VSLA(float batteryVoltage)
        {
            int b = (int)(batteryVoltage *100.0f);
            int n = 0;
            for (n = 0; n < BatteryPercentTable_12VSLA.GetLength(0); n++)
            {
                if (b < BatteryPercentTable_12VSLA[n])
                {
                    break;
                }
            }

            if(n <= 0) 
            { 
                return 0;
            }

            // The scan only runs past the end when b is at least every entry, so this returns 100
            // exactly at the top threshold.
            if (n >= BatteryPercentTable_12VSLA.GetLength(0) && b >= BatteryPercentTable_12VSLA[BatteryPercentTable_12VSLA.GetLength(0) - 1])
            { 
                return 100;
            }

            // Integer division floors the share within a 10-percent band. For example, exactly
            // 1250 gives c=0 and a result of 90.
            int c = (10 * (b - BatteryPercentTable_12VSLA[n - 1]) / (BatteryPercentTable_12VSLA[n] - BatteryPercentTable_12VSLA[n - 1]));
            n = ((n - 1) * 10) + c;
            return n;
        }
    }

}
