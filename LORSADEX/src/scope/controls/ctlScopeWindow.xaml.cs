/*
 * Hosts up to two scope channel controls in a grid and manages them as one display, pushing
 * modality, acquire mode, filter, scale, position and pressure settings into both the per-mode
 * ScopeSettings store and each visible channel. Live changes read the stored value, add a step,
 * normalize it through CConfigScope and apply it to all active channels; saved-wave changes
 * instead go only to the channels whose bit is set in FrozenKeyChannelMask. Inflator data events
 * are marshalled onto the UI thread to mirror the device state into the view model. Keyboard input
 * while frozen is turned into scroll, position, size and channel-selection steps, with
 * repeat-based acceleration.
 */
using System;
using System.Linq;
using System.Reflection;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Media;
using lorsadex.data;
using lorsadex.data.config;
using lorsadex.data.scope;
using lorsadex.data.scope.wave;
using lorsadex.data.study;

namespace lorsadex.scope.controls
{
	/// <summary>
	/// Interaction logic for ctlScopeWindow.xaml
	/// </summary>
	public partial class ctlScopeWindow : UserControl
	{
		/// <summary>
		/// Both controls are created in Init and only attached to the grid by CreateScopeChannels;
		/// index equals channel number, 0 or 1.
		/// </summary>
		private ctlScopeChannel[] scopeChannels = null;
		/// <summary>
		/// Allocated with one slot per channel in Init.
		/// </summary>
		private CWave[] wavesPressure = null;
		/// <summary>
		/// Set only through SetModule, which keeps the data-enqueued subscription matched to this
		/// reference.
		/// </summary>
		IModInflator ModInflator = null;
		/// <summary>
		/// The cuff masks are filled by SetMPI, and only when an inflator module is present.
		/// </summary>
		CModuleInflator.eCuffMask MPIcuffRight = CModuleInflator.eCuffMask.Off;
		CModuleInflator.eCuffMask MPIcuffLeft = CModuleInflator.eCuffMask.Off;
		/// <summary>
		/// Right and left port masks from SetMPI; when the inflator has fewer than two channels,
		/// left is folded into right and left stays Off.
		/// </summary>
		CModuleInflator.ePortMask MPIportRight = CModuleInflator.ePortMask.Off;
		CModuleInflator.ePortMask MPIportLeft = CModuleInflator.ePortMask.Off;

		/// <summary>
		/// Pixel height of the spacer row inserted between channel rows and counted into
		/// MeasureOverride.
		/// </summary>
		private const int ScopeChannelPixelGap = 2;

		/// <summary>
		/// Bit n selects channel n for frozen-key scrolling and for saved-wave setting changes;
		/// 0x01 is channel 0, 0x02 is channel 1.
		/// </summary>
		private int FrozenKeyChannelMask = 0;
		/// <summary>
		/// Marker mask handed to channels that are selected in FrozenKeyChannelMask; unselected
		/// channels get 0.
		/// </summary>
		private int FrozenKeyMarkerMask = 0;

		/// <summary>
		/// Accumulated scroll step for held arrow keys, capped at scrollRepeatMax and reset on a
		/// non-repeat press.
		/// </summary>
		private decimal scrollRepeatMax = 2M;
		private decimal scrollRepeat = 0.0M;

		private decimal scrollTiny = 0.1M;
		private decimal scrollSmall = 1M;
		private decimal scrollBig = 5M;

		/// <summary>
		/// Held PageUp/PageDown accumulate by positionSmall up to positionBig; with both at 5,
		/// every repeat returns 5.
		/// </summary>
		private int positionRepeat = 0;
		private int positionSmall = 5;
		private int positionBig = 5;

		/// <summary>
		/// Held Ctrl+Plus/Minus accumulate 0.01 per repeat, capped at 0.02.
		/// </summary>
		private decimal sizeRepeat = 0.0M;
		private decimal sizeSmall = 0.01M;
		private decimal sizeBig = 0.02M;


		public ctlScopeWindow()
		{
			InitializeComponent();

			Init();
		}

		/// <summary>
		/// Returns null if DataContext has been replaced by something other than a
		/// ctlScopeWindowVM.
		/// </summary>
		public ctlScopeWindowVM ViewModel
		{
			get { return this.DataContext as ctlScopeWindowVM; }
			set { this.DataContext = value; }
		}

		/// <summary>
		/// Creates the view model and both channel controls, sets two-channel defaults, and finally
		/// freezes the scope, so it starts stopped until unfrozen.
		/// </summary>
		private void Init()
		{
			this.ViewModel = new ctlScopeWindowVM();
			this.ViewModel.ctlScopeWindow = this;
			this.ViewModel.ScopeSettings = new ScopeSettings();

			double MarginValue = 0.0;
			Thickness MarginNone = new Thickness(MarginValue, MarginValue, MarginValue, MarginValue);

			// The channels are built here, before layout, so channel calls made before loading
			// still have targets; they appear only after CreateScopeChannels adds them to the
			// grid.
			scopeChannels = new ctlScopeChannel[ChannelsMaxEver];

			for (int n=0; n<ChannelsMaxEver; n++)
			{
				ctlScopeChannel scopeChannel = new ctlScopeChannel();
				scopeChannels[n] = scopeChannel;

				scopeChannel.Margin = MarginNone;
				scopeChannel.HorizontalAlignment = HorizontalAlignment.Stretch;
				scopeChannel.VerticalAlignment = VerticalAlignment.Stretch;
			}

			this.ViewModel.IsEditMode = false;
			this.ViewModel.ChannelsMax = 2;
			this.ViewModel.ChannelsCount = 2;
			this.ViewModel.ChannelsCountPressure = 1;
			this.ViewModel.ChannelsCountWave = 2;
			this.ViewModel.ChannelsCountTemperature = 1;
			this.ViewModel.ChannelScale = 2;
			this.ViewModel.GridSizeHeightMM = 40;
			this.ViewModel.GridSizeWidthMM = 100;
			this.ViewModel.SweepSpeed = 25M;

			wavesPressure = new CWave[ChannelsMaxEver];

			// Freezing also pushes the frozen state to any channels already in the grid.
			SetRunFreeze(true);
		}

