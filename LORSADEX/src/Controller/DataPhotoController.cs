/*
 * Drives the photo data view, collecting JPEG files from the user's Pictures\Camera Roll folder.
 * On Show it loads the study's cached images as the selected photos, builds a fresh list of
 * available photos from files not already selected, and subscribes to the clock ticker so each
 * tick adds newly appeared files; Hide unsubscribes. The smart command captures a photo with a
 * shutter sound while the camera preview is on and otherwise sends an Enter key press. Clearing
 * available photos also deletes every matching file in Camera Roll.
 */
using System;
using System.Windows.Input;
using System.Media;
using drabetia.share.utils;
using drabetia.share.win32;
using lorsadex.Properties;
using lorsadex.ViewModel;
using lorsadex.data.common;
using System.Collections.ObjectModel;
using System.IO;

namespace lorsadex.Controller
{
    public class DataPhotoController : DataBaseController
    {
        /// <summary>
        /// Virtual-key code for Enter, sent by TakePhotoCommand when no preview is running.
        /// </summary>
        private const byte VK_RETURN = 0x0D;

        public DataPhotoController(PrimaryController Controller)
                : base(Controller)
        {
        }

        public DataPhotoVM vm
        {
            get { return DataBaseVM as DataPhotoVM; }
            protected set { DataBaseVM = value; }
        }

        public void HookCommands(DataPhotoVM vm)
        {
            this.vm = vm;
            if (vm == null)
                return;

            vm.CameraPreviewCommand.OnExecute = CameraPreviewCommand;
            vm.CameraPreviewCommand.OnCanExecute = OnCanExecuteCameraPreviewCommand;
            vm.ClearAvailablePhotosCommand.OnExecute = ClearAvailablePhotosCommand;
            vm.ClearAvailablePhotosCommand.OnCanExecute = OnCanExecuteClearAvailablePhotosCommand;

            vm.SmartCommand.OnExecute = SmartCommand;
        }

