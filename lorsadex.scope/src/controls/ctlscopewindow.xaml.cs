/*
 * A WPF user control that hosts a fixed pair of scope channel controls plus pressure and info
 * drawing areas, and routes keyboard and menu actions to them. Adjustments such as position, size,
 * HPF/LPF, Pvr and bleed take one of two paths. With live waves they are added to the value stored
 * in ScopeSettings for the current modality and acquire mode, saved back, and applied to every
 * visible channel. With saved waves they are applied as relative changes only to the channels
 * whose bit is set in FrozenKeyChannelMask. Init builds the channels in the constructor, and
 * OnLoad later places them in the grid. SetModality then resets waves and the channel count, and
 * inflator device events are marshalled onto the UI thread before they update the ViewModel.
 */
using System;
using System.Linq;
using System.Windows.Input;
using System.Windows.Controls;

using System.Windows;
using lorsadex.data.scope.wave;
using System.Windows.Threading;
using lorsadex.data.config;
using lorsadex.data.study;
using lorsadex.scope.studies;
using System.Windows.Media;

namespace lorsadex.scope.controls
{
    public partial class ctlScopeWindow : UserControl
    {
        /// <summary>
        /// Holds ChannelsMaxEver controls, created once in Init and never replaced; array index c
        /// matches grid row c * 2 after CreateScopeChannels and bit c of FrozenKeyChannelMask.
        /// </summary>
        private ctlScopeChannel[] scopeChannels;
        private CWave[] wavesPressure;
        /// <summary>
        /// The module whose DataEnqueued event this control is subscribed to through SetModule;
        /// null when no inflator is open, in which case EventHandlerModInflator does nothing.
        /// </summary>
        private IModInflator ModInflator;
        /// <summary>
        /// Filled by MapRegionToCuffMask in SetMPI and only passed on to the inflator's PortSet
        /// together with the port masks.
        /// </summary>
        private CModuleInflator.eCuffMask MPIcuffRight;
        private CModuleInflator.eCuffMask MPIcuffLeft;
        /// <summary>
        /// Filled in SetMPI; when the inflator reports fewer than two channels the left mask is
        /// folded into the right and set Off. SetWaveToDevice uses both masks to choose which
        /// inflator wave feeds the pressure trace.
        /// </summary>
        private CModuleInflator.ePortMask MPIportRight;
        private CModuleInflator.ePortMask MPIportLeft;

        public delegate void delegateEventHandler(ctlScopeWindow scopeWindow);
        /// <summary>
        /// A field initializer can reference EventHandlerModInflator only because it is static,
        /// which is why the window is passed in as an argument instead of being used through this.
        /// </summary>
        delegateEventHandler delegateCallback = new delegateEventHandler(EventHandlerModInflator);

        public ctlScopeWindow()
        {
            // InitializeComponent must run first because Init and the later methods reach the
            // named drawing areas it creates.
            InitializeComponent();
            Init();
        }

        /// <summary>
        /// The ViewModel lives in DataContext, so bindings see it; if DataContext is replaced by
        /// another type the getter returns null and most methods below would throw on it.
        /// </summary>
        public ctlScopeWindowVM ViewModel { get => DataContext as ctlScopeWindowVM; set => DataContext = value; }

        private void Init()
        {
            // The back reference lets the ViewModel reach this control; ScopeSettings must exist
            // before any Update or Set method reads or writes per-modality values.
            ViewModel = new ctlScopeWindowVM();
            ViewModel.ctlScopeWindow = this;
            ViewModel.ScopeSettings = new ScopeSettings();

            const double MarginDimension = 0;
            Thickness Margin = new Thickness(MarginDimension, MarginDimension, MarginDimension, MarginDimension);

            // The channel controls are only created here, not added to DrawingAreaScopeChannels;
            // CreateScopeChannels adds them when the control loads.
            scopeChannels = new ctlScopeChannel[ChannelsMaxEver];
            for (int i = 0; i < ChannelsMaxEver; i++)
            {
                ctlScopeChannel scope = new ctlScopeChannel();
                scopeChannels[i] = scope;
                scope.Margin = Margin;
                scope.HorizontalAlignment = HorizontalAlignment.Center;
                scope.VerticalAlignment = VerticalAlignment.Center;
            }

            // Defaults used by SetChannelsCount: pressure mode shows 1 channel, wave mode 2 and
            // temperature mode 1, each still clamped by what the modality reports.
            ViewModel.IsEditMode = false;
            ViewModel.ChannelsMax = 2;
            ViewModel.ChannelsCount = 2;
            ViewModel.ChannelsCountPressure = 1;
            ViewModel.ChannelsCountWave = 2;
            ViewModel.ChannelsCountTemperature = 1;
            ViewModel.ChannelScale = 2;

            // GridSizeWidthMM and SweepSpeed are handed to every CWaves in SetWaves through
            // waves.Init.
            ViewModel.GridSizeHeightMM = 40;
            ViewModel.GridSizeWidthMM = 100;
            ViewModel.SweepSpeed = 25;

            wavesPressure = new CWave[ChannelsMaxEver];

            // The control starts frozen; at this point the channels are not yet grid children, so
            // UpdateFrozen only notifies the ViewModel, and CreateScopeChannels repeats it once
            // they are added.
            SetRunFreeze(true);
        }

        public void ResetScopeSettings(CConfigScope configScope)
        {
            // Replaces the stored per-modality settings; nothing is pushed to the channels here,
            // that happens on the next SetWaves or Update call.
            ViewModel.ScopeSettings.Reset(configScope);
        }

        private static Point ZeroZero = new Point(0, 0);
        public Point WavesTopCenter
        {
            get 
            {
                // PointToScreen throws InvalidOperationException while the area is not connected
                // to a presentation source, so this getter is only usable once the control is
                // shown. For a top-left of (100, 50) and ActualWidth 800 it returns (500, 50).
                Point topLeft = DrawingAreaScopeChannels.PointToScreen(ZeroZero);
                Point topCenter = new Point(topLeft.X + DrawingAreaScopeChannels.ActualWidth / 2, topLeft.Y);
                return topCenter;
            }
        }