		public void ResetScopeSettings(CConfigScope configScope)
		{
			this.ViewModel.ScopeSettings.Reset(configScope);
		}

		public Action OnScopeChanged { get; set; }
		/// <summary>
		/// Invokes the OnScopeChanged callback if one has been assigned; does nothing otherwise.
		/// </summary>
		public void RaiseOnScopeChanged()
		{
			if (OnScopeChanged != null)
				OnScopeChanged();
		}

		/// <summary>
		/// Switches the info area into calibration mode and passes the flag to the pressure area
		/// and both channels, including hidden ones.
		/// </summary>
		public void SetDebugMode(bool on)
		{
			DrawingAreaInfo.IsCalibrationMode = on;
			DrawingAreaPressure.SetDebugMode(on);

			for (int n=0; n<ChannelsMaxEver; n++)
				scopeChannels[n].SetDebugMode(on);
		}

		protected override Size MeasureOverride(Size constraint)
		{
			Size mySize = base.MeasureOverride(constraint);

			// Requested height is the channel height converted from millimetres plus one gap per
			// spacer, e.g. ChannelScaleCount 2 adds 2 pixels; the base measure wins if larger.
			double height = ctlScopeChannel.MMtoNative(this.ViewModel.ChannelHeightMM) + (ScopeChannelPixelGap * (this.ViewModel.ChannelScaleCount-1));
			mySize.Height = Math.Max(height, mySize.Height);

			return mySize;
		}

		private static Point ZeroZero = new Point(0.0, 0.0);
		/// <summary>
		/// Screen coordinates of the top edge midpoint of the channel grid, found by mapping its
		/// origin to screen space and adding half its actual width.
		/// </summary>
		public Point WavesTopCenter
		{
			get
			{
				Point wavesTopCenter = DrawingAreaScopeChannels.PointToScreen(ctlScopeWindow.ZeroZero);
				return new Point(wavesTopCenter.X + (DrawingAreaScopeChannels.ActualWidth / 2), wavesTopCenter.Y);
			}
		}

