/*
 * Holds the bindable state behind a scope window: channel regions, pressure settings, sweep and
 * grid sizes, modality and acquire mode, freeze, mute, invert and channel counts. Most values live
 * in backing fields set through SetProperty. Mute and Frozen are read live from CMedDevices and
 * Volume from ScopeSettings, so callers must invoke the matching OnPropertyChanged helpers when
 * those sources change. A chain of setters recomputes SmartKeyText whenever freeze, saved-wave or
 * inflator state changes. The ctlScopeWindow back reference must be assigned before edit mode,
 * inversion or the channel maximum are used.
 */
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using System;
using System.Windows;
using System.Windows.Media;

namespace lorsadex.scope.controls
{
    public class ctlScopeWindowVM : CNotifyPropertyChanged
    {
        /// <summary>
        /// Back reference to the owning window; IsEditMode, IsInverted and ChannelsMax call into
        /// it, so it must be set before those members are used.
        /// </summary>
        public ctlScopeWindow ctlScopeWindow;

        /// <summary>
        /// Source of Volume; it must be assigned before Volume is read or bound.
        /// </summary>
        internal ScopeSettings ScopeSettings;

        #region Regions
        private CRegion chan0;
        public CRegion Chan0
        {
            get { return chan0; }
            set
            {
                SetProperty(ref chan0, value);
            }
        }
        private CRegion chan1;
        public CRegion Chan1
        {
            get { return chan1; }
            set
            {
                SetProperty(ref chan1, value);
            }
        }
        /// <summary>
        /// Prefers Chan0 and falls back to Chan1, so a view model holding only the second region
        /// still reports a channel; returns null when neither is set.
        /// </summary>
        public CRegion GetChan()
        {
            return Chan0 != null ? Chan0 : Chan1;
        }
        public eRegionLocation GetLocation()
        {
            var chan = GetChan();
            // With no region at all the location is reported as _Undefined rather than failing.
            return chan != null ? chan.Location : eRegionLocation._Undefined;
        }
        #endregion

        private int pvrPressure;
        public int PvrPressure
        {
            get { return pvrPressure; }
            set { SetProperty(ref pvrPressure, value); }
        }

        private int pressureBleedRate;
        public int PressureBleedRate
        {
            get { return pressureBleedRate; }
            set { SetProperty(ref pressureBleedRate, value); }
        }

        private int oneTouchPressure;
        public int OneTouchPressure
        {
            get { return oneTouchPressure; }
            set { SetProperty(ref oneTouchPressure, value); }
        }

        bool _IsEditMode;
        public bool IsEditMode
        {
            get { return _IsEditMode; }
            set 
            {
                // The window is notified only on a real change, so assigning the same value again
                // does not raise a scope change.
                if (!Equals (_IsEditMode, value))
                {
                    SetProperty(ref _IsEditMode, value);
                    ctlScopeWindow.RaiseOnScopeChanged();
                }
            }
        }

        private int gridSizeWidthMM;
        public int GridSizeWidthMM
        {
            get { return gridSizeWidthMM; }
            set { SetProperty(ref gridSizeWidthMM, value); }
        }

        decimal _SweepSpeed;
        public decimal SweepSpeed
        {
            get { return _SweepSpeed; }
            set { SetProperty(ref _SweepSpeed, value); }
        }

        #region Mute
        /// <summary>
        /// Mute has no backing field here, so this must be called whenever CMedDevices.Mute
        /// changes; it also refreshes the brush that is derived from it.
        /// </summary>
        public void OnPropertyChangedMute()
        {
            OnPropertyChanged(() => Mute);
            OnPropertyChanged(() => MuteForeground);
        }
        public bool Mute
        {
            get { return CMedDevices.Mute; }
        }
        public SolidColorBrush MuteForeground
        {
            get
            {
                // Red while muted, green otherwise.
                if (Mute)
                    return Brushes.Red;
                else
                    return Brushes.Green;
            }
        }
        #endregion
        #region Volume
        public int Volume
        {
            get
            {
                // Looked up per modality and acquire mode, so the value can differ after either
                // changes; bindings are refreshed through OnPropertyChangedVolume.
                return ScopeSettings.GetVolume(this.Modality, this.AcquireMode);
            }
        }
        public void OnPropertyChangedVolume()
        {
            OnPropertyChanged(() => Volume);
        }

