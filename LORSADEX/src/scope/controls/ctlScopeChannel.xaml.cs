using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;
using System.Windows.Shapes;       //for paths
using System.Windows.Threading;    //for diapatcher


using lorsadex.data.scope.wave;
using lorsadex.data.config;
using lorsadex.log;

namespace lorsadex.scope.controls
{
	/// <summary>
	/// Interaction logic for ctlScopeChannel.xaml
	/// </summary>
	public partial class ctlScopeChannel : UserControl
	{
		//Path constants
		public const double nativePerMM = 3.937007874016; //100*10*x   100 dpi * 10 mm * X in inches
		private delegate void DelegateAddLine();
		private delegate void DelegateSizePosChange();

		ctlScopeChannel.DelegateAddLine delegateAddLine;
		ctlScopeChannel.DelegateSizePosChange delegateSizePosChange;
		Path pathGrid = null;
		CPathZero pathZero = null;
		CPathWave pathWaveFrozen = null;
		CPathWaveRunning pathWaveRunning = null;
		CBmpSpectralRunning bmpSpectralRunning = null;
		CWaves waves = null;
		CWave wave = null, waveFrozen = null, waveRunning = null;
		TranslateTransform translateTransformFrozenWave = null;
		private static bool isCalibrationMode = false;
        IModInflator ModInflator = null;
        IModTemperature ModTemperature = null;

        int isRightLeft;
        int MarkerMask = 0;
        CWaveMarker WaveMarker;
        ctlWaveMarker _ctlWaveMarker;

        private int gridSizeHeightMM;

		public ctlScopeChannel()
		{
			InitializeComponent();

			Zoom = 2;

            GridSizeHeightMM = 0;
            GridStrokeLight = Brushes.LightBlue;
            GridStrokeDark = Brushes.DarkBlue;
			GridStroke = GridStrokeDark;
			GridStrokeThickness = 0.1;
			
			WaveStroke = Brushes.Red;
			WaveStrokeThickness = 0.4;
			
			ZeroStroke = Brushes.Green;

			// Runs last because SetWave reads the strokes and zoom set above.
			SetFrozen(true);
		}

        protected override Size MeasureOverride(Size constraint)
        {
            //to mind native pixel
            double width;
			// With no width limit the channel asks for 200 mm, MMtoNative(200), about 787.4.
			if(double.IsInfinity(constraint.Width))
				width= ctlScopeChannel.MMtoNative(200);
			else
				width= constraint.Width;
            
            // Height follows the wave's grid height. Example: 40 mm at Zoom 2 is 40 * 3.937 * 2,
            // about 315 native.
            double height = ctlScopeChannel.MMtoNative(this.ChannelHeightMM) * this.Zoom;
            
			return new Size(width, height);
        }
		
		protected override Size ArrangeOverride(Size arrangeBounds)
        {
            // Drawing inside the channel is in mm, and this one factor scales both axes to the
            // arranged height. Example: 315 native over a 40 mm channel gives about 7.87.
            double ScaleFactor = arrangeBounds.Height / this.ChannelHeightMM;

            // Converts the arranged width back to mm at the current zoom, then floors it to a
            // multiple of 5. Example: 1600 native at Zoom 2 is 1600 / 2 / 3.937 = 203.2 mm, stored
            // as 200.
            var WidthMM = arrangeBounds.Width / this.Zoom / ctlScopeChannel.nativePerMM;
			
			// Always set to an increment of 5 - below any stuff done - to make sure it is not something weird caused by floating point math
			WidthMM = ((int)(WidthMM / 5)) * 5;

			var oldSizeWidthMM = this.GridSizeWidthMM_screen;
			this.GridSizeWidthMM_screen = (int)WidthMM;

			// The clip is in mm because it sits under the scale transform set below.
			var clip = new RectangleGeometry(new Rect(0, 0, this.GridSizeWidthMM_screen, this.GridSizeHeightMM));
			this.DrawingAreaScopeChannel.Clip = clip;

            // Only a change in the 5 mm-rounded width forces a refresh, so resizes within the same
            // 5 mm step do not rebuild the frozen wave.
            var forceRefresh = (oldSizeWidthMM != this.GridSizeWidthMM_screen) ? true : false;
			
			CreateGrid();
			
			CreateZero(this.wave);
			
			AsyncSetSize(forceRefresh);
			
			var transformGroup = new TransformGroup();
			transformGroup.Children.Add(new ScaleTransform(ScaleFactor, ScaleFactor, 0, 0));
			this.DrawingAreaScopeChannel.RenderTransform = transformGroup;

			return(base.ArrangeOverride(arrangeBounds));
		}
		
        private void CreateGrid()
   		{
            Canvas canvas = this.DrawingAreaGrid;  //good also
            if (this.pathGrid != null)
            {
                canvas.Children.Remove(this.pathGrid);
                this.pathGrid = null;
            }

            // Rebuilt on every arrange. The old path is removed first so the canvas never holds
            // two.
            this.pathGrid = CPathGrid.CreateGridPath(this.GridSizeWidthMM_screen, this.GridSizeHeightMM, this.GridStroke, this.GridStrokeThickness);

            this.pathGrid.Stroke = this.GridStroke;
            canvas.Children.Add(this.pathGrid);
   		}

