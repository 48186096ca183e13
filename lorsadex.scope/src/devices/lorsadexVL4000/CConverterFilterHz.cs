/*
 * One-way WPF value converter that shows a double with one decimal place; converting back gives
 * DependencyProperty.UnsetValue, so no value is written back.
 */
using System;
using System.Windows.Data;

namespace lorsadex.scope.devices.lorsadexVL4000
{

	//====================================================================================================
	public class CConverterFilterHz : IValueConverter
	{
		//----------------------------------------------------------------------------
		public object Convert(
			object value, 
			Type targetType, 
			object parameter, 
			System.Globalization.CultureInfo culture)
		{
			try
			{
				// Unboxing throws for null or any non-double (even a boxed int), and that case
				// returns the empty string. Formatting uses the current culture, not the culture
				// argument.
				return string.Format("{0:F1}", (double)value);
			}
			catch
			{
				return string.Empty;
			}
		}//Convert

		//-----------------------------------------------------------------------------------
		public object ConvertBack(
			object value, 
			Type targetType, 
			object parameter, 
			System.Globalization.CultureInfo culture)
		{
			return System.Windows.DependencyProperty.UnsetValue;
		}//ConvertBack
	}
}
