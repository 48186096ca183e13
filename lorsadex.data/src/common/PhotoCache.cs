/*
 * Turns the bytes held by a CCachedFile into a bindable image. It decodes them into a BitmapImage
 * and assigns the result to Photo, and SetProperty raises the change notification.
 */
using System.Windows.Media;
using System.Windows.Media.Imaging;

namespace lorsadex.data.common
{
	public class PhotoCache : CNotifyPropertyChanged
	{
        #region Fields

		private ImageSource	photo;

        #endregion

		#region Properties

		public CCachedFile CachedFile { get; set; }

		public ImageSource Photo
		{
			get => photo;
			set => SetProperty(ref photo, value);
		}

		#endregion

		#region Methods

		public void LoadPhotoFromCache()
		{
			if (CachedFile?.Data != null)
			{
				using (var memStream = new System.IO.MemoryStream(CachedFile.Data))
				{
					BitmapImage photo		= new BitmapImage();

					photo.BeginInit();
                    // OnLoad makes the bitmap decode fully during EndInit, so the memory stream
                    // can be disposed once the using block ends.
                    photo.CacheOption		= BitmapCacheOption.OnLoad;
                    photo.StreamSource		= memStream;
                    photo.EndInit();

					Photo					= photo;
				}
			}
		}

		#endregion
	}
}