        private void CreateZero(CWave wave)
        {
            Canvas canvas = this.DrawingAreaGrid;  //good also
            // pathZero is dropped after removal so a new CPathZero is made. With no wave it stays
            // null and no zero line is shown.
            if (this.pathZero != null && this.pathZero.path != null)
            {
                canvas.Children.Remove(this.pathZero.path);
                this.pathZero = null;
            }

            if (wave != null)
            {
                if (this.pathZero == null)
                {
                    this.pathZero = new CPathZero();
                }

				//create two zeros since we scroll the waves and zeros
                this.pathZero.CreatePathZero(wave, this.GridSizeWidthMM_screen, this.GridSizeHeightMM, this.ZeroStroke, this.WaveStrokeThickness, true);

                if (this.pathZero.path != null)
                {
                    canvas.Children.Add(this.pathZero.path);
                }
 			}
		}

		//used to set the frozen wave
		private void SetWaveFrozen(CWave wave)
		{
			//create a new path
			if(this.pathWaveFrozen==null){
				this.pathWaveFrozen = new CPathWave();
			}

			if(this.waves != null && wave != null){ //if need to display wave

				this.GridSizeHeightMM = wave.GridSizeHeightMM;
				this.pathWaveFrozen.CreateFrozenWavePath(wave, this.GridSizeWidthMM_screen, this.GridSizeHeightMM, this.WaveStroke, WaveStrokeThicknessWithZoom());
				
				this.DrawingAreaWave.Children.Add(this.pathWaveFrozen.path);
			
                //set the waves through which we will iterate and delete, add and reset them as needed

                //need to check if we need default one and need to check every time we change modality since the waves are moved around
				this.waves.VerifyDefaultMarkers();
				this.waves.WaveMarkers.VerifyAtLeastOneMarker();
				
				// One marker control per CWaveMarker. They share DrawingAreaWave with the frozen
				// path, so SetWave's Clear removes them too.
				foreach(CWaveMarker v in this.waves.WaveMarkers.WaveMarkers)
				{
					var _ctlWaveMarker = new ctlWaveMarker();
					
					//set the wave marker
					((ctlWaveMarker)_ctlWaveMarker).SetWaveMarker(v, this.GridSizeHeightMM, wave.GridSizeWidthMM);

					this.DrawingAreaWave.Children.Add(_ctlWaveMarker);
				
					// Set the position - Um this only works in the frozen case - scrolling
					// no idea how to do this when it is in the running path - if need it in that case
					UpdateWaveMarker(v, _ctlWaveMarker);
				}
				
				//event added to wave to update paths when changes
				delegateSizePosChange = new DelegateSizePosChange(SizePosChange);
				// The handler is removed from the previous frozen wave before the new one
				// subscribes, so a wave set twice does not redraw twice. A new EventHandler over
				// the same target and method compares equal, which is what lets this remove the
				// earlier one.
				if(waveFrozen != null){
					//remove
					waveFrozen.EventDelSizePosChange(new EventHandler(EventHandlerSizePosChange));
				}
				
				waveFrozen = wave;
                if (waveFrozen != null)
                {
                	waveFrozen.EventAddSizePosChange(new EventHandler(EventHandlerSizePosChange));
                }
			}
		}
		