        public Visibility VolumeVisibility
        {
            get
            {
                // Hidden rather than Collapsed keeps the volume control's layout space when the
                // modality is not Doppler.
                return CModule.IsModalityDoppler(Modality) ? Visibility.Visible : Visibility.Hidden;
            }
        }
        public void OnPropertyChangedVolumeVisibility()
        {
            OnPropertyChanged(() => VolumeVisibility);
        }
        #endregion
        #region Freeze
        public bool Frozen
        {
            get { return CMedDevices.Frozen; }
        }
        /// <summary>
        /// The smart key label depends on freeze state, so it is recomputed along with Frozen.
        /// </summary>
        public void OnPropertyChangedFrozen()
        {
            OnPropertyChanged(() => Frozen);
            UpdateSmartKeyText();
        }

        string smartKeyText;
        public string SmartKeyText
        {
            get { return smartKeyText; }
            internal set { SetProperty(ref smartKeyText, value); }
        }
        /// <summary>
        /// Order matters: when frozen the key is always Save or Edit depending on SavedWaves,
        /// Inflate is reachable only while not frozen, and Freeze is the fallback. Example: not
        /// frozen, Modality BPR and SmartState 0 gives "Inflate".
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

        public bool SmartKeyShouldSave()
        {
            return Frozen && !SavedWaves;
        }
        public bool SmartKeyShouldEdit()
        {
            return Frozen && SavedWaves;
        }
        public bool SmartKeyShouldInflate()
        {
            // Applies only when the modality or the acquire mode is BPR; then it is true for state
            // 0, an inflate or preset command, or an inflator change less than two seconds ago.
            // The two-second window is measured with DateTime.Now only when UpdateSmartKeyText
            // runs, which in this class happens in setters and OnPropertyChangedFrozen.
            if ((Modality == eModule.BPR) || (AcquireMode == eAcquireMode.BPR))
                if ((SmartState == 0) || ModInflatorDeviceState == eCommandInf.CmdInflate || ModInflatorDeviceState == eCommandInf.CmdPreset || (DateTime.Now - ModInflatorDeviceStateChangedClock).TotalSeconds < 2)
                    return true;
            return false;
        }

        int smartState;
        public int SmartState
        {
            get { return smartState; }
            // Assigns directly without SetProperty, so no change is raised for SmartState itself;
            // only the key text is refreshed, and only when the value differs.
            internal set { if (smartState != value) { smartState = value; UpdateSmartKeyText(); } }
        }

        DateTime modInflatorDeviceStateChangedClock;
        public DateTime ModInflatorDeviceStateChangedClock
        {
            get { return modInflatorDeviceStateChangedClock; }
            // Same pattern as SmartState; a new timestamp restarts the two-second Inflate window
            // checked in SmartKeyShouldInflate.
            internal set { if (modInflatorDeviceStateChangedClock != value) { modInflatorDeviceStateChangedClock = value; UpdateSmartKeyText(); } }
        }

        eCommandInf modInflatorDeviceState;
        public eCommandInf ModInflatorDeviceState
        {
            get { return modInflatorDeviceState; }
            // Same pattern; moving to CmdInflate or CmdPreset makes the key read Inflate under BPR
            // when not frozen.
            internal set { if (modInflatorDeviceState != value) { modInflatorDeviceState = value; UpdateSmartKeyText(); } }
        }

        #endregion

        #region Modality
        private eModule _Modality;
        public eModule Modality
        {
            get { return _Modality; }
            internal set { SetProperty(ref _Modality, value); }
        }
        private eModule _ModalityAvailable;
        public eModule ModalityAvailable
        {
            get { return _ModalityAvailable; }
            internal set { SetProperty(ref _ModalityAvailable, value); }
        }
        /// <summary>
        /// Lets callers re-raise Modality even when the value was not reassigned through the
        /// setter.
        /// </summary>
        public void OnPropertyChangedModality()
        {
            OnPropertyChanged(() => Modality);
        }
        #endregion

        bool _SavedWaves;
        public bool SavedWaves
        {
            get { return _SavedWaves; }
            set
            {
                // The key text is refreshed on every set, even with an unchanged value, because
                // Save versus Edit depends on it.
                SetProperty(ref _SavedWaves, value);
                UpdateSmartKeyText();
            }
        }