        public Action OnScopeChanged { get; set; }
        /// <summary>
        /// Does nothing when no handler is attached.
        /// </summary>
        public void RaiseOnScopeChanged()
        {
            if (OnScopeChanged != null)
            {
                OnScopeChanged();
            }
        }

        public void SetDebugMode(bool on)
        {
            // The info area's calibration mode is driven by the same flag, and every channel,
            // including hidden ones, receives it.
            DrawingAreaInfo.IsCalibrationMode = on;
            DrawingAreaPressure.SetDebugMode(on);
            for (int iChannel = 0; iChannel < ChannelsMaxEver; iChannel++)
            {
                scopeChannels[iChannel].SetDebugMode(on);
            }
        }

        protected override Size MeasureOverride(Size constraint)
        {
            const double GridRowGap = 2; //  Ideally should come from the DrawingAreaScopeChannels.RowDefinition
            Size size = base.MeasureOverride(constraint);
            // Adds one GridRowGap between each pair of scaled channels; with ChannelScaleCount 2
            // this is one gap of 2 added to the channel height converted from millimetres, and the
            // larger of this and the base size wins.
            double channelHeight = ctlScopeChannel.MMtoNative(ViewModel.ChannelHeightMM) + (GridRowGap * (ViewModel.ChannelScaleCount - 1));
            size.Height = Math.Max(channelHeight, size.Height);
            return size;
        }

        /// <summary>
        /// Copies the inflator's DeviceState into the ViewModel only when it changed. When the
        /// previous state was CmdInflate or CmdPreset the change time is stamped first, so the
        /// clock marks when the device left inflating or presetting. A null window or a missing
        /// module is ignored.
        /// </summary>
        private static void EventHandlerModInflator(ctlScopeWindow scopeWindow)
        {
            if (scopeWindow?.ModInflator != null)
            {
                eCommandInf Prev = scopeWindow.ViewModel.ModInflatorDeviceState;
                eCommandInf Next = scopeWindow.ModInflator.DeviceState;
                if (Prev != Next)
                {
                    if (Prev == eCommandInf.CmdInflate || Prev == eCommandInf.CmdPreset)
                    {
                        scopeWindow.ViewModel.ModInflatorDeviceStateChangedClock = DateTime.Now;
                    }
                    scopeWindow.ViewModel.ModInflatorDeviceState = scopeWindow.ModInflator.DeviceState;
                }
            }
        }

        public void EventHandler(object sender, EventArgs e)
        {
            // The inflator raises this event on whatever thread enqueues data; when that is not
            // the UI thread the work is posted with BeginInvoke, so the caller is not blocked and
            // the ViewModel is only touched on its own thread.
            if (this.Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread)
            {
                this.Dispatcher.BeginInvoke(delegateCallback, this);
            }
            else
            {
                EventHandlerModInflator(this);
            }
        }

        public void SetModule(IModInflator Module)
        {
            // The old module is unsubscribed before the new one is stored, so swapping modules,
            // passing null or passing the same module again leaves at most one subscription.
            if (ModInflator != null)
            {
                ModInflator.EventDelDataEnqueued(EventHandler);
            }
            ModInflator = Module;
            if (ModInflator != null)
            {
                ModInflator.EventAddDataEnqueued(EventHandler);
            }
        }

        public void SetMedDevices(bool isOpenRequest)
        {
            // A close request passes null to this control and both drawing areas, which also
            // removes the event subscription through SetModule.
            IModInflator inflator = isOpenRequest ? CMedDevices.GetModule(eModule.eMODULE_INFLATOR) as IModInflator : null;
            this.SetModule(inflator);
            this.DrawingAreaPressure.SetModule(inflator);
            this.DrawingAreaInfo.SetModule(isOpenRequest ? CMedDevices.GetModule(eModule.eMODULE_TEMP) as IModTemperature : null);
        }

        public void SetMute(bool Mute)
        {
            // The mute state itself is changed on CMedDevices; the ViewModel only raises its
            // change notification.
            CMedDevices.SetMute(Mute);
            ViewModel.OnPropertyChangedMute();
        }
        public void ToggleMute()
        {
            // The current state is read back from ViewModel.Mute, so the toggle follows whatever
            // the ViewModel reports.
            SetMute(!ViewModel.Mute);
        }

        public void SetVolume(int Volume)
        {
            CMedDevices.SetVolume(Volume);
            // Stores the volume CMedDevices reports after the call, not the argument, under the
            // current modality and acquire mode; notifications for both volume and mute follow.
            ViewModel.ScopeSettings.SetVolume(ViewModel.Modality, ViewModel.AcquireMode, CMedDevices.Volume);
            ViewModel.OnPropertyChangedVolume();
            ViewModel.OnPropertyChangedMute();
        }

        private void UpdateFrozen()
        {
            ViewModel.OnPropertyChangedFrozen();
            // Walks the grid children rather than the scopeChannels array, so only channels
            // already added by CreateScopeChannels are updated.
            foreach (UIElement UiElement in DrawingAreaScopeChannels.Children)
            {
                ctlScopeChannel scopeChannel = UiElement as ctlScopeChannel;
                if (scopeChannel != null)
                {
                    scopeChannel.SetFrozen(ViewModel.Frozen);
                }
            }
        }

        public void SetScopeWindowVisibility(Visibility VisibilityScope)
        {
            this.Visibility = VisibilityScope;
            // Collapsed freezes, while both Visible and Hidden set the scope running.
            SetRunFreeze(this.Visibility == Visibility.Collapsed);
        }
        public void SetRunFreeze(bool frozen)
        {
            CMedDevices.SetRunFreeze(frozen);
            UpdateFrozen();
        }
        public void ToggleRunFreeze()
        {
            // The toggle happens on CMedDevices; UpdateFrozen then pushes the resulting
            // ViewModel.Frozen to the channels.
            CMedDevices.ToggleRunFreeze();
            UpdateFrozen();
        }

        public int ModalityNumOfChannels(eModule Modality)
        {
            return CMedDevices.GetNumOfChannels(Modality);
        }
        public int ModalityNumOfChannels()
        {
            return ModalityNumOfChannels(this.ViewModel.Modality);
        }