		//used to set the running wave
		private void SetWaveRunning(CWave wave)
		{
			if(wave != null){  //now set for both paths
				this.GridSizeHeightMM = wave.GridSizeHeightMM;
			}

            //This path gets re-drawn each frame rather than keeping track of old lines and adding new ones
            if (this.pathWaveRunning == null)
            {
                this.pathWaveRunning = new CPathWaveRunning();
				this.pathWaveRunning.CreateRunningWavePath(WaveStroke, WaveStrokeThicknessWithZoom());
            }

            //Create the bmp
            if (this.bmpSpectralRunning == null && wave != null)
            {
				// The spectral object is built only once and only if a Doppler module exists. Its
				// images take the grid height current at that moment.
				var doppler = CMedDevices.GetModule(eModule.DOPPLER) as IModDoppler;
				if(doppler != null)
                {
					//Create the bmp
                    this.bmpSpectralRunning = new CBmpSpectralRunning();

					this.bmpSpectralRunning.CreateImages(doppler.SizeSpectralBins, doppler.IdxZeroBin, doppler.ZoomSpectral, doppler.SpectralSampleRate, this.GridSizeHeightMM);
				}
            }

			if(this.bmpSpectralRunning!=null && wave != null)  //now set for both paths
			{

                this.bmpSpectralRunning.SetWave(wave, this.GridSizeWidthMM_screen);

				var doppler = CMedDevices.GetModule(eModule.DOPPLER) as IModDoppler;
				var trans = 10;
				if(doppler!=null){
					trans -= ((doppler.ZoomSpectral-1) * (this.GridSizeHeightMM/2));
					trans -= doppler.IsSpectralCompressed ? this.GridSizeHeightMM/4 : 0;
				}

				if(this.bmpSpectralRunning.images != null){
					foreach(var bmp in this.bmpSpectralRunning.images){
						Canvas.SetLeft(bmp.image, bmp.X);
						Canvas.SetTop(bmp.image, 0);

						this.DrawingAreaWave.Children.Add(bmp.image);
					}
				}
				
			}

			if(this.pathWaveRunning!=null && wave != null)   //now set for both paths
			{
				this.GridSizeHeightMM = wave.GridSizeHeightMM;
                this.pathWaveRunning.SetWave(wave, this.GridSizeWidthMM_screen, GridSizeHeightMM);
				
				foreach (System.Windows.Shapes.Path path in this.pathWaveRunning.paths) {
					this.DrawingAreaWave.Children.Add(path);  //we should never need to remove since path is always the same
				}
			}

            //event to run everytime we get new data
            delegateAddLine = new DelegateAddLine(AddLine);
            if (this.waveRunning != null)
            {
                // Same order for data events: detach the previous running wave, then attach the
                // new one. SetWaveRunning(null) only detaches, which is how going frozen stops
                // live drawing.
                this.waveRunning.EventDelDataEnqueued(new System.EventHandler(this.EventHandlerDataEnqueued));
                this.waveRunning.EventDelSizePosChange(new System.EventHandler(this.EventHandlerSizePosChange));
            }
            this.waveRunning = wave;
            if (this.waveRunning != null)
            {
                this.waveRunning.EventAddDataEnqueued(new System.EventHandler(this.EventHandlerDataEnqueued));
            }
			
			//event added to wave to update paths when changes
			delegateSizePosChange = new DelegateSizePosChange(SizePosChange);
			if(this.waveRunning != null){
				this.waveRunning.EventDelSizePosChange(new System.EventHandler(this.EventHandlerSizePosChange));
			}
			this.waveRunning = wave;
            if (this.waveRunning != null)
            {
            	this.waveRunning.EventAddSizePosChange(new System.EventHandler(this.EventHandlerSizePosChange));
            }
		}

		//this is called when every time there is more data in the wave - we add a line to our graph 
		public void EventHandlerDataEnqueued(object sender, EventArgs e)
		{
			//we need to dispatch the data since this tread is a differnet from gui thread
			base.Dispatcher.BeginInvoke(DispatcherPriority.Background, delegateAddLine);
		}
		/// <summary>
		/// Runs on the UI thread at Background priority, one call per enqueue event, so it waits
		/// behind input and rendering.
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
		
		//this is called when there is a change in position or size of the wave
		public void EventHandlerSizePosChange(object sender, EventArgs e)
		{
			// Both SetWave methods assign delegateSizePosChange before they subscribe, so it is
			// set before any wave can raise this event.
			base.Dispatcher.BeginInvoke(DispatcherPriority.Background, delegateSizePosChange);
		}
		private void SizePosChange()
		{
			if(this.pathWaveFrozen != null){
				this.pathWaveFrozen.UpdateSizeAndPosition(this.wave);
			}
			if(this.pathWaveRunning != null){
				this.pathWaveRunning.UpdateSizeAndPosition();
			}
			
			if (bmpSpectralRunning != null)
			{
				bmpSpectralRunning.UpdateSizeAndPosition();
			}
		}
		
        //Force size change
        private void AsyncSetSize(bool forceRefresh)
        {
			if(this.bmpSpectralRunning!=null){
				this.bmpSpectralRunning.AsyncSetSize(forceRefresh, this.GridSizeWidthMM_screen);
			}
			
			if(this.pathWaveRunning!=null){
				this.pathWaveRunning.AsyncSetSize(forceRefresh, this.GridSizeWidthMM_screen, this.GridSizeHeightMM);
			}

			// On a width change only the frozen view is rebuilt here. The running path and images
			// are handed the new width above.
			if (forceRefresh && this.IsFrozen)
			{
				this.SetWave();
			}
		}

		private void SetWave()
		{
			this.ctlWaveInfo.SetInfo(this.wave);
			
			// Clearing removes markers, the frozen path, spectral images and running paths
			// together. X is reset so a new record starts unscrolled.
			this.DrawingAreaWave.Children.Clear();

			if(this.translateTransformFrozenWave!=null){
				this.translateTransformFrozenWave.X = 0;
			}
			
			CreateZero(this.wave);
			// Both setters run every time. The one given null adds nothing to the cleared canvas.
			if(this.IsFrozen)
			{
				SetWaveFrozen(this.wave);
				SetWaveRunning(null);
			}
			else{
				SetWaveFrozen(null);
				SetWaveRunning(this.wave);
			}

			//set the sizes
			UpdateSizeAndPosition();
		}

