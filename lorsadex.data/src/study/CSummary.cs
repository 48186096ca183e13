/*
 * Groups the closing part of a study into one Json.NET opt-in object: notes, a collection of
 * cached image files and a signature, each written through SetProperty. The HasData methods let
 * callers test whether anything was entered. Each one treats a null member as empty, so Notes,
 * Images and SignatureImage can safely stay null after construction.
 */
using lorsadex.data.common;
using System;
using System.Collections.ObjectModel;
using Newtonsoft.Json;

namespace lorsadex.data.study
{
    /// <summary>
    /// Closing section of a study: notes, attached images and signature.
    /// </summary>
    [Serializable]
    [JsonObject(MemberSerialization.OptIn)]
    public class CSummary : CNotifyPropertyChanged
    {
        #region Properties

        private int _version;
        [JsonProperty]
        public int Version
        {
            get { return _version; }
            private set { SetProperty(ref _version, value); }
        }

        CNotes _Notes;

        [JsonProperty]
        public CNotes Notes
        {
            get { return _Notes; }
            set { SetProperty(ref _Notes, value); }
        }

        /// <summary>
        /// Null until assigned; HasDataImages treats a null collection and an empty one alike.
        /// </summary>
        ObservableCollection<CCachedFile> images;

        [JsonProperty]
        public ObservableCollection<CCachedFile> Images
        {
            get { return images; }
            set { SetProperty(ref images, value); }
        }


        string signatureName;

        [JsonProperty]
        public string SignatureName
        {
            get { return signatureName; }
            set { SetProperty(ref signatureName, value); }
        }


        DateTime signatureDateTime;

        [JsonProperty]
        public DateTime SignatureDateTime
        {
            get { return signatureDateTime; }
            set { SetProperty(ref signatureDateTime, value); }
        }


        CCachedFile signatureImage;

        [JsonProperty]
        public CCachedFile SignatureImage
        {
            get { return signatureImage; }
            set { SetProperty(ref signatureImage, value); }
        }

        #endregion

        #region Constructor

        public CSummary()
            : base()
        {
            // Unlike CStudyRec, this goes through the private setter and therefore through
            // SetProperty.
            Version = 0;
        }

        #endregion

        #region Helper Methods

        /// <summary>
        /// A signature counts only through its image; a name or date alone is not data.
        /// </summary>
        public bool HasData()
        {
            // Evaluation short-circuits in order: notes, then images, then signature, stopping at
            // the first that has data.
            return (HasDataNotes() || HasDataImages() || HasDataSignature());
        }

        public bool HasDataNotes()
        {
            // Delegates to CNotes.HasData, so what counts as note content is decided there.
            return (Notes != null && Notes.HasData());
        }

        public bool HasDataImages()
        {
            return (Images != null && Images.Count > 0);
        }

        public bool HasDataSignature()
        {
            return (SignatureImage != null);
        }

        #endregion
    }
}
