/*
 * Holds the report tab's bindable state. HeaderNames and HeaderName pass through to the global
 * report config and are read fresh on each get. The two flags are set by the tab's code-behind.
 * RefreshGUI re-announces HeaderNames so bindings re-query the directory.
 */
using lorsadex.data.common;
using lorsadex.data.config;
using System;

namespace lorsadex.controls
{
    public class ctlTabConfigReportVM : CNotifyPropertyChanged
    {
        bool _IsHeaderExists;
        bool _IsHeaderBin;

        public object HeaderNames { get => CConfigReport.GetValidHeaderNames(CGlobalsLORSADEX.DirLORSADEX); }

        public CConfigReport ConfigReport
        {
            get
            {
                return CGlobalsLORSADEX.ConfigSettings != null ? CGlobalsLORSADEX.ConfigSettings.ConfigReport : null;
            }
        }
        public string HeaderName
        {
            get
            {
                return ConfigReport != null ? ConfigReport.HeaderName : null;
            }
            set
            {
                // With no settings loaded, HeaderName reads null and writes are ignored; a change
                // is announced only when the value differs.
                if (ConfigReport != null && !object.Equals(ConfigReport.HeaderName, value))
                {
                    ConfigReport.HeaderName = value;
                    OnPropertyChanged();
                }
            }
        }

        public bool IsHeaderExists
        {
            get => _IsHeaderExists;
            set { SetProperty(ref _IsHeaderExists, value); }
        }

        public bool IsHeaderBin
        {
            get => _IsHeaderBin;
            set { SetProperty(ref _IsHeaderBin, value); }
        }

        public void RefreshGUI()
        {
            OnPropertyChanged("HeaderNames");
        }
    }
}
