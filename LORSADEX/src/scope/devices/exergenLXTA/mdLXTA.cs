/*
 * Reads temperature frames from a serial device on a worker thread. Open registers a temperature
 * module, wraps the stream in a frame synchroniser and starts the thread. Each pass reopens the
 * stream if needed and checks each frame's checksum. It logs any alarm bits from byte 1 and hands
 * valid frames to the module. After more than 500 ms without a frame following a run of data, it
 * sends one remote Save command.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using lorsadex.data.common;
using lorsadex.data.scope.wave;
using lorsadex.scope;
using lorsadex.scope.dialogs;
using lorsadex.scope.modules;
using drabetia.share.devstream;
using drabetia.share.utils;

namespace lorsadex.scope.devices.exergenLXTA 
{    
    public class mdLXTA : CMedDevice
    {
        private CModTemperature _moduleTemperature;

        private CSyncStreamLXTA _syncStream;        
		private bool DataReceiveStarted;        
		private DateTime LastDataReceived;
                
// Constructor

	    public mdLXTA()
	    {		    
	    }
// Methods
        public override Dictionary<string, string> ConfigDefault()
        {
            // Adds serial settings on top of the base defaults, overwriting any matching keys.
            Dictionary<string, string> config = base.ConfigDefault();
            config["CDevStream"] = "CDevSerial";
            config[CDevSerial.FormatKeyName("PortName")] = "AUTO FTDI Chip";
            config[CDevSerial.FormatKeyName("PortNameAutoFTDI")] = "ExergenLXTA";
            config[CDevSerial.FormatKeyName("BaudRate")] = "4800";
            return config;
        }

        public override Window GetConfigDlg()
        {
            return new dlgConfigure();
        }
	    public override void Open( Dictionary<string,string> config )
        {
            // The base call runs first, and the sync stream then wraps the current devStream. The
            // worker starts with a 1000 ms sleep, which ThreadDoIt drops to 20 ms once a stream
            // opens.
            base.Open( config );
            _moduleTemperature = new CModTemperature( this, dlgConfigure.TemperatureUnit(config) );
            AddModality( _moduleTemperature );
		    _syncStream = new CSyncStreamLXTA(devStream);
		    DataReceiveStarted = false;
		    LastDataReceived = DateTime.Now;
            CreateThread();
		    ThreadSleep_mSec = 1000;		    
	    }
        public override string deviceName
        {
            get { return "LXTA"; }
        }
        public override string deviceNameManufacturedBy
        {
            get { return "Exergen"; }
        }
        public override ICtlDeviceConfig GetConfigControl()
        {
		    return new ctlConfig();
	    }	
        protected override void ThreadDoIt()
	    {            
            // Without a stream, the synchroniser is detached and an open is attempted. If it
            // fails, the pass returns and retries on the next pass.
            if ( devStream == null )
            {
                _syncStream.SetStream(null);
                OpenDevStream();
                if ( devStream == null ) return;
                _syncStream.SetStream(devStream);
                ThreadSleep_mSec = 20;
            }

            while ( _syncStream.Read() > 0 && _syncStream.IsFrameSynced() )
            {
                // Checksum
                byte chksum = 0;
                int i;
                for ( i = 0; i < 9; i++ )
                    chksum += _syncStream.frameBuffer[i];
                                     
                if ( chksum != _syncStream.frameBuffer[9] )
                {
                    // Checksum error
                    _syncStream.ClearFrameBuffer();
                    continue;
                }

                // Test for alarms
                int d;
                d = _syncStream.frameBuffer[1];
                // Bit 32 is ignored in this test. A value of 33 logs only "Low battery", and a
                // value of 32 logs nothing.
                if ( (d & ~32) != 0 )
                {
                    if ( (d & 1) != 0 ) CLogger.Log.Warn( "Low battery" );
                    if ( (d & 2) != 0 ) CLogger.Log.Warn( "Low ambient temperature" );
                    if ( (d & 4) != 0 ) CLogger.Log.Warn( "High ambient temperature" );
                    if ( (d & 8) != 0 ) CLogger.Log.Warn( "Low target temperature" );
                    if ( (d & 16) != 0 ) CLogger.Log.Warn( "High target temperature" );
                    if ( (d & 64) != 0 ) CLogger.Log.Warn( "RAM or ROM error" );
                    if ( (d & 128) != 0 ) CLogger.Log.Warn( "EEPROM error" );
                }

                _moduleTemperature.ProcessFrame( _syncStream.frameBuffer );

                _syncStream.NextFrame();
                DataReceiveStarted = true;
                LastDataReceived = DateTime.Now;
            }

			if ( DataReceiveStarted )
			{
				// Fires once per run of data: the flag is reset, so Save is not sent again until
				// frames resume.
				if ( (DateTime.Now-LastDataReceived).TotalMilliseconds > 500.0 )
				{
					DataReceiveStarted = false;
					CMedDevices.Remote.SendRemoteCommand( eRemoteCommand.Save, false );
				}
			}

			// Runs on every pass that gets past the stream check, including passes with no frames.
			_moduleTemperature.EnqueueEnd();
	    }
    }
}
