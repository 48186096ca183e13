using lorsadex.data.config;

namespace lorsadex.dialogs
{
    /// <summary>
    /// Each property reads CGlobalsLORSADEX.ConfigSettings on every access; nothing is stored here.
    /// </summary>
    public class dlgConfigSettingsVM
    {
        // Configure 
        public CConfigPatient ConfigPatient { get { return CGlobalsLORSADEX.ConfigSettings.ConfigPatient; } }
        public CConfigHistory ConfigHistory { get { return CGlobalsLORSADEX.ConfigSettings.ConfigHistory; } }
        public CConfigTests ConfigTests { get { return CGlobalsLORSADEX.ConfigSettings.ConfigTests; } }

        public object ActiveView { get; set; }
        public string ImportFileName { get; set; }
    }
}