        public void Hide()
        {
            // The acquire mode is cleared first so that SetModality does not replace the modality
            // with eTEST_PRESSURE and so SetChannelsCount falls to its default of 0 channels;
            // hiding last also freezes.
            SetAcquireMode(eAcquireMode.eACQUIRE_NONE);
            SetModality(eModule.eMODULE_NONE, eModule.eMODULE_NONE);
            SetScopeWindowVisibility(Visibility.Collapsed);
        }

        public void SetModality(eModule Modality, eModule ModalityAvailable)
        {
            // In pressure mode a modality with no bits in eTEST_MASK_STUDY is replaced by
            // eTEST_PRESSURE.
            if (ViewModel.AcquireMode == eAcquireMode.eACQUIRE_PRESSURE && (Modality & eModule.eTEST_MASK_STUDY) == 0)
            {
                Modality = eModule.eTEST_PRESSURE;
            }

            // The modality is stored before SetVolume so the volume is saved under the new
            // modality; Doppler modalities get their volume reapplied but are then muted by
            // SetMute(true) like every other modality.
            ViewModel.Modality = Modality;
            ViewModel.ModalityAvailable = ModalityAvailable;
            if (CModule.IsModalityDoppler(Modality))
            {
                SetVolume(ViewModel.Volume);
            }
            SetMute(true);
            ViewModel.OnPropertyChangedModality();
            ViewModel.OnPropertyChangedVolumeVisibility();
            ViewModel.OnPropertyChangedVolume();

            this.DrawingAreaInfo.Modality.Text = CModule.eModalityMormalName(Modality); // ie Doppler PW27

            // The device module is switched before SetChannelsCount, which asks CMedDevices how
            // many channels the new modality has; ClearWaves empties every channel and deflates on
            // the way.
            CMedDevices.SetModule(Modality);

            SetVisibility();
            ClearWaves();
            SetChannelsCount();
        }

        public void ClearWaves()
        {
            for (int iChannel = 0; iChannel < ChannelsMaxEver; iChannel++)
            {
                // Each channel gets a CWaves built from two null waves rather than null itself,
                // and every call also deflates through SetWaves.
                SetWaves(iChannel, false, null, null, string.Empty, 0);
            }
            ViewModel.SmartState = 0;
        }

        public void SetWaveToDevice(int chanScope, int chanDevice, string location, int isRightLeft)
        {
            // Takes the device wave for the current modality, clears it, and in pressure mode with
            // any port enabled picks an inflator wave. With both ports set the device channel is
            // used, with only the right port channel 0 and with only the left port channel 1. When
            // the modality has no wave and the mode is temperature, temperature channel 0 is shown
            // instead; otherwise the scope channel is given no wave.
            CWave wave = CMedDevices.GetWave(ViewModel.Modality, chanDevice);
            CWave wavePressure = null;
            if (wave != null)
            {
                wave.Clear();
                if (ViewModel.AcquireMode == eAcquireMode.eACQUIRE_PRESSURE && MPIport != 0)
                {
                    int chan = (MPIportRight != 0 && MPIportLeft != 0) ? chanDevice : (MPIportRight != 0 ? 0 : 1);
                    wavePressure = CMedDevices.GetWave(eModule.eMODULE_INFLATOR, chan);
                }
            }
            else if (ViewModel.AcquireMode == eAcquireMode.eACQUIRE_TEMPERATURE)
            {
                wave = CMedDevices.GetWave(eModule.eMODULE_TEMP, 0);
            }
            SetWaves(chanScope, false, wave, wavePressure, location, isRightLeft);
        }

        public void SetWavesToDevice(int chanDeviceStart, int numChan, string location, int isRightLeft)
        {
            // Sides passed to CMedDevices: one channel starting at device 0 gives (1, 0), one
            // channel starting elsewhere gives (0, 1), two or more give (1, 1); zero channels
            // behaves like the single-channel case and then sets no waves.
            if (numChan < 2)
            {
                if (chanDeviceStart == 0)
                {
                    CMedDevices.SetSides(1, 0);
                }
                else
                {
                    CMedDevices.SetSides(0, 1);
                }
            }
            else
            {
                CMedDevices.SetSides(1, 1);
            }
            for (int i = 0; i < numChan; i++)
            {
                // isRightLeft packs one value per scope channel in 4-bit groups, of which the low
                // 2 bits are used; for 0x21 channel 0 gets 1 and channel 1 gets 2.
                SetWaveToDevice(i, i + chanDeviceStart, location, (isRightLeft >> (i*4)) & 0x03);
            }
        }

        public void SetWaves(int chan, bool SavedWaves, CWave wave, CWave wavePressure, string location, int isRightLeft)
        {
            // Always wraps the two waves in a new CWaves, so the other overload never receives
            // null from here.
            SetWaves(chan, SavedWaves, new CWaves(wave, wavePressure), location, isRightLeft);
        }

        public void ToggleInvert()
        {
            ViewModel.IsInverted = !ViewModel.IsInverted;
            InvertUpdate();
        }

        public void SetWaves(int chan, bool SavedWaves, CWaves waves, string location, int isRightLeft)
        {
            // Any SetWaves call leaves edit mode, and SavedWaves is a single window-wide flag, so
            // the last call decides whether later adjustments go to the stored settings or to
            // selected channels.
            ViewModel.IsEditMode = false;
            // Indexes at or beyond ChannelsMaxEver are ignored.
            if (chan >= ChannelsMaxEver)
            {
                return;
            }
            if (waves != null)
            {
                // The waves are sized to the current grid width and sweep speed before the channel
                // receives them.
                waves.Init(ViewModel.GridSizeWidthMM, ViewModel.SweepSpeed);
            }
            ViewModel.SavedWaves = SavedWaves;
            scopeChannels[chan].SetWaves(SavedWaves, waves, location, isRightLeft);
            ViewModel.OnPropertyChanged_Invert();
            Deflate();
            // Calling each Update with a zero change reapplies the current values. With live waves
            // that is the stored per-modality value, normalized again; in saved mode it goes to
            // each selected channel. UpdatePvr(0) only acts for eTEST_BP, and UpdateBleed(0) also
            // resends the bleed rate to CMedDevices.
            if (waves != null && waves.Waves != null && waves.Waves.Count > 0)
            {
                SizeUpdate(0);
                PositionUpdate(0);
                UpdateHPF_Fc(0);
                UpdateLPF_Fc(0);
                UpdateLPF_Fo(0);
                UpdatePvr(0);
                UpdateBleed(0);
            }
        }

