  /*
   * View model behind the scope window: holds channel, pressure, grid, channel-count and device
   * state as properties that raise change notifications through the base class's SetProperty. Mute
   * and Frozen come from the static CMedDevices, and the inversion flag comes from the owning
   * window's first pressure wave. Because those values are not stored here, callers refresh their
   * bindings through the matching OnPropertyChanged methods. OnPropertyChangedFrozen and the
   * SavedWaves, SmartState and inflator-device setters each call UpdateSmartKeyText, which picks
   * the label of the single smart key. The ctlScopeWindow back-reference must be assigned before
   * IsEditMode, IsInverted or ChannelsMax is used.
   */
  using drabetia.share.utils;
  using lorsadex.data.common;
  using lorsadex.data.medDevice;
  using lorsadex.data.scope.wave;
  using lorsadex.data.settings.scope;
  using lorsadex.data.study;
  using System;
  using System.Linq.Expressions;
  using System.Windows;
  using System.Windows.Media;
  using System.Xml.Serialization;
  using static lorsadex.data.scope.wave.CModule;

  namespace lorsadex.scope.controls
  {
    public class ctlScopeWindowVM : CNotifyPropertyChanged
    {
      /// <summary>
      /// Owning window, used to signal scope changes, to look up the pressure wave and to cap
      /// ChannelsMax; those members dereference it without a null check.
      /// </summary>
      public ctlScopeWindow ctlScopeWindow;

      //-------------------Channel-------------------
      internal ScopeSettings ScopeSettings;

      public lorsadex.data.study.CRegion Chan0 { get => chan0; set => SetProperty(ref chan0, value); }
      private CRegion chan0;

      public lorsadex.data.study.CRegion Chan1 { get => chan1; set => SetProperty(ref chan1, value); }
      // don't write this as auto property it's used in other variable setters, changes would not be reflected (in PropertyChanged event)
      private CRegion chan1;

      /// <summary>
      /// Prefers Chan0 and falls back to Chan1, which may also be null, so callers must handle a
      /// null result.
      /// </summary>
      public lorsadex.data.study.CRegion GetChan()
      {
        return Chan0 is null ? Chan1 : Chan0;

      }
      /// <summary>
      /// Returns the location of the channel GetChan picks, or the enum value 0 when neither
      /// channel is set.
      /// </summary>
      public lorsadex.data.study.eRegionLocation GetLocation()
      {
        return GetChan()?.Location ?? 0;

      }

      public int PvrPressure { get => pvrPressure; set => SetProperty(ref pvrPressure, value); }
      // don't write this as auto property it's used in other variable setters, changes would not be reflected (in PropertyChanged event)
      private int pvrPressure;

      public int PressureBleedRate { get => pressureBleedRate; set => SetProperty(ref pressureBleedRate, value); }
      private int pressureBleedRate;

      public int OneTouchPressure { get => oneTouchPressure; set => SetProperty(ref oneTouchPressure, value); }
      private int oneTouchPressure;

      public bool IsEditMode
      {
        get => _IsEditMode;
        set
        {
          // Only a real change raises the notification and tells the window the scope changed;
          // assigning the same value again does nothing.
          if (!object.Equals(_IsEditMode, value))
          {
            SetProperty(ref _IsEditMode, value);
            ctlScopeWindow.RaiseOnScopeChanged();
          }
        }
      }
      private bool _IsEditMode;

      //-------------------Ruler-------------------
      public int GridSizeWidthMM { get => gridSizeWidthMM; set => SetProperty(ref gridSizeWidthMM, value); }
      // don't write this as auto property it's used in other variable setters, changes would not be reflected (in PropertyChanged event)
      private int gridSizeWidthMM;

      //-------------------Waves-------------------
      public decimal SweepSpeed { get => _SweepSpeed; set => SetProperty(ref _SweepSpeed, value); }
      private decimal _SweepSpeed;

      /// <summary>
      /// Mute and MuteForeground are read straight from CMedDevices on every access, so this must
      /// be called after the device mute state changes for bindings to refresh.
      /// </summary>
      public void OnPropertyChangedMute()
      {
        OnPropertyChanged(() => Mute);
        OnPropertyChanged(() => MuteForeground);
      }

      public bool Mute => CMedDevices.Mute;


      public SolidColorBrush MuteForeground => Mute ? Brushes.Red : Brushes.Green;

      public int Volume => ScopeSettings.GetVolume(Modality, AcquireMode);

      public void OnPropertyChangedVolume() => OnPropertyChanged(() => Volume);

      /// <summary>
      /// Hidden rather than Collapsed, so the volume control keeps its layout space outside Doppler
      /// modalities.
      /// </summary>
      public Visibility VolumeVisibility => (CModule.IsModalityDoppler(Modality)) ? Visibility.Visible : Visibility.Hidden;
      public void OnPropertyChangedVolumeVisibility() => OnPropertyChanged(() => VolumeVisibility);

      public bool Frozen => CMedDevices.Frozen;

      public void OnPropertyChangedFrozen()
      {
        OnPropertyChanged(() => Frozen);
        UpdateSmartKeyText();
      }

      public string SmartKeyText
      {
        get => smartKeyText;
        internal set => SetProperty(ref smartKeyText, value);
      }
      private string smartKeyText;

      /// <summary>
      /// Priority is Save, Edit, Inflate, then Freeze; while Frozen, exactly one of Save or Edit
      /// applies, so Inflate is reachable only when live. Example: not frozen, Modality RVP and
      /// SmartState 0 gives Inflate, while the same state in another modality and mode gives
      /// Freeze.
      /// </summary>
      public void UpdateSmartKeyText()
      {
        if (SmartKeyShouldSave())
          SmartKeyText = "Save";
        else if (SmartKeyShouldEdit())
          SmartKeyText = "Edit";
        else if (SmartKeyShouldInflate())
          SmartKeyText = "Inflate";
        else
          SmartKeyText = "Freeze";
      }

      public bool SmartKeyShouldSave() => Frozen && !SavedWaves;
      public bool SmartKeyShouldEdit() => Frozen && SavedWaves;
      public bool SmartKeyShouldInflate()
      {
        // PVR and Oneshot screens may have a wave displayed on launch with no Study plugged in
        if ((Modality == eModule.RVP) || (AcquireMode == eAcquireMode.NULL1))
        {
          // Any one condition suffices: SmartState 0, an inflate or preset command, or an inflator
          // state change less than two seconds ago. The two-second window is measured against
          // DateTime.Now only when UpdateSmartKeyText runs, so the label keeps whatever result the
          // last call produced.
          if (
            (SmartState == 0) ||
            (ModInflatorDeviceState == eCommandInf.CmdInflate) ||
            (ModInflatorDeviceState == eCommandInf.CmdPreset) ||
            ((DateTime.Now - ModInflatorDeviceStateChangedClock).TotalSeconds < 2)
          )
            return true;
        }
        return false;
      }

      /// <summary>
      /// A changed value re-evaluates the smart key label; this setter raises no change
      /// notification for SmartState itself.
      /// </summary>
      public int SmartState
      {
        get => smartState;
        internal set
        {
          if (smartState != value)
          {
            smartState = value;
            UpdateSmartKeyText();
          }
        }
      }
      private int smartState;

      /// <summary>
      /// Time of the last inflator state change, compared with DateTime.Now for the two-second
      /// Inflate window.
      /// </summary>
      public DateTime ModInflatorDeviceStateChangedClock
      {
        get => modInflatorDeviceStateChangedClock;
        internal set
        {
          if (modInflatorDeviceStateChangedClock != value)
          {
            modInflatorDeviceStateChangedClock = value;
            UpdateSmartKeyText();
          }
        }
      }
      private DateTime modInflatorDeviceStateChangedClock;

      public eCommandInf ModInflatorDeviceState
      {
        get => modInflatorDeviceState;
        internal set
        {
          if (modInflatorDeviceState != value)
          {
            modInflatorDeviceState = value;
            UpdateSmartKeyText();
          }
        }
      }
      private eCommandInf modInflatorDeviceState;

      public eModule Modality { get => _Modality; internal set => SetProperty(ref _Modality, value); }
      private eModule _Modality;
      public eModule ModalityAvailable { get => _ModalityAvailable; internal set => SetProperty(ref _ModalityAvailable, value); }
      private eModule _ModalityAvailable;

      public void OnPropertyChangedModality() => OnPropertyChanged(() => Modality);


      /// <summary>
      /// Unlike the guarded setters above, this re-runs UpdateSmartKeyText even when the value is
      /// unchanged.
      /// </summary>
      public bool SavedWaves { get => _SavedWaves; set { SetProperty(ref _SavedWaves, value); UpdateSmartKeyText(); } }
      private bool _SavedWaves;

      /// <summary>
      /// The flag lives on the window's first pressure wave, not here: reads give false and writes
      /// are ignored when there is no such wave.
      /// </summary>
      public bool IsInverted
      {
        get
        {
          CWave wave = ctlScopeWindow.GetWave(0, eModality.PRESSURE);
          return (wave is null) ? false : wave.IsInverted;
        }
        set
        {
          CWave wave = ctlScopeWindow.GetWave(0, eModality.PRESSURE);
          if (wave is null)
            return;
          if (wave.IsInverted != value)
          {
            wave.IsInverted = value;
            OnPropertyChanged_Invert();
          }
        }
      }

      public SolidColorBrush InvertForeground => IsInverted ? Brushes.Red : Brushes.Green;
      public void OnPropertyChanged_Invert()
      {
        OnPropertyChanged(() => IsInverted);
        OnPropertyChanged(() => InvertForeground);
      }

      public eAcquireMode AcquireMode { get => _AcquireMode; internal set => SetProperty(ref _AcquireMode, value); }
      private eAcquireMode _AcquireMode;

      public int ChannelsMax
      {
        get => _ChannelsMax;
        set
        {
          // Caps the value at the window's ChannelsMaxEver, e.g. 8 requested with ChannelsMaxEver
          // 4 stores 4; smaller values, including zero or negative, pass unchanged.
          value = value > ctlScopeWindow.ChannelsMaxEver ? ctlScopeWindow.ChannelsMaxEver : value;
          SetProperty(ref _ChannelsMax, value);
        }
      }
      private int _ChannelsMax;

      /// <summary>
      /// Each count is capped at ChannelsMax only when assigned, so lowering ChannelsMax afterwards
      /// leaves a stored count above it.
      /// </summary>
      public int ChannelsCountPressure { get => _ChannelsCountPressure; set => SetProperty(ref _ChannelsCountPressure, value > ChannelsMax ? ChannelsMax : value); }
      private int _ChannelsCountPressure; // does not include +T

      public int ChannelsCountWave { get => _ChannelsCountWave; set => SetProperty(ref _ChannelsCountWave, value > ChannelsMax ? ChannelsMax : value); }
      private int _ChannelsCountWave;// does not include +T

      public int ChannelsCountTemperature { get => _ChannelsCountTemperature; set => SetProperty(ref _ChannelsCountTemperature, value > ChannelsMax ? ChannelsMax : value); }
      private int _ChannelsCountTemperature;

      public int ChannelsCount { get => _ChannelsCount; internal set => SetProperty(ref _ChannelsCount, value > ChannelsMax ? ChannelsMax : value); }
      private int _ChannelsCount;

      public bool IsForcedSingleChannel { get => _IsForcedSingleChannel; set => SetProperty(ref _IsForcedSingleChannel, value); }
      private bool _IsForcedSingleChannel;

      /// <summary>
      /// Allows the control, saved in properties and animates the correct count for up/down arrows
      /// </summary>
      public int ChannelScale
      {
        get => channelScale;
        set => SetProperty(ref channelScale, value);
      }
      private int channelScale;

      /// <summary>
      /// Allows the animation of up/down arrows
      /// 0 is dynamic, so it returns the ChannelsCount
      /// </summary>
      public int ChannelScaleCount => (ChannelScale == 0) ? ChannelsCount : ChannelScale;

      public int GridSizeHeightMM { get => gridSizeHeightMM; set => SetProperty(ref gridSizeHeightMM, value); }
      // don't write this as auto property it's used in other variable setters, changes would not be reflected (in PropertyChanged event)
      private int gridSizeHeightMM;
      /// <summary>
      /// Example: GridSizeHeightMM 10 with ChannelScale 0 and ChannelsCount 3 gives 30 mm, while
      /// ChannelScale 2 gives 20 mm.
      /// </summary>
      public double ChannelHeightMM => GridSizeHeightMM * ChannelScaleCount;

    }
  }