        /// <summary>
        /// Both can-execute handlers return true, so refreshing only re-queries a constant result.
        /// </summary>
        public override void RaiseCanExecuteChanged()
        {
            if (vm != null)
                vm.ClearAvailablePhotosCommand.RaiseCanExecuteChanged();
        }
        private bool OnCanExecuteCameraPreviewCommand(object obj)
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return false;
        }
        private bool OnCanExecuteClearAvailablePhotosCommand(object param)
        {
            try
            {
                return true;
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return false;
        }
        private void CameraPreviewCommand(object obj)
        {
            try
            {
                vm.ToggleCameraPreview();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed to CameraPreviewCommand.");
            }
        }
        /// <summary>
        /// The in-memory list is cleared and then the files are deleted, so the next tick has
        /// nothing to re-add; the selected list is left as is.
        /// </summary>
        private void ClearAvailablePhotosCommand(object param)
        {
            try
            {
                vm.AvailablePhotos.Clear();
                DeleteCameraRoll();
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
                NotifyError("Failed to ClearAvailablePhotosCommand.");
            }
        }
        private void SmartCommand(object obj)
        {
            TakePhotoCommand(obj);
        }
        /// <summary>
        /// Exceptions here are only logged, with no error box.
        /// </summary>
        private void TakePhotoCommand(object obj)
        {
            try
            {
                if (vm.IsCameraPreviewOn())
                {
                    vm.CapturePhoto();
                    // Created on the first capture and reused for every capture after it.
                    if (player == null)
                    {
                        player = new SoundPlayer(Resources.camera_shutter_click_03);
                        player.Play();
                    }
                    else
                        player.Play();
                }
                else
                    user32KeyBoard.SendKey(VK_RETURN);
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
        }

        /// <summary>
        /// Static, so one player is shared by all instances; null until the first capture.
        /// </summary>
        static SoundPlayer player = null;

        public override void Hide(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList)
        {
            base.Hide(InputBindingsList);
            vm.DataPhotoView.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
            // Removes the handler added in Show, so a hidden view stops rescanning Camera Roll on
            // each tick.
            Model.ClockTicker.TimerEvent -= ClockTicker_TimerEvent;
        }
        public override void Show(System.Collections.Generic.List<System.Collections.Generic.List<InputBinding>> InputBindingsList)
        {
            base.Show(InputBindingsList);
            InitPhotos();
            ShowNotes();
            Model.ClockTicker.TimerEvent += ClockTicker_TimerEvent;
        }
        /// <summary>
        /// Each tick rescans Camera Roll and adds only files not already available or selected.
        /// </summary>
        private void ClockTicker_TimerEvent()
        {
            GetPhotos(vm.AvailablePhotos, vm.SelectedPhotos);
        }
        public override void SetFocus()
        {
        }
        public override void ShowNotes()
        {
        }

        /// <summary>
        /// Selected photos are loaded first so GetPhotos can exclude them; the available list is
        /// replaced rather than cleared, dropping photos gathered during an earlier showing.
        /// </summary>
        private void InitPhotos()
        {
            GetCachedPhotos();
            LoadPhotosFromCache();
            vm.AvailablePhotos = new ObservableCollection<PhotoCache>();
            GetPhotos(vm.AvailablePhotos, vm.SelectedPhotos);
        }
        private void GetCachedPhotos()
        {
            vm.SelectedPhotos = DataPhotoVM.GetCachedPhotos(Model?.Study?.Summary?.Images);
        }
        private void LoadPhotosFromCache()
        {
            DataPhotoVM.LoadPhotosFromCache(vm.SelectedPhotos);
        }
        /// <summary>
        /// Each file is deleted on its own, so a failure is logged and the rest are still tried; a
        /// missing folder deletes nothing.
        /// </summary>
        public static void DeleteCameraRoll()
        {
            var files = GetFilesCameraRoll();
            if (files != null)
            {
                foreach (var fileName in files)
                {
                    try
                    {
                        File.Delete(fileName);
                    }
                    catch (Exception e)
                    {
                        CLogger.Log.Error(e);
                    }
                }
            }
        }
        public static string GetPathCameraRoll()
        {
            return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.MyPictures), "Camera Roll");
        }
        /// <summary>
        /// Null when the folder does not exist; otherwise the top-level files matching *.jpg.
        /// </summary>
        public static string[]? GetFilesCameraRoll()
        {
            string path = GetPathCameraRoll();
            if (Directory.Exists(path))
                return Directory.GetFiles(path, "*.jpg");

            return null;
        }
        /// <summary>
        /// Example: with a.jpg selected and b.jpg already available, a folder holding a.jpg, b.jpg
        /// and c.jpg adds only c.jpg. Files that fail to load are skipped, and any other error
        /// stops the scan and is logged.
        /// </summary>
        private void GetPhotos(ObservableCollection<PhotoCache> resultsList, ObservableCollection<PhotoCache> excludeList)
        {
            try
            {
                if (resultsList != null)
                {
                    string[]? fileList = GetFilesCameraRoll();
                    if (fileList != null)
                    {
                        foreach (var fileName in fileList)
                        {
                            if (!PhotoExistList(excludeList, fileName) && !PhotoExistList(resultsList, fileName))
                            {
                                PhotoCache? PhotoCache =LoadImage(fileName);
                                if (PhotoCache != null)
                                    resultsList.Add(PhotoCache);
                            }
                        }
                    }
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
        }
        /// <summary>
        /// Used for both the exclude and result lists; compares full paths ignoring case under the
        /// current culture, and a null list counts as no match.
        /// </summary>
        public bool PhotoExistList(ObservableCollection<PhotoCache> excludeList, string fileName)
        {
            if (excludeList != null)
            {
                foreach (var cachePhoto in excludeList)
                {
                    if (fileName.Equals(cachePhoto.CachedFile.PathFileName, StringComparison.CurrentCultureIgnoreCase))
                        return true;
                }
            }
            return false;
        }

        /// <summary>
        /// Returns null when caching the file fails or any exception occurs; otherwise the photo is
        /// loaded from the cache before it is returned.
        /// </summary>
        public static PhotoCache? LoadImage(string fileName)
        {
            try
            {
                CCachedFile cachedFile = new CCachedFile();
                cachedFile.PathFileName = fileName;
                if (cachedFile.CacheFile(false))
                {
                    var PhotoCache = new PhotoCache() { CachedFile = cachedFile };
                    PhotoCache.LoadPhotoFromCache();
                    return PhotoCache;
                }
            }
            catch (Exception e)
            {
                CLogger.Log.Error(e);
            }
            return null;
        }

    }
}