        public CWaves GetWaves(int chan)
        {
            if (chan >= ChannelsMaxEver)
            {
                return null;
            }
            // Returns null for out-of-range indexes instead of throwing.
            return scopeChannels[chan].GetWaves();
        }

        public CWave GetWave(int chan, eModality modality)
        {
            CWaves waves = GetWaves(chan);
            if (waves == null)
            {
                return null;
            }
            // Null when the channel holds no waves; otherwise CWaves chooses the wave for the
            // modality.
            return waves.GetWave(modality);
        }

        public void SetAcquireMode(eAcquireMode AcquireMode)
        {
            // Only the mode and visibility change here; the channel count for the new mode is
            // applied when SetModality or SetChannelsCount runs.
            ViewModel.AcquireMode = AcquireMode;
            SetVisibility();
        }

        public void InvertUpdate()
        {
            scopeChannels[0].InvertUpdate(); // channel 0 contains the inverted flag for all channels
        }

        private void SetPosition(int position)
        {
            // Stored first, then applied only to the visible channels (indexes below
            // ChannelsCount).
            ViewModel.ScopeSettings.SetPosition(ViewModel.Modality, ViewModel.AcquireMode, position);
            for (int iChannel = 0; iChannel < ViewModel.ChannelsCount; iChannel++)
            {
                scopeChannels[iChannel].SetPosition(position);
            }
        }

        private void PositionUpdate(int chan, int positionChange)
        {
            scopeChannels[chan].PositionUpdate(positionChange);
        }

        public void PositionUpdate(int positionChange)
        {
            // Saved waves move only the channels selected in FrozenKeyChannelMask, by a relative
            // amount. Live waves add the change to the stored position, so a stored 10 and a
            // change of 5 store and apply 15; no clamping happens here.
            if (ViewModel.SavedWaves)
            {
                for (int chan = 0; chan < ChannelsMaxEver; chan++)
                {
                    if ((FrozenKeyChannelMask & (1 << chan)) != 0)
                    {
                        PositionUpdate(chan, positionChange);
                    }
                }
            }
            else
            {
                int position = ViewModel.ScopeSettings.GetPosition(ViewModel.Modality, ViewModel.AcquireMode) + positionChange;
                SetPosition(position);
            }
        }

        public void SizeAuto()
        {
            // Starts at 2 and keeps the smallest auto scale among visible channels. Values of 3 or
            // more are ignored and the rest are clamped to 0.05 to 2, so scales 0.8 and 1.5 give
            // 0.8 (size 80), and if every channel is ignored the result is 2 (size 200). The
            // clamps keep the result inside the 0.040 to 2.010 window below.
            const double ScaleDefault = 2;
            double scale = ScaleDefault;
            for (int channel = 0; channel < ViewModel.ChannelsCount; channel++)
            {

                CWaves waves = scopeChannels[channel].GetWaves();
                if (waves != null)
                {
                    double scaleMM = waves.AutoScale(scopeChannels[channel].GridSizeHeightMM, ViewModel.Frozen);
                    if (scaleMM < 3)
                    {
                        if (scaleMM > 2)
                        {
                            scaleMM = 2;
                        }
                        else if (scaleMM < 0.050)
                        {
                            scaleMM = 0.050;
                        }
                        if (scale > scaleMM)
                        {
                            scale = scaleMM;
                        }
                    }
                }
            }
            if (scale > 0.040 && scale < 2.010)
            {
                SetScale((decimal)scale); 
            }
        }
        private void SetScale(decimal scale)
        {
            const decimal CScale = 100;
            // Size is kept as an int in hundredths, truncated: a scale of 0.805 stores 80.
            int size = (int)(scale * CScale);
            ViewModel.ScopeSettings.SetSize(ViewModel.Modality, ViewModel.AcquireMode, size);
            for (int iChannel = 0; iChannel < ViewModel.ChannelsCount; iChannel++)
            {
                scopeChannels[iChannel].SetScale(scale);
            }
        }
        private void SizeUpdate(int chan, decimal sizeChange)
        {
            // Channels beyond the visible count are ignored.
            if (chan < ViewModel.ChannelsCount)
            {
                scopeChannels[chan].SizeUpdate(sizeChange);
            }
        }

        public void SizeUpdate(decimal sizeChange)
        {
            // In saved mode only selected, visible channels change, by a relative step. In live
            // mode the stored hundredths are converted back and the step added, so 80 plus 0.01
            // becomes 0.81 and stores 81; a negative result is floored at 0.
            if (ViewModel.SavedWaves)
            {
                for (int chan = 0; chan < ChannelsMaxEver; chan++)
                {
                    if ((FrozenKeyChannelMask & (1 << chan)) != 0)
                    {
                        SizeUpdate(chan, sizeChange);
                    }
                }
            }
            else
            {
                decimal scale = (decimal)ViewModel.ScopeSettings.GetSize(ViewModel.Modality, ViewModel.AcquireMode) / 100.0m + sizeChange;
                if (scale < 0)
                {
                    scale = 0;
                }
                SetScale(scale);
            }
        }

        private void SetHPF_Fc(decimal Fc) 
        {
            // Stored under the current modality and acquire mode, then applied to the visible
            // channels.
            ViewModel.ScopeSettings.SetHPF_Fc(ViewModel.Modality, ViewModel.AcquireMode, Fc); 
            for (int iChannel = 0; iChannel < ViewModel.ChannelsCount; iChannel++)
            {
                scopeChannels[iChannel].SetHPF_Fc(Fc);
            }
        }
        private void UpdateHPF_Fc(int chan, decimal change)
        {
            if (chan < ViewModel.ChannelsCount)
            {
                scopeChannels[chan].UpdateHPF_Fc(change);
            }
        }
        public void UpdateHPF_Fc(decimal change)
        {
            if (ViewModel.SavedWaves)
            {
                for (int chan = 0; chan < ChannelsMaxEver; chan++)
                {
                    if ((FrozenKeyChannelMask & (1 << chan)) != 0)
                    {
                        UpdateHPF_Fc(chan, change);
                    }
                }
            }
            else
            {
                // The stepped value goes through CConfigScope.NormalizeHPF before it is stored, so
                // out-of-range steps are adjusted there.
                decimal Fc = ViewModel.ScopeSettings.GetHPF_Fc(ViewModel.Modality, ViewModel.AcquireMode) + change;
                Fc = CConfigScope.NormalizeHPF(Fc);
                SetHPF_Fc(Fc);
            }
        }