        //This function will check to make sure that the marker OffsetMM is in the viewable portion of the scope
		//Want OffsetMM >= translatetransformfrozenwave.X and OffsetMM <= translatetransformfrozenwave.X + GridSizeWidthMM.  In addition, the extra constraint is as X get bigger, while keeping
		//			those others constraints, X needs to be as small as possible.  Origionally, X was as negative as possible.
		private void UpdateScrollWindow(decimal OffsetMM)
		{
			if (this.wave == null)
            {
                return;
            }

			if(this.translateTransformFrozenWave == null){
				this.translateTransformFrozenWave = new TranslateTransform();
				this.DrawingAreaWave.RenderTransform = this.translateTransformFrozenWave;
			}

        	// The whole recording in mm minus one screen width is the furthest the frozen wave may
        	// scroll. A recording no longer than the screen gives 0, so it cannot scroll. Example:
        	// 300 mm of data on a 200 mm screen allows X up to 100.
        	var totaloffset = this.wave.OffsetMM(this.wave.TotalSamplesSeconds());

        	if(totaloffset > this.GridSizeWidthMM_screen){
        		totaloffset -= this.GridSizeWidthMM_screen;
        	}
        	else
        	{
        		totaloffset = 0;
       	    }

			//While keeping the Constraint on the OffsetMM, make X as smalll as possible
			if(this.translateTransformFrozenWave.X < (double)(OffsetMM - this.GridSizeWidthMM_screen))
			{
				this.translateTransformFrozenWave.X = (double)(OffsetMM - this.GridSizeWidthMM_screen);
			}
			
			//While keeping the Constraint OffsetMM, make X as positive as possible
			if(this.translateTransformFrozenWave.X > (double)OffsetMM)
			{
				this.translateTransformFrozenWave.X = (double)OffsetMM;
			}
			
        	if(this.translateTransformFrozenWave.X > (double)totaloffset)
        	{
        		this.translateTransformFrozenWave.X = (double)totaloffset;
       	    }
        }

        //This function will make sure that the marker is viewable
        private void UpdateScrollWindow(CWaveMarker WaveMarker)
        {
            if (this.wave == null)
            {
                return;
            }
        	
        	//move the wave so that the marker is always displayed if a dependant marker is out of site
        	var OffsetMM = this.wave.OffsetMM(WaveMarker.OffsetSeconds);
        	
            UpdateScrollWindow(OffsetMM);
        	
        	//update for width, or gets cut off
        	switch(WaveMarker.MarkerType){
        		case eMarkerType.HR:
        			OffsetMM += 100;
        			break;
                case eMarkerType.BP:
        			OffsetMM += 30;
	        		break;
    	    	default:
	        		OffsetMM += 20; 
        			break;
        	}
            UpdateScrollWindow(OffsetMM);
		}

		//The mehtod is used for the factory.exe to calibrate the pressure
		static public bool IsCalibrationMode
		{
			get{
				return(isCalibrationMode);
			}
			
			set{
				isCalibrationMode = value;
			}
		}

		/// <summary>
		/// Readings under 5 show as 0 and readings over 300 as 300, e.g. 4.9 gives 0 and 312 gives
		/// 300. NaN fails both comparisons and is returned unchanged.
		/// </summary>
		private static double VerifyPressure(double pressure)
		{
			if(pressure < 5)
				pressure = 0;

			if(pressure > 300)
				pressure = 300;
			
			return(pressure);
		}

		public delegate void delegateEventHandlerPressure(ctlScopeChannel this_ctlScopeChannel);
		
    	private delegateEventHandlerPressure delegateCallbackPressure = EventHandlerPressure;
		
