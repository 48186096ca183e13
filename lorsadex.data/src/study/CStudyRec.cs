/*
 * Holds the descriptive record of one study: its type, name, dates, identifiers and the primary
 * device's model and serial, as a Json.NET object. Each property writes its backing field through
 * SetProperty from CNotifyPropertyChanged. Under opt-in serialization only members marked
 * JsonProperty are written and read, so the backing fields themselves are never serialized. No
 * property depends on another, so they can be set in any order.
 */
using Newtonsoft.Json;
using lorsadex.data.common;
using System;

namespace lorsadex.data.study
{
    /// <summary>
    /// Identity and timing metadata of a study. Created and Modified are set equal when the study
    /// is built.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CStudyRec : CNotifyPropertyChanged
    {
        #region Properties

        /// <summary>
        /// Version has a private setter, but the JsonProperty attribute lets Json.NET assign it
        /// during deserialization, so a stored value is restored while code outside the class
        /// cannot change it.
        /// </summary>
        private int _version;
        [JsonProperty]
        public int Version
        {
            get { return _version; }
            private set { SetProperty(ref _version, value); }
        }

        eStudyType _StudyType;

        [JsonProperty]
        public eStudyType StudyType
        {
            get { return _StudyType; }
            set { SetProperty(ref _StudyType, value); }
        }

        string _StudyName;

        [JsonProperty]
        public string StudyName
        {
            get { return _StudyName; }
            set { SetProperty(ref _StudyName, value); }
        }

        /// <summary>
        /// Until assigned, this and every other DateTime property hold DateTime.MinValue, so an
        /// unset date cannot be told apart from a stored minimum date.
        /// </summary>
        DateTime _StudyDate;

        [JsonProperty]
        public DateTime StudyDate
        {
            get { return _StudyDate; }
            set { SetProperty(ref _StudyDate, value); }
        }

        /// <summary>
        /// Stays Guid.Empty until assigned; nothing in this class generates a new identifier.
        /// </summary>
        Guid _StudyGUID;

        [JsonProperty]
        public Guid StudyGUID
        {
            get { return _StudyGUID; }
            set { SetProperty(ref _StudyGUID, value); }
        }

        DateTime _StudyDateTimeCreated;

        [JsonProperty]
        public DateTime StudyDateTimeCreated
        {
            get { return _StudyDateTimeCreated; }
            set { SetProperty(ref _StudyDateTimeCreated, value); }
        }

        DateTime studyDateTimeSendDICOM;

        [JsonProperty]
        public DateTime StudyDateTimeSendDICOM
        {
            get { return studyDateTimeSendDICOM; }
            set { SetProperty(ref studyDateTimeSendDICOM, value); }
        }

        DateTime _StudyDateTimeFirstInput;

        [JsonProperty]
        public DateTime StudyDateTimeFirstInput
        {
            get { return _StudyDateTimeFirstInput; }
            set { SetProperty(ref _StudyDateTimeFirstInput, value); }
        }

        DateTime _StudyDateTimeModified;

        [JsonProperty]
        public DateTime StudyDateTimeModified
        {
            get { return _StudyDateTimeModified; }
            set { SetProperty(ref _StudyDateTimeModified, value); }
        }

        /// <summary>
        /// Defaults to false, so a record built by the constructor reads as not created from the
        /// worklist until set.
        /// </summary>
        bool _StudyCreatedFromMWL;

        [JsonProperty]
        public bool StudyCreatedFromMWL
        {
            get { return _StudyCreatedFromMWL; }
            set { SetProperty(ref _StudyCreatedFromMWL, value); }
        }

        //
        // study id for communication with pc
        //
        string studyID;

        [JsonProperty]
        public string StudyID
        {
            get { return studyID; }
            set { SetProperty(ref studyID, value); }
        }

        string _StudyInstanceUID;

        [JsonProperty]
        public string StudyInstanceUID
        {
            get { return _StudyInstanceUID; }
            set { SetProperty(ref _StudyInstanceUID, value); }
        }

        /// <summary>
        /// A reference type, so it is null until assigned, unlike the value-type fields; readers of
        /// AppVersionRaw must allow for null.
        /// </summary>
        Version appVersionRaw;

        [JsonProperty]
        public Version AppVersionRaw
        {
            get { return appVersionRaw; }
            set { SetProperty(ref appVersionRaw, value); }
        }

        /// <summary>
        /// Like the other string fields, null until assigned, not an empty string.
        /// </summary>
        string _StudyPrimaryDeviceModel;

        [JsonProperty]
        public string StudyPrimaryDeviceModel
        {
            get { return _StudyPrimaryDeviceModel; }
            set { SetProperty(ref _StudyPrimaryDeviceModel, value); }
        }

        string _StudyPrimaryDeviceSerial;

        [JsonProperty]
        public string StudyPrimaryDeviceSerial
        {
            get { return _StudyPrimaryDeviceSerial; }
            set { SetProperty(ref _StudyPrimaryDeviceSerial, value); }
        }

        /// <summary>
        /// Kept apart from StudyPrimaryDeviceSerial so that the shown serial and the serial
        /// actually used can differ.
        /// </summary>
        string primaryDeviceSerialInternal;

        /// <summary>
        /// This property allows us to store the real device under test
        /// while showing the real make/model and the SN of the device
        /// that's out being repaired or calibrated
        /// </summary>
        [JsonProperty]
        public string PrimaryDeviceSerialInternal
        {
            get { return primaryDeviceSerialInternal; }
            set { SetProperty(ref primaryDeviceSerialInternal, value); }
        }

        #endregion

        #region Constructor

        /// <summary>
        /// The constructor writes the field directly rather than through the Version setter, so no
        /// SetProperty call is made; every other property keeps its type's default.
        /// </summary>
        public CStudyRec()
            : base()
        {
            _version = 0;
        }

        #endregion
    }
}