        private void SetLPF_Fc(int Fc, int min) 
        {
            // min travels with Fc to each channel; ResetFilterCommand passes 0.
            ViewModel.ScopeSettings.SetLPF_Fc(ViewModel.Modality, ViewModel.AcquireMode, Fc);
            for (int iChannel = 0; iChannel < ViewModel.ChannelsCount; iChannel++)
            {
                scopeChannels[iChannel].SetLPF_Fc(Fc, min);
            }
        }
        private void UpdateLPF_Fc(int chan, int change)
        {
            if (chan < ViewModel.ChannelsCount)
            {
                scopeChannels[chan].UpdateLPF_Fc(change);
            }
        }
        public void UpdateLPF_Fc(int change)
        {
            // Outside pressure mode single steps are enlarged fivefold: +1 becomes +5, -1 becomes
            // -5, 0 stays 0, and a step of 2 is left unchanged. The enlarged step is used in both
            // saved and live paths.
            if (ViewModel.AcquireMode != eAcquireMode.eACQUIRE_PRESSURE && Math.Abs(change) <= 1)
            {
                change *= 5;
            }
            if (ViewModel.SavedWaves)
            {
                for (int chan = 0; chan < ChannelsMaxEver; chan++)
                {
                    if ((FrozenKeyChannelMask & (1 << chan)) != 0)
                    {
                        UpdateLPF_Fc(chan, change);
                    }
                }
            }
            else
            {
                int Fc = ViewModel.ScopeSettings.GetLPF_Fc(ViewModel.Modality, ViewModel.AcquireMode) + change;
                // The step size is also handed to NormalizeLPF and the channels as min, so a step
                // of -5 passes 5.
                int min = Math.Abs(change); 
                Fc = CConfigScope.NormalizeLPF(Fc, min);
                SetLPF_Fc(Fc, min);
            }
        }

        private void SetLPF_Fo(int Fo) 
        {
            // Stored then applied to the visible channels, like the other setters.
            ViewModel.ScopeSettings.SetLPF_Fo(ViewModel.Modality, ViewModel.AcquireMode, Fo);
            for (int iChannel = 0; iChannel < ViewModel.ChannelsCount; iChannel++)
            {
                scopeChannels[iChannel].SetLPF_Fo(Fo);
            } 
        }
        private void UpdateLPF_Fo(int chan, int change)
        {
            if (chan < ViewModel.ChannelsCount)
            {
                scopeChannels[chan].UpdateLPF_Fo(change);
            }
        }
        public void UpdateLPF_Fo(int change)
        {
            if (ViewModel.SavedWaves)
            {
                for (int chan = 0; chan < ChannelsMaxEver; chan++)
                {
                    if ((FrozenKeyChannelMask & (1 << chan)) != 0)
                    {
                        UpdateLPF_Fo(chan, change);
                    }
                }
            }
            else
            {
                int Fo = ViewModel.ScopeSettings.GetLPF_Fo(ViewModel.Modality, ViewModel.AcquireMode) + change;
                // The stepped value is normalized by NormalizeLPO before storing.
                Fo = CConfigScope.NormalizeLPO(Fo);
                SetLPF_Fo(Fo);
            }
        }

        public void ResetFilterCommand(int level)
        {
            decimal hpf_Fc;
            int lpf_Fc;
            int lpf_Order;
            // Defaults depend on level, modality and acquire mode; lpf_Order is what SetLPF_Fo
            // receives.
            CConfigScope.GetDefaultFilter(level, ViewModel.Modality, ViewModel.AcquireMode, out hpf_Fc, out lpf_Fc, out lpf_Order);
            // Saved waves reset only the selected visible channels and leave ScopeSettings
            // untouched; live waves store the defaults and apply them to all visible channels.
            if (ViewModel.SavedWaves)
            {
                for (int chan = 0; chan < ChannelsMaxEver; chan++)
                {
                    if ((FrozenKeyChannelMask & (1 << chan)) != 0 && chan < ViewModel.ChannelsCount)
                    {
                        scopeChannels[chan].SetHPF_Fc(hpf_Fc);
                        scopeChannels[chan].SetLPF_Fc(lpf_Fc, 0);
                        scopeChannels[chan].SetLPF_Fo(lpf_Order);
                    }
                }
            }
            else
            {
                SetHPF_Fc(hpf_Fc);
                SetLPF_Fc(lpf_Fc, 0);
                SetLPF_Fo(lpf_Order);
            }
        }

        public bool GetFilterInfo(out eModule Modality, out eAcquireMode AcquireMode, out decimal hpf_Fc, out decimal lpf_Fc, out int lpf_Order)
        {
            Modality = ViewModel.Modality;
            AcquireMode = ViewModel.AcquireMode;
            hpf_Fc = 0;
            lpf_Fc = 0;
            lpf_Order = 0;
            // Returns the values of the first selected visible channel whose own GetFilterInfo
            // succeeds. When none does, the result is false and the outs hold zero or whatever the
            // last queried channel wrote.
            for (int chan = 0; chan < ChannelsMaxEver; chan++)
            {
                if ((FrozenKeyChannelMask & (1 << chan)) != 0 && chan < ViewModel.ChannelsCount)
                {
                    if (scopeChannels[chan].GetFilterInfo(out hpf_Fc, out lpf_Fc, out lpf_Order))
                    {
                        return true;
                    }
                }
            }
            return false;
        }