        #region Invert

        public bool IsInverted
        {
            get
            {
                // Inversion is stored on the first Doppler wave of the window, not in this view
                // model.
                CWave wave = ctlScopeWindow.GetWave(0, eModality.Doppler);
                return wave == null ? false : wave.IsInverted;
            }
            set
            {
                CWave wave = ctlScopeWindow.GetWave(0, eModality.Doppler);
                // With no Doppler wave the setter is ignored and the getter reports false.
                if (wave == null)
                    return;
                if (wave.IsInverted != value)
                {
                    wave.IsInverted = value;
                    // Raises both IsInverted and InvertForeground because neither has a backing
                    // field here.
                    OnPropertyChanged_Invert();
                }
            }
        }

        public SolidColorBrush InvertForeground
        {
            get
            {
                if (IsInverted)
                    return Brushes.Red;
                else
                    return Brushes.Green;
            }
        }
        public void OnPropertyChanged_Invert()
        {
            OnPropertyChanged(() => IsInverted);
            OnPropertyChanged(() => InvertForeground);
        }

        #endregion

        #region Acquire Mode

        private eAcquireMode _AcquireMode;
        public eAcquireMode AcquireMode
        {
            get { return _AcquireMode; }
            internal set { SetProperty(ref _AcquireMode, value); }
        }

        #endregion

        #region Channel Count
        private int _ChannelsMax;
        public int ChannelsMax
        {
            get { return _ChannelsMax; }
            set
            {
                // Capped at the window's ChannelsMaxEver; for example, setting 8 when that is 4
                // stores 4. Only an upper bound is applied.
                var newValue = value > ctlScopeWindow.ChannelsMaxEver ? ctlScopeWindow.ChannelsMaxEver : value;
                SetProperty(ref _ChannelsMax, newValue);
            }
        }

        private int _ChannelsCountPressure;
        public int ChannelsCountPressure
        {
            get { return _ChannelsCountPressure; }
            // Counts are clamped against ChannelsMax at the moment they are set, so ChannelsMax
            // should be set first; lowering it later does not re-clamp stored counts.
            set { SetProperty(ref _ChannelsCountPressure, value > ChannelsMax ? ChannelsMax : value); }
        }
        private int _ChannelsCountWave;
        public int ChannelsCountWave
        {
            get { return _ChannelsCountWave; }
            set { SetProperty(ref _ChannelsCountWave, value > ChannelsMax ? ChannelsMax : value); }
        }
        private int _ChannelsCountTemperature;
        public int ChannelsCountTemperature
        {
            get { return _ChannelsCountTemperature; }
            set { SetProperty(ref _ChannelsCountTemperature, value > ChannelsMax ? ChannelsMax : value); }
        }
        private int _ChannelsCount;
        public int ChannelsCount
        {
            get { return _ChannelsCount; }
            internal set { SetProperty(ref _ChannelsCount, value > ChannelsMax ? ChannelsMax : value); }
        }
        private bool _IsForcedSingleChannel;
        public bool IsForcedSingleChannel
        {
            get { return _IsForcedSingleChannel; }
            set { SetProperty(ref _IsForcedSingleChannel, value); }
        }

        int channelScale; // If zero, ChannelsCount is used
        public int ChannelScale
        {
            get { return channelScale; }
            set { SetProperty(ref channelScale, value); }
        }
        public int ChannelScaleCount
        {
            // Example: ChannelScale 0 with ChannelsCount 3 gives 3, while ChannelScale 2 gives 2
            // regardless of the count.
            get { return ChannelScale == 0 ? ChannelsCount : ChannelScale; }
        }
        private int gridSizeHeightMM;
        public int GridSizeHeightMM
        {
            get { return gridSizeHeightMM; }
            set { SetProperty(ref gridSizeHeightMM, value); }
        }
        public double ChannelHeightMM
        {
            // Computed on each read, e.g. a 10 mm grid height times a scale count of 3 gives 30;
            // nothing in this class raises a change for it when its inputs change.
            get
            { return GridSizeHeightMM * ChannelScaleCount; }
        }
        #endregion
    }
}
