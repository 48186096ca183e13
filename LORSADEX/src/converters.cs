/*
 * WPF binding converters for the program's views. A helper matches a bound int or enum against a
 * pipe-separated converter parameter. Other converters format the application version, compute an
 * age from two dates, and show a date of birth, which they also parse back from typed text. The
 * forward conversions catch errors and return an empty string instead of throwing.
 */
using System.Windows;
using System;
using System.Globalization;
using System.Linq;
using System.Windows.Data;

using lorsadex.data.study;
using drabetia.share.utils;


namespace lorsadex {
    public class CConverterHelpers {
        static public bool IsValueInParameterList(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                // A parameter that is not a string gives null here, and the method returns false.
                // Example: a value of 3 with parameter "1|3" skips 1 and returns true on 3.
                var param = (parameter as string)?.Split('|');
                if (param?.Count() > 0) {
                    //test if parameters with either an enum or string type
                    foreach (string s in param) {
                        //Support Enums of type int and resource strings
                        if (value is int i) {
                            if (!int.TryParse(s, out int val) || val != i) continue;
                            return true;
                        } else if (value?.GetType().IsEnum == true && Enum.IsDefined(value.GetType(), value) &&
                            Enum.Parse(value.GetType(), s).Equals(value)) {
                            // For enums, the token must parse to the same member. Enum.Parse
                            // throws on a token it cannot read; that error is logged and ends the
                            // scan with false, even if a later token would have matched.
                            return true;
                        }
                    }
                }
            } catch (Exception e) {
                CLogger.Log.Error(e);
            } //endtry
            return false;
        }
    }//endclassCConverterHelpers

        public class ConverterAppVersionFormat : IValueConverter {
        public Object Convert(Object value, Type targetType, Object parameter, CultureInfo culture) {
            try { if (value is System.Version v) { return CGlobalsLORSADEX.AppVersionFormated(v); } }
            catch (Exception e) { CLogger.Log.Error(e); }
            return ""; 
        }

        public Object ConvertBack(Object value, Type targetType, Object parameter, CultureInfo culture) {
            // Version text is display-only. Returning UnsetValue leaves the bound source
            // unchanged.
            return DependencyProperty.UnsetValue;
        }
    }//endclassConverterAppVersionFormat


    public class CConverterAge : IMultiValueConverter {
        public object Convert(object[] values, Type targetType, object parameter, CultureInfo culture) {
            try {
                // Both bindings must supply DateTime values, and they are passed in order to
                // CPatient.CalculateAge. Anything else yields an empty string.
                return (values != null && values.Length > 1 && values[0] is DateTime && values[1] is DateTime ? 
                    (object)CPatient.CalculateAge((DateTime)values[0], ((DateTime)values[1])) : string.Empty).ToString();
            } catch {
                return string.Empty;
            }
        }

        public object[] ConvertBack(object value, Type[] targetTypes, object parameter, CultureInfo culture) {
            throw new NotSupportedException();
        }
    }

    public class CConverterDOB : IValueConverter {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture) {
            // A null or non-DateTime value fails the cast and displays as an empty string.
            try { return CPatient.FormatDOB((DateTime)value); }
            catch { return ""; }            
        }
        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture) {
            try {
                var strDate = value as string;
                var strDateLen = strDate.Length;
                // Digits-only input gets slashes after the month and day before parsing. For
                // example, "031599" becomes "03/15/99" and "03151999" becomes "03/15/1999".
                if (strDateLen == 6 || strDateLen == 8) {   //convert MMDDYY or MMDDYYYY format date
                    if (!strDate.Contains('/') && !strDate.Contains('-')) {
                        strDate = $"{strDate.Substring(0, 2)}/{strDate.Substring(2, 2)}/{strDate.Substring(4)}";
                    }
                }
                DateTime dateValue;
                //Convert back if a datetime object parse into the value parameter
                if (DateTime.TryParse(strDate.ToString(), out dateValue)) {
                    return dateValue;
                }
            }
            catch {
            }
            return DependencyProperty.UnsetValue;
        }
    }

} //endNameSpace