        public void UpdatePvr(int change)
        {
            // Only the eTEST_BP modality uses this value.
            if (ViewModel.Modality != eModule.eTEST_BP)
            {
                return;
            }

            // The value is keyed by location as well as modality and mode, then normalized,
            // stored, sent to CMedDevices and mirrored in the ViewModel.
            int pvr = ViewModel.ScopeSettings.GetPvr(ViewModel.Modality, ViewModel.AcquireMode, ViewModel.GetLocation()) + change;
            pvr = CConfigScope.NormalizePressurePVR(pvr);
            ViewModel.ScopeSettings.SetPvr(ViewModel.Modality, ViewModel.AcquireMode, ViewModel.GetLocation(), pvr);

            CMedDevices.SetPvrPressure(pvr);
            ViewModel.PvrPressure = pvr;
        }

        public void UpdateBleed(int change)
        {
            // The bleed rate is a single stored value, not keyed by modality; it is normalized,
            // stored, sent to CMedDevices and mirrored in the ViewModel.
            int bleed = ViewModel.ScopeSettings.GetBleedRate();
            bleed = CConfigScope.NormalizePressureBleed(bleed + change);
            ViewModel.ScopeSettings.SetBleedRate(bleed);

            CMedDevices.SetBleedRate(bleed);
            ViewModel.PressureBleedRate = bleed;
        }

        public void SetVisibility()
        {
            // The pressure area is shown only in pressure mode.
            DrawingAreaPressure.Visibility = ViewModel.AcquireMode == eAcquireMode.eACQUIRE_PRESSURE ? Visibility.Visible : Visibility.Collapsed;

            if (CMedDevices.GetModule(eModule.eMODULE_INFLATOR) is IModInflator inflator)
            {
                // The inflator is powered on in pressure mode or for eTEST_BP and off otherwise;
                // nothing happens when no inflator module is open.
                inflator.Power(ViewModel.AcquireMode == eAcquireMode.eACQUIRE_PRESSURE || ViewModel.Modality == eModule.eTEST_BP ? ePower.ePower_ON : ePower.ePower_OFF);
            }
        }

        public void SetLocation(string location, bool IsRight, bool IsLeft)
        {
            this.DrawingAreaInfo.Location.Text = location;
            // Right only gives black on red, left only black on yellow, and both or neither red on
            // yellow.
            if (IsRight && !IsLeft)
            {
                this.DrawingAreaInfo.Location.Foreground = Brushes.Black;
                this.DrawingAreaInfo.Location.Background = Brushes.Red;
            }
            else if (!IsRight && IsLeft)
            {
                this.DrawingAreaInfo.Location.Foreground = Brushes.Black;
                this.DrawingAreaInfo.Location.Background = Brushes.Yellow;
            }
            else
            {
                this.DrawingAreaInfo.Location.Foreground = Brushes.Red;
                this.DrawingAreaInfo.Location.Background = Brushes.Yellow;
            }
        }

        /// <summary>
        /// Nonzero when either side has a port; SetWaveToDevice uses this to decide whether a
        /// pressure wave is attached.
        /// </summary>
        private CModuleInflator.ePortMask MPIport { get { return MPIportRight | MPIportLeft; } }

        public void SetMPI(ulong mpiEnabledFlags, CRegion chan0, CRegion chan1)
        {
            ViewModel.Chan0 = chan0;
            ViewModel.Chan1 = chan1;
            CModuleInflator.MapRegionToPortMask(mpiEnabledFlags, chan0, chan1, out MPIportRight, out MPIportLeft);

            // With a single-channel inflator the left port is folded into the right, so only the
            // right pressure trace is shown.
            if (ModalityNumOfChannels(eModule.eMODULE_INFLATOR) < 2)
            {
                MPIportRight |= MPIportLeft;
                MPIportLeft = CModuleInflator.ePortMask.Off;
            }
            DrawingAreaInfo.Port = MPIport;
            // Each pressure trace is collapsed when its port mask is Off.
            DrawingAreaPressure.SetVisibilityRight(MPIportRight == CModuleInflator.ePortMask.Off ? Visibility.Collapsed : Visibility.Visible);
            DrawingAreaPressure.SetVisibilityLeft(MPIportLeft == CModuleInflator.ePortMask.Off ? Visibility.Collapsed : Visibility.Visible);

            if (CMedDevices.GetModule(eModule.eMODULE_INFLATOR) is IModInflator inflator)
            {
                // Cuff and port masks are sent to the inflator only when an inflator module is
                // open; the port masks above are updated either way.
                CModuleInflator.MapRegionToCuffMask(chan0, chan1, out MPIcuffRight, out MPIcuffLeft);
                inflator.PortSet(MPIcuffRight, MPIportRight, MPIcuffLeft, MPIportLeft);
            }
        }

        public void Inflate()
        {
            bool isBP = ViewModel.Modality == eModule.eTEST_BP;
            // Inflation only happens for eTEST_BP or in pressure mode, and SmartState becomes 1
            // only when an inflator module exists.
            if (isBP || ViewModel.AcquireMode == eAcquireMode.eACQUIRE_PRESSURE)
            {
                if (CMedDevices.GetModule(eModule.eMODULE_INFLATOR) is IModInflator inflator)
                {
                    ViewModel.SmartState = 1;
                    inflator.Inflate(isBP);
                }
            }
        }

        public void Deflate()
        {
            // SmartState is reset even when there is no inflator module.
            ViewModel.SmartState = 0;
            if (CMedDevices.GetModule(eModule.eMODULE_INFLATOR) is IModInflator inflator)
            {
                inflator.Deflate();
            }
        }

        /// <summary>
        /// Sizes the channel arrays and loops; the channel masks use only bits 0 and 1 for these 2
        /// channels.
        /// </summary>
        public int     ChannelsMaxEver                // eg 2
        {
            get
            {
                return 2;
            }
        }

        public void SetChannelsCount()
        {
            int channelCount;
            // Acquire modes without their own case, including eACQUIRE_NONE, show no channels.
            switch (ViewModel.AcquireMode)
            {
                case eAcquireMode.eACQUIRE_PRESSURE:
                    channelCount = ViewModel.ChannelsCountPressure;
                    break;
                case eAcquireMode.eACQUIRE_WAVE:
                    channelCount = ViewModel.ChannelsCountWave;
                    break;
                case eAcquireMode.eACQUIRE_TEMPERATURE:
                    channelCount = ViewModel.ChannelsCountTemperature;
                    break;
                default:
                    channelCount = 0;
                    break;
            }
            SetChannelsCount(channelCount);
        }

