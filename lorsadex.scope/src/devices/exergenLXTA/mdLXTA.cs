/*
 * Driver for a serial thermometer that sends fixed 12-byte frames. Open builds the temperature
 * module and the frame syncer and starts the worker thread. ThreadDoIt opens the stream when
 * needed, reads synced frames, checks the byte-sum checksum, logs status flags and passes each
 * frame to ProcessFrame. ProcessFrame turns the frame into a value in the configured unit. About
 * 500 ms after frames stop arriving, it sends one Save remote command. A frame starts with 0x01
 * and ends with CR LF; byte 9 is the checksum of bytes 0 to 8.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO.Ports;
using System.Windows;
using drabetia.share.devstream;
using drabetia.share.utils;
using lorsadex.data.scope.wave;


namespace lorsadex.scope.devices.exergenLXTA
{
  class CModTemperature : CModuleTemperature
  {
    CWave _wave;

    readonly System.Text.StringBuilder _temperatureBuffer = new System.Text.StringBuilder(8);

    public CModTemperature(CMedDevice parentMedDevice, eModality TemperatureUnit)
      : base(parentMedDevice, TemperatureUnit)
    {
      _wave = new CWave(5, 0, 110, TemperatureUnit);
      _wave.Init(parentMedDevice.WaveBufSizeSeconds);
      SetWaves(new CWave[] { _wave });
    }

    /// <summary>
    /// Proccess frame by parsing the temperature data format string
    /// to float. Strip temperature String from frame. Temperature Format "81232 5 16" for example
    /// </summary>
    /// <param name="frameBuffer"></param>
    internal void ProcessFrame(byte[] frameBuffer)
    {
      // populate temperature string
      _temperatureBuffer.Length = 0;

      int i = 4;
      // Leading spaces in bytes 4 to 7 are skipped and the rest is copied, so " 986" gives "986".
      for (; i < 8 && frameBuffer[i] == 0x20; ++i) { }
      for (; i < 8; _temperatureBuffer.Append((char)frameBuffer[i++])) { }
      float temperature;
      // A failed parse leaves temperature at 0.
      Single.TryParse(_temperatureBuffer.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out temperature);

      // append decimal point
      _temperatureBuffer.Length = 0;
      // Byte 8 holds the number of decimal places, so "986" with '1' gives 98.6; a non-digit
      // parses as 0 and nothing is divided.
      _temperatureBuffer.Append((char)frameBuffer[8]);

      int divideByPowOfTen;
      Int32.TryParse(_temperatureBuffer.ToString(), out divideByPowOfTen);

      if (divideByPowOfTen > 0)
      {
        temperature = (float)(temperature / Math.Pow(10, divideByPowOfTen));
      }

      // Bit 0x20 of byte 1 marks a Celsius reading; the value is converted only when that unit
      // differs from the wave's modality.
      int parser = frameBuffer[1];

      switch (_wave.Modality)
      {
        case eModality.Celsius:
          if ((parser & 32) == 0)
            temperature = (float)CTemperatureConverter.FahrenheitToCelsius(temperature);
          break;
        case eModality.Fahrenheit:
          if ((parser & 32) != 0)
            temperature = (float)CTemperatureConverter.CelsiusToFahrenheit(temperature);
          break;
      }

      this.SetTemperature(temperature, 0);
      // While the device is frozen, only the latest value is kept and nothing is queued.
      if (_parentMedDevice.frozen)
      {
        _wave.LastData = temperature;
      }
      else
      {
        _wave.Enqueue(temperature);
      }
    }
  }

  class CSyncStreamLXTA : CSyncStreamFixed
  {
    public CSyncStreamLXTA(CDevStream devStream) : base(12, 12, devStream) { }

    /// <summary>
    /// Check to see if the currently frame is synced
    /// </summary>
    /// <remarks>
    /// if we are not syned, attempt to sync stream
    /// </remarks>
    /// <returns>true if currently synced, false otherwise</returns>
    public override Boolean IsFrameSynced()
    {
      // A full 12 bytes are needed before sync is checked.
      if (frameCount < frameSizeFixed)
        return false;

      if (frameBuffer[0] != 1 || frameBuffer[10] != 13 || frameBuffer[11] != 10)
      {
        // To resync, bytes are discarded up to the next 0x01, or all of them if none is found.
        for (int i = 1; i < frameCount; ++i)
        {
          if (frameBuffer[i] == 1)
          {
            ClearFrameBuffer(i);
            return false;
          }
        }
        ClearFrameBuffer();
        return false;
      }

      return true;
    }
  }
  public static class CTemperatureConverter
  {
    public static double CelsiusToFahrenheit(string temperatureCelsius)
    {
      return CelsiusToFahrenheit(Double.Parse(temperatureCelsius));
    }

    public static double CelsiusToFahrenheit(double celsius)
    {
      // For example, 37 °C gives 98.6 °F.
      return (celsius * 9 / 5) + 32;
    }

    public static double FahrenheitToCelsius(string temperatureFahrenheit)
    {
      return FahrenheitToCelsius(Double.Parse(temperatureFahrenheit));
    }

    public static double FahrenheitToCelsius(double fahrenheit)
    {
      // For example, 98.6 °F gives 37 °C.
      return (fahrenheit - 32) * 5 / 9;
    }
  }

  /// <summary>
  /// The device class for serial LXTA
  /// </summary>
  public class mdLXTA : CMedDevice
  {

    CModTemperature _moduleTemperature;
    CSyncStreamLXTA _syncStream;
    private Boolean DataReceiveStarted;
    private DateTime LastDataReceived;

    public override System.Collections.Generic.Dictionary<string, string> ConfigDefault()
    {
      Dictionary<String, String> config = base.ConfigDefault();

      config["CDevStream"] = "CDevSerial";

      // The port is chosen automatically by its FTDI device name, at 4800 baud.
      config[CDevSerial.FormatKeyName("PortName")] = "AUTO FTDI Chip";
      config[CDevSerial.FormatKeyName("PortNameAutoFTDI")] = "ExergenLXTA";
      config[CDevSerial.FormatKeyName("BaudRate")] = "4800";

      return config;
    }

    public override Window GetConfigDlg()
    {
      return new dlgConfigure();
    }

    public override void Open(System.Collections.Generic.Dictionary<string, string> config)
    {
      base.Open(config);

      // create modules
      this._moduleTemperature = new CModTemperature(this, dlgConfigure.TemperatureUnit(config));
      this.AddModality(this._moduleTemperature);
      this._syncStream = new CSyncStreamLXTA(this.devStream);

      DataReceiveStarted = false;
      LastDataReceived = DateTime.Now;

      this.CreateThread();
      // The thread polls slowly until the stream opens; ThreadDoIt then lowers the interval to 20
      // ms.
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

    /// <summary>
    /// ThreadDoIt method for a MedDevice
    /// </summary>
    /// <remarks>
    /// example
    ///   process thread queue; process thread actions
    ///   open output device attempting to open if we need to
    ///   enquue temperature data
    /// </remarks>
    protected override void ThreadDoIt()
    {
      if (this.devStream == null)
      {
        // The syncer is detached before reopening, so it never reads a stale stream.
        _syncStream.SetStream(null);
        OpenDevStream();
        if (this.devStream == null)
          return;
        _syncStream.SetStream(this.devStream);
        ThreadSleep_mSec = 20;
      }

      while (_syncStream.Read() > 0 && _syncStream.IsFrameSynced())
      {
        // check checksum
        byte checksum = 0;
        for (int i = 0; i < 9; ++i)
        {
          // The byte sum wraps modulo 256, so a sum of 300 compares as 44.
          checksum += this._syncStream.frameBuffer[i];
        }
        if (checksum != _syncStream.frameBuffer[9])
        {
          _syncStream.ClearFrameBuffer();
          continue;
        }

        int parser = _syncStream.frameBuffer[1];

        // 0xDF tests every flag except 0x20, which gives the reading's unit rather than an error.
        if ((parser & 0XDF/*223*/) != 0)
        {
          // parse errors out of byte
          if ((parser & 0X01/*1*/) != 0)
          {
            CLogger.Log.Warn("Low battery");
          }
          if ((parser & 0X02/*2*/) != 0)
          {
            CLogger.Log.Warn("Low ambient temperature");
          }
          if ((parser & 0X04/*4*/) != 0)
          {
            CLogger.Log.Warn("High ambient temperature");
          }
          if ((parser & 0X08/*8*/) != 0)
          {
            CLogger.Log.Warn("Low target temperature");
          }
          if ((parser & 0X10/*16*/) != 0)
          {
            CLogger.Log.Warn("High target temperature");
          }
          if ((parser & 0X40/*64*/) != 0)
          {
            CLogger.Log.Warn("RAM or ROM error");
          }
          if ((parser & 0X80/*128*/) != 0)
          {
            CLogger.Log.Warn("EEPROM error");
          }
        }

        this._moduleTemperature.ProcessFrame(this._syncStream.frameBuffer);
        // NextFrame consumes the processed frame before the next read.
        _syncStream.NextFrame();
        DataReceiveStarted = true;
        LastDataReceived = DateTime.Now;
      }
      if (DataReceiveStarted)
      {
        // After frames have been seen, a silence of more than 500 ms sends Save once; the flag is
        // cleared, so the next burst must start before another Save.
        if (((DateTime.Now - LastDataReceived).TotalMilliseconds) > 500)
        {
          DataReceiveStarted = false;
          CMedDevices.Remote.SendRemoteCommand(eRemoteCommand.Save, false);
        }
      }

      this._moduleTemperature.EnqueueEnd();
    }
  }
}
