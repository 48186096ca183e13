/*
 * Binds the vascular test screen's view-model commands to actions on the shared scope window held
 * in CGlobalsLORSADEX, and decides when each command is enabled. HookCommands must run first: it
 * stores the view model and assigns both the execute and can-execute delegates, after which
 * RaiseCanExecuteChanged makes the bound commands re-query their gates. Most actions change scope
 * state such as channel count, size, filters, volume or pressure, then push the new values back
 * into the test view. Run/freeze, save/edit, the smart key and Hide all read and set the scope's
 * Frozen and IsEditMode flags, so the order in which they run decides which branch each takes.
 * Show and Hide prepare and tear down the scope window as the screen is entered or left.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

using drabetia.share.utils;

using lorsadex.data.scope.wave;
using lorsadex.data.study;
using lorsadex.dialogs;
using lorsadex.scope;
using lorsadex.ViewModel;

namespace lorsadex.Controller {
  /// <summary>
  /// Routes the vascular test screen's commands to the shared scope window in CGlobalsLORSADEX. Enable
  /// rules come from the OnCanExecute handlers below.
  /// </summary>
  public class DataTestController : DataBaseController {
    /// <summary>
    /// Commands on the view model stay unbound until HookCommands is called with it.
    /// </summary>
    public DataTestController(PrimaryController Controller) : base(Controller) { }

    /// <summary>
    /// The getter casts the base view model, so it yields null both before hooking and when the
    /// stored view model is not a DataTestVM; the null checks below cover both cases.
    /// </summary>
    public DataTestVM vm {
      get => DataBaseVM as DataTestVM;
      protected set => DataBaseVM = value;
    }
    #region HookCommands
    /// <summary>
    /// The view model is stored before the null test, so passing null clears the previous binding
    /// through the setter while leaving the old commands' delegates in place.
    /// </summary>
    public void HookCommands(DataTestVM vm) {
      this.vm = vm;
      if (vm == null)
        return;

      vm.ScopeDebugCommand.OnExecute = ScopeDebugCommand;
      vm.ToggleWaveCommand.OnExecute = ToggleWaveCommand;
      vm.DeleteWaveCommand.OnExecute = DeleteWaveCommand;
      vm.RunFreezeCommand.OnExecute = RunFreezeCommand;
      vm.SaveEditCommand.OnExecute = SaveEditCommand;
      vm.ExitEditCommand.OnExecute = ExitEditCommand;
      vm.InflateCommand.OnExecute = InflateCommand;
      vm.DeflateCommand.OnExecute = DeflateCommand;
      vm.SmartCommand.OnExecute = SmartCommand;
      vm.PositionUpCommand.OnExecute = PositionUpCommand;
      vm.PositionDnCommand.OnExecute = PositionDnCommand;
      vm.SizeUpCommand.OnExecute = SizeUpCommand;
      vm.SizeDnCommand.OnExecute = SizeDnCommand;
      vm.SizeAutoCommand.OnExecute = SizeAutoCommand;
      vm.HPF_Fc_UpCommand.OnExecute = HPF_Fc_UpCommand;
      vm.HPF_Fc_DnCommand.OnExecute = HPF_Fc_DnCommand;
      vm.AddMarkerMeasurementCommand.OnExecute = AddMarkerMeasurementCommand;
      vm.LPF_Fc_UpCommand.OnExecute = LPF_Fc_UpCommand;
      vm.LPF_Fc_DnCommand.OnExecute = LPF_Fc_DnCommand;
      vm.LPF_Fo_UpCommand.OnExecute = LPF_Fo_UpCommand;
      vm.LPF_Fo_DnCommand.OnExecute = LPF_Fo_DnCommand;
      vm.ResetFilterMaxCommand.OnExecute = ResetFilterMaxCommand;
      vm.ResetFilterMedCommand.OnExecute = ResetFilterMedCommand;
      vm.ResetFilterMinCommand.OnExecute = ResetFilterMinCommand;
      vm.ResetFilterSaveAsDefault.OnExecute = ResetFilterSaveAsDefault;
      vm.pvrPressure_UpCommand.OnExecute = pvrPressure_UpCommand;
      vm.pvrPressure_DnCommand.OnExecute = pvrPressure_DnCommand;
      vm.OneTouchPressureCommand.OnExecute = OneTouchPressureCommand;
      vm.SpectralCommand.OnExecute = SpectralCommand;
      vm.InvertCommand.OnExecute = InvertCommand;
      vm.ResetSpectralSaveAsDefault.OnExecute = ResetSpectralSaveAsDefault;
      vm.VolUpCommand.OnExecute = VolUpCommand;
      vm.VolDnCommand.OnExecute = VolDnCommand;
      vm.VolMuteCommand.OnExecute = VolMuteCommand;
      vm.AudioDeviceCommand.OnExecute = AudioDeviceCommand;


      // Most commands are gated only on an active scope; PVR pressure additionally needs PVR
      // modality, and spectral, invert and the audio commands need a Doppler modality.
      vm.ToggleWaveCommand.OnCanExecute = OnCanExecuteToggleWaveCommand;
      vm.DeleteWaveCommand.OnCanExecute = OnCanExecuteDeleteWaveCommand;
      vm.RunFreezeCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.SaveEditCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.ExitEditCommand.OnCanExecute = OnCanExecuteExitEditCommand;
      vm.InflateCommand.OnCanExecute = OnCanExecuteInflateCommand;
      vm.DeflateCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.SmartCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.PositionUpCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.PositionDnCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.SizeUpCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.SizeDnCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.SizeAutoCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.LPF_Fc_UpCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.LPF_Fc_DnCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.LPF_Fo_UpCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.LPF_Fo_DnCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.ResetFilterMaxCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.ResetFilterMedCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.ResetFilterMinCommand.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.ResetFilterSaveAsDefault.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.pvrPressure_UpCommand.OnCanExecute = OnCanExecuteIsPvrActive;
      vm.pvrPressure_DnCommand.OnCanExecute = OnCanExecuteIsPvrActive;
      vm.SpectralCommand.OnCanExecute = OnCanExecuteIsDopplerActive;
      vm.InvertCommand.OnCanExecute = OnCanExecuteIsDopplerActive;
      vm.ResetSpectralSaveAsDefault.OnCanExecute = OnCanExecuteIsScopeActive;
      vm.VolUpCommand.OnCanExecute = OnCanExecuteIsDopplerActive;
      vm.VolDnCommand.OnCanExecute = OnCanExecuteIsDopplerActive;
      vm.VolMuteCommand.OnCanExecute = OnCanExecuteIsDopplerActive;
      vm.AudioDeviceCommand.OnCanExecute = OnCanExecuteIsDopplerActive;
    }
    #endregion

    #region RaiseCanExecuteChanged
    /// <summary>
    /// Each listed command re-runs its OnCanExecute delegate, so bound buttons enable or disable
    /// after scope or test state changes; nothing happens before a view model is hooked.
    /// </summary>
    public override void RaiseCanExecuteChanged() {
      if (vm != null) {
        vm.PositionUpCommand.RaiseCanExecuteChanged();
        vm.PositionDnCommand.RaiseCanExecuteChanged();
        vm.ToggleWaveCommand.RaiseCanExecuteChanged();
        vm.DeleteWaveCommand.RaiseCanExecuteChanged();
        vm.RunFreezeCommand.RaiseCanExecuteChanged();
        vm.SaveEditCommand.RaiseCanExecuteChanged();
        vm.ExitEditCommand.RaiseCanExecuteChanged();
        vm.InflateCommand.RaiseCanExecuteChanged();
        vm.DeflateCommand.RaiseCanExecuteChanged();
        vm.SmartCommand.RaiseCanExecuteChanged();
        vm.SizeUpCommand.RaiseCanExecuteChanged();
        vm.SizeDnCommand.RaiseCanExecuteChanged();
        vm.SizeAutoCommand.RaiseCanExecuteChanged();
        vm.LPF_Fc_UpCommand.RaiseCanExecuteChanged();
        vm.LPF_Fc_DnCommand.RaiseCanExecuteChanged();
        vm.LPF_Fo_UpCommand.RaiseCanExecuteChanged();
        vm.LPF_Fo_DnCommand.RaiseCanExecuteChanged();
        vm.pvrPressure_UpCommand.RaiseCanExecuteChanged();
        vm.pvrPressure_DnCommand.RaiseCanExecuteChanged();
        vm.SpectralCommand.RaiseCanExecuteChanged();
        vm.InvertCommand.RaiseCanExecuteChanged();
        vm.VolUpCommand.RaiseCanExecuteChanged();
        vm.VolDnCommand.RaiseCanExecuteChanged();
        vm.VolMuteCommand.RaiseCanExecuteChanged();
        vm.AudioDeviceCommand.RaiseCanExecuteChanged();
      }
    }
    #endregion

    #region OnCanExecute
    /// <summary>
    /// The modality-specific gates call this first, so vm is known to be non-null by the time they
    /// read vm.ScopeView.ViewModel.
    /// </summary>
    private bool IsScopeActive() {
      return vm != null && vm.IsScopeActive();
    }

    private bool OnCanExecuteIsScopeActive(object param) => IsScopeActive();

    private bool OnCanExecuteIsPvrActive(object param) => IsScopeActive() && vm.ScopeView.ViewModel.Modality == eModule.PVR;

    private bool OnCanExecuteIsDopplerActive(object param) => IsScopeActive() && CModule.IsModalityDoppler(vm.ScopeView.ViewModel.Modality);

    /// <summary>
    /// Both the scope modality and the test must support more than one channel; for example, a
    /// two-channel modality with a test whose channel maximum is 1 leaves the toggle disabled.
    /// </summary>
    private bool OnCanExecuteToggleWaveCommand(object param) => vm.ScopeView != null && vm.ScopeView.ModalityNumOfChannels() > 1 && vm.Test != null && vm.Test.GetChannelsMax() > 1;

    private bool OnCanExecuteDeleteWaveCommand(object param) => IsScopeActive() && vm.ScopeView.ViewModel.SavedWaves;

    private bool OnCanExecuteExitEditCommand(object param) => IsScopeActive() && vm.ScopeView.ViewModel.IsEditMode;

    /// <summary>
    /// Either condition enables inflation: PVR modality, or PVR_LOOP acquisition in another
    /// modality.
    /// </summary>
    private bool OnCanExecuteInflateCommand(object param) => IsScopeActive() && (vm.ScopeView.ViewModel.Modality == eModule.PVR || vm.ScopeView.ViewModel.AcquireMode == eAcquireMode.PVR_LOOP);
    #endregion

    #region ShowData, SetFocus
    /// <summary>
    /// Pushes changed scope values into the test view's controls; a no-op when no test view is
    /// attached.
    /// </summary>
    private void UpdateControlsData() {
      if (vm != null && vm.TestView != null)
        vm.TestView.UpdateControlsData();
    }

    public void UpdateCtlWithFocus() {
      if (vm != null && vm.TestView != null)
        vm.TestView.UpdateCtlWithFocus();
    }
    #endregion

    /// <summary>
    /// Applies the new per-mode channel count to the scope window first, so the focused control
    /// then shows the updated layout.
    /// </summary>
    private void SetChannelsCount() {
      CGlobalsLORSADEX.ScopeWindow.SetChannelsCount();
      UpdateCtlWithFocus();
    }

    /// <summary>
    /// Enters edit mode and picks the frozen key channel mask: (3, 1) when more than one channel is
    /// shown in ALGO mode, otherwise (1, 1).
    /// </summary>
    private void DoDlgScopeEdit() {
      CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = true;
      if (CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCount > 1 && CGlobalsLORSADEX.ScopeWindow.ViewModel.AcquireMode == eAcquireMode.ALGO)
        CGlobalsLORSADEX.ScopeWindow.SetFrozenKeyChannelMask(3, 1);
      else
        CGlobalsLORSADEX.ScopeWindow.SetFrozenKeyChannelMask(1, 1);
    }

    #region Command Actions
    /// <summary>
    /// Opens a modeless debug dialog at a fixed screen position; Show returns at once, so the
    /// command does not wait for the dialog to close.
    /// </summary>
    private void ScopeDebugCommand(object param) {
      try {
        var dlg = new dlgScopeDebug();
        dlg.Init(Owner);
        dlg.Left = 50;
        dlg.Top = 350;
        dlg.Show();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed ScopeDebug.");
      }
    }

    /// <summary>
    /// Flips the channel count of the current acquisition mode between 1 and ChannelsMax: a count
    /// of 2 becomes 1, and 1 becomes ChannelsMax (for example 2). Modes other than the three listed
    /// return before SetChannelsCount, so nothing is reapplied.
    /// </summary>
    private void ToggleWaveCommand(object param) {
      try {
        switch (CGlobalsLORSADEX.ScopeWindow.ViewModel.AcquireMode) {
          case eAcquireMode.PVR_LOOP:
            CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountPressure = CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountPressure > 1 ? 1 : CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax;
            break;
          case eAcquireMode.ALGO:
            CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountWave = CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountWave > 1 ? 1 : CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax;
            break;
          case eAcquireMode.TEMPERATURE:
            CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountTemperature = CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsCountTemperature > 1 ? 1 : CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax;
            break;
          default:
            return;
        }
        SetChannelsCount();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to toggle wave.");
      }
    }

    private void DeleteWaveCommand(object param) {
      try {
        if (vm != null && vm.TestView != null)
          vm.TestView.Delete();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to delete wave.");
      }
    }

    /// <summary>
    /// The test view toggles first, so Frozen read below is already the new state.
    /// </summary>
    private void RunFreezeCommand(object param) {
      try {
        if (vm != null && vm.TestView != null)
          vm.TestView.ToggleRunFreeze();

        // Just frozen: optionally deflate and mute per the scope config, then enter edit mode.
        // Just resumed: leave edit mode and optionally unmute.
        if (CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen) {
          if (CGlobalsLORSADEX.ConfigSettings.ConfigScope.FreezeAutoDump)
            vm.ScopeView.Deflate();

          if (CGlobalsLORSADEX.ConfigSettings.ConfigScope.FreezeAutoMute)
            CGlobalsLORSADEX.ScopeWindow.SetMute(true);

          DoDlgScopeEdit();
        }
        else {
          CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = false;
          if (CGlobalsLORSADEX.ConfigSettings.ConfigScope.AutoUnmute)
            CGlobalsLORSADEX.ScopeWindow.SetMute(false);
        }
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to run/freeze.");
      }
    }

    /// <summary>
    /// Two paths. When not editing but saved waves exist, it only enters edit mode. Otherwise it
    /// leaves edit mode, freezes a running scope, saves the test view and writes the study. Being
    /// async void, callers such as ExitEditCommand, SmartCommand and Hide continue without waiting
    /// for the write.
    /// </summary>
    private async void SaveEditCommand(object param) {
      try {
        if (!CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode && CGlobalsLORSADEX.ScopeWindow.ViewModel.SavedWaves)
          DoDlgScopeEdit();
        else {
          CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = false;

          if (!CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen)
            CGlobalsLORSADEX.ScopeWindow.SetRunFreeze(true);

          if (vm != null && vm.TestView != null) {
            // Captured before Save so auto-inflate below fires only when the modality was PVR
            // before the save and is still PVR after it.
            var oldModality = CGlobalsLORSADEX.ScopeWindow.ViewModel.Modality;

            vm.TestView.Save();

            // Errors from the study write surface at this await and are handled by this method's
            // own catch.
            await data.filer.CFilerQuick.StudyWriteQuickAsync(Model.Study, CGlobalsLORSADEX.DirLORSADEX);

            // Re-inflation also requires the scope to be running and AutoInflatePVR to be on in
            // the scope config.
            if (!CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen && CGlobalsLORSADEX.ScopeWindow.ViewModel.Modality == eModule.PVR && CGlobalsLORSADEX.ConfigSettings.ConfigScope.AutoInflatePVR && oldModality == eModule.PVR)
              InflateCommand(null);
          }
        }
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to edit.");
      }
    }

    private void ExitEditCommand(object param) {
      try {
        // Shares the save/edit path; SaveEditCommand logs and reports its own errors, including
        // those raised after its await.
        SaveEditCommand(param);
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to edit.");
      }
    }

    private void InflateCommand(object param) {
      try {
        vm.ScopeView.Inflate();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to inflate.");
      }
    }

    private void DeflateCommand(object param) {
      try {
        vm.ScopeView.Deflate();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to deflate.");
      }
    }

    /// <summary>
    /// Priority order for the single smart key: save or edit first, then inflate only when
    /// inflation is enabled and the scope asks for it, else run/freeze. For example, in PVR
    /// modality with nothing to save or edit and SmartKeyShouldInflate true, the cuff inflates.
    /// </summary>
    private void SmartCommand(object param) {
      if (vm.ScopeView.ViewModel.SmartKeyShouldSave() || vm.ScopeView.ViewModel.SmartKeyShouldEdit())
        SaveEditCommand(param);
      else {
        if (OnCanExecuteInflateCommand(param) && vm.ScopeView.ViewModel.SmartKeyShouldInflate())
          InflateCommand(param);
        else
          RunFreezeCommand(param);
      }
    }

    /// <summary>
    /// The step comes from CheckPositionModifiers with no modifier keys; the down command negates
    /// the same step.
    /// </summary>
    private void PositionUpCommand(object param) {
      CGlobalsLORSADEX.ScopeWindow.PositionUpdate(CGlobalsLORSADEX.ScopeWindow.CheckPositionModifiers(ModifierKeys.None, false));
      UpdateControlsData();
    }

    private void PositionDnCommand(object param) {
      CGlobalsLORSADEX.ScopeWindow.PositionUpdate(-CGlobalsLORSADEX.ScopeWindow.CheckPositionModifiers(ModifierKeys.None, false));
      UpdateControlsData();
    }

    /// <summary>
    /// Step size from CheckSizeModifiers with no modifier keys; SizeDnCommand applies the negated
    /// step.
    /// </summary>
    private void SizeUpCommand(object param) {
      try {
        CGlobalsLORSADEX.ScopeWindow.SizeUpdate(CGlobalsLORSADEX.ScopeWindow.CheckSizeModifiers(ModifierKeys.None, false));
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to set size.");
      }
    }

    private void SizeDnCommand(object param) {
      try {
        CGlobalsLORSADEX.ScopeWindow.SizeUpdate(-CGlobalsLORSADEX.ScopeWindow.CheckSizeModifiers(ModifierKeys.None, false));
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to set size.");
      }
    }

    /// <summary>
    /// While running, the scope window auto-sizes itself. While frozen, one common scale is
    /// computed over every site's stored CFM wave that matches the current modality and then
    /// applied to all of them, so saved waves share a scale.
    /// </summary>
    private void SizeAutoCommand(object param) {
      try {
        if (CGlobalsLORSADEX.ScopeWindow.ViewModel.Frozen) {
          CTest test = vm != null ? vm.Test : null;
          if (test != null && test.Sites != null) {
            // Starts above any accepted value, so it stays 2.0 when no site contributes.
            var size = 2.0;
            var mm = CGlobalsLORSADEX.ScopeWindow.ViewModel.GridSizeHeightMM;
            var sites = test.Sites;
            eModule modality = CGlobalsLORSADEX.ScopeWindow.ViewModel.Modality;
            foreach (var site in sites) {
              // Reads channel index 0 in ALGO mode for each site; the second loop below uses the
              // same lookup so it scales exactly the waves measured here.
              CWaves waves = test.GetSiteWaves(Model.Study, site, 0, eAcquireMode.ALGO);
              if (waves != null) {
                CWave wave = waves.GetWave(eModality.CFM);
                if (wave != null && CModule.IsModuleMatch(modality, wave.Modality)) {
                  var s = waves.AutoScale(mm, true);
                  // AutoScale results of 3.0 or more are ignored; others are clamped to 0.1..1.0
                  // and the smallest wins. For example, sites giving 0.5, 1.8 and 4.0 yield 0.5,
                  // 1.0 and skipped, so size becomes 0.5.
                  if (s < 3.0) {
                    if (s > 1.0)
                      s = 1.0;
                    else if (s < 0.1)
                      s = 0.1;

                    if (size > s)
                      size = s;
                  }
                }
              }
            }

            // True only if at least one site contributed, since any contributed value lies in
            // 0.1..1.0 while the untouched start value 2.0 fails the test.
            if (size > 0.02 && size < 1.01) {
              foreach (var site in sites) {
                CWaves waves = test.GetSiteWaves(Model.Study, site, 0, eAcquireMode.ALGO);
                if (waves != null) {
                  CWave wave = waves.GetWave(eModality.CFM);
                  if (wave != null && CModule.IsModuleMatch(modality, wave.Modality))
                    wave.Scale = size;
                }
              }
              UpdateControlsData();
              SetFocus();
            }
          }
        }
        else
          CGlobalsLORSADEX.ScopeWindow.SizeAuto();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to auto size wave.");
      }
    }

    private void AddMarkerMeasurementCommand(object obj) {
      try {
        CGlobalsLORSADEX.ScopeWindow.AddMarkerMeasurement();
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to update Add Marker Measurement.");
      }
    }

    /// <summary>
    /// HPF cutoff moves in decimal steps of 0.1, while the LPF cutoff and LPF order below move in
    /// integer steps of 1; the scope window applies the change.
    /// </summary>
    private void HPF_Fc_UpDn(decimal change) {
      try {
        CGlobalsLORSADEX.ScopeWindow.UpdateHPF_Fc(change);
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to update HPF Fc.");
      }
    }

    private void HPF_Fc_UpCommand(object param) => HPF_Fc_UpDn(0.1M);

    private void HPF_Fc_DnCommand(object param) => HPF_Fc_UpDn(-0.1M);

    private void LPF_Fc_UpDn(int change) {
      try {
        CGlobalsLORSADEX.ScopeWindow.UpdateLPF_Fc(change);
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to update LPF Fc.");
      }
    }

    private void LPF_Fc_UpCommand(object param) => LPF_Fc_UpDn(1);

    private void LPF_Fc_DnCommand(object param) => LPF_Fc_UpDn(-1);

    private void LPF_Fo_UpDn(int change) {
      try {
        CGlobalsLORSADEX.ScopeWindow.UpdateLPF_Fo(change);
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to update LPF Fo.");
      }
    }

    private void LPF_Fo_UpCommand(object param) => LPF_Fo_UpDn(1);

    private void LPF_Fo_DnCommand(object param) => LPF_Fo_UpDn(-1);

    /// <summary>
    /// Levels 3, 2 and 1 serve the max, medium and min reset commands.
    /// </summary>
    private void ResetFilterCommand(int level) {
      try {
        CGlobalsLORSADEX.ScopeWindow.ResetFilterCommand(level);
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to Reset Filters.");
      }
    }

    private void ResetFilterMaxCommand(object obj) => ResetFilterCommand(3);

    private void ResetFilterMedCommand(object obj) => ResetFilterCommand(2);

    private void ResetFilterMinCommand(object obj) => ResetFilterCommand(1);

    /// <summary>
    /// Copies the live filter values of the current module and mode into that mode's stored channel
    /// settings and saves the whole config. Nothing is saved when GetFilterInfo fails or no
    /// settings exist for that pair.
    /// </summary>
    private void ResetFilterSaveAsDefault(object obj) {
      try {
        if (CGlobalsLORSADEX.ScopeWindow.GetFilterInfo(out var module, out var mode, out var HPF, out var LPF, out var order)) {
          var settings = CGlobalsLORSADEX.ConfigSettings.ConfigScope.GetScopeChanSettings(module, mode);
          if (settings != null) {
            settings.HPF = HPF;
            // The (int) cast drops any fractional part of the LPF value before storing it.
            settings.LPF = (int)LPF;
            settings.LPFOrder = order;
            CGlobalsLORSADEX.ConfigSettings.Save(CGlobalsLORSADEX.DirLORSADEX);
          }
        }
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to Filter Save as Default.");
      }
    }

    private void ResetSpectralSaveAsDefault(object obj) {
      try {
        // No spectral value is set here; the save persists whatever the in-memory config already
        // holds.
        CGlobalsLORSADEX.ConfigSettings.Save(CGlobalsLORSADEX.DirLORSADEX);
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to Spectral Save as Default.");
      }
    }

    /// <summary>
    /// Pressure preset moves in steps of 5; pvrPressure_DnCommand applies -5.
    /// </summary>
    private void pvrPressure_UpCommand(object param) {
      try {
        CGlobalsLORSADEX.ScopeWindow.UpdatePvr(5);
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to update PVR preset.");
      }
    }

    private void pvrPressure_DnCommand(object param) {
      try {
        CGlobalsLORSADEX.ScopeWindow.UpdatePvr(-5);
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to update PVR preset.");
      }
    }

    private void OneTouchPressureCommand(object obj) {
      try {
        if (obj is string value) {
          Int32.TryParse(value, out var preset);
        }
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to update OneTouch preset.");
      }
    }

    /// <summary>
    /// Toggles spectral display on the device module for the current modality; if that module is
    /// not a Doppler module, nothing changes.
    /// </summary>
    private void SpectralCommand(object param) {
      try {
        if (CMedDevices.GetModule(vm.ScopeView.ViewModel.Modality) is IModDoppler doppler) {
          doppler.SpectralIsOn = !doppler.SpectralIsOn;
        }
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to toggle spectral.");
      }
    }

    private void InvertCommand(object param) {
      try {
        CGlobalsLORSADEX.ScopeWindow.ToggleInvert();
        UpdateControlsData();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to invert wave.");
      }
    }

    private void VolUpCommand(object param) {
      try {
        // The step is 1 only when not muted; while muted SetVolume receives the unchanged volume,
        // so Volume 5 stays 5.
        CGlobalsLORSADEX.ScopeWindow.SetVolume(CGlobalsLORSADEX.ScopeWindow.ViewModel.Volume + ((!CGlobalsLORSADEX.ScopeWindow.ViewModel.Mute) ? 1 : 0));
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to set volume.");
      }
    }

    private void VolDnCommand(object param) {
      try {
        CGlobalsLORSADEX.ScopeWindow.SetVolume(CGlobalsLORSADEX.ScopeWindow.ViewModel.Volume - ((!CGlobalsLORSADEX.ScopeWindow.ViewModel.Mute) ? 1 : 0));
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to set volume.");
      }
    }

    private void VolMuteCommand(object param) {
      try {
        CGlobalsLORSADEX.ScopeWindow.ToggleMute();
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to mute audio.");
      }
    }

    /// <summary>
    /// The modal dialog returns null or false on cancel; GetValueOrDefault(false) treats both as no
    /// change, so only a confirmed choice sets the audio device.
    /// </summary>
    private void AudioDeviceCommand(object param) {
      try {
        var dlg = new dlgSelectAudioDevice();
        dlg.Init(Owner, null);
        if (dlg.ShowDialog().GetValueOrDefault(false))
          CMedDevices.SetAudioDevice(dlg.ViewModel.AudioDevice);
      }
      catch (Exception ex) {
        CLogger.Log.Error(ex);
        NotifyError("Failed to select audio device.");
      }
    }
    #endregion

    /// <summary>
    /// Leaving the screen while editing first runs the save path so the edit is saved. The study
    /// write inside SaveEditCommand is not awaited here, so it may complete after the scope window
    /// is hidden.
    /// </summary>
    public override void Hide(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList) {
      base.Hide(InputBindingsList);

      if (CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode) {
        SaveEditCommand(null);
        // Set again after the save call because SaveEditCommand returns at its first await and its
        // catch may also skip the reset.
        CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = false;
      }

      CGlobalsLORSADEX.ScopeWindow.Hide();
    }

    /// <summary>
    /// Entering the screen always starts outside edit mode, with the scope muted and the channel
    /// maximum taken from the current test.
    /// </summary>
    public override void Show(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList) {
      base.Show(InputBindingsList);
      ShowNotes();

      // The scope is shown only when the test's preferred acquisition flags include PVR_LOOP, ALGO
      // or TEMPERATURE; a missing test, or one preferring none of them, collapses it.
      var vis = vm.Test == null || (vm.Test.AcquireModePreferred & (eAcquireMode.PVR_LOOP | eAcquireMode.ALGO | eAcquireMode.TEMPERATURE)) == 0 ? Visibility.Collapsed : Visibility.Visible;
      CGlobalsLORSADEX.ScopeWindow.SetScopeWindowVisibility(vis);

      CGlobalsLORSADEX.ScopeWindow.SetFrozenKeyChannelMask(3, 0);
      CGlobalsLORSADEX.ScopeWindow.ViewModel.IsEditMode = false;
      UpdateScopeViews();
      CGlobalsLORSADEX.ScopeWindow.SetMute(true);
    }

    public override void SetFocus() {
    }

    /// <summary>
    /// The notes panel appears only when the notes hold data, and takes the test view's width, or 0
    /// when no test view is attached.
    /// </summary>
    public override void ShowNotes() {
      var notes = vm.Notes;
      var ctlNotes = vm.DataTestView.ctlNotes;
      ctlNotes.Visibility = notes != null && notes.HasData() ? Visibility.Visible : Visibility.Collapsed;
      ctlNotes.Width = vm.TestView == null ? 0 : vm.TestView.ActualWidth;
      CNotes.GetFlowDocument(notes, ctlNotes);
    }

    /// <summary>
    /// Copies the test's channel maximum into the scope view model; with no test the previous
    /// maximum is kept.
    /// </summary>
    private void UpdateScopeViews() {
      if (vm.Test != null)
        CGlobalsLORSADEX.ScopeWindow.ViewModel.ChannelsMax = vm.Test == null ? 2 : vm.Test.GetChannelsMax();
    }
  }
}