		public delegate void delegateEventHandler(ctlScopeWindow scopeWindow);
		/// <summary>
		/// Holds the static handler as a delegate so BeginInvoke can queue it with this window as
		/// the argument.
		/// </summary>
		delegateEventHandler delegateCallback = EventHandlerModInflator;
		/// <summary>
		/// Data-enqueued events can arrive off the UI thread; in that case the update is queued on
		/// this control's dispatcher and the method returns, otherwise it runs immediately.
		/// </summary>
		public void EventHandler(object sender, EventArgs e)
		{
			if (this.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
			{
				this.Dispatcher.BeginInvoke(delegateCallback, this);
				return;
			}

			EventHandlerModInflator(this);
		}

		/// <summary>
		/// Copies the inflator's current DeviceState into the view model when it differs; if the
		/// state being left was CmdInflate or CmdPreset, the change time is stamped first.
		/// </summary>
		private static void EventHandlerModInflator(ctlScopeWindow scopeWindow)
		{
			if ((scopeWindow != null) && (scopeWindow.ModInflator != null))
			{
				eCommandInf DeviceState = scopeWindow.ViewModel.ModInflatorDeviceState;
				if (DeviceState != scopeWindow.ModInflator.DeviceState)
				{
					if (DeviceState == eCommandInf.CmdInflate || DeviceState == eCommandInf.CmdPreset)
						scopeWindow.ViewModel.ModInflatorDeviceStateChangedClock = DateTime.Now;
					scopeWindow.ViewModel.ModInflatorDeviceState = scopeWindow.ModInflator.DeviceState;
				}
			}
		}

		/// <summary>
		/// Detaches from the previous module before attaching to the new one, so repeated calls
		/// never leave two subscriptions; passing null just detaches.
		/// </summary>
		public void SetModule(IModInflator Module)
		{
			if (ModInflator != null)
				ModInflator.EventDelDataEnqueued(this.EventHandler);
			ModInflator = Module;
			if (ModInflator != null)
				ModInflator.EventAddDataEnqueued(this.EventHandler);
		}

		/// <summary>
		/// Opening looks up the inflator and temperature modules and hands them to this window and
		/// its drawing areas; closing passes null to all three.
		/// </summary>
		public void SetMedDevices(bool isOpenRequest)
		{
			IModInflator Module = isOpenRequest ? CMedDevices.GetModule(eModule.INFLATOR) as IModInflator : null;
			SetModule(Module);
			DrawingAreaPressure.SetModule(Module);
			DrawingAreaInfo.SetModule(isOpenRequest ? CMedDevices.GetModule(eModule.INFORMAL) as IModTemperature : null);
		}

		public void SetMute(bool Mute)
		{
			CMedDevices.SetMute(Mute);
			this.ViewModel.OnPropertyChangedMute();
		}

		public void ToggleMute()
		{
			SetMute(!this.ViewModel.Mute);
		}

		/// <summary>
		/// Stores CMedDevices.Volume after setting it, so the settings keep whatever value the
		/// device layer accepted rather than the raw argument.
		/// </summary>
		public void SetVolume(int Volume)
		{
			CMedDevices.SetVolume(Volume);
			this.ViewModel.ScopeSettings.SetVolume(this.ViewModel.Modality, this.ViewModel.AcquireMode, CMedDevices.Volume);
			this.ViewModel.OnPropertyChangedVolume();
			this.ViewModel.OnPropertyChangedMute();
		}

		/// <summary>
		/// Walks the grid children rather than the scopeChannels array, so before
		/// CreateScopeChannels runs no channel is updated.
		/// </summary>
		private void UpdateFrozen()
		{
			this.ViewModel.OnPropertyChangedFrozen();
			foreach (UIElement element in DrawingAreaScopeChannels.Children)
			{
				ctlScopeChannel scopeChannel = element as ctlScopeChannel;
				if (scopeChannel != null)
					scopeChannel.SetFrozen(this.ViewModel.Frozen);
			}
		}

		/// <summary>
		/// Collapsing the window freezes acquisition; Visible or Hidden unfreezes it.
		/// </summary>
		public void SetScopeWindowVisibility(Visibility VisibilityScope)
		{
			this.Visibility = VisibilityScope;
			SetRunFreeze(this.Visibility == Visibility.Collapsed);
		}

		public void SetRunFreeze(bool frozen)
		{
			CMedDevices.SetRunFreeze(frozen);
			UpdateFrozen();
		}

		public void ToggleRunFreeze()
		{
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

		/// <summary>
		/// Acquire mode is cleared first so SetModality skips the Measure-mode substitution;
		/// SetModality with None then powers the inflator off through SetVisibility.
		/// </summary>
		public void Hide()
		{
			this.SetAcquireMode(eAcquireMode.None);
			this.SetModality(eModule.None, eModule.None);
			this.SetScopeWindowVisibility(Visibility.Collapsed);
		}

		/// <summary>
		/// Order matters: the device module is switched before visibility, waves are cleared, and
		/// the channel count is recomputed last from the new acquire mode and modality.
		/// </summary>
		public void SetModality(eModule Modality, eModule ModalityAvailable)
		{
			// In Measure mode a modality with none of the IVCF, PWD or CWD bits is replaced by
			// PPG, e.g. None becomes PPG.
			if ((this.ViewModel.AcquireMode == eAcquireMode.Measure) && ((Modality & (eModule.IVCF | eModule.PWD | eModule.CWD)) == eModule.None))
				Modality = eModule.PPG;

			this.ViewModel.Modality = Modality;
			this.ViewModel.ModalityAvailable = ModalityAvailable;
			if (CModule.IsModalityDoppler(Modality))
				SetVolume(this.ViewModel.Volume);
			// Every modality change leaves sound muted, after the Doppler volume has been
			// reapplied.
			SetMute(true);
			this.ViewModel.OnPropertyChangedModality();
			this.ViewModel.OnPropertyChangedVolumeVisibility();
			this.ViewModel.OnPropertyChangedVolume();

			DrawingAreaInfo.Modality.Text = CModule.eModalityMormalName(Modality);

			CMedDevices.SetModule(Modality);
			SetVisibility();
			ClearWaves();

			SetChannelsCount();
		}

		public void ClearWaves()
		{
			for (int n = 0; n < ChannelsMaxEver; n++)
				this.SetWaves(n, false, null, null, string.Empty, 0);
			this.ViewModel.SmartState = 0;
		}

		/// <summary>
		/// Binds scope channel chanScope to device channel chanDevice of the current modality,
		/// clearing its buffer; with no modality wave, Temperature mode falls back to the
		/// temperature module's channel 0.
		/// </summary>
		public void SetWaveToDevice(int chanScope, int chanDevice, string location, int isRightLeft)
		{
			CWave wave = CMedDevices.GetWave(this.ViewModel.Modality, chanDevice);
			CWave wavePressure = null;
			if (wave != null)
			{
				wave.Clear();
				if (this.ViewModel.AcquireMode == eAcquireMode.Measure && MPIport != CModuleInflator.ePortMask.Off)
				{
					// Both ports active uses the same pressure channel as the device channel; with
					// only one port active, an Off right port picks pressure channel 1, otherwise
					// 0.
					int n = (MPIportRight != CModuleInflator.ePortMask.Off && MPIportLeft != CModuleInflator.ePortMask.Off) ? chanDevice : MPIportRight == CModuleInflator.ePortMask.Off ? 1 : 0;
					wavePressure = CMedDevices.GetWave(eModule.INFLATOR, n);
				}
			}
			else if (this.ViewModel.AcquireMode == eAcquireMode.Temperature)
				wave = CMedDevices.GetWave(eModule.INFORMAL, 0);

			this.SetWaves(chanScope, false, wave, wavePressure, location, isRightLeft);
		}

		/// <summary>
		/// A single channel starting at device 0 sets sides (1, 0), starting elsewhere sets (0, 1);
		/// two or more channels set both sides on.
		/// </summary>
		public void SetWavesToDevice(int chanDeviceStart, int numChan, string location, int isRightLeft)
		{
			if (numChan < 2)
				CMedDevices.SetSides(chanDeviceStart == 0 ? 1 : 0, chanDeviceStart == 0 ? 0 : 1);
			else
				CMedDevices.SetSides(1, 1);

			for (int n = 0; n < numChan; n++)
				this.SetWaveToDevice(n, n + chanDeviceStart, location, (isRightLeft >> (n * 4)) & 0x03);
		}

		public void SetWaves(int chan, bool SavedWaves, CWave wave, CWave wavePressure, string location, int isRightLeft)
		{
			SetWaves(chan, SavedWaves, new CWaves(wave, wavePressure), location, isRightLeft);
		}

		public void ToggleInvert()
		{
			this.ViewModel.IsInverted = !this.ViewModel.IsInverted;
			InvertUpdate();
		}

		/// <summary>
		/// Any call leaves edit mode and deflates the cuff, even when chan is out of range and
		/// nothing else happens.
		/// </summary>
		public void SetWaves(int chan, bool SavedWaves, CWaves waves, string location, int isRightLeft)
		{
			this.ViewModel.IsEditMode = false;

			if (chan >= ChannelsMaxEver)
				return;

			if (waves != null)
				waves.Init(this.ViewModel.GridSizeWidthMM, this.ViewModel.SweepSpeed);

			this.ViewModel.SavedWaves = SavedWaves;
			scopeChannels[chan].SetWaves(SavedWaves, waves, location, isRightLeft);
			this.ViewModel.OnPropertyChanged_Invert();
			Deflate();

			// When the new waves contain data, each setting is reapplied with a zero step, so live
			// waves get the stored, normalized values and saved waves refresh the selected
			// channels.
			if ((waves != null) && (waves.Waves != null) && (waves.Waves.Count > 0))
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
				return null;

			return scopeChannels[chan].GetWaves();
		}

		public CWave GetWave(int chan, eModality modality)
		{
			CWaves waves = GetWaves(chan);
			if (waves == null)
				return null;
			return waves.GetWave(modality);
		}

		public void SetAcquireMode(eAcquireMode AcquireMode)
		{
			this.ViewModel.AcquireMode = AcquireMode;
			SetVisibility();
		}

		/// <summary>
		/// Only channel 0 is told to update its inversion.
		/// </summary>
		public void InvertUpdate()
		{
			scopeChannels[0].InvertUpdate();
		}

		/// <summary>
		/// Stores the position for the current modality and acquire mode, then applies it to every
		/// visible channel.
		/// </summary>
		private void SetPosition(int position)
		{
			this.ViewModel.ScopeSettings.SetPosition(this.ViewModel.Modality, this.ViewModel.AcquireMode, position);
			for (int n = 0; n < this.ViewModel.ChannelsCount; n++)
				scopeChannels[n].SetPosition(position);
		}

		private void PositionUpdate(int chan, int positionChange)
		{
			scopeChannels[chan].PositionUpdate(positionChange);
		}

		/// <summary>
		/// Saved waves adjust each selected channel by the step; live waves add the step to the
		/// stored position and apply the result to all visible channels.
		/// </summary>
		public void PositionUpdate(int positionChange)
		{
			if (this.ViewModel.SavedWaves)
			{
				for (int n = 0; n < ChannelsMaxEver; n++)
				{
					if ((FrozenKeyChannelMask & (0x01 << n)) != 0)
						PositionUpdate(n, positionChange);
				}
			}
			else
			{
				int position = this.ViewModel.ScopeSettings.GetPosition(this.ViewModel.Modality, this.ViewModel.AcquireMode) + positionChange;

				SetPosition(position);
			}
		}

		/// <summary>
		/// Takes each visible channel's auto-scale peak; peaks under 3.0 are clamped to 0.05..2.0
		/// and the smallest becomes the shared scale, e.g. peaks 1.4 and 0.02 give 0.05. Peaks of
		/// 3.0 or more leave the 2.0 start value alone.
		/// </summary>
		public void SizeAuto()
		{
			int chansCount = this.ViewModel.ChannelsCount;

			double maxScale = 2.0;
			for (int n = 0; n < chansCount; n++)
			{
				CWaves waves = scopeChannels[n].GetWaves();
				if (waves == null)
					continue;

				double peakRoundedToValidAmplitudeMM = waves.AutoScale(scopeChannels[n].GridSizeHeightMM, this.ViewModel.Frozen);

				if (peakRoundedToValidAmplitudeMM < 3.0)
				{
					if (peakRoundedToValidAmplitudeMM > 2.0)
						peakRoundedToValidAmplitudeMM = 2.0;
					else if (peakRoundedToValidAmplitudeMM < 0.05)
						peakRoundedToValidAmplitudeMM = 0.05;
					if (maxScale > peakRoundedToValidAmplitudeMM)
						maxScale = peakRoundedToValidAmplitudeMM;
				}
			}

			if ((maxScale > 0.04) && (maxScale < 2.01))
			{
				SetScale((decimal)maxScale);
			}
		}
		private void SetScale(decimal scale)
		{
			// Scale is stored as a whole percentage, truncated: 0.125 becomes 12.
			int size = (int)(scale * 100.0M);

			this.ViewModel.ScopeSettings.SetSize(this.ViewModel.Modality, this.ViewModel.AcquireMode, size);
			for (int n = 0; n < this.ViewModel.ChannelsCount; n++)
				scopeChannels[n].SetScale(scale);
		}

		private void SizeUpdate(int chan, decimal sizeChange)
		{
			if (chan < this.ViewModel.ChannelsCount)
				scopeChannels[chan].SizeUpdate(sizeChange);
		}

		public void SizeUpdate(decimal sizeChange)
		{
			if (this.ViewModel.SavedWaves)
			{
				for (int n = 0; n < ChannelsMaxEver; n++)
				{
					if ((FrozenKeyChannelMask & (0x01 << n)) != 0)
						SizeUpdate(n, sizeChange);
				}
			}
			else
			{
				// The stored percentage is converted back to a scale and stepped, e.g. size 50
				// with step 0.01 gives 0.51; results below zero are clamped to 0.
				decimal scale = ((decimal)this.ViewModel.ScopeSettings.GetSize(this.ViewModel.Modality, this.ViewModel.AcquireMode) / 100.0M) + sizeChange;

				if (scale < 0.0M)
					scale = 0.0M;

				SetScale(scale);
			}
		}

		/// <summary>
		/// Adds a measurement marker to channel 0's waves; nothing happens when channel 0 has no
		/// waves.
		/// </summary>
		public void AddMarkerMeasurement()
		{
			CWaves waves = GetWaves(0);
			if (waves == null) return;
			waves.AddMeasurementMarker(2M, 0.1M);
		}

		private void SetHPF_Fc(decimal Fc)
		{
			this.ViewModel.ScopeSettings.SetHPF_Fc(this.ViewModel.Modality, this.ViewModel.AcquireMode, Fc);
			for (int n = 0; n < this.ViewModel.ChannelsCount; n++)
				scopeChannels[n].SetHPF_Fc(Fc);
		}

		private void UpdateHPF_Fc(int chan, decimal change)
		{
			if (chan < this.ViewModel.ChannelsCount)
				scopeChannels[chan].UpdateHPF_Fc(change);
		}

		public void UpdateHPF_Fc(decimal change)
		{
			if (this.ViewModel.SavedWaves)
			{
				for (int n = 0; n < ChannelsMaxEver; n++)
				{
					if ((FrozenKeyChannelMask & (0x01 << n)) != 0)
						UpdateHPF_Fc(n, change);
				}
			}
			else
			{
				// Stored cutoff plus the step is passed through NormalizeHPF before it is saved
				// and applied.
				decimal Fc = this.ViewModel.ScopeSettings.GetHPF_Fc(this.ViewModel.Modality, this.ViewModel.AcquireMode) + change;

				Fc = CConfigScope.NormalizeHPF(Fc);

				SetHPF_Fc(Fc);
			}
		}

		private void SetLPF_Fc(int Fc, int min)
		{
			this.ViewModel.ScopeSettings.SetLPF_Fc(this.ViewModel.Modality, this.ViewModel.AcquireMode, Fc);
			for (int n = 0; n < this.ViewModel.ChannelsCount; n++)
				scopeChannels[n].SetLPF_Fc((decimal)Fc, min);
		}

		private void UpdateLPF_Fc(int chan, int change)
		{
			if (chan < this.ViewModel.ChannelsCount)
				scopeChannels[chan].UpdateLPF_Fc(change);
		}

		/// <summary>
		/// Outside Measure mode, steps of size 0, 1 or -1 are multiplied by five, so a single key
		/// step moves the cutoff by 5.
		/// </summary>
		public void UpdateLPF_Fc(int change)
		{
			if ((this.ViewModel.AcquireMode != eAcquireMode.Measure) && (Math.Abs(change) <= 1))
				change *= 5;

			if (this.ViewModel.SavedWaves)
			{
				for (int n = 0; n < ChannelsMaxEver; n++)
				{
					if ((FrozenKeyChannelMask & (0x01 << n)) != 0)
						UpdateLPF_Fc(n, change);
				}
			}
			else
			{
				int Fc = this.ViewModel.ScopeSettings.GetLPF_Fc(this.ViewModel.Modality, this.ViewModel.AcquireMode) + change;
				// The step size is passed to NormalizeLPF as the minimum, e.g. a step of -5 gives
				// min 5.
				int min = Math.Abs(change);
				Fc = CConfigScope.NormalizeLPF(Fc, min);

				SetLPF_Fc(Fc, min);
			}
		}

		private void SetLPF_Fo(int Fo)
		{
			this.ViewModel.ScopeSettings.SetLPF_Fo(this.ViewModel.Modality, this.ViewModel.AcquireMode, Fo);
			for (int n = 0; n < this.ViewModel.ChannelsCount; n++)
				scopeChannels[n].SetLPF_Fo(Fo);
		}

		private void UpdateLPF_Fo(int chan, int change)
		{
			if (chan < this.ViewModel.ChannelsCount)
				scopeChannels[chan].UpdateLPF_Fo(change);
		}

		public void UpdateLPF_Fo(int change)
		{
			if (this.ViewModel.SavedWaves)
			{
				for (int n = 0; n < ChannelsMaxEver; n++)
				{
					if ((FrozenKeyChannelMask & (0x01 << n)) != 0)
						UpdateLPF_Fo(n, change);
				}
			}
			else
			{
				int Fo = this.ViewModel.ScopeSettings.GetLPF_Fo(this.ViewModel.Modality, this.ViewModel.AcquireMode) + change;
				Fo = CConfigScope.NormalizeLPO(Fo);

				SetLPF_Fo(Fo);
			}
		}

		/// <summary>
		/// Looks up the default filter triple for the level, modality and acquire mode; saved waves
		/// apply it only to selected visible channels, live waves store and apply it to all visible
		/// channels.
		/// </summary>
		public void ResetFilterCommand(int level)
		{
			decimal hpf_Fc;
			int lpf_Fc;
			int lpf_Order;
			CConfigScope.GetDefaultFilter(level, this.ViewModel.Modality, this.ViewModel.AcquireMode, out hpf_Fc, out lpf_Fc, out lpf_Order);

			if (this.ViewModel.SavedWaves)
			{
				for (int n = 0; n < ChannelsMaxEver; n++)
				{
					if (((FrozenKeyChannelMask & (0x1 << n)) != 0) && (n < this.ViewModel.ChannelsCount))
					{
						scopeChannels[n].SetHPF_Fc(hpf_Fc);
						scopeChannels[n].SetLPF_Fc(lpf_Fc, 0);
						scopeChannels[n].SetLPF_Fo(lpf_Order);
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

		/// <summary>
		/// Modality and acquire mode are always reported; the filter outputs come from the first
		/// selected visible channel that returns true, and stay zero when the method returns false.
		/// </summary>
		public bool GetFilterInfo(out eModule Modality, out eAcquireMode AcquireMode, out decimal hpf_Fc, out decimal lpf_Fc, out int lpf_Order)
		{
			Modality = this.ViewModel.Modality;
			AcquireMode = this.ViewModel.AcquireMode;
			hpf_Fc = 0.0M;
			lpf_Fc = 0.0M;
			lpf_Order = 0;

			for (int n=0; n < ChannelsMaxEver; n++)
			{
				if (((FrozenKeyChannelMask & (0x1 << n)) != 0) && (n < this.ViewModel.ChannelsCount))
				{
					if (scopeChannels[n].GetFilterInfo(out hpf_Fc, out lpf_Fc, out lpf_Order))
						return true;
				}
			}

			return false;
		}

		/// <summary>
		/// Runs only for modality P; the pressure value is stepped, normalized and stored per
		/// location, then sent to the device layer and the view model.
		/// </summary>
		public void UpdatePvr(int change)
		{
			if (eModule.P != this.ViewModel.Modality)
				return;

			int Pvr = this.ViewModel.ScopeSettings.GetPvr(ViewModel.Modality, ViewModel.AcquireMode, ViewModel.GetLocation()) + change;
			Pvr = CConfigScope.NormalizePressurePVR(Pvr);

			this.ViewModel.ScopeSettings.SetPvr(ViewModel.Modality, ViewModel.AcquireMode, ViewModel.GetLocation(), Pvr);
			CMedDevices.SetPvrPressure(Pvr);
			this.ViewModel.PvrPressure = Pvr;
		}

		/// <summary>
		/// The bleed rate is a single stored value, stepped, normalized, then pushed to the device
		/// layer and the view model.
		/// </summary>
		public void UpdateBleed(int change)
		{
			int Rate = this.ViewModel.ScopeSettings.GetBleedRate() + change;
			Rate = CConfigScope.NormalizePressureBleed(Rate);

			this.ViewModel.ScopeSettings.SetBleedRate(Rate);
			CMedDevices.SetBleedRate(Rate);
			this.ViewModel.PressureBleedRate = Rate;
		}

		/// <summary>
		/// The pressure area shows only in Measure mode; the inflator is powered on in Measure mode
		/// or with modality P and off otherwise.
		/// </summary>
		public void SetVisibility()
		{
			this.DrawingAreaPressure.Visibility = (this.ViewModel.AcquireMode != eAcquireMode.Measure) ? Visibility.Collapsed : Visibility.Visible;

			IModInflator Module = CMedDevices.GetModule(eModule.INFLATOR) as IModInflator;
			if (Module != null)
				Module.Power((this.ViewModel.AcquireMode == eAcquireMode.Measure) || (this.ViewModel.Modality == eModule.P) ? ePower.On : ePower.Off);
		}

		public void SetLocation(string location, bool IsRight, bool IsLeft)
		{
			this.DrawingAreaInfo.Location.Text = location;
			// Right only shows black on red, left only black on yellow, and both or neither red on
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
			if (this.ModalityNumOfChannels() < 2)
			{
				IsRight |= IsLeft;
				IsLeft = false;
			}
		}

		/// <summary>
		/// Combined port mask; Off in both fields means no pressure channel is selected.
		/// </summary>
		private CModuleInflator.ePortMask MPIport { get { return MPIportRight | MPIportLeft; } }

		public void SetMPI(ulong mpiEnabledFlags, CRegion chan0, CRegion chan1)
		{
			this.ViewModel.Chan0 = chan0;
			this.ViewModel.Chan1 = chan1;

			CModuleInflator.MapRegionToPortMask(mpiEnabledFlags, chan0, chan1, out MPIportRight, out MPIportLeft);
			// A single-channel inflator gets all ports on the right side, e.g. left-only ports
			// move to the right mask and left becomes Off.
			if (this.ModalityNumOfChannels(eModule.INFLATOR) < 2)
			{
				MPIportRight |= MPIportLeft;
				MPIportLeft = CModuleInflator.ePortMask.Off;
			}

			this.DrawingAreaInfo.Port = MPIport;
			this.DrawingAreaPressure.SetVisibilityRight(MPIportRight != CModuleInflator.ePortMask.Off ? Visibility.Visible : Visibility.Collapsed);
			this.DrawingAreaPressure.SetVisibilityLeft(MPIportLeft != CModuleInflator.ePortMask.Off ? Visibility.Visible : Visibility.Collapsed);

			IModInflator Module = CMedDevices.GetModule(eModule.INFLATOR) as IModInflator;
			if (Module != null)
			{
				CModuleInflator.MapRegionToCuffMask(chan0, chan1, out MPIcuffRight, out MPIcuffLeft);
				Module.PortSet(MPIcuffRight, MPIportRight, MPIcuffLeft, MPIportLeft);
			}
		}

		/// <summary>
		/// Inflation starts only in Measure mode or with modality P, and P requests a preset
		/// inflation; SmartState becomes 1 only if an inflator module exists.
		/// </summary>
		public void Inflate()
		{
			bool preset = (this.ViewModel.Modality == eModule.P);
			if (preset || (this.ViewModel.AcquireMode == eAcquireMode.Measure))
			{
				IModInflator Module = CMedDevices.GetModule(eModule.INFLATOR) as IModInflator;
				if (Module != null)
				{
					this.ViewModel.SmartState = 1;
					Module.Inflate(preset);
				}
			}
		}

		/// <summary>
		/// SmartState is reset to 0 even when no inflator module is available.
		/// </summary>
		public void Deflate()
		{
			this.ViewModel.SmartState = 0;
			IModInflator Module = CMedDevices.GetModule(eModule.INFLATOR) as IModInflator;
			if (Module != null)
			{
				Module.Deflate();
			}
		}

		public int ChannelsMaxEver { get { return 2; } }

		public void SetChannelsCount()
		{
			int count;

			// Measure, Note and Temperature each have their own channel count; any other mode
			// shows no channels.
			switch (this.ViewModel.AcquireMode)
			{
				case eAcquireMode.Measure:
					count = this.ViewModel.ChannelsCountPressure;
					break;
				case eAcquireMode.Note:
					count = this.ViewModel.ChannelsCountWave;
					break;
				case eAcquireMode.Temperature:
					count = this.ViewModel.ChannelsCountTemperature;
					break;
				default:
					count = 0;
					break;
			}

			SetChannelsCount(count);
		}

		/// <summary>
		/// The requested count is capped at the modality's channel count and any forced
		/// single-channel flag is cleared.
		/// </summary>
		private void SetChannelsCount(int channelCount)
		{
			int max = this.ModalityNumOfChannels();

			if (channelCount > max)
				channelCount = max;
			this.ViewModel.ChannelsCount = channelCount;
			HideShowScopeChannels();

			this.ViewModel.IsForcedSingleChannel = false;
		}

		/// <summary>
		/// Sets the flag after SetChannelsCount, which clears it; only takes effect when more than
		/// one channel is visible.
		/// </summary>
		public void ForceSingleChannel()
		{
			if (this.ViewModel.ChannelsCount > 1)
			{
				SetChannelsCount(1);
				this.ViewModel.IsForcedSingleChannel = true;
			}
		}

		/// <summary>
		/// Restores the mode-based channel count only if ForceSingleChannel had reduced it.
		/// </summary>
		public void ForceSingleChannelClear()
		{
			if (this.ViewModel.IsForcedSingleChannel)
			{
				SetChannelsCount();
			}
		}

		private void HideShowScopeChannels()
		{
			for (int n = 0; n < DrawingAreaScopeChannels.Children.Count; n++)
			{
				ctlScopeChannel scopeChannel = DrawingAreaScopeChannels.Children[n] as ctlScopeChannel;
				if (scopeChannel != null)
				{
					// Zoom divides ChannelScale among the visible channels, e.g. scale 2 gives
					// zoom 2 for one channel and 1 for two; a zero count divides by 1 and a zero
					// scale gives 1.
					scopeChannel.Zoom = (this.ViewModel.ChannelScale == 0) ? 1 : this.ViewModel.ChannelScale / (this.ViewModel.ChannelsCount == 0 ? 1 : this.ViewModel.ChannelsCount);
					scopeChannel.Visibility = (n < this.ViewModel.ChannelsCount) ? Visibility.Visible : Visibility.Collapsed;
					scopeChannel.InvalidateMeasure();
				}
			}
		}

		/// <summary>
		/// Rebuilds the grid with channel rows at even indices 0 and 2 and a fixed-pixel gap row at
		/// index 1, then reapplies the frozen state to the attached channels.
		/// </summary>
		private void CreateScopeChannels()
		{
			DrawingAreaScopeChannels.Children.Clear();
			DrawingAreaScopeChannels.RowDefinitions.Clear();

			for (int n = 0; n < ChannelsMaxEver; n++)
			{
				if (n > 0)
				{
					RowDefinitionX(DrawingAreaScopeChannels, GridUnitType.Pixel, ScopeChannelPixelGap);
				}
				RowDefinitionX(DrawingAreaScopeChannels, GridUnitType.Auto);
				AddSiteElement(DrawingAreaScopeChannels, scopeChannels[n], n * 2, 0);
			}

			UpdateFrozen();
		}

		private FrameworkElement AddSiteElement(System.Windows.Controls.Grid grid, FrameworkElement element, int row, int column)
		{
			grid.Children.Add(element);
			Grid.SetColumn(element, column);
			Grid.SetRow(element, row);

			return element;
		}

		private void RowDefinitionX(System.Windows.Controls.Grid ctlTest, GridUnitType gridUnitType, double gridUnitValue = 1)
		{
			RowDefinition rowDef = new RowDefinition();
			rowDef.Height = new GridLength(gridUnitValue, gridUnitType);
			ctlTest.RowDefinitions.Add(rowDef);
		}

		/// <summary>
		/// Indexes scopeChannels by grid child count, so it relies on the grid holding only the
		/// channel controls.
		/// </summary>
		public void SetFrozenKeyChannelMask(int ChannelMask, int MarkerMask)
		{
			this.FrozenKeyChannelMask = ChannelMask;
			this.FrozenKeyMarkerMask = MarkerMask;

			int count = this.DrawingAreaScopeChannels.Children.Count;
			for (int child = 0; child < count; child++)
				scopeChannels[child].SetMarkerMask((this.FrozenKeyChannelMask & (0x01 << child)) == 0 ? 0 : this.FrozenKeyMarkerMask);
		}

		/// <summary>
		/// Returns true for handled keys, including Home and End, which only stop inflation and
		/// mute; any other key returns false with nothing changed.
		/// </summary>
		public bool ProcessFrozenKey(Key key, ModifierKeys modifierKeys, bool IsRepeat)
		{
			if (key == Key.Tab)
			{
				// Tab scrolls 25 units one way and Shift+Tab the other.
				if ((modifierKeys & ModifierKeys.Shift) == 0)
					Scroll(-25M);
				else
					Scroll(+25M);
			}
			else if ((key == Key.Left) || (key == Key.Right))
			{
				decimal scroll = CheckScrollModifiers(modifierKeys, IsRepeat);
				Scroll(key == Key.Left ? scroll : -scroll);
			}
			else if (key == Key.PageUp || key == Key.PageDown)
			{
				PositionUpdate(CheckPositionModifiers(modifierKeys, IsRepeat) * (key == Key.PageUp ? 1 : -1));
			}
			else if ((key == Key.OemPlus || (key == Key.Add)) && (modifierKeys == ModifierKeys.Control))
			{
				SizeUpdate(CheckSizeModifiers(modifierKeys, IsRepeat));
			}
			else if ((key == Key.OemMinus || (key == Key.Subtract)) && (modifierKeys == ModifierKeys.Control))
			{
				SizeUpdate(-CheckSizeModifiers(modifierKeys, IsRepeat));
			}
			else if (key == Key.Up || key == Key.Down)
			{
				CheckFrozenKeyChannelMask((key == Key.Up) ? 0x01 : 0x02);
			}
			else if ((key != Key.End) && (key != Key.Home))
				return false;

			this.Deflate();
			this.SetMute(true);
			return true;
		}

		/// <summary>
		/// With two channels visible, an unset key bit is added and a set bit narrows the mask to
		/// that bit alone (0x03 plus Up gives 0x01, 0x01 plus Down gives 0x03). With one channel,
		/// the key picks the marker, but only if a measurement marker exists.
		/// </summary>
		private void CheckFrozenKeyChannelMask(int maskToCheck)
		{
			if (this.ViewModel.ChannelsCount > 1)
			{
				int ChannelMask = this.FrozenKeyChannelMask;
				if ((ChannelMask & maskToCheck) == 0)
					ChannelMask |= maskToCheck;
				else
					ChannelMask &= maskToCheck;

				SetFrozenKeyChannelMask(ChannelMask, 0x01);
			}
			else
			{
				CWaves waves = GetWaves(0);
				if ((waves != null) && (waves.WaveMarkers.GetMarker(eMarkerType.MeasurementMarker) != null))
					SetFrozenKeyChannelMask(0x01, maskToCheck);
			}
		}

		/// <summary>
		/// Shift gives 5, Ctrl gives 0.1; plain repeats grow 1 then 2 and stay at 2, and a
		/// non-repeat press resets the accumulator and returns 1.
		/// </summary>
		private decimal CheckScrollModifiers(ModifierKeys modifierKeys, bool IsRepeat)
		{
			if ((modifierKeys & ModifierKeys.Shift) != 0)
			{
				return scrollBig;
			}
			else if ((modifierKeys & ModifierKeys.Control) != 0)
			{
				return scrollTiny;
			}
			else
			{
				if (IsRepeat != false)
				{
					scrollRepeat += scrollSmall;
					if (scrollRepeat > scrollRepeatMax)
						scrollRepeat = scrollRepeatMax;
					return scrollRepeat;
				}
				else
					scrollRepeat = 0.0M;
				return scrollSmall;
			}
		}

		/// <summary>
		/// Only channels whose bit is set in FrozenKeyChannelMask scroll, whether or not they are
		/// visible.
		/// </summary>
		private void Scroll(decimal scroll)
		{
			int chansCount = this.DrawingAreaScopeChannels.Children.Count;
			for (int n = 0; n < chansCount; n++)
			{
				if ((this.FrozenKeyChannelMask & (0x01 << n)) != 0)
					scopeChannels[n].Scroll(scroll);
			}
		}

		public int CheckPositionModifiers(ModifierKeys modifierKeys, bool IsRepeat)
		{
			if ((modifierKeys & ModifierKeys.Shift) != 0)
			{
				return positionBig;
			}
			else
			{
				if (IsRepeat != false)
				{
					positionRepeat += positionSmall;
					if (positionRepeat > positionBig)
						positionRepeat = positionBig;
					return positionRepeat;
				}
				else
					positionRepeat = 0;
				return positionSmall;
			}
		}

		/// <summary>
		/// Shift gives 0.02; plain repeats return 0.01 then 0.02, and a non-repeat press resets and
		/// returns 0.01.
		/// </summary>
		public decimal CheckSizeModifiers(ModifierKeys modifierKeys, bool IsRepeat)
		{
			if ((modifierKeys & ModifierKeys.Shift) != 0)
			{
				return sizeBig;
			}
			else
			{
				if (IsRepeat != false)
				{
					sizeRepeat += sizeSmall;
					if (sizeRepeat > sizeBig)
						sizeRepeat = sizeBig;
					return sizeRepeat;
				}
				else
					sizeRepeat = 0.0M;
				return sizeSmall;
			}
		}

		/// <summary>
		/// Attaching the channels here means they enter the grid only once this handler runs.
		/// </summary>
		private void OnLoad(object sender, RoutedEventArgs e)
		{
			CreateScopeChannels();
		}
	}
}
