/*
 * Gives a WPF Button the INotifyPropertyChanged plumbing that derived buttons use. SetProperty
 * stores a value and raises PropertyChanged only when the value actually differs, and
 * OnPropertyChanged fires the event for a named property.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.controls
{
    public class CctlBaseButton : Button, INotifyPropertyChanged
    {
        #region INotifyPropertyChanged Support
        [field: NonSerialized]
        public event PropertyChangedEventHandler PropertyChanged;

        protected bool SetProperty<T>(ref T storage, T value, [CallerMemberName] String propertyName = null)
        {
            // Object.Equals treats two nulls as equal, so setting null over null raises nothing
            // and returns false.
            if (Object.Equals(storage, value)) return false;
            storage = value;
            OnPropertyChanged(propertyName);
            return true;
        }
        protected void OnPropertyChanged([CallerMemberName] String propertyName = null)
        {
            // The delegate is copied to a local before the null check, so a handler removed
            // between the check and the call cannot leave a null to invoke.
            PropertyChangedEventHandler handler = PropertyChanged;
            if (handler != null) handler(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion
    }
}
