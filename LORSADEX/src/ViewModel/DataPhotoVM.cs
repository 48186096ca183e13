/*
 * Backs the Photos data page: it switches between a live camera preview and the selected-photo
 * list, captures frames from the preview into AvailablePhotos, and moves photos between the
 * available and selected lists. Selected photos are mirrored into the study summary's Images
 * collection, so the two must be kept in step. A generation counter discards preview sessions that
 * finish starting after a newer start or stop, and a counter allows only one capture at a time.
 * Notes are read from and written to the study summary.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Input;
using System.Windows.Interop;
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.View;
using lorsadex.data;
using lorsadex.data.study;
using lorsadex.data.config;
using drabetia.share.utils;
using lorsadex.data.common;

namespace lorsadex.ViewModel
{
    public class DataPhotoVM : DataBaseVM
    {
        private DataPhotoView dataPhotoView;
        private Visibility cameraPreviewVisibility;
        private Visibility selectedPhotosVisibility;
        private string cameraPreviewForeground;
        private ctlCameraPreview.D3DCameraPreview _previewSink;
        /// <summary>
        /// Incremented by every StopPreview; an in-flight StartPreview compares it after its await
        /// to detect that it was superseded.
        /// </summary>
        private int previewGeneration;
        private string lastCameraError;
        /// <summary>
        /// Count of captures in progress; any value above one means a capture is already running.
        /// </summary>
        private int photoLock;
        private ObservableCollection<PhotoCache> availablePhotos;
        private ObservableCollection<PhotoCache> selectedPhotos;

        /// <summary>
        /// The same image instance is handed to every BeginPreview call, so successive preview
        /// sessions share one target.
        /// </summary>
        public D3DImage _previewImage = new D3DImage();

        public DataPhotoVM(PrimaryController Controller) : base(Controller)
        {
            CreateCommands();
            // Sets the initial state: preview hidden, selected photos shown, red indicator, and a
            // StopPreview that only bumps the generation because no sink exists yet.
            SetCameraPreview(false);
        }

        public DataPhotoController DataPhotoController
        {
            get { return DataBaseController as DataPhotoController; }
            set { DataBaseController = value; }
        }

        public DataPhotoView DataPhotoView
        {
            get { return dataPhotoView; }
            set
            {
                SetProperty(ref dataPhotoView, value, "DataPhotoView");
            }
        }

        public Visibility CameraPreviewVisibility
        {
            get { return cameraPreviewVisibility; }
            set { SetProperty(ref cameraPreviewVisibility, value, "CameraPreviewVisibility"); }
        }

        public Visibility SelectedPhotosVisibility
        {
            get { return selectedPhotosVisibility; }
            set { SetProperty(ref selectedPhotosVisibility, value, "SelectedPhotosVisibility"); }
        }

        public string CameraPreviewForeground
        {
            get { return cameraPreviewForeground; }
            set { SetProperty(ref cameraPreviewForeground, value, "CameraPreviewForeground"); }
        }

        public string LastCameraError
        {
            get { return lastCameraError; }
            set { SetProperty(ref lastCameraError, value, "LastCameraError"); }
        }

        public void ToggleCameraPreview()
        {
            bool toCameraPreviewOn = !IsCameraPreviewOn();

            SetCameraPreview(toCameraPreviewOn);
        }

        public bool IsCameraPreviewOn()
        {
            return CameraPreviewVisibility == Visibility.Visible;
        }

        public async void StartPreview()
        {
            StopPreview();

            // StopPreview has just bumped the counter, so this captures the current session's
            // number. Example: the counter becomes 3 and is captured as 3; if the user turns the
            // preview off during the await, it becomes 4, the check fails, and the late sink is
            // disposed instead of being kept.
            int generation = previewGeneration;
            var sink = await ctlCameraPreview.D3DCameraPreview.BeginPreview(this._previewImage);
            if (generation != previewGeneration)
            {
                // The sink may be null when BeginPreview yields none, hence the null-conditional
                // dispose.
                sink?.Dispose();
                return;
            }
            _previewSink = sink;
        }

        public void StopPreview()
        {
            // Bumped before disposing so any StartPreview still awaiting sees a mismatch and drops
            // its sink.
            previewGeneration++;
            _previewSink?.Dispose();
            _previewSink = null;
        }

        private void ClearDataPhotoViewSource()
        {
            if (DataPhotoView?.imgCameraPreview != null)
            {
                DataPhotoView.imgCameraPreview.Source = null;
            }
        }

        public void SetCameraPreview(bool on)
        {
            // Visibility, indicator colour and preview lifetime change together, so
            // IsCameraPreviewOn, which reads visibility, matches whether a preview has been
            // started.
            if (on)
            {
                CameraPreviewVisibility = Visibility.Visible;
                SelectedPhotosVisibility = Visibility.Collapsed;

                CameraPreviewForeground = "Green";
                StartPreview();
            }
            else
            {
                CameraPreviewVisibility = Visibility.Collapsed;
                SelectedPhotosVisibility = Visibility.Visible;

                CameraPreviewForeground = "Red";
                StopPreview();
            }
        }

        public async void CapturePhoto()
        {
            // With no active sink, for example while the preview is off or still starting, the
            // request is ignored.
            if (_previewSink == null)
                return;

            // A second call while one capture awaits pushes the count to 2 and is undone at once;
            // the finally block releases the first capture's hold even when it throws.
            photoLock++;
            if (photoLock > 1)
            {
                photoLock--;
                return;
            }

            try
            {
                PhotoCache photoCache = await _previewSink.CapturePhotoAsync();

                if (photoCache != null)
                {
                    // Null results add nothing; AvailablePhotos must already be assigned or this
                    // throws, and the exception is logged below.
                    AvailablePhotos.Add(photoCache);
                }
            }
            catch (Exception ex)
            {
                CLogger.Log.Error(ex);
            }
            finally
            {
                photoLock--;
            }
        }

        public SimpleCommand CameraPreviewCommand { get; private set; }
        public SimpleCommand ClearAvailablePhotosCommand { get; private set; }
        public SimpleCommand SmartCommand { get; private set; }

        private void CreateCommands()
        {
            CameraPreviewCommand = new SimpleCommand() { TextGesture = "F11" };
            ClearAvailablePhotosCommand = new SimpleCommand() { TextGesture = "F12" };
            // The label lists two keys, but only the Space binding is registered below.
            SmartCommand = new SimpleCommand() { TextGesture = "Space\nEnter" };

            // Cleared so the page ends up with only its F11, F12 and Space bindings.
            InputBindingList.Clear();
            InputBindingList.Add(new InputBinding(CameraPreviewCommand, new KeyGesture(Key.F11)));
            InputBindingList.Add(new InputBinding(ClearAvailablePhotosCommand, new KeyGesture(Key.F12)));
            InputBindingList.Add(new InputBinding(SmartCommand, new KeyGesture(Key.Space)));
        }

        public override string ViewName
        {
            get => "Photos";
        }

        public override CNotes Notes
        {
            // With no Summary, reads give null and writes are ignored.
            get => (Model?.Study?.Summary != null) ? Model.Study.Summary.Notes : null;
            set { if (Model?.Study?.Summary != null) Model.Study.Summary.Notes = value; }
        }

        public override eNotesGroup NotesGroup 
        {
            get { return eNotesGroup.Summary; }
        }

        public ObservableCollection<PhotoCache> AvailablePhotos
        {
            get { return availablePhotos; }
            set { SetProperty(ref availablePhotos, value, "AvailablePhotos"); }
        }

        public ObservableCollection<PhotoCache> SelectedPhotos
        {
            get { return selectedPhotos; }
            set { SetProperty(ref selectedPhotos, value, "SelectedPhotos"); }
        }

        /// <summary>
        /// Wraps each cached file in a new PhotoCache without loading it; a null input gives an
        /// empty collection, never null.
        /// </summary>
        public static ObservableCollection<PhotoCache> GetCachedPhotos(ObservableCollection<CCachedFile> cachedFiles)
        {
            ObservableCollection<PhotoCache> photoCache = new ObservableCollection<PhotoCache>();

            if (cachedFiles != null)
            {
                foreach (CCachedFile cachedFile in cachedFiles)
                {
                    PhotoCache photo = new PhotoCache();
                    photo.CachedFile = cachedFile;
                    photoCache.Add(photo);
                }
            }

            return photoCache;
        }

        /// <summary>
        /// Loads each photo in place; a null collection is ignored.
        /// </summary>
        public static void LoadPhotosFromCache(ObservableCollection<PhotoCache> photoCache)
        {
            if (photoCache != null)
            {
                foreach (PhotoCache photo in photoCache)
                {
                    photo.LoadPhotoFromCache();
                }
            }
        }

        /// <summary>
        /// Both photo lists must be assigned. The photo's cached file is also appended to the
        /// summary's Images, which is created on first use, so the selected list and the study stay
        /// in step.
        /// </summary>
        public void MovePhotoFromAvailableToSelected(PhotoCache photo)
        {
            if (photo != null)
            {
                AvailablePhotos.Remove(photo);
                SelectedPhotos.Add(photo);

                if (Model?.Study?.Summary != null)
                {
                    if (Model.Study.Summary?.Images == null)
                        Model.Study.Summary.Images = new ObservableCollection<CCachedFile>();
                    
                    Model.Study.Summary.Images.Add(photo.CachedFile);
                }

                // Runs whether or not a Summary exists to receive the image.
                photo.CachedFile.CacheFile(false);
            }
        }

        /// <summary>
        /// Reverses the move and removes the cached file from the summary's Images when that
        /// collection exists; unlike the opposite move, it makes no CacheFile call.
        /// </summary>
        public void MovePhotoFromSelectedToAvailable(PhotoCache photo)
        {
            if (photo != null)
            {
                SelectedPhotos.Remove(photo);
                AvailablePhotos.Add(photo);

                if (Model?.Study?.Summary?.Images != null)
                {
                    Model.Study.Summary.Images.Remove(photo.CachedFile);
                }
            }
        }

    }
}
