using System;
using System.Windows.Media;
using drabetia.share.utils;
using lorsadex.data.common;
using lorsadex.data.config;
using lorsadex.data.filer;
using lorsadex.data.study;
using lorsadex.helpers;

namespace lorsadex.Model
{
    /// <summary>
    /// The current study and what the screens show about the primary device: study index, clocks,
    /// device identity, battery, charger and inflator state.
    /// </summary>
    public class PrimaryModel : CNotifyPropertyChanged
    {
        private CStudy study;
        private string primaryDeviceModel;
        private string primaryDeviceSerial;
        private string primaryDeviceSerialInternal;
        private string primaryDeviceFirmwareVersion;
        private string battery;
        private string charger;
        /// <summary>
        /// Both brushes start black and change only when a setter is called.
        /// </summary>
        private Brush batteryForeground = Brushes.Black;
        private Brush chargerForeground = Brushes.Black;
        private Brush inflateForeground = Brushes.Black;

        public PrimaryModel()
        {
            this.FilerIndex = new CFilerIndex(CGlobalsLORSADEX.DirLORSADEX);
            // loaded at once, so that saving a study or the index keeps the studies already listed
            this.FilerIndex.LoadIndex();
            this.ClockTicker = new CClockTicker();
        }

        /// <summary>
        /// Set by PrimaryController; refreshes the menus and drops the cached data pages.
        /// </summary>
        public Action OnStudy_OR_StudyTypeChanged { get; set; }

        public CFilerIndex FilerIndex { get; private set; }

        public CClockTicker ClockTicker { get; private set; }

        public string Title { get { return CGlobalsLORSADEX.AppName; } }

        public CConfigSettings ConfigSettings { get { return CGlobalsLORSADEX.ConfigSettings; } }

        public CStudy Study
        {
            get { return this.study; }
            private set { SetProperty(ref this.study, value); }
        }

        /// <summary>
        /// Saves the current study, then makes the given one current; null ends the study.
        /// </summary>
        public void SetStudy(CStudy study)
        {
            // The outgoing study is saved before the field is replaced, because nothing here
            // refers to it afterwards and its unsaved changes would be lost. Null ends the study
            // without starting another.
            SaveStudy(false);
            this.Study = study;
            // The clock resets and listeners are told only once Study holds the new value, so
            // menus and cached pages rebuild from the new study.
            this.ClockTicker.TimerResetStudy();
            RaiseStudy_OR_StudyTypeChanged();
        }

        public eStudyType GetStudyType()
        {
            // Returns None when no study is set or the study has no StudyRec.
            return this.Study?.StudyRec?.StudyType ?? eStudyType.None;
        }

        public void SetStudyType(eStudyType studyType)
        {
            // Without a current study this does nothing and raises no event.
            if (this.Study == null)
                return;
            this.Study.StudyRec.StudyType = studyType;
            // The study is marked dirty so the next SaveStudy writes the new type; otherwise an
            // unchanged study would not be written.
            ForceStudyDirty();
            RaiseStudy_OR_StudyTypeChanged();
        }

        public void ForceStudyDirty()
        {
            if (this.Study != null)
                this.Study.IsDataDirty = true;
        }

        /// <summary>
        /// Writes the current study and its index entry when it changed (or always with force).
        /// </summary>
        public void SaveStudy(bool force)
        {
            CStudy s = this.Study;
            // With no study nothing happens. Otherwise the study is written only when it is dirty
            // or force is set.
            if (s == null || !(force || s.IsDataDirty))
                return;
            // The study file is written before its index entry, so a write that throws leaves the
            // index as it was.
            CFiler.StudyWrite(s, CGlobalsLORSADEX.DirLORSADEX);
            this.FilerIndex.SaveStudyIndex(s);
        }

        public void RaiseStudy_OR_StudyTypeChanged()
        {
            this.OnStudy_OR_StudyTypeChanged?.Invoke();
        }

        public string PrimaryDeviceModel
        {
            get { return this.primaryDeviceModel; }
            set { SetProperty(ref this.primaryDeviceModel, value); }
        }

        public string PrimaryDeviceSerial
        {
            get { return this.primaryDeviceSerial; }
            set { SetProperty(ref this.primaryDeviceSerial, value); }
        }

        public string PrimaryDeviceSerialInternal
        {
            get { return this.primaryDeviceSerialInternal; }
            set { SetProperty(ref this.primaryDeviceSerialInternal, value); }
        }

        public string PrimaryDeviceFirmwareVersion
        {
            get { return this.primaryDeviceFirmwareVersion; }
            set { SetProperty(ref this.primaryDeviceFirmwareVersion, value); }
        }

        public string Battery
        {
            get { return this.battery; }
            set { SetProperty(ref this.battery, value); }
        }

        public string Charger
        {
            get { return this.charger; }
            set { SetProperty(ref this.charger, value); }
        }

        public Brush BatteryForeground
        {
            get { return this.batteryForeground; }
            set { SetProperty(ref this.batteryForeground, value); }
        }

        public Brush ChargerForeground
        {
            get { return this.chargerForeground; }
            set { SetProperty(ref this.chargerForeground, value); }
        }

        public Brush InflateForeground
        {
            get { return this.inflateForeground; }
            set { SetProperty(ref this.inflateForeground, value); }
        }
    }
}