        private void SetChannelsCount(int channelCount)
        {
            int numOfChannels = ModalityNumOfChannels();
            // Clamped to what the modality reports, so wave mode asking for 2 on a one-channel
            // modality gets 1.
            if (channelCount > numOfChannels)
            {
                channelCount = numOfChannels;
            }
            ViewModel.ChannelsCount = channelCount;
            HideShowScopeChannels();
            // Every recount clears the forced flag, which is why ForceSingleChannel sets it after
            // calling this.
            ViewModel.IsForcedSingleChannel = false;
        }

        public void ForceSingleChannel()
        {
            // Does nothing when one or no channel is shown.
            if (ViewModel.ChannelsCount > 1)
            {
                SetChannelsCount(1);
                ViewModel.IsForcedSingleChannel = true; // clears automatically
            }
        }

        public void ForceSingleChannelClear()
        {
            // Restores the count chosen by acquire mode; that call also clears the flag.
            if (ViewModel.IsForcedSingleChannel)
            {
                SetChannelsCount();
            }
        }

        private void HideShowScopeChannels() // hide/show the channels
        {
            for (int iChild = 0; iChild < DrawingAreaScopeChannels.Children.Count; ++iChild)
            {
                ctlScopeChannel uiElement = DrawingAreaScopeChannels.Children[iChild] as ctlScopeChannel;
                if (uiElement != null)
                {
                    // Zoom divides ChannelScale by the visible count, treating a count of 0 as 1
                    // and a ChannelScale of 0 as zoom 1; with the default ChannelScale 2, two
                    // channels get 1 and one channel gets 2.
                    uiElement.Zoom = ViewModel.ChannelScale == 0 ? 1 : ViewModel.ChannelScale / (ViewModel.ChannelsCount == 0 ? 1 : ViewModel.ChannelsCount);
                    // Grid child order decides visibility, so the first ChannelsCount children are
                    // shown.
                    uiElement.Visibility = (iChild < ViewModel.ChannelsCount) ? Visibility.Visible : Visibility.Collapsed;
                    uiElement.InvalidateMeasure();
                }
            }
        }

        private void CreateScopeChannels()
        {
            // Clearing first lets this run again without duplicating children or rows.
            DrawingAreaScopeChannels.Children.Clear();
            DrawingAreaScopeChannels.RowDefinitions.Clear();
            // Rows are laid out as channel 0 in row 0, a 2-pixel gap row 1, channel 1 in row 2;
            // that is why channels are placed at c * 2.
            for (int c = 0; c < ChannelsMaxEver; c++)
            {
                if (c > 0)
                {
                    RowDefinitionX(DrawingAreaScopeChannels, GridUnitType.Pixel, ScopeChannelPixelGap);
                }
                RowDefinitionX(DrawingAreaScopeChannels, GridUnitType.Auto);
                AddSiteElement(DrawingAreaScopeChannels, this.scopeChannels[c], c * 2, 0);
            }
            // Needed here because the channels only now become grid children that UpdateFrozen can
            // reach.
            UpdateFrozen();
        }
        private const int ScopeChannelPixelGap = 2;

        private FrameworkElement AddSiteElement(Grid grid, FrameworkElement element, int row, int column)
        {
            grid.Children.Add(element);
            Grid.SetRow(element, row);
            Grid.SetColumn(element, column);
            return element;
        }

        private void RowDefinitionX(Grid ctlTest, GridUnitType gridUnitType, double gridUnitValue = 1)
        {
            RowDefinition rowDefinitionX = new RowDefinition()
            {
                Height = new GridLength(gridUnitValue, gridUnitType)
            };
            ctlTest.RowDefinitions.Add(rowDefinitionX);
        }

        /// <summary>
        /// Bit c selects channel c for key scrolling and for saved-wave adjustments (1 for the
        /// upper channel, 2 for the lower, 3 for both); it starts at 0, so nothing is selected
        /// until SetFrozenKeyChannelMask runs.
        /// </summary>
        private int FrozenKeyChannelMask;
        /// <summary>
        /// Marker mask handed only to selected channels; unselected ones get 0.
        /// </summary>
        private int FrozenKeyMarkerMask;

        public void SetFrozenKeyChannelMask(int ChannelMask, int MarkerMask)
        {
            FrozenKeyChannelMask = ChannelMask;
            FrozenKeyMarkerMask = MarkerMask;
            for (int c = 0; c < DrawingAreaScopeChannels.Children.Count; c++)
            {
                // Loops over grid children, so nothing is updated before CreateScopeChannels has
                // run.
                scopeChannels[c].SetMarkerMask((FrozenKeyChannelMask & (1 << c)) == 0 ? 0 : FrozenKeyMarkerMask);
            }
        }

