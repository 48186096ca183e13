/*
 * Keeps scope settings in memory: channel display and filter values keyed by modality and acquire
 * mode, three pressure profiles chosen by body region, and one bleed rate. Reset fills all of this
 * from a CConfigScope, adding a Clone of each of its channel entries. Every channel getter and
 * setter goes through GetScopeChanSettings. That method maps the modality and mode onto a small
 * set of keys and adds a new entry the first time a key is requested, so reads as well as writes
 * can grow the list.
 */
using lorsadex.data.config;
using lorsadex.data.scope.wave;
using lorsadex.data.study;
using System.Collections.Generic;

namespace lorsadex.scope.controls
{
    public class ScopeSettings
    {
        /// <summary>
        /// Channel entries are added lazily by GetScopeChanSettings or copied in by Reset. Lookups
        /// use the first entry that matches.
        /// </summary>
        List<ScopeChanSettings>         ScopeChanSettings;
        private int pressureBleedRate;
        /// <summary>
        /// Pressure profiles: index 0 is the default, 1 is the foot and 2 is the digits, as mapped
        /// by GetScopePressureSettings and filled by Reset.
        /// </summary>
        ScopePressureSettings[] ScopePressure;
        const int MaxPressure = 3;
        public ScopeSettings()
        {
            ScopeChanSettings = new List<ScopeChanSettings>();
            ScopePressure     = new ScopePressureSettings[MaxPressure];
            for (int L = 0; L < MaxPressure; L++)
            { 
                ScopePressure[L]          = new ScopePressureSettings();
            }
        }
        
        /// <summary>
        /// Getters use the same lookup as setters, so reading a key that has no entry yet adds one.
        /// </summary>
        public int GetSize(eModule Modality, eAcquireMode AcquireMode) => GetScopeChanSettings(Modality, AcquireMode).Size;
        public int GetPosition(eModule Modality, eAcquireMode AcquireMode) => GetScopeChanSettings(Modality, AcquireMode).Position;
        public int GetVolume(eModule Modality, eAcquireMode AcquireMode) => GetScopeChanSettings(Modality, AcquireMode).Volume;
        public decimal GetHPF_Fc(eModule Modality, eAcquireMode AcquireMode) => GetScopeChanSettings(Modality, AcquireMode).HPF;
        public int GetLPF_Fc(eModule Modality, eAcquireMode AcquireMode) => GetScopeChanSettings(Modality, AcquireMode).LPF;
        public int GetLPF_Fo(eModule Modality, eAcquireMode AcquireMode) => GetScopeChanSettings(Modality, AcquireMode).LPFOrder;
        /// <summary>
        /// Only the region picks the profile; modality and acquire mode play no part in the PVR
        /// pressure.
        /// </summary>
        public int GetPvr(eModule Modality, eAcquireMode AcquireMode, eRegionLocation location) => GetScopePressureSettings(location).pvrPressure;
        public int GetBleedRate() => pressureBleedRate;

        public void SetSize(eModule Modality, eAcquireMode AcquireMode, int size) => GetScopeChanSettings(Modality, AcquireMode).Size = size;
        public void SetPosition(eModule Modality, eAcquireMode AcquireMode, int position) => GetScopeChanSettings(Modality, AcquireMode).Position = position;
        public void SetVolume(eModule Modality, eAcquireMode AcquireMode, int volume) => GetScopeChanSettings(Modality, AcquireMode).Volume = volume;
        public void SetHPF_Fc(eModule Modality, eAcquireMode AcquireMode, decimal Fc) => GetScopeChanSettings(Modality, AcquireMode).HPF = Fc;
        public void SetLPF_Fc(eModule Modality, eAcquireMode AcquireMode, int Fc) => GetScopeChanSettings(Modality, AcquireMode).LPF = Fc;
        public void SetLPF_Fo(eModule Modality, eAcquireMode AcquireMode, int Fo) => GetScopeChanSettings(Modality, AcquireMode).LPFOrder = Fo;
        /// <summary>
        /// SetPvr and SetBleedRate return the value just stored, because an assignment expression
        /// yields that value.
        /// </summary>
        public int SetPvr(eModule Modality, eAcquireMode AcquireMode, eRegionLocation location, int pressure) => GetScopePressureSettings(location).pvrPressure = pressure;
        public int SetBleedRate(int bleedRate) => pressureBleedRate = bleedRate;