		public void EventHandlerPressure(object sender, EventArgs e)
		{
			// Inflator events can arrive on another thread. From there the update is posted to
			// this control's dispatcher; on the UI thread it runs at once.
			if(base.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
			{
				base.Dispatcher.BeginInvoke(delegateCallbackPressure, this);
			}
			else
			{
				EventHandlerPressure(this);
			}
		}

		private static void EventHandlerPressure(ctlScopeChannel this_ctlScopeChannel)
		{
			if(this_ctlScopeChannel.ModInflator != null)
			{					
				// The same isRightLeft mask test picks the grid colours in SetWaves. A zero result
				// selects the right pressure.
				var PressureRightLeft = (this_ctlScopeChannel.isRightLeft & 0x22222) == 0 ? this_ctlScopeChannel.ModInflator.PressureRight : this_ctlScopeChannel.ModInflator.PressureLeft;
				// Calibration mode shows the raw reading with one decimal. Otherwise
				// VerifyPressure limits it and it is shown as a whole number.
				this_ctlScopeChannel.ctlWaveInfo.ViewModel.PressureText = ctlScopeChannel.IsCalibrationMode ? PressureRightLeft.ToString("F1") : VerifyPressure(PressureRightLeft).ToString("F0");
			}
			else
				this_ctlScopeChannel.ctlWaveInfo.ViewModel.PressureText = "";

		}


        private void SetPressureEvent()
		{
			//don't need pressure any longer (like when going to status modality)
			if(this.ModInflator != null)
			{
				// Unsubscribe before checking the family, so a channel moved off BP no longer gets
				// inflator data. The text stays empty until the first reading.
				this.ModInflator.EventDelDataEnqueued(new EventHandler(this.EventHandlerPressure));
				this.ModInflator = null;
			}
			
			//if need to have pressure
			if(this.wave != null && CWave.ModalityToTopFamily(wave.Modality) == eModality.BP){
				this.ctlWaveInfo.ViewModel.PressureVisibility = System.Windows.Visibility.Visible;

                this.ctlWaveInfo.ViewModel.PressureText = "";
				this.ModInflator = CMedDevices.GetModule(eModule.INFLATOR) as IModInflator;
				if(this.ModInflator != null)
				{
					this.ModInflator.EventAddDataEnqueued(new EventHandler(this.EventHandlerPressure));
				}
			}else{
				this.ctlWaveInfo.ViewModel.PressureVisibility = System.Windows.Visibility.Collapsed;
			}
		}

		public void SetTemperatureUnit(eModality Modality)
		{
			// Only MOD_TEMP shows Celsius. Any other modality, including the eModality.TEMP used
			// when no temperature module exists, shows Fahrenheit.
			this.ctlWaveInfo.ViewModel.TemperatureUnitText =  
					       Modality == eModality.MOD_TEMP
					       ? "Celsius"
					       : "Fahrenheit";
		}

		public delegate void delegateEventHandlerTemperature(ctlScopeChannel this_ctlScopeChannel);
		private delegateEventHandlerTemperature delegateCallbackTemperature = EventHandlerTemperature;
		
		public void EventHandlerTemperature(object sender, EventArgs e)
		{
			if(base.Dispatcher.Thread != System.Windows.Threading.Dispatcher.CurrentDispatcher.Thread)
			{
				base.Dispatcher.BeginInvoke(delegateCallbackTemperature, this);
			}
			else
			{
				EventHandlerTemperature(this);
			}
		}
		private static void EventHandlerTemperature(ctlScopeChannel this_ctlScopeChannel)
		{
			if(this_ctlScopeChannel.ModTemperature != null)
			{
				var Temperature = this_ctlScopeChannel.ModTemperature.Temperature;
				this_ctlScopeChannel.ctlWaveInfo.ViewModel.TemperatureText = Temperature.ToString("F1");
				
				// The unit is read again with every reading, so a unit change on the module shows
				// with the next value.
				var TempModality = this_ctlScopeChannel.ModTemperature.TemperatureUnit;
				this_ctlScopeChannel.SetTemperatureUnit(TempModality);

			}
			else
				this_ctlScopeChannel.ctlWaveInfo.ViewModel.TemperatureText="";
		}

		private void SetTemperatureEvent()
		{
			//don't need temp any longer (like when going to status modality)
			if(this.ModTemperature != null)
			{
				// Same detach-then-attach order as pressure, for the TEMP family.
				this.ModTemperature.EventDelDataEnqueued(new EventHandler(this.EventHandlerTemperature));
				this.ModTemperature = null;
			}
			
			//if need to have temperature
			if(this.wave != null && CWave.ModalityToTopFamily(wave.Modality) == eModality.TEMP){
			
				this.ctlWaveInfo.ViewModel.TemperatureVisibility = System.Windows.Visibility.Visible;
				this.ctlWaveInfo.ViewModel.TemperatureText="";

				this.ModTemperature = CMedDevices.GetModule(eModule.TEMPERATURE) as IModTemperature;
				if(this.ModTemperature != null)
				{
				
					this.SetTemperatureUnit(ModTemperature.TemperatureUnit);
				
					this.ModTemperature.EventAddDataEnqueued(new EventHandler(this.EventHandlerTemperature));
				}
				else
				{
					//Try to set the modality
					this.SetTemperatureUnit(eModality.TEMP);
				}
			}
			else
			{
				this.ctlWaveInfo.ViewModel.TemperatureVisibility = System.Windows.Visibility.Collapsed;
			}
		}

        //prepare for setting a new record
        private void ResetWave()
        {
            var value = (float)0;
            // Drains the sample queue and then the spectral queue until Dequeue returns false, so
            // AddLine has nothing left from before this record.
            if (this.wave != null)
            {
                //remove all the stale waves in the queue
                while (this.wave.Dequeue(ref value));

                //remove all the spectral waves in the queue
                if (this.wave.Spectral != null)
                {
                    var specval = (byte[])null;
                    while (this.wave.Spectral.Dequeue(ref specval)) ;
                }
            }
        }
        
        //for setting a record from the DB
        public void SetWaves(bool SavedWaves, CWaves waves, string location, int isRightLeft)
		{
    		this.waves = waves;
            this.isRightLeft = isRightLeft;

			// Prefers the SPO2 wave and falls back to GetWave(0). With null waves the wave is
			// null, and only the grid is drawn.
			this.wave = (waves == null) ? null : waves.GetWave(eModality.SPO2);
			if(this.wave == null){	//if no wave, try for default - waves object can manage this
				this.wave = (waves == null) ? null : waves.GetWave(0);
			}
			
			this.ResetWave();
			
			this.SetPressureEvent();
			this.SetTemperatureEvent();

			this.ctlWaveInfo.SetLocation(location, isRightLeft);

			this.WaveStroke = this.ctlWaveInfo.ViewModel.BrushRightLeft;

            this.ctlWaveInfo.ViewModel.GradeText = (waves == null) ? "" : waves.Grade;

            this.ctlWaveInfo.ViewModel.PressureManualText = (waves?.ManualPressure == null || waves.ManualPressure.Trim().Length == 0) 
															? "" : "MANUAL PRESSURE";

            this.ctlWaveInfo.ViewModel.TemperatureManualText = (waves?.ManualTemperature == null || waves.ManualTemperature.Trim().Length == 0) 
															? "" : "MANUAL TEMPERATURE";

            // Set grid colors
            if ((isRightLeft & 0x22222) == 0)
            {
                this.GridStroke = this.GridStrokeDark;
                this.Background = Brushes.LightGray;
            }
            else
            {
                this.GridStroke = this.GridStrokeLight;
                this.Background = Brushes.Gray;
            }

			//the color changes when internal or external, now fix the grid
			if(this.pathGrid != null){
				this.pathGrid.Stroke = this.GridStroke;
			}
			
			if(this.pathWaveRunning != null){
				this.pathWaveRunning.ResetStroke(this.WaveStroke, WaveStrokeThicknessWithZoom());
			}

            // SetWave runs last so the frozen path is rebuilt with the WaveStroke chosen above.
            SetWave();
        }
		
		public CWaves GetWaves()
		{
			return(this.waves);
		}
		
		
		// This method is called by the external page when therapy is inverted
		public void InvertUpdate()
		{
			UpdateSizeAndPosition();
		}
		
        private void UpdateSizeAndPosition()
        {
            if (this.wave != null)
            {
                if (this.IsFrozen)
                {
                    if(this.pathWaveFrozen != null){
                        this.pathWaveFrozen.UpdateSizeAndPosition(this.wave);
                    }
                }
                else
                {
					if(this.pathWaveRunning != null)
					{
						this.pathWaveRunning.UpdateSizeAndPosition();
					}
					if (bmpSpectralRunning != null)
					{
						bmpSpectralRunning.UpdateSizeAndPosition();
					}
                }

                if (this.pathZero != null)
                {
                    pathZero.UpdateSizeAndPosition(this.wave);
                }
            }
        }

        //update the frozen wave and its zero to match filtered waves
        //no need to redo the running wave/zero and it is expensive
        private void UpdateWaveForFilter()
        {
            //Should not do when running, and that is the way we should be checking
            if (this.wave != null && IsFrozen)
            {
                if (this.pathWaveFrozen != null)
                {
                    this.pathWaveFrozen.RedrawWave(this.wave);
                }
            }
        }
		
		//This function is called by caller to change position - or movng position
        public void PositionUpdate(int positionChange)
        {
            if (this.wave != null)
            {
                var position = this.wave.Position + positionChange;
                SetPosition(position);
            }
        }
    	
		//this function is called explicytly to set a new position
		public void SetPosition(int position)
		{
            if (this.wave != null)
            {

            	// Snaps to the nearest multiple of 5, then clamps to ±1000. An int divided by 5.0
            	// never ends in exactly .5, so rounding ties cannot occur. 12 gives 10, 13 gives
            	// 15, and -1003 gives -1005, which the clamp turns into -1000.
            	position = (int)(Math.Round(position/5.0)*5);
            	
            	var maxOffset = 1000;
            	if(position > maxOffset){
            		position = maxOffset;
            	}
            	else if (position < -maxOffset){
            		position = -maxOffset;
            	}
            	
            	this.wave.Position = position;
				
                UpdateSizeAndPosition();
            }
		}
		
        //This function is called by caller to change siz
		public void SizeUpdate(decimal sizeChange)
		{
			if(this.wave != null){
				var newscale = (decimal)this.wave.Scale;
				newscale += sizeChange;
				SetScale(newscale);
			}
		}
		
		//this function is called explicytly to set a new scale
		public void SetScale(decimal scale)
		{
			if(this.wave != null){

				// Only negative scales are clamped; there is no upper limit here.
				if(scale < 0){
					scale = 0;
				}
				this.wave.Scale = (double)scale;
				
				//make the ui updated
				this.ctlWaveInfo.SetInfo(this.wave);
                UpdateSizeAndPosition();
			}
		}
		
        //This function is called by caller to change high pass filter cutoff
        public void UpdateHPF_Fc(decimal change)
        {
            if (this.wave != null)
            {
                var Fc = this.wave.HPF_Fc + change;
                SetHPF_Fc(Fc);
            }

        }

        //this function is called explicytly to set a new high pass filter cutoff
        public void SetHPF_Fc(decimal Fc)
        {
            if (this.wave != null)
            {

                if (Fc < 0)
                {
                    Fc = 0;
                }

                this.wave.HPF_Fc = CConfigScope.NormalizeHPF(Fc);

                this.ctlWaveInfo.SetInfo(this.wave);
                UpdateWaveForFilter();
                UpdateSizeAndPosition();
            }
        }

        //This function is called by caller to change low pass filter cutoff
        public void UpdateLPF_Fc(decimal change)
        {
            if (this.wave != null)
            {
                var Fc = this.wave.LPF_Fc + change;
                SetLPF_Fc(Fc, Math.Abs(change));
            }
        }
        //use the change as the mimimum change
        //this function is called explicytly to set a new low pass filter cutoff
        public void SetLPF_Fc(decimal Fc, decimal min)
        {
            if (this.wave != null)
            {

                if (Fc < 0)
                {
                    Fc = 0;
                }

                // Both the cutoff and the minimum step are truncated to int, e.g. 12.7 becomes 12,
                // and a change of 0.5 gives a minimum of 0.
                this.wave.LPF_Fc = (decimal)CConfigScope.NormalizeLPF((int)Fc, (int)min);

                this.ctlWaveInfo.SetInfo(this.wave);
                UpdateWaveForFilter();
            }
        }

        //This function is called by caller to change low pass filter order fn
        public void UpdateLPF_Fo(int change)
        {
            if (this.wave != null)
            {
                var Fo = this.wave.LPF_Order + change;
                SetLPF_Fo(Fo);
            }

        }

        //this function is called explicytly to set a new low pass filter order fn
        public void SetLPF_Fo(int Fo)
        {
            if (this.wave != null)
            {

                if (Fo < 0)
                {
                    Fo = 0;
                }

                this.wave.LPF_Order = CConfigScope.NormalizeLPO(Fo);

                this.ctlWaveInfo.SetInfo(this.wave);
                UpdateWaveForFilter();
            }
        }

        /// <summary>
        /// Returns false with all outputs 0 when no wave is set.
        /// </summary>
        public bool GetFilterInfo(out decimal hpf_Fc, out decimal lpf_Fc, out int lpf_Order)
        {
            hpf_Fc = 0;
            lpf_Fc = 0;
            lpf_Order = 0;

            if (this.wave != null)
            {
                hpf_Fc = this.wave.HPF_Fc;
                lpf_Fc = this.wave.LPF_Fc;
                lpf_Order = this.wave.LPF_Order;

                return(true);
            }
            return(false);
        }

		/// <summary>
		/// Returns false and changes nothing when the control is not bound to this marker.
		/// </summary>
		private bool UpdateWaveMarker(CWaveMarker WaveMarker, ctlWaveMarker _ctlWaveMarker)
        {
			if(_ctlWaveMarker != null && _ctlWaveMarker.WaveMarker == WaveMarker)
			{
				//set the location - this is set to the wave's width - offset to keep it fixed on the wave when scrolling
				Canvas.SetLeft(_ctlWaveMarker, (double)(this.GridSizeWidthMM_screen - this.wave.OffsetMM(WaveMarker.OffsetSeconds)));
			
				if(WaveMarker.MarkerType == eMarkerType.BP){                
					_ctlWaveMarker.SetBP(waves.GetPressure());
				}
                else if (WaveMarker.MarkerType == eMarkerType.TEMP){                
					_ctlWaveMarker.SetTemperature(waves.GetTemperature());
				}
				else if (WaveMarker.MarkerType == eMarkerType.TIME){                

					_ctlWaveMarker.MarkerTextLeft.Text = WaveMarker.Text;

					//calc the time it is from the marker, do the times, set text, if now the same we display
					var buddyMarker  = waves.WaveMarkers.GetBuddyMarker(WaveMarker);
					// buddyMarker is used below without a null check, so every TIME marker must
					// have a buddy. The distance text goes only on the later marker of the pair
					// (the larger OffsetSeconds) and is cleared on the other. With equal offsets
					// it goes on the buddy.
					var distBetweenMarkers = (waves.WaveMarkers.GetDistance(WaveMarker, buddyMarker)).ToString("F2") + " Seconds";
						
					var WaveMarkerDisplay = FindWaveMarker(buddyMarker);

					if (WaveMarker.OffsetSeconds > buddyMarker.OffsetSeconds)
					{
						_ctlWaveMarker.MarkerTextRight.Text = distBetweenMarkers;
                        if (WaveMarkerDisplay != null)
                        {
                            WaveMarkerDisplay.MarkerTextRight.Text = "";
                        }
					}
					else
					{
						_ctlWaveMarker.MarkerTextRight.Text = "";
                        if (WaveMarkerDisplay != null)
                        {
                            WaveMarkerDisplay.MarkerTextRight.Text = distBetweenMarkers;
                        }
					}
				}
				
				UpdateScrollWindow(WaveMarker);
					
				return(true);
			}
			return(false);
		}

        /// <summary>
        /// Linear scan of the wave canvas. Returns the first control bound to the marker, or null
        /// for a null marker or no match.
        /// </summary>
        private ctlWaveMarker FindWaveMarker(CWaveMarker WaveMarker)
        {
            if (WaveMarker != null)
            {
				foreach(var child in this.DrawingAreaWave.Children){
     				var ctlWaveMarker = child as ctlWaveMarker;
                	if(ctlWaveMarker != null && ctlWaveMarker.WaveMarker == WaveMarker){
						return(ctlWaveMarker);
					}
				}
            }
			return(null);
        }

		private void UpdateWaveMarker(CWaveMarker WaveMarker)
        {
			//find the ctlWaveMarker that this data belongs to
			var _ctlWaveMarker = FindWaveMarker(WaveMarker);
			UpdateWaveMarker(WaveMarker, _ctlWaveMarker);
        }

		internal void SetMarkerMask(int MarkerMask)
        {
			// The previously selected marker stops animating before the selection changes. Mask
			// 0x01 picks the right TIME buddy and falls back to the first marker; 0x02 picks the
			// left one. Any other mask leaves WaveMarker null, so Scroll does nothing.
			if(this._ctlWaveMarker != null)
			{
				this._ctlWaveMarker.StopAnimation();
			}

            this.MarkerMask = MarkerMask;
            this.WaveMarker = null;

			// The waves and wave markers exist and initialised as one - BP and HR markers are disabled from being on the scope. Scrolling is no longer allowed on BP
            if (this.waves != null)
            {
				// Start and end markers will always be a time marker. We find the latest of these depending on which direction we are scrolling
                if (MarkerMask == 0x01) //Would display arrow in the top right corner.  Left and right will be flipped across the same vertical axis
                {
					this.WaveMarker = waves.WaveMarkers.GetBuddyMarkerRight(eMarkerType.TIME);
					if(this.WaveMarker == null)
					{
						this.WaveMarker = waves.WaveMarkers.GetFirstMarker();
					}
                }
                else if (MarkerMask == 0x02) //Would display arrow in the top left corner.  Left and right will be flipped across the same vertical axis
                {
                    this.WaveMarker = waves.WaveMarkers.GetBuddyMarkerLeft(eMarkerType.TIME);
                }
            }

            //should always only be one unless CASE, and then we need to check all
			this._ctlWaveMarker = FindWaveMarker(this.WaveMarker);
			if(this._ctlWaveMarker != null)
			{
				this._ctlWaveMarker.BeginAnimation();
			}
        }

		public void Scroll(decimal scroll)
		{
        	if(WaveMarker != null)
        	{
        		// The scroll amount is converted from mm to seconds, and the marker is then kept
        		// within 0 to TotalSamplesSeconds().
        		this.WaveMarker.OffsetSeconds += this.wave.OffsetSeconds(scroll);

                //The x should not be outside the wave
                if (this.WaveMarker.OffsetSeconds < 0)
                {
                	this.WaveMarker.OffsetSeconds = 0;
            	}
                //don't pan passed the end of the current data
                if (this.WaveMarker.OffsetSeconds > this.wave.TotalSamplesSeconds())
            	{
            		this.WaveMarker.OffsetSeconds = this.wave.TotalSamplesSeconds();
            	}
            	
            	UpdateWaveMarker(WaveMarker, this._ctlWaveMarker);

                //do not want top change scale - but this is what the old code sort of did - just set the Wave scale - should work
            	//must do before size pos change fires off because frozen chart path already created - so need to create it now
            	decimal totalseconds =  this.wave.GridSizeWidthMM > 0 && this.wave.SweepSpeed > 0
				                        ? this.wave.GridSizeWidthMM / this.wave.SweepSpeed
                                        : 4;

                double scale;
            	// AutoScale spans one screen from the marker: GridSizeWidthMM / SweepSpeed, e.g.
            	// 200 / 25 = 8. It is 4 when either value is not positive.
            	this.wave.AutoScale(this.wave.GridSizeHeightMM, WaveMarker.OffsetSeconds, totalseconds, out scale);
            	
            	//end the session - notify so they will update paths and method will be called to make the top chart	
            	this.wave.SizePosChangeEnd();
        	}
		}
		
		// This function is used strictly for debuging ui
		public void SetDebugMode(bool on)
		{
			this.ctlWaveInfo.ViewModel.DebugVisibility = on ? System.Windows.Visibility.Visible : System.Windows.Visibility.Hidden;
		}

        /// <summary>
        /// Set only in ArrangeOverride, always a multiple of 5 mm, and 0 before the first arrange.
        /// </summary>
        private int GridSizeWidthMM_screen
        {
            get;set;
        }

        public int GridSizeHeightMM
        {
            get { return gridSizeHeightMM; }
            set { gridSizeHeightMM = value; }
        }

        public Brush GridStrokeLight
        {
            get;set;
        }

        public Brush GridStrokeDark
        {
            get;set;
        }

		public Brush GridStroke
		{
			get; set;
		}
		
		public double GridStrokeThickness
		{
			get; set;
		}


		public Brush WaveStroke
		{
			get; set;
		}
		
		public double WaveStrokeThickness
		{
			get; set;
		}
		
		// Scale the thichkness when zoomed out
		public double WaveStrokeThicknessWithZoom()
		{
			// Zoomed out (Zoom 1 or less) the stroke is 1.5 times wider, e.g. 0.4 becomes 0.6. At
			// the default Zoom 2 it stays 0.4.
			return(Zoom > 1.0 ? WaveStrokeThickness : WaveStrokeThickness * 1.5);
		}
		
		public Brush ZeroStroke
		{
			get; set;
		}
		
        private bool _Frozen;
        public bool IsFrozen
		{	get { return this._Frozen; }
			private set { this._Frozen = value; }
        }
        
        public bool SetFrozen(bool frozen)
        {
			IsFrozen = frozen;
			
			SetWave();
			return IsFrozen;
		}
		
		public double Zoom
		{
			get; set;
		}
        /// <summary>
        /// Same value as GridSizeHeightMM, so the measured height is 0 until a wave supplies one.
        /// </summary>
        public double ChannelHeightMM
        {
			get
			{
				return this.GridSizeHeightMM;
			}
		}
        public static double MMtoNative( double mm)
		{
			return(mm * ctlScopeChannel.nativePerMM);
		}

		private void OnLoad(object sender, RoutedEventArgs e)
		{}
	}
}
