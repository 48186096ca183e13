/*
 * Decodes one fixed-layout LXTA frame into a temperature and records it on the module's single
 * wave. ProcessFrame reads the ASCII text in bytes 4 to 7 after any leading spaces and divides it
 * by ten to the power of the digit in byte 8. It converts units when bit 0x20 of byte 1 disagrees
 * with the wave's modality. Example: " 986" with '1' gives 98.6, which becomes 37 for a Celsius
 * wave when the bit is clear.
 */
using lorsadex.data.scope.wave;
using System.Globalization;
using System.Text;

namespace lorsadex.scope.devices.exergenLXTA
{
    // Core Temperatures are slow
    internal class CModTemperature : CModuleTemperature
    {
        CWave _wave;

        /// <summary>
        /// Reused for every parse; each use starts by setting Length to 0.
        /// </summary>
        private StringBuilder _temperatureBuffer = new StringBuilder(8);
        
        // c'tor called from CMDSIM_LXTA
        public CModTemperature(CMedDevice parentMedDevice, eModality TemperatureUnit) : base(parentMedDevice, TemperatureUnit)
        {
            _wave = new CWave(5, 0, 110, TemperatureUnit);
            _wave.Init(parentMedDevice.WaveBufSizeSeconds);
            SetWaves(new CWave[] { _wave });
        }

        // Called from Threada
        internal void ProcessFrame(byte[] frameBuffer)
        {
            _temperatureBuffer.Length = 0;  

            // Extract Temperature
            int bufByteI;
            for (bufByteI = 4; bufByteI < 8; bufByteI++)
            {
                // Byte 32 is an ASCII space. If all four bytes are spaces the text is empty,
                // parsing fails and temp stays 0.
                if (frameBuffer[bufByteI] != 32) break;
            }
            for (; bufByteI < 8; /* do not increment */)
            {
                _temperatureBuffer.Append((char)frameBuffer[bufByteI++]);       // Used to call base.IntByteFromASCII
            }

            // Parsed with the invariant culture's number format. If parsing fails, temp is 0.
            float.TryParse(_temperatureBuffer.ToString(), NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out float temp);

            // Extract Excursion - Not Sure What This Is
            _temperatureBuffer.Length = 0;
            _temperatureBuffer.Append((char)frameBuffer[8]);
            // Only one character is parsed, so dec is 0 to 9; a non-digit leaves it 0 and no
            // scaling happens.
            int.TryParse(_temperatureBuffer.ToString(), out int dec);


            if (dec > 0)
            {
                temp = (float)(temp / System.Math.Pow(10, dec));
            }

            int status = frameBuffer[1];

            switch (_wave.Modality)
            {
                case eModality.TemperatureC:
                    if ((status & 0x20) == 0) temp = (float)CTemperatureConverter.FahrenheitToCelsius(temp);
                    break;
                case eModality.TemperatureF:
                    if ((status & 0x20) != 0) temp = (float)CTemperatureConverter.CelsiusToFahrenheit(temp);
                    break;
            }

            SetTemperature(temp);           // 0 by default

            // While the parent is frozen the reading only replaces LastData and is not queued.
            if (_parentMedDevice.frozen)
            {
                _wave.LastData = temp;
            }
            else
            {
                _wave.Enqueue(temp);
            }
        }
    }
}