        /// <summary>
        /// Linear search that returns null when no entry matches both the modality and the acquire
        /// mode.
        /// </summary>
        private ScopeChanSettings FindScopeChanSettings(eModule Modality, eAcquireMode AcquireMode)
        {
            foreach( ScopeChanSettings item in this.ScopeChanSettings)
            { 
                if ( item.Modality == Modality && item.AcquireMode == AcquireMode)
                    return item;
            }
            return null;
        }
        private ScopeChanSettings GetScopeChanSettings(eModule Modality, eAcquireMode AcquireMode)
        {
            // Any modality other than LP1, LP2 or LP3 shares the LP1 entry, so reads and writes
            // for it affect LP1's values.
            if (Modality != eModule.LP1 && Modality != eModule.LP2 && Modality != eModule.LP3)
                Modality = eModule.LP1;
            // Every acquire mode except M shares the PW entry, so this path creates at most six
            // keys (three modalities times two modes).
            if (AcquireMode != eAcquireMode.M)
                AcquireMode = eAcquireMode.PW;
            ScopeChanSettings ScopeChanSettings = FindScopeChanSettings(Modality, AcquireMode);
            // The first use of a key creates a new ScopeChanSettings and stores it, so later calls
            // return that same object.
            if (ScopeChanSettings == null)
            { 
                ScopeChanSettings = new ScopeChanSettings();
                ScopeChanSettings.Modality = Modality;
                ScopeChanSettings.AcquireMode = AcquireMode;
                this.ScopeChanSettings.Add(ScopeChanSettings);
            }
            return ScopeChanSettings;
        }
        /// <summary>
        /// Foot maps to profile 1, every location from ThumbL through LitteL in enum order maps to
        /// profile 2, and any other location maps to profile 0.
        /// </summary>
        private ScopePressureSettings GetScopePressureSettings(eRegionLocation location)
        {
            if (location == eRegionLocation.Foot)
                return ScopePressure[1];
            if (location >= eRegionLocation.ThumbL && location <= eRegionLocation.LitteL)
                return ScopePressure[2];
            return ScopePressure[0];
        }

        /// <summary>
        /// Replaces all state from configScope. A null argument returns at once and leaves the
        /// current settings untouched.
        /// </summary>
        public void Reset(CConfigScope configScope)
        { 
            if (configScope == null) return;

            // Clearing first ensures that only reloaded values remain from the previous state.
            this.ScopeChanSettings.Clear();
            for (int L = 0; L < MaxPressure; L++)
                ScopePressure[L].Clear();

            // Each entry is added through Clone, in configScope's order.
            foreach (ScopeChanSettings item in configScope.ScopeChanSettings)
                this.ScopeChanSettings.Add(item.Clone());
            
            // The order of these calls must match GetScopePressureSettings: default goes to 0,
            // metatarsal to 1 (used for Foot) and digit to 2.
            ResetPressureDefault(configScope, ScopePressure[0]);
            ResetPressureMetatarsal(configScope, ScopePressure[1]);
            ResetPressureDigit(configScope, ScopePressure[2]);

            this.pressureBleedRate = configScope.pressureBleedRate;
        }
        void ResetPressureDefault(CConfigScope configScope, ScopePressureSettings scopePressureSettings)
        {
            scopePressureSettings.pressureMax = configScope.pressureMaxDefault;
            scopePressureSettings.pressureStart = configScope.pressureStartDefault;
            scopePressureSettings.pvrPressure = configScope.pvrPressureDefault;
        }
        void ResetPressureMetatarsal(CConfigScope configScope, ScopePressureSettings scopePressureSettings)
        {
            scopePressureSettings.pressureMax = configScope.pressureMaxMetatarsal;
            scopePressureSettings.pressureStart = configScope.pressureStartMetatarsal;
            scopePressureSettings.pvrPressure = configScope.pvrPressureMetatarsal;
        }
        void ResetPressureDigit(CConfigScope configScope, ScopePressureSettings scopePressureSettings)
        {
            scopePressureSettings.pressureMax = configScope.pressureMaxDigit;
            scopePressureSettings.pressureStart = configScope.pressureStartDigit;
            scopePressureSettings.pvrPressure = configScope.pvrPressureDigit;
        }

    }
}
