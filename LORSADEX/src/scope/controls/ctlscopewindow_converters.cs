  /*
   * Two WPF value converters that turn a bound enum into a Visibility. Anything unmatched,
   * including null or a value of another type, yields Hidden, and any exception is logged and also
   * yields Hidden.
   */
  using drabetia.share.utils;
  using lorsadex.data.scope.wave;
  using lorsadex.data.study;
  using System;
  using System.Windows;
  using System.Windows.Data;
  using static lorsadex.data.scope.wave.CModule;

  namespace lorsadex.scope.controls
  {
    public class pvrVisibilityConverter : global::System.Windows.Data.IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
      {
        try
        {
          if (value is eModule module && module is eModule.RVP)
            return Visibility.Visible;
        }
        catch (Exception e) { CLogger.Log.Error(e); }
        return Visibility.Hidden;
      }

      public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
      {
        return eStudyType.NOTHING;
      }
    }

    public class acquireModeVisibilityConverter : global::System.Windows.Data.IValueConverter
    {
      public object Convert(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
      {
        try
        {
          // The ConverterParameter must be a string naming an eAcquireMode member, e.g. "NULL1",
          // and the element is Visible only when the bound mode equals it; a missing or unparsable
          // parameter gives Hidden.
          if (value is eAcquireMode mode)
            if (
              parameter is string enumStr
              &&
              Enum.TryParse<eAcquireMode>(enumStr, out eAcquireMode parameterMode)
              &&
              mode == parameterMode
            )
              return Visibility.Visible;
        }
        catch (Exception e) { CLogger.Log.Error(e); }
        return Visibility.Hidden;
      }

      public object ConvertBack(object value, Type targetType, object parameter, global::System.Globalization.CultureInfo culture)
      {
        return eStudyType.NOTHING;
      }
    }
  }
