/*
 * Draws one scope channel as a WPF control: a millimetre grid, a zero line, and the chosen wave in
 * one of two modes. The frozen mode shows a stored trace with marker controls, and the running
 * mode shows a live trace plus Doppler spectral bitmaps fed by data-enqueued events. SetWaves
 * picks the ECG II wave (falling back to ECG), drains its queues, hooks pressure and temperature
 * module events, picks colours by side and calls SetWave, which clears the wave canvas and
 * rebuilds the view for the current IsFrozen state. Each arrange pass recomputes the visible width
 * in whole 5 mm steps and scales the drawing area so that one drawing unit is one millimetre. Wave
 * and module events are marshalled to the control's dispatcher before any visual is touched.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;
using lorsadex.data.config;
using lorsadex.data.scope.wave;
using System.Windows.Threading;

namespace lorsadex.scope.controls
{
    public partial class ctlScopeChannel : UserControl
    {
        /// <summary>
        /// Grid path on DrawingAreaGrid; CreateGrid removes and replaces it on every arrange, so at
        /// most one grid path is on the canvas.
        /// </summary>
        private Path pathGrid;
        private CPathZero pathZero;
        private CPathWave pathWaveFrozen;
        private CPathWaveRunning pathWaveRunning;
        private CBmpSpectralRunning bmpSpectralRunning;

        delegate void DelegateAddLine();
        delegate void DelegateSizePosChange();
        /// <summary>
        /// Cached delegates that the event handlers post to the dispatcher; the constructor's
        /// SetFrozen call runs SetWaveRunning, so both exist before any wave event can arrive.
        /// </summary>
        private DelegateAddLine delegateAddLine;
        private DelegateSizePosChange delegateSizePosChange;

        private CWaves waves;
        /// <summary>
        /// The wave this channel shows, chosen in SetWaves; waveFrozen and waveRunning record which
        /// wave currently holds this control's handlers, so they can be removed when the wave or
        /// mode changes.
        /// </summary>
        private CWave wave;
        private CWave waveFrozen;
        private CWave waveRunning;
        /// <summary>
        /// Created lazily in UpdateScrollWindow and shifts the whole wave canvas horizontally in
        /// millimetres; SetWave resets its X to 0.
        /// </summary>
        private TranslateTransform translateTransformFrozenWave;

        /// <summary>
        /// Static, so one setting changes the pressure text format of every channel.
        /// </summary>
        private static bool isCalibrationMode = false;
        private IModInflator ModInflator;
        private IModTemperature ModTemperature;

        /// <summary>
        /// Side flags from SetWaves; the code masks them with a fixed constant, and a zero result
        /// selects the right-side pressure and the dark grid.
        /// </summary>
        private int isRightLeft;

        public delegate void delegateEventHandlerPressure(ctlScopeChannel this_ctlScopeChannel);
        public delegate void delegateEventHandlerTemperature(ctlScopeChannel this_ctlScopeChannel);
        /// <summary>
        /// These bind to the static handlers so BeginInvoke can pass this instance back in on the
        /// UI thread.
        /// </summary>
        private delegateEventHandlerPressure delegateCallbackPressure = new delegateEventHandlerPressure(ctlScopeChannel.EventHandlerPressure);
        private delegateEventHandlerTemperature delegateCallbackTemperature = new delegateEventHandlerTemperature(ctlScopeChannel.EventHandlerTemperature);

        public ctlScopeChannel()
        {
            InitializeComponent();
            // With Zoom 2, MeasureOverride asks for twice the physical millimetre height.
            this.Zoom = 2.0;
            // Stays 0 until a wave supplies its grid height, so the control measures zero high
            // until then.
            this.GridSizeHeightMM = 0;
            this.GridStrokeLight = Brushes.LightBlue;
            this.GridStrokeDark = Brushes.DarkBlue;
            this.GridStroke = GridStrokeDark;
            this.GridStrokeThickness = 0.1;
            this.WaveStroke = Brushes.Red;
            this.WaveStrokeThickness = 0.4;
            this.ZeroStroke = Brushes.Green;
            // Runs SetWave with no wave selected, which creates the empty path objects and the
            // posting delegates.
            SetFrozen(true);
        }

        /// <summary>
        /// 96 device-independent units per inch divided by 25.4 mm per inch.
        /// </summary>
        public const double nativePerMM = 3.937007874016; // at 96dpi

        /// <summary>
        /// Takes all offered width, or 200 mm when the width is unconstrained; the height is the
        /// channel height in mm times nativePerMM times Zoom, e.g. 40 mm at zoom 2 gives 40 × 3.937
        /// × 2 ≈ 315 units.
        /// </summary>
        protected override Size MeasureOverride(Size constraint)
        {
            double width = double.IsInfinity(constraint.Width) ? MMtoNative(200) : constraint.Width;
            double heightInMM = this.ChannelHeightMM;
            double height = MMtoNative(heightInMM) * this.Zoom;
            return new Size(width, height);
        }

        protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Units per millimetre of the drawing area; a 315 unit high arrange of a 40 mm channel
            // gives about 7.87, which equals nativePerMM × Zoom.
            double scale = arrangeBounds.Height / this.ChannelHeightMM;

            // Converts the arranged width to millimetres and then drops it to a multiple of 5,
            // e.g. 1000 units at zoom 2 is about 127 mm, stored as 125.
            double GridSizeWidthMM = (arrangeBounds.Width / this.Zoom) / nativePerMM;
            GridSizeWidthMM = (int)(GridSizeWidthMM / 5.0) * 5;
            int GridSizeWidthMM_old = GridSizeWidthMM_screen;

            GridSizeWidthMM_screen = (int)GridSizeWidthMM;

            // The clip is in millimetre units because it is set on the area that the scale
            // transform below enlarges.
            var rectGeom = new System.Windows.Media.RectangleGeometry(new Rect(0, 0, GridSizeWidthMM_screen, GridSizeHeightMM));
            DrawingAreaScopeChannel.Clip = rectGeom;

            // A forced refresh happens only when the whole-millimetre width actually changed, so
            // ordinary re-arranges do not resize the running buffers or rebuild the frozen view.
            bool refresh = GridSizeWidthMM_old != GridSizeWidthMM_screen ? true : false;

            // Grid and zero line depend on the screen width, so they are rebuilt before the
            // running renderers are resized.
            CreateGrid();
            CreateZero(wave);
            AsyncSetSize(refresh);

            TransformGroup tg = new TransformGroup();
            tg.Children.Add(new ScaleTransform(scale, scale, 0, 0));
            DrawingAreaScopeChannel.RenderTransform = tg;

            return base.ArrangeOverride(arrangeBounds);
        }

        /// <summary>
        /// Removes the previous grid path before adding a new one built for the current width and
        /// height in millimetres.
        /// </summary>
        private void CreateGrid()
        {
            Canvas thisCanvas = this.DrawingAreaGrid;

            if (pathGrid != null)
            {
                thisCanvas.Children.Remove(pathGrid);
                pathGrid = null;
            }

            pathGrid = CPathGrid.CreateGridPath(GridSizeWidthMM_screen, GridSizeHeightMM, this.GridStroke, this.GridStrokeThickness);
            // The stroke is set again here, and SetWaves restyles an existing path in place, so a
            // side change does not need a new grid.
            pathGrid.Stroke = GridStroke;
            thisCanvas.Children.Add(pathGrid);
        }

        /// <summary>
        /// The wave parameter shadows the field; with a null wave any existing zero line is removed
        /// and none is drawn.
        /// </summary>
        private void CreateZero(CWave wave)
        {
            Canvas thisCanvas = this.DrawingAreaGrid;

            // A CPathZero whose path is null is kept and reused rather than discarded.
            if ((pathZero != null) && (pathZero.path != null))
            {
                thisCanvas.Children.Remove(pathZero.path);
                pathZero = null;
            }

            if (wave != null)
            {
                if (pathZero == null)
                    pathZero = new CPathZero();

                pathZero.CreatePathZero(wave, GridSizeWidthMM_screen, GridSizeHeightMM, ZeroStroke, WaveStrokeThickness, true);
                if (pathZero.path != null)
                    thisCanvas.Children.Add(pathZero.path);
            }
        }

        /// <summary>
        /// Builds the frozen view only when both the wave set and the wave are non-null: it adopts
        /// the wave's grid height, draws the trace, and adds one marker control per marker after
        /// making sure default markers and at least one marker exist. It then moves the
        /// size/position subscription from the previous frozen wave to this one; a null wave
        /// changes no subscription.
        /// </summary>
        private void SetWaveFrozen(CWave wave)
        {
            if (pathWaveFrozen == null)
                pathWaveFrozen = new CPathWave();

            if ((waves != null) && (wave != null))
            {
                // Set before the path is built, since the path and the marker controls use this
                // height.
                this.GridSizeHeightMM = wave.GridSizeHeightMM;
                pathWaveFrozen.CreateFrozenWavePath(wave, GridSizeWidthMM_screen, GridSizeHeightMM, WaveStroke, this.WaveStrokeThicknessWithZoom());
                DrawingAreaWave.Children.Add(pathWaveFrozen.path);

                waves.VerifyDefaultMarkers();
                waves.WaveMarkers.VerifyAtLeastOneMarker();

                foreach (CWaveMarker WaveMarker in waves.WaveMarkers.WaveMarkers)
                {
                    ctlWaveMarker _ctlWaveMarker = new ctlWaveMarker();
                    _ctlWaveMarker.SetWaveMarker(WaveMarker, this.GridSizeHeightMM, wave.GridSizeWidthMM);

                    DrawingAreaWave.Children.Add(_ctlWaveMarker);

                    // The control is already on the canvas here, so for Time markers the buddy
                    // lookup in UpdateWaveMarker can find buddies added earlier in this loop and
                    // update their text.
                    UpdateWaveMarker(WaveMarker, _ctlWaveMarker);
                }


                delegateSizePosChange = new DelegateSizePosChange(this.SizePosChange);

                // Unsubscribing the old wave first keeps one frozen wave at a time raising
                // size/position changes into this control.
                if (waveFrozen != null)
                    waveFrozen.EventDelSizePosChange(EventHandlerSizePosChange);

                this.waveFrozen = wave;

                if (waveFrozen != null)
                    waveFrozen.EventAddSizePosChange(EventHandlerSizePosChange);
            }
        }

        /// <summary>
        /// The running trace and the spectral bitmaps are created once and reused; the spectral
        /// images exist only if a Doppler module was available when first asked. With a null wave
        /// nothing is drawn and the handlers are removed from the previously running wave.
        /// </summary>
        private void SetWaveRunning(CWave wave)
        {
            if (wave != null)
            {
                this.GridSizeHeightMM = wave.GridSizeHeightMM;
            }

            if (this.pathWaveRunning == null)
            {
                this.pathWaveRunning = new CPathWaveRunning();
                this.pathWaveRunning.CreateRunningWavePath(this.WaveStroke, this.WaveStrokeThicknessWithZoom());
            }

            if (this.bmpSpectralRunning == null)
            {
                IModDoppler ModDoppler = CMedDevices.GetModule(eModule.Doppler) as IModDoppler;
                if (ModDoppler != null)
                {
                    this.bmpSpectralRunning = new CBmpSpectralRunning();
                    // The bitmap height comes from GridSizeHeightMM at first creation, so a wave
                    // with a different grid height later does not change it.
                    this.bmpSpectralRunning.CreateImages(ModDoppler.SizeSpectralBins, ModDoppler.IdxZeroBin, ModDoppler.ZoomSpectral, ModDoppler.SpectralSampleRate, GridSizeHeightMM);
                }
            }

            if ((this.bmpSpectralRunning != null) && (wave != null))
            {
                this.bmpSpectralRunning.SetWave(wave, GridSizeWidthMM_screen);
                IModDoppler ModDoppler = CMedDevices.GetModule(eModule.Doppler) as IModDoppler;
                int ZeroOffset = 10;
                if (ModDoppler != null)
                {
                    ZeroOffset -= (ModDoppler.ZoomSpectral - 1) * (GridSizeHeightMM / 2);
                    ZeroOffset -= ModDoppler.IsSpectralCompressed ? (GridSizeHeightMM / 4) : 0;
                }

                if (bmpSpectralRunning.images != null)
                {
                    foreach (CBmpSpectralRunning.CImage image in bmpSpectralRunning.images)
                    {
                        // Images are placed by their own X and at the top, in the same millimetre
                        // units as the traces.
                        Canvas.SetLeft(image.image, image.X);
                        Canvas.SetTop(image.image, 0);

                        DrawingAreaWave.Children.Add(image.image);
                    }
                }
            }

            // Trace paths are added after the images, and later Canvas children render on top, so
            // the trace draws over the spectrum.
            if ((this.pathWaveRunning != null) && (wave != null))
            {
                this.GridSizeHeightMM = wave.GridSizeHeightMM;
                this.pathWaveRunning.SetWave(wave, GridSizeWidthMM_screen, this.GridSizeHeightMM);
                foreach (Path path in pathWaveRunning.paths)
                {
                    DrawingAreaWave.Children.Add(path);
                }
            }

            delegateAddLine = new DelegateAddLine(this.AddLine);

            // Handlers move from the previously running wave to the new one, first for
            // data-enqueued and then, in the block after, for size/position events; a null wave
            // leaves this control subscribed to neither.
            if (waveRunning != null)
            {
                waveRunning.EventDelDataEnqueued(EventHandlerDataEnqueued);
                waveRunning.EventDelSizePosChange(EventHandlerSizePosChange);
            }
            waveRunning = wave;
            if (waveRunning != null)
            {
                waveRunning.EventAddDataEnqueued(EventHandlerDataEnqueued);
            }

            delegateSizePosChange = new DelegateSizePosChange(this.SizePosChange);

            if (waveRunning != null)
            {
                waveRunning.EventDelSizePosChange(EventHandlerSizePosChange);
            }
            waveRunning = wave;
            if (waveRunning != null)
            {
                waveRunning.EventAddSizePosChange(EventHandlerSizePosChange);
            }
        }


        /// <summary>
        /// Each enqueue posts one AddLine at Background priority, so drawing waits behind input and
        /// layout work on the UI thread.
        /// </summary>
        public void EventHandlerDataEnqueued(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, delegateAddLine);
        }

        /// <summary>
        /// Advances whichever running renderers exist by the data they take from the wave.
        /// </summary>
        private void AddLine()
        {
            if (this.pathWaveRunning != null)
            {
                this.pathWaveRunning.AddLine();
            }
            if (this.bmpSpectralRunning != null)
            {
                this.bmpSpectralRunning.AddLine();
            }
        }

        public void EventHandlerSizePosChange(Object sender, EventArgs e)
        {
            this.Dispatcher.BeginInvoke(DispatcherPriority.Background, delegateSizePosChange);
        }

        /// <summary>
        /// Updates all three renderers whatever IsFrozen is, unlike UpdateSizeAndPosition, which
        /// touches only the active mode.
        /// </summary>
        private void SizePosChange()
        {
            if (this.pathWaveFrozen != null)
            {
                this.pathWaveFrozen.UpdateSizeAndPosition(this.wave);
            }
            if (this.pathWaveRunning != null)
            {
                this.pathWaveRunning.UpdateSizeAndPosition();
            }
            if (this.bmpSpectralRunning != null)
            {
                this.bmpSpectralRunning.UpdateSizeAndPosition();
            }
        }

        /// <summary>
        /// Passes the current screen width to the running renderers; when the width changed in
        /// frozen mode, the frozen path and marker positions depend on that width, so the whole
        /// view is rebuilt.
        /// </summary>
        private void AsyncSetSize(bool forceRefresh)
        {
            if (this.bmpSpectralRunning != null)
            {
                this.bmpSpectralRunning.AsyncSetSize(forceRefresh, GridSizeWidthMM_screen);
            }
            if (this.pathWaveRunning != null)
            {
                this.pathWaveRunning.AsyncSetSize(forceRefresh, GridSizeWidthMM_screen, GridSizeHeightMM);
            }

            if (forceRefresh && IsFrozen)
            {
                SetWave();
            }
        }

        /// <summary>
        /// Shows the wave info, clears the wave canvas of old paths, images and markers so the
        /// rebuild adds no duplicates, resets the scroll, and redraws the zero line. It then builds
        /// the active mode and calls the other mode with null, which in frozen mode detaches the
        /// running handlers. Finally it applies the wave's scale and position.
        /// </summary>
        private void SetWave()
        {
            ctlWaveInfo.SetInfo(this.wave);

            DrawingAreaWave.Children.Clear();

            if (translateTransformFrozenWave != null)
            {
                this.translateTransformFrozenWave.X = 0;
            }

            CreateZero(wave);

            if (IsFrozen)
            {
                SetWaveFrozen(wave);
                SetWaveRunning(null);
            }
            else
            {
                SetWaveFrozen(null);
                SetWaveRunning(wave);
            }

            UpdateSizeAndPosition();
        }

        /// <summary>
        /// Clamps the canvas shift so that a point OffsetMM from the right edge, drawn at width −
        /// offset + X, stays visible: X is pulled into [OffsetMM − width, OffsetMM] and then capped
        /// at ChannelStopBanner. E.g. width 125, offset 200, X 0 gives X 75, putting the point at
        /// the left edge.
        /// </summary>
        private void UpdateScrollWindow(decimal OffsetMM)
        {
            if (wave == null)
            {
                return;
            }

            if (this.translateTransformFrozenWave == null)
            {
                this.translateTransformFrozenWave = new TranslateTransform();
                DrawingAreaWave.RenderTransform = this.translateTransformFrozenWave;
            }

            // Largest useful shift: the wave's total length in mm minus the window width, e.g. 300
            // − 125 = 175; a wave no longer than the window gives 0, so it cannot scroll.
            decimal ChannelStopBanner = wave.OffsetMM(wave.TotalSamplesSeconds());
            if (ChannelStopBanner > GridSizeWidthMM_screen)
                ChannelStopBanner -= GridSizeWidthMM_screen;
            else
                ChannelStopBanner = 0;

            if (this.translateTransformFrozenWave.X < (double)(OffsetMM - GridSizeWidthMM_screen))
            {
                this.translateTransformFrozenWave.X = (double)(OffsetMM - GridSizeWidthMM_screen);
            }
            if (this.translateTransformFrozenWave.X > (double)OffsetMM)
            {
                this.translateTransformFrozenWave.X = (double)OffsetMM;
            }
            // This cap runs last, so it overrides the lower bound when the two disagree.
            if (this.translateTransformFrozenWave.X > (double)ChannelStopBanner)
            {
                this.translateTransformFrozenWave.X = (double)ChannelStopBanner;
            }
        }

        /// <summary>
        /// Scrolls first to the marker itself and then to the marker plus a margin by type (100 mm
        /// for labels, 30 for peaks, 20 otherwise). Larger offsets lie further left, so space
        /// beside the marker comes into view too. E.g. width 125, a label at 50 mm and X 0: the
        /// second call raises X to 25, and the marker sits at 100.
        /// </summary>
        private void UpdateScrollWindow(CWaveMarker WaveMarker)
        {
            if (wave == null)
            {
                return;
            }
            decimal OffsetMM = wave.OffsetMM(WaveMarker.OffsetSeconds);
            UpdateScrollWindow(OffsetMM);

            switch (WaveMarker.MarkerType)
            {
                case eMarkerType.Label: OffsetMM += new decimal(100); break;
                case eMarkerType.Peak: OffsetMM += new decimal(30); break;
                default: OffsetMM += new decimal(20); break;
            }
            UpdateScrollWindow(OffsetMM);
        }


        public static bool IsCalibrationMode
        {
            get
            {
                return isCalibrationMode;
            }
            set
            {
                isCalibrationMode = value;
            }
        }

        /// <summary>
        /// Limits the displayed pressure to 0–300: below 5 shows 0, above 300 shows 300, e.g. 4.9 →
        /// 0, 320 → 300, 120 stays 120.
        /// </summary>
        private static double VerifyPressure(double pressure)
        {
            if (pressure < 5)
                pressure = 0;
            if (pressure > 300)
                pressure = 300;
            return pressure;
        }

        /// <summary>
        /// Dispatcher.CurrentDispatcher.Thread is the calling thread; when it is not the control's
        /// thread, the update is posted through the static delegate with this instance and nothing
        /// runs here.
        /// </summary>
        public void EventHandlerPressure(Object sender, EventArgs e)
        {
            if ((Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread))
            {
                Dispatcher.BeginInvoke(delegateCallbackPressure, this);
                return;
            }

            EventHandlerPressure(this);
        }

        /// <summary>
        /// Reads the right or left inflator pressure by the side mask; calibration mode shows the
        /// raw value to one decimal, otherwise the clamped value with none, e.g. 4.3 shows "0"
        /// normally and "4.3" in calibration.
        /// </summary>
        private static void EventHandlerPressure(ctlScopeChannel this_ctlScopeChannel)
        {
            if (this_ctlScopeChannel.ModInflator != null)
            {
                float pressure = (this_ctlScopeChannel.isRightLeft & 139810) == 0 ? this_ctlScopeChannel.ModInflator.PressureRight : this_ctlScopeChannel.ModInflator.PressureLeft;
                this_ctlScopeChannel.ctlWaveInfo.ViewModel.PressureText = IsCalibrationMode ? pressure.ToString("F1") : VerifyPressure(pressure).ToString("F0");
            }
            else
            {
                this_ctlScopeChannel.ctlWaveInfo.ViewModel.PressureText = "";
            }
        }

        /// <summary>
        /// Detaches from the previous inflator first, so a channel that changes waves is subscribed
        /// at most once. Only waves whose top modality family is NIBP show pressure, and the text
        /// stays blank until the first event.
        /// </summary>
        private void SetPressureEvent()
        {
            if (this.ModInflator != null)
            {
                this.ModInflator.EventDelDataEnqueued(this.EventHandlerPressure);
                this.ModInflator = null;
            }

            if ((wave != null) && (CWave.ModalityToTopFamily(wave.Modality) == eModality.NIBP))
            {
                this.ctlWaveInfo.ViewModel.PressureVisibility = System.Windows.Visibility.Visible;
                this.ctlWaveInfo.ViewModel.PressureText = "";
                this.ModInflator = CMedDevices.GetModule(eModule.Inflator) as IModInflator;
                if (this.ModInflator != null)
                {
                    this.ModInflator.EventAddDataEnqueued(this.EventHandlerPressure);
                }
            }
            else
            {
                this.ctlWaveInfo.ViewModel.PressureVisibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Only Temperature_c gives Celsius; every other modality, including the generic
        /// Temperature used when no module exists, shows Fahrenheit.
        /// </summary>
        public void SetTemperatureUnit(eModality Modality)
        {
            this.ctlWaveInfo.ViewModel.TemperatureUnitText = Modality == eModality.Temperature_c ? "Celsius" : "Fahrenheit";
        }

        public void EventHandlerTemperature(Object sender, EventArgs e)
        {
            if ((Dispatcher.Thread != Dispatcher.CurrentDispatcher.Thread))
            {
                Dispatcher.BeginInvoke(delegateCallbackTemperature, this);
                return;
            }

            EventHandlerTemperature(this);
        }

        /// <summary>
        /// The unit is read again on every event, so a unit change on the module shows with the
        /// next reading.
        /// </summary>
        private static void EventHandlerTemperature(ctlScopeChannel this_ctlScopeChannel)
        {
            if (this_ctlScopeChannel.ModTemperature != null)
            {
                float temperature = this_ctlScopeChannel.ModTemperature.Temperature;
                this_ctlScopeChannel.ctlWaveInfo.ViewModel.TemperatureText = temperature.ToString("F1");
                eModality Modality = this_ctlScopeChannel.ModTemperature.TemperatureUnit;
                this_ctlScopeChannel.SetTemperatureUnit(Modality);
            }
            else
            {
                this_ctlScopeChannel.ctlWaveInfo.ViewModel.TemperatureText = "";
            }
        }

        /// <summary>
        /// Mirrors SetPressureEvent for the temperature module: the previous subscription is
        /// dropped, and the field shows only for the Temperature modality family.
        /// </summary>
        private void SetTemperatureEvent()
        {
            if (this.ModTemperature != null)
            {
                this.ModTemperature.EventDelDataEnqueued(this.EventHandlerTemperature);
                this.ModTemperature = null;
            }

            if ((wave != null) && (CWave.ModalityToTopFamily(wave.Modality) == eModality.Temperature))
            {
                this.ctlWaveInfo.ViewModel.TemperatureVisibility = System.Windows.Visibility.Visible;
                this.ctlWaveInfo.ViewModel.TemperatureText = "";
                this.ModTemperature = CMedDevices.GetModule(eModule.Temperature) as IModTemperature;
                if (this.ModTemperature != null)
                {
                    SetTemperatureUnit(this.ModTemperature.TemperatureUnit);
                    this.ModTemperature.EventAddDataEnqueued(this.EventHandlerTemperature);
                }
                else
                {
                    SetTemperatureUnit(eModality.Temperature);
                }
            }
            else
            {
                this.ctlWaveInfo.ViewModel.TemperatureVisibility = System.Windows.Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Dequeues and discards every queued sample and spectral line until each Dequeue returns
        /// false, so a newly shown running view starts from fresh data.
        /// </summary>
        private void ResetWave()
        {
            float f = 0;
            byte[] b = null;
            if (wave != null)
            {
                while (wave.Dequeue(ref f)) ;
                if (wave.Spectral != null)
                {
                    while (wave.Spectral.Dequeue(ref b)) ;

                }
            }
        }

        /// <summary>
        /// Selects the ECG II wave, else ECG, else none. The resets and module hooks run before the
        /// styling, and WaveStroke is read from the info view model after SetLocation has been
        /// given the side flags. SetWave runs last, so the rebuilt view uses the new colours.
        /// </summary>
        public void SetWaves(bool SavedWaves, CWaves waves, string location, int isRightLeft)
        {
            this.waves = waves;
            this.isRightLeft = isRightLeft;

            this.wave = waves == null ? null : waves.GetWave(eModality.ECG_II);
            if (this.wave == null)
            {
                this.wave = waves == null ? null : waves.GetWave(eModality.ECG);
            }

            ResetWave();
            SetPressureEvent();
            SetTemperatureEvent();
            ctlWaveInfo.SetLocation(location, isRightLeft);

            this.WaveStroke = this.ctlWaveInfo.ViewModel.BrushRightLeft;
            this.ctlWaveInfo.ViewModel.GradeText = waves == null ? "" : waves.Grade;
            // Any non-whitespace manual value shows the label; null or blank clears it.
            this.ctlWaveInfo.ViewModel.PressureManualText = string.IsNullOrWhiteSpace(waves?.ManualPressure) ? "" : "MANUAL PRESSURE";
            this.ctlWaveInfo.ViewModel.TemperatureManualText = string.IsNullOrWhiteSpace(waves?.ManualTemperature) ? "" : "MANUAL TEMPERATURE";

            // Masked zero gives a dark grid on light gray; any other side gives a light grid on
            // gray.
            if ((isRightLeft & 139810) == 0)
            {
                this.GridStroke = this.GridStrokeDark;
                this.Background = Brushes.LightGray;
            }
            else
            {
                this.GridStroke = this.GridStrokeLight;
                this.Background = Brushes.Gray;
            }

            // The existing grid and running trace are restyled in place; the frozen trace gets the
            // new stroke when SetWave rebuilds it.
            if (this.pathGrid != null)
            {
                this.pathGrid.Stroke = this.GridStroke;
            }

            if (this.pathWaveRunning != null)
            {
                this.pathWaveRunning.ResetStroke(this.WaveStroke, this.WaveStrokeThicknessWithZoom());
            }

            SetWave();
        }

        public CWaves GetWaves()
        {
            return waves;
        }


        public void InvertUpdate()
        {
            UpdateSizeAndPosition();
        }


        /// <summary>
        /// Does nothing without a wave; otherwise it updates only the renderer of the active mode
        /// and then the zero line.
        /// </summary>
        private void UpdateSizeAndPosition()
        {
            if (wave != null)
            {
                if (IsFrozen)
                {
                    if (this.pathWaveFrozen != null)
                    {
                        this.pathWaveFrozen.UpdateSizeAndPosition(this.wave);
                    }
                }
                else
                {
                    if (this.pathWaveRunning != null)
                    {
                        this.pathWaveRunning.UpdateSizeAndPosition();
                    }
                    if (this.bmpSpectralRunning != null)
                    {
                        this.bmpSpectralRunning.UpdateSizeAndPosition();
                    }
                }

                if (this.pathZero != null)
                {
                    this.pathZero.UpdateSizeAndPosition(this.wave);
                }
            }
        }

        /// <summary>
        /// Only the frozen trace is redrawn with new filter settings; the running view is left as
        /// it is.
        /// </summary>
        private void UpdateWaveForFilter()
        {
            if ((wave != null) && IsFrozen && (this.pathWaveFrozen != null))
            {
                this.pathWaveFrozen.RedrawWave(this.wave);
            }
        }

        public void PositionUpdate(int positionChange)
        {
            if (wave != null)
            {
                int position = wave.Position + positionChange;
                SetPosition(position);
            }
        }

        /// <summary>
        /// Rounds to the nearest multiple of 5 and clamps to ±1000, e.g. 7 → 5, 1003 → 1005 → 1000;
        /// integer input never lands on a .5 midpoint, so rounding mode does not matter.
        /// </summary>
        public void SetPosition(int position)
        {
            if (wave != null)
            {
                position = (int)(Math.Round(position / 5.0) * 5.0);
                int MaxPosition = 1000;
                if (position > MaxPosition)
                {
                    position = MaxPosition;
                }
                else if (position < -MaxPosition)
                {
                    position = -MaxPosition;
                }
                wave.Position = position;
                UpdateSizeAndPosition();
            }
        }

        /// <summary>
        /// Adds the step to the current scale; SetScale then floors the result at 0.
        /// </summary>
        public void SizeUpdate(decimal sizeChange)
        {
            if (wave != null)
            {
                decimal scale = (decimal)wave.Scale;
                scale += sizeChange;

                SetScale(scale);

            }
        }

        /// <summary>
        /// Negative scales become 0 before the wave and the info text are updated.
        /// </summary>
        public void SetScale(decimal scale)
        {
            if (wave != null)
            {
                if (scale < 0)
                {
                    scale = 0;
                }
                wave.Scale = (double)scale;

                ctlWaveInfo.SetInfo(wave);
                UpdateSizeAndPosition();
            }
        }


        public void UpdateHPF_Fc(decimal change)
        {
            if (wave != null)
            {
                decimal HPF_Fc = wave.HPF_Fc;
                HPF_Fc += change;
                SetHPF_Fc(HPF_Fc);
            }
        }

        /// <summary>
        /// Negative cutoffs become 0 before CConfigScope normalises them; the frozen trace is
        /// redrawn and the size and position are re-applied.
        /// </summary>
        public void SetHPF_Fc(decimal Fc)
        {
            if (wave != null)
            {
                if (Fc < 0)
                {
                    Fc = 0;
                }
                wave.HPF_Fc = CConfigScope.NormalizeHPF(Fc);

                ctlWaveInfo.SetInfo(wave);
                UpdateWaveForFilter();
                UpdateSizeAndPosition();
            }
        }

        /// <summary>
        /// The step's magnitude goes to NormalizeLPF as its minimum, e.g. 50 with change −10 gives
        /// Fc 40 and min 10.
        /// </summary>
        public void UpdateLPF_Fc(decimal change)
        {
            if (wave != null)
            {
                decimal LPF_Fc = wave.LPF_Fc;
                LPF_Fc += change;

                SetLPF_Fc(LPF_Fc, Math.Abs(change));
            }
        }

        /// <summary>
        /// Both values are truncated to int for normalisation; unlike the high-pass setter, this
        /// does not re-apply size and position.
        /// </summary>
        public void SetLPF_Fc(decimal Fc, decimal min)
        {
            if (wave != null)
            {
                if (Fc < 0)
                {
                    Fc = 0;
                }

                wave.LPF_Fc = CConfigScope.NormalizeLPF((int)Fc, (int)min);

                ctlWaveInfo.SetInfo(wave);
                UpdateWaveForFilter();
            }
        }

        public void UpdateLPF_Fo(int change)
        {
            if (wave != null)
            {
                int LPF_Order = wave.LPF_Order;
                LPF_Order += change;
                SetLPF_Fo(LPF_Order);
            }
        }

        /// <summary>
        /// Negative orders become 0 before CConfigScope normalises them.
        /// </summary>
        public void SetLPF_Fo(int Fo)
        {
            if (wave != null)
            {
                if (Fo < 0)
                {
                    Fo = 0;
                }

                wave.LPF_Order = CConfigScope.NormalizeLPO(Fo);

                ctlWaveInfo.SetInfo(wave);
                UpdateWaveForFilter();
            }
        }

        /// <summary>
        /// Without a wave all outputs are 0 and the result is false.
        /// </summary>
        public bool GetFilterInfo(out decimal hpf_Fc, out decimal lpf_Fc, out int lpf_Order)
        {
            hpf_Fc = 0;
            lpf_Fc = 0;
            lpf_Order = 0;
            if ((wave != null))
            {
                hpf_Fc = wave.HPF_Fc;
                lpf_Fc = wave.LPF_Fc;
                lpf_Order = wave.LPF_Order;

                return true;
            }

            return false;
        }

        /// <summary>
        /// Acts only when the control is bound to this marker. It places the control at width −
        /// offset mm, e.g. width 125 and offset 30 gives left 95. Peak and Temp markers show the
        /// wave set's pressure or temperature. A Time marker shows its text and the distance to its
        /// buddy, and only the one of the pair with the larger offset (further left) carries the
        /// distance text. The window is then scrolled to keep the marker in view.
        /// </summary>
        private bool UpdateWaveMarker(CWaveMarker WaveMarker, ctlWaveMarker _ctlWaveMarker)
        {
            if ((_ctlWaveMarker != null) && (_ctlWaveMarker.WaveMarker == WaveMarker))
            {
                /* set left positions */
                Canvas.SetLeft(_ctlWaveMarker, (double)(this.GridSizeWidthMM_screen - wave.OffsetMM(WaveMarker.OffsetSeconds)));

                if (WaveMarker.MarkerType == eMarkerType.Peak)
                {
                    _ctlWaveMarker.SetBP(waves.GetPressure());
                }
                else if (WaveMarker.MarkerType == eMarkerType.Temp)
                {
                    _ctlWaveMarker.SetTemperature(waves.GetTemperature());
                }
                else if (WaveMarker.MarkerType == eMarkerType.Time)
                {
                    _ctlWaveMarker.MarkerTextLeft.Text = WaveMarker.Text;
                    CWaveMarker waveMarkerBuddy = waves.WaveMarkers.GetBuddyMarker(WaveMarker);
                    string detailsTextLeft = String.Format("{0} Seconds", waves.WaveMarkers.GetDistance(WaveMarker, waveMarkerBuddy).ToString("F2"));
                    ctlWaveMarker _ctlWaveMarkerBuddy = FindWaveMarker(waveMarkerBuddy);
                    // The distance text goes on the marker with the larger offset, and the other
                    // marker of the pair has its text cleared, so only one of the two shows it.
                    if (WaveMarker.OffsetSeconds > waveMarkerBuddy.OffsetSeconds)
                    {
                        _ctlWaveMarker.MarkerTextRight.Text = detailsTextLeft;
                        if (_ctlWaveMarkerBuddy != null)
                        {
                            _ctlWaveMarkerBuddy.MarkerTextRight.Text = "";
                        }
                    }
                    else
                    {
                        _ctlWaveMarker.MarkerTextRight.Text = "";
                        if (_ctlWaveMarkerBuddy != null)
                        {
                            _ctlWaveMarkerBuddy.MarkerTextRight.Text = detailsTextLeft;
                        }
                    }
                }

                UpdateScrollWindow(WaveMarker);

                return true;
            }

            return false;
        }

        /// <summary>
        /// Linear search of the wave canvas children; returns null for a null marker or when no
        /// control is bound to it.
        /// </summary>
        private ctlWaveMarker FindWaveMarker(CWaveMarker WaveMarker)
        {
            if (WaveMarker != null)
            {
                foreach (UIElement child in DrawingAreaWave.Children)
                {
                    ctlWaveMarker _ctlWaveMarker = child as ctlWaveMarker;
                    if ((_ctlWaveMarker != null) && (_ctlWaveMarker.WaveMarker == WaveMarker))
                    {
                        return _ctlWaveMarker;
                    }
                }

            }

            return null;
        }

        private void UpdateWaveMarker(CWaveMarker WaveMarker)
        {
            ctlWaveMarker _ctlWaveMarker = FindWaveMarker(WaveMarker);
            UpdateWaveMarker(WaveMarker, _ctlWaveMarker);
        }


        /// <summary>
        /// Selection used by Scroll: the highlighted marker control, the mask that chose it, and
        /// the marker it moves.
        /// </summary>
        private ctlWaveMarker _ctlWaveMarker;
        private int MarkerMask;
        private CWaveMarker WaveMarker;

        /// <summary>
        /// Stops the highlight on the previous selection. Mask 1 picks the right Time buddy, or the
        /// first marker when there is none; mask 2 picks the left Time buddy. Any other mask, or no
        /// wave set, leaves nothing selected, so Scroll does nothing.
        /// </summary>
        internal void SetMarkerMask(int MarkerMask)
        {
            if (_ctlWaveMarker != null)
            {
                _ctlWaveMarker.StopAnimation();
            }

            this.MarkerMask = MarkerMask;
            this.WaveMarker = null;

            if (waves != null)
            {
                if (MarkerMask == 1)
                {
                    this.WaveMarker = waves.WaveMarkers.GetBuddyMarkerRight(eMarkerType.Time);
                    if (this.WaveMarker == null)
                    {
                        this.WaveMarker = waves.WaveMarkers.GetFirstMarker();
                    }
                }
                else if (MarkerMask == 2)
                {
                    this.WaveMarker = waves.WaveMarkers.GetBuddyMarkerLeft(eMarkerType.Time);
                }
            }

            _ctlWaveMarker = FindWaveMarker(WaveMarker);
            if (_ctlWaveMarker != null)
            {
                _ctlWaveMarker.BeginAnimation();
            }
        }

        /// <summary>
        /// Converts the millimetre step to seconds, moves the selected marker and clamps it to [0,
        /// total seconds], then repositions its control and the scroll window before auto-scaling
        /// the wave around the new position.
        /// </summary>
        public void Scroll(decimal scroll)
        {
            if (WaveMarker != null)
            {
                WaveMarker.OffsetSeconds += wave.OffsetSeconds(scroll);
                if (WaveMarker.OffsetSeconds < 0)
                {
                    WaveMarker.OffsetSeconds = 0;
                }
                if (WaveMarker.OffsetSeconds > wave.TotalSamplesSeconds())
                {
                    WaveMarker.OffsetSeconds = wave.TotalSamplesSeconds();
                }

                UpdateWaveMarker(WaveMarker, _ctlWaveMarker);

                /* autoscale */
                wave.AutoScale(wave.GridSizeHeightMM, WaveMarker.OffsetSeconds, new decimal(4));

                wave.SizePosChangeEnd();
            }
        }


        public void SetDebugMode(bool on)
        {
            // Hidden keeps the debug area's layout space, whereas Collapsed would remove it.
            ctlWaveInfo.ViewModel.DebugVisibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
        }


        /// <summary>
        /// Visible grid width in whole millimetres, a multiple of 5; it is written only in
        /// ArrangeOverride, so it stays 0 before the first arrange.
        /// </summary>
        int GridSizeWidthMM_screen { get; set; }
        public int GridSizeHeightMM { get; set; }
        public Brush GridStrokeLight { get; set; }
        public Brush GridStrokeDark { get; set; }
        public Brush GridStroke { get; set; }
        public double GridStrokeThickness { get; set; }
        public Brush WaveStroke { get; set; }
        public double WaveStrokeThickness { get; set; }

        public double WaveStrokeThicknessWithZoom()
        {
            // At zoom 1 or less the stroke is 1.5 times thicker, e.g. 0.4 becomes 0.6.
            return this.Zoom > 1.0 ? this.WaveStrokeThickness : this.WaveStrokeThickness * 1.5;
        }
        public Brush ZeroStroke { get; set; }
        bool _Frozen;
        public bool IsFrozen
        {
            get { return _Frozen; }
            private set { _Frozen = value; }
        }
        /// <summary>
        /// Rebuilds the whole view through SetWave on every call, even when the state does not
        /// change.
        /// </summary>
        public bool SetFrozen(bool frozen)
        {
            IsFrozen = frozen;
            SetWave();
            return IsFrozen;
        }
        public double Zoom { get; set; }
        public double ChannelHeightMM
        {
            get { return this.GridSizeHeightMM; }
        }

        public static double MMtoNative(double mm)
        {
            return mm * nativePerMM;
        }

        private void OnLoad(object sender, RoutedEventArgs e)
        {
        }
    }
}