        /// <summary>
        /// scrollRepeat is the growing step while an arrow key auto-repeats; it is capped at
        /// scrollRepeatMax.
        /// </summary>
        decimal scrollRepeat = 0;
        decimal scrollRepeatMax = 2;
        decimal scrollTiny = 0.1m;
        decimal scrollSmall = 1;
        decimal scrollBig = 5;
        // note that a left cursor movement is referred to the top ed of the scroll bar so that we need to invert the sign of the parameter passed
        public bool ProcessFrozenKey(Key key, ModifierKeys modifierKeys, bool IsRepeat)
        {
            // Every handled key ends by deflating and muting. Keys not listed, and plus or minus
            // without exactly Control held, return false and leave the inflator and sound
            // unchanged.
            switch (key)
            {
            case Key.Tab:       
                if ((modifierKeys & ModifierKeys.Shift) == 0)
                {
                    // A fixed step of 25 in either direction, unaffected by modifiers or repeat
                    // ramps.
                    Scroll(-25); // similar to scrollSmall NOTE that Tab does not generate repeats because key rep rate is slower than the keyboard system processing time
                }
                else
                {
                    Scroll(25); // similar to scrollSmall
                }
                break;
            case Key.Right: // scroll forward in time
                // Right passes a negative step and Left a positive one, matching the sign
                // convention described above.
                Scroll(-CheckScrollModifiers(modifierKeys, IsRepeat));
                break;
            case Key.Left: // scroll back in time
                Scroll(CheckScrollModifiers(modifierKeys, IsRepeat));
                break;
            case Key.Prior: // tilt the zero line up
                // Page Up and Page Down step the position of selected channels in saved mode or
                // the stored position in live mode.
                PositionUpdate(CheckPositionModifiers(modifierKeys, IsRepeat));
                break;
            case Key.Next: // tilt the zero line down
                PositionUpdate(-CheckPositionModifiers(modifierKeys, IsRepeat));
                break;
            case Key.Add: // zoom in 
            case Key.OemPlus:
                // Requires Control alone, so CheckSizeModifiers never sees Shift here and the step
                // is 0.01 or the repeat ramp up to 0.02.
                if (modifierKeys == ModifierKeys.Control)
                {
                    SizeUpdate(CheckSizeModifiers(modifierKeys, IsRepeat));
                }
                else
                {
                    return false;
                }
                break;
            case Key.Subtract: // zoom out 
            case Key.OemMinus:
                if (modifierKeys == ModifierKeys.Control)
                {
                    SizeUpdate(-CheckSizeModifiers(modifierKeys, IsRepeat));
                }
                else
                {
                    return false;
                }
                break;
            case Key.Up:    // select upper channel 
                // Mask 1 is channel 0 and mask 2 is channel 1.
                CheckFrozenKeyChannelMask(1);
                break;
            case Key.Down:  // select lower channel 
                CheckFrozenKeyChannelMask(2);
                break;
            case Key.End:   // go live 
            // These keys change nothing themselves but still fall through to deflate and mute.
            case Key.Home:  // cancel deflate  
                break;
            default:
                return false; // key not handler
            }
            Deflate();
            SetMute(true);
            return true; // key handled
        }

        private void CheckFrozenKeyChannelMask(int maskToCheck)
        {
            // With several channels an unselected channel is added to the selection (1 with Down
            // gives 3), while pressing a selected channel's key keeps only that channel (3 with
            // Down gives 2, 1 with Up stays 1).
            if (ViewModel.ChannelsCount > 1)
            {
                int FrozenKeyChannelMask = this.FrozenKeyChannelMask;
                if ((FrozenKeyChannelMask & maskToCheck) == 0)
                {
                    FrozenKeyChannelMask |= maskToCheck;
                }
                else
                {
                    FrozenKeyChannelMask &= maskToCheck;
                }
                SetFrozenKeyChannelMask(FrozenKeyChannelMask, 1);
            }
            else // single channel, maybe it is do not have a marker to operate on ....
            {
                CWaves waves = GetWaves(0);
                // With one channel, Up and Down only act when channel 0 has a marker; the channel
                // stays selected and the key's value 1 or 2 becomes the marker mask.
                if (waves?.WaveMarkers.GetMarker(eMarkerType.eMARKER_ANY) != null) // toggle between pressure markers 
                {
                    SetFrozenKeyChannelMask(1, maskToCheck);
                }
            }
        }

        private decimal CheckScrollModifiers(ModifierKeys modifierKeys, bool IsRepeat)
        {
            // modifierKeys is the previous value, so we are looking at the  next state we want 
            if ((modifierKeys & ModifierKeys.Shift) != 0)
            {
                // Shift gives 5 and Control 0.1, both without touching the repeat ramp. Repeats
                // grow 1, 2, 2 and so on, and any plain non-repeat press resets the ramp and
                // returns 1.
                return scrollBig;
            }
            else if ((modifierKeys & ModifierKeys.Control) != 0)
            {
                return scrollTiny;
            }
            else if (IsRepeat)
            {
                scrollRepeat += scrollSmall;
                if (scrollRepeat > scrollRepeatMax)
                {
                    scrollRepeat = scrollRepeatMax;
                }
                return scrollRepeat;
            }
            scrollRepeat = 0;
            return scrollSmall;
        }

        // note that a left cursor movement is referred to the top ed of the scroll bar so that we need to invert the sign of the parameter passed
        private void Scroll(decimal scroll)
        {
            // Only channels selected in FrozenKeyChannelMask scroll, so with a mask of 0 the keys
            // move nothing.
            for (int iChan = 0; iChan < DrawingAreaScopeChannels.Children.Count; iChan++)
            {
                if ((FrozenKeyChannelMask & (1 << iChan)) != 0)
                {
                    scopeChannels[iChan].Scroll(scroll);
                }
            }
        }

        /// <summary>
        /// With positionSmall and positionBig both 5, Shift, single presses and repeats all step by
        /// 5.
        /// </summary>
        int positionRepeat = 0;
        int positionSmall = 5;
        int positionBig = 5;

        public int CheckPositionModifiers(ModifierKeys modifierKeys, bool IsRepeat)
        {
            // modifierKeys is the previous value, so we are looking at the  next state we want 
            if ((modifierKeys & ModifierKeys.Shift) != 0)
            {
                return positionBig;
            }
            else if (IsRepeat)
            {
                // The ramp adds 5 per repeat and is capped at 5, so it returns 5 from the first
                // repeat on.
                positionRepeat += positionSmall;
                if (positionRepeat > positionBig)
                {
                    positionRepeat = positionBig;
                }
                return positionRepeat;

            }
            positionRepeat = 0;
            return positionSmall;
        }

        decimal sizeRepeat = 0;
        /// <summary>
        /// Size steps are in scale units, where 0.01 equals one stored size hundredth.
        /// </summary>
        decimal sizeSmall = 0.01m;
        decimal sizeBig = 0.02m;

        public decimal CheckSizeModifiers(ModifierKeys modifierKeys, bool IsRepeat)
        {
            // modifierKeys is the previous value, so we are looking at the  next state we want 
            if ((modifierKeys & ModifierKeys.Shift) != 0)
            {
                return sizeBig;
            }
            else if (IsRepeat)
            {
                // Repeats return 0.01, then 0.02 and stay there; a non-repeat press resets the
                // ramp to 0.
                sizeRepeat += sizeSmall;
                if (sizeRepeat > sizeBig)
                {
                    sizeRepeat = sizeBig;
                }
                return sizeRepeat;
            }
            sizeRepeat = 0;
            return sizeSmall;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
            // Adds the channel controls created in Init to the grid once the control has loaded.
            CreateScopeChannels();
        }
    }
}
