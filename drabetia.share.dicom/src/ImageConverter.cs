/*
 * Inverts image colours with a GDI+ colour matrix that negates red, green and blue and adds 1 to
 * each. Each channel value c becomes 1 − c, and alpha is left unchanged.
 */
using System.Drawing;
using System.Drawing.Imaging;

namespace drabetia.share.dicom
{
	public static class ImageConverter
	{
		static float[][] colorMatrixElementsInvert =
		{
			new float[] { -1,  0,  0,  0, 0},
			new float[] {  0, -1,  0,  0, 0},
			new float[] {  0,  0, -1,  0, 0},
			new float[] {  0,  0,  0,  1, 0},
			new float[] {  1,  1,  1,  0, 1}
		};
		static ColorMatrix colorMatrixInvert = new(colorMatrixElementsInvert);

		/// <summary>
		/// Copies the image into a new Bitmap, inverts the copy and disposes the input. The caller
		/// must stop using the passed image and owns the returned one.
		/// </summary>
		public static Image invertImage(Image image)
		{
			Bitmap bitmap = new Bitmap(image);

			invertImage(bitmap);

			image.Dispose();

			return bitmap;
		}

		/// <summary>
		/// Works in place by drawing the bitmap onto itself through the matrix.
		/// </summary>
		public static void invertImage(Bitmap bmp)
		{
			using (Graphics gr = Graphics.FromImage(bmp))
			{
				using (ImageAttributes ia = new ImageAttributes())
				{
					ia.SetColorMatrix(colorMatrixInvert);
					gr.DrawImage(bmp, new Rectangle(0, 0, bmp.Width, bmp.Height), 0, 0, bmp.Width, bmp.Height,
							   GraphicsUnit.Pixel, ia);
				}
			}
		}
	}
}
