/*
 * Keeps one site's acquired data: free text and three index-keyed sets of CWaves records for plain
 * waves, pressure and temperature, all written to JSON. Each read, save and delete goes through
 * GetWavesDB, which picks the dictionary for an acquire mode and can create it on demand. Saving
 * creates the dictionary, while reads and deletes leave a missing one null. Pressure and
 * temperature getters return either a manually entered string or a value computed by the CWaves
 * record, formatted for display.
 */
using Microsoft.Win32;
using Newtonsoft.Json;
using lorsadex.data.common;
using lorsadex.data.helpers;
using lorsadex.data.scope.wave;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.data.study
{
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CSiteData : CNotifyPropertyChanged
    {
        #region Properties

        public int _version;

        [JsonProperty]
        public int Version
        {
            // Only this property is marked for JSON, so Version is written and read through it;
            // the constructor sets 0.
            get { return _version; }
            private set { _version = value; }
        }

        private CSite site;

        [JsonProperty]
        public CSite Site
        {
            get { return site; }
            set { SetProperty(ref site, value); }
        }

        Dictionary<int, string> _Text;

        [JsonProperty]
        public Dictionary<int, string> Text
        {
            get { return _Text; }
            set { SetProperty(ref _Text, value); }
        }

        Dictionary<int, CWaves> _Waves;

        [JsonProperty]
        public Dictionary<int, CWaves> Waves
        {
            get { return _Waves; }
            set { SetProperty(ref _Waves, value); }
        }

        Dictionary<int, CWaves> _WavesPressure;

        [JsonProperty]
        public Dictionary<int, CWaves> WavesPressure
        {
            get { return _WavesPressure; }
            set { SetProperty(ref _WavesPressure, value); }
        }

        Dictionary<int, CWaves> _WavesTemperature;

        [JsonProperty]
        public Dictionary<int, CWaves> WavesTemperature
        {
            get { return _WavesTemperature; }
            set { SetProperty(ref _WavesTemperature, value); }
        }

        #endregion

        #region Constructor

        public CSiteData(CSite site)
            : base()
        {
            Version = 0;
            Site = site;
        }

        #endregion

        #region Site

        /// <summary>
        /// Null when no site is attached.
        /// </summary>
        public CRegion Region { get { return Site?.Region; } }

        #endregion

        #region Presence of Data

        public bool HasData(eAcquireMode AcquireMode)
        {
            return HasDataCount(AcquireMode) > 0;
        }

        /// <summary>
        /// Text mode counts text entries; if there are none, it falls through to GetWavesDB, which
        /// has no Text case and returns null, so the result is 0. Any other mode counts the entries
        /// of its dictionary, with 0 for a missing or empty one.
        /// </summary>
        public int HasDataCount(eAcquireMode AcquireMode)
        {
            if (AcquireMode == eAcquireMode.Text &&
                Text != null && Text.Count > 0)
            {
                return Text.Count;
            }

            Dictionary<int, CWaves> waves = GetWavesDB(AcquireMode, false);
            if (waves != null && waves.Count > 0)
            {
                return waves.Count;
            }

            return 0;
        }

        public bool HasData()
        {
            // Stops at the first mode that has at least one entry, so the result is true if any
            // mode holds data.
            foreach (eAcquireMode AcquireMode in Enum.GetValues(typeof(eAcquireMode)))
            {
                if (HasData(AcquireMode))
                {
                    return true;
                }
            }

            return false;
        }

        public bool HasDataWaves(eAcquireMode AcquireMode, int index)
        {
            // Looks up the dictionary without creating it, so a mode that was never saved gives
            // false.
            Dictionary<int, CWaves> waves = GetWavesDB(AcquireMode, false);
            if (waves != null && waves.ContainsKey(index))
            {
                return true;
            }

            return false;
        }

        #endregion

        #region Text Info

        public void SaveText(string value, int index)
        {
            // A null, empty or whitespace-only value removes the entry instead of storing it, so
            // blank text never counts as data.
            if (String.IsNullOrWhiteSpace(value))
            {
                DeleteText(index);
                return;
            }

            if (Text == null)
            {
                Text = new Dictionary<int, string>();
            }

            // Overwrites any text already stored at this index.
            Text[index] = value;
        }

        public string GetText(int index)
        {
            // Returns null, not an empty string, when the collection or the index is missing.
            if (Text == null || !Text.ContainsKey(index)) { return null; }
            return Text[index];
        }

        public void DeleteText(int index)
        {
            if (Text != null && Text.ContainsKey(index))
            {
                Text.Remove(index);
            }
        }

        #endregion

        #region Pressure Info

        public bool GetPressure(int index, ref float pressure)
        {
            string pressureNum = null;
            string comment = null;
            string brachialIndex = null;

            GetPressure(index, out pressureNum, out comment, out brachialIndex);
            // On a parse failure the out value is 0 and the result is false. Otherwise the result
            // is true only when the split left no comment, so "120" gives 120 and true, while "120
            // nc" parses "120" but returns false.
            if (float.TryParse(pressureNum, out pressure) == false)
                return false;
            else
                return !String.IsNullOrEmpty(pressureNum) && String.IsNullOrWhiteSpace(comment);
        }

        public bool GetPressure(int index, out string pressure, out string comment, out string brachialIndex)
        {
            pressure = null;
            comment = null;
            brachialIndex = null;
            // Returns false with all three outputs null when no pressure entry exists at the
            // index.
            CWaves waves = GetWaves(eAcquireMode.Pressure, index);

            if (waves != null)
            {
                brachialIndex = waves.BrachialIndex;
                if (waves.HasManualPressure)
                {
                    // manual pressure
                    pressure = waves.ManualPressure;
                    //split into pressure and comment
                    for (int i = 0; i < pressure.Length; ++i)
                    {
                        if (!Char.IsDigit(pressure, i))
                        {
                            comment = pressure.Substring(i);
                            pressure = pressure.Substring(0, i);
                            break;
                        }
                    }
                    // A value that starts with a non-digit, such as "nc", leaves the pressure
                    // empty. The whole text then becomes the pressure, and both the comment and
                    // the brachial index are blanked.
                    if (String.IsNullOrEmpty(pressure))
                    {
                        if (!String.IsNullOrWhiteSpace(comment))
                        {
                            pressure = comment;
                            comment = String.Empty;
                            brachialIndex = String.Empty;
                        }
                    }
                }
                else
                {
                    // calculated from scope
                    Double pressureCalc = waves.GetPressure();
                    // Formatted with no decimals, for example 119.6 becomes "120".
                    pressure = pressureCalc.ToString("F0");
                }

                return true;
            }

            return false;
        }

        public void SetPressureBI(int index, string strBI)
        {
            CWaves waves = GetWaves(eAcquireMode.Pressure, index);
            // Does nothing when no pressure entry exists at the index.
            if (waves == null) { return; }
            waves.BrachialIndex = strBI;
        }

        #endregion

        #region Temperature Info

        public bool GetTemperature(int index, ref float temperature, ref Boolean IsCelsius, ref Boolean IsFahrenheit)
        {
            string temperatureValue = GetTemperature(index, ref IsCelsius, ref IsFahrenheit);
            // On a parse failure the out value is 0. The null string returned for a missing entry
            // also fails to parse, so the result is false.
            if (float.TryParse(temperatureValue, out temperature) == false)
                return false;
            else
                return !String.IsNullOrEmpty(temperatureValue);
        }

        public string GetTemperature(int index)
        {
            // Unit flags are computed and then discarded.
            Boolean IsCelsius = false;
            Boolean IsFahrenheit = false;
            return GetTemperature(index, ref IsCelsius, ref IsFahrenheit);
        }

        public string GetTemperature(int index, ref Boolean IsCelsius, ref Boolean IsFahrenheit)
        {
            IsCelsius = false;
            IsFahrenheit = false;
            CWaves waves = GetWaves(eAcquireMode.Temperature, index);

            if (waves != null)
            {
                // Called before the manual check so that the unit flags are filled for manual
                // values as well as computed ones.
                double temperature = waves.GetTemperature(out IsCelsius, out IsFahrenheit);
                if (waves.HasManualTemperature)
                {
                    // manual temperature
                    return waves.ManualTemperature;
                }
                else
                {
                    // calculated from scope
                    return temperature.ToString("F1");
                }
            }

            return null;
        }

        #endregion

        #region Grade Info

        public string GetGrade(int index)
        {
            CWaves waves = GetWaves(eAcquireMode.Wave, index);
            if (waves != null) { return waves.Grade; }

            // Gives an empty string when there is no wave entry, whereas GetText gives null.
            return string.Empty;
        }

        #endregion

        #region Waves Database

        /// <summary>
        /// With forceExist false a missing dictionary is returned as null. With true it is created
        /// and assigned through the property first. Modes not listed, such as Text, always return
        /// null.
        /// </summary>
        public Dictionary<int, CWaves> GetWavesDB(eAcquireMode AcquireMode, bool forceExist = false)
        {
            switch (AcquireMode)
            {
                case eAcquireMode.Pressure:
                    if (forceExist && WavesPressure == null)
                    {
                        WavesPressure = new Dictionary<int, CWaves>();
                    }
                    return WavesPressure;

                case eAcquireMode.Temperature:
                    if (forceExist && WavesTemperature == null)
                    {
                        WavesTemperature = new Dictionary<int, CWaves>();
                    }
                    return WavesTemperature;

                case eAcquireMode.Wave:
                    if (forceExist && Waves == null)
                    {
                        Waves = new Dictionary<int, CWaves>();
                    }
                    return Waves;
            }

            return null;
        }

        public int GetWavesMaxIndex(eAcquireMode AcquireMode)
        {
            Dictionary<int, CWaves> waves = GetWavesDB(AcquireMode, false);
            // Returns the highest key even when keys are not contiguous, for example keys 0, 2 and
            // 5 give 5. Gives -1 when there are no entries.
            if (waves != null && waves.Keys.Count > 0)
            {
                return waves.Keys.Max();
            }

            return -1;
        }

        public CWaves GetWaves(eAcquireMode AcquireMode, int index)
        {
            Dictionary<int, CWaves> waves = GetWavesDB(AcquireMode, false);
            if (waves != null && waves.ContainsKey(index))
            {
                return waves[index];
            }

            return null;
        }

        /// <summary>
        /// With deleteAll false, a pressure or temperature entry that has both a manual value and
        /// recorded waves keeps its waves and only has the manual value blanked. Any other case
        /// removes the whole entry.
        /// </summary>
        public void DeleteWaves(eAcquireMode AcquireMode, int index, Boolean deleteAll)
        {
            Dictionary<int, CWaves> waves = GetWavesDB(AcquireMode, false);
            if (waves != null && waves.ContainsKey(index))
            {
                if (!deleteAll)
                {
                    if (AcquireMode == eAcquireMode.Pressure)
                    {
                        CWaves w = waves[index];
                        if (w.HasManualPressure && w.Waves.Count > 0)
                        {
                            w.ManualPressure = string.Empty;
                            return;
                        }
                    }

                    if (AcquireMode == eAcquireMode.Temperature)
                    {
                        CWaves w = waves[index];
                        if (w.HasManualTemperature && w.Waves.Count > 0)
                        {
                            w.ManualTemperature = string.Empty;
                            return;
                        }
                    }
                }

                waves.Remove(index);
            }
        }

        public void SaveWaves(eAcquireMode AcquireMode, CWaves value, int index)
        {
            // A null value clears the entire entry, including any manual value.
            if (value == null)
            {
                DeleteWaves(AcquireMode, index, true);
                return;
            }

            // forceExist creates the mode's dictionary on first save. An existing entry at the
            // index is replaced.
            Dictionary<int, CWaves> waves = GetWavesDB(AcquireMode, true);
            if (waves != null)
            {
                waves[index] = value;
            }
        }

        #endregion
    }
}
