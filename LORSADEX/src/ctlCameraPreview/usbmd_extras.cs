/*
 * Shows a live camera preview in a WPF D3DImage through Windows media capture, and grabs still
 * JPEG photos from the same capture session. BeginPreview picks a camera and starts streaming
 * uncompressed YUY2 frames to a native sink sized to the preview stream. It returns an instance
 * that owns both the capture and the sink, and that instance must be disposed to release them.
 * Capture failures reported by the device are stored as text in LastCameraError rather than
 * thrown. A serializable class alongside holds a nested string configuration map and a volume
 * level, loaded and saved through CSerialize at format version 1.
 */
using System.Runtime.CompilerServices;
using System.Collections.Generic;
using System.Text.Encodings.Web;
using System.Text.Unicode;
using System.Text.Json.Serialization;
using System.Text.Json;
using System.Threading.Tasks;
using Newtonsoft.Json;
using System;
using System.Runtime.InteropServices.WindowsRuntime;
using Windows.Graphics.Display;
using Windows.Graphics.Imaging;
using Windows.Media;
using Windows.Media.Capture;
using Windows.Media.Devices;
using Windows.Media.MediaProperties;
using Windows.Storage.Streams;
using drabetia.share.utils;
using lorsadex.data.common;
using Windows.Devices.Enumeration;


[System.Serializable]
internal class CMedDevices_Serializable : CSerialize {

    public Dictionary<string, Dictionary<string, string>> medDevicesConfig;
    public int Volume;

    /// <summary>
    /// Loading is delegated to CSerialize.Load, which receives the onVerify callback unchanged.
    /// </summary>
    public static CMedDevices_Serializable Load(string pathFileName, Action<CSerialize, int> onVerify) {
        return CSerialize.Load<CMedDevices_Serializable>(pathFileName, onVerify);
    }


    internal void Save(string pathFileName) {
        base.Save(pathFileName, this);
    }

    public override int versionCurrent() { return 1;}

}//endClassCMedDevices_Serializable



namespace ctlCameraPreview {
    internal class D3DCameraPreview : IDisposable {
        MediaCapture? _mediaCapture;
        MediaCapturePreview.CapturePreviewNative? _imageSink;
        ImageEncodingProperties? imageProperties;
        public string LastCameraError { get; private set; }
        public float ZoomMin { get; private set; }
        public float ZoomMax { get; private set; }
        public float ZoomStep { get; private set; }


        /// <summary>
        /// Only BeginPreview builds instances, after the capture is initialized and the preview has
        /// started.
        /// </summary>
        private D3DCameraPreview(MediaCapture mediaCapture, MediaCapturePreview.CapturePreviewNative imageSink) {
            _mediaCapture = mediaCapture;
            _imageSink = imageSink;
            if (_mediaCapture != null) {
                _mediaCapture.Failed += CameraMediaCapture_Failed;
            }
        }

        /// <summary>
        /// Runs on the capture's Failed event. The message is stored for callers to read, replacing
        /// any earlier one.
        /// </summary>
        private void CameraMediaCapture_Failed(MediaCapture sender, MediaCaptureFailedEventArgs errorEventArgs) {
            LastCameraError = errorEventArgs?.Message;
        }

        /// <summary>
        /// The sink is released before the capture. Both fields are nulled, so repeated calls do
        /// nothing and CapturePhotoAsync returns null afterwards.
        /// </summary>
        public void Dispose() {
            _imageSink?.Dispose();
            _imageSink = null;

            if (_mediaCapture != null) {
                _mediaCapture.Failed -= CameraMediaCapture_Failed;
                _mediaCapture?.Dispose();
                _mediaCapture = null;
            }
        }

        public static async Task<D3DCameraPreview> BeginPreview(System.Windows.Interop.D3DImage target) {
            var mediaCapture = new MediaCapture();
            MediaCapturePreview.CapturePreviewNative? imageSink = null;
            try {
                var videoDevices = await DeviceInformation.FindAllAsync(DeviceClass.VideoCapture);
                if (videoDevices?.Count == 0) { throw new Exception("Unable to connect to a video capture device."); }

                // prefer the first camera that is not integrated in the lid
                int deviceIndex = 0;
                // The scan runs from last to first, and each camera not marked as in the lid
                // overwrites the index, so the lowest such index wins. For devices [lid, usb, usb]
                // it ends at 1; if every camera is in the lid, index 0 is used.
                for (int n = videoDevices.Count - 1; n >= 0; n--) {
                    if (videoDevices[n]?.EnclosureLocation?.InLid != true) {   //not an integrated inLid camera
                        deviceIndex = n;
                    }
                }

                await mediaCapture.InitializeAsync(new MediaCaptureInitializationSettings {
                    StreamingCaptureMode = StreamingCaptureMode.Video,
                    VideoDeviceId = videoDevices[deviceIndex].Id,
                });

                // The preview stream's own width and height size both the sink and the
                // uncompressed YUY2 profile, so the sink receives frames at exactly the size it
                // was created for.
                var deviceProperties = (VideoEncodingProperties)mediaCapture.VideoDeviceController.GetMediaStreamProperties(MediaStreamType.VideoPreview);

                imageSink = new MediaCapturePreview.CapturePreviewNative(target, deviceProperties.Width, deviceProperties.Height);
                await mediaCapture.StartPreviewToCustomSinkAsync(
                    new MediaEncodingProfile { Audio = null, Video = VideoEncodingProperties.CreateUncompressed(MediaEncodingSubtypes.Yuy2, deviceProperties.Width, deviceProperties.Height), Container = null },
                    imageSink.MediaSink);

                return new D3DCameraPreview(mediaCapture, imageSink);
            }
            catch {
                // On any failure, the partly built sink and capture are released and the exception
                // is rethrown. Callers therefore never receive a half-started preview.
                imageSink?.Dispose();
                mediaCapture?.Dispose();
                throw;
            }
        }

        public async Task<PhotoCache> CapturePhotoAsync() {
            if (_mediaCapture == null) {
                return null;
            }
            // The JPEG encoding properties are created once and reused for later captures.
            if (imageProperties == null) {
                imageProperties = ImageEncodingProperties.CreateJpeg();
            }

            try {
                var cameraStream = _mediaCapture.CameraStreamState;

                using var stream = new InMemoryRandomAccessStream();
                await _mediaCapture.CapturePhotoToStreamAsync(imageProperties, stream);
                await stream.FlushAsync();

                // Writing leaves the stream position at the end, so it is rewound before the whole
                // photo is read into a byte array of stream.Size bytes.
                stream.Seek(0);
                var pixelData = new CCachedFile();
                pixelData.Data = new byte[stream.Size];
                await stream.ReadAsync(pixelData.Data.AsBuffer(), (uint)stream.Size, InputStreamOptions.None);

                var photoCache = new PhotoCache {
                    CachedFile = pixelData,
                };
                photoCache.LoadPhotoFromCache();

                return photoCache;
            } catch (Exception e) {
                // Errors are logged, and the method returns null, the same result as when no
                // capture exists.
                CLogger.Log.Error(e);
            }
            return null;
        }

        public void GetZoomSettings() {
            if (_mediaCapture == null) {
                return;
            }
            var zoomControl = _mediaCapture.VideoDeviceController.ZoomControl;
            // When zoom is not supported, the properties keep their earlier values, which are zero
            // if never set.
            if (zoomControl.Supported) {
                ZoomMin = (float)zoomControl.Min;
                ZoomMax = (float)zoomControl.Max;
                ZoomStep = (float)zoomControl.Step;
            }
        }
    }
}
