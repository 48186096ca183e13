/*
 * A WPF settings tab shows the global scope configuration through a view model and opens dialogs
 * to reset it, run a self test and edit grade lists. The constructor creates the view model and
 * gives it to the remote-transmit sub-control. It then loads the configuration from global
 * settings and shares the same view model with the inflator and hoses sub-controls. Each
 * grade-list button passes the configuration's own collection instance to the list-editing dialog.
 * Save has an empty body.
 */
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.common;
using lorsadex.data.config;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigScope.xaml
    /// </summary>
    public partial class ctlTabConfigScope : UserControl
    {
        public ctlTabConfigScope()
        {
            InitializeComponent();
            Init();
        }

        public ctlTabConfigScopeVM ViewModel
        {
            get { return DataContext as ctlTabConfigScopeVM; }
            set { DataContext = value; }
        }

        void Init()
        {
            // The setter assigns DataContext, so this control's XAML bindings resolve against the
            // new view model.
            ViewModel = new ctlTabConfigScopeVM();
            // The remote-transmit control receives the view model before Load runs, while
            // ConfigScope is still null; the inflator and hoses controls receive it after Load.
            ctlTabConfigRemoteTx.Init(ViewModel);
            Load();
            ctlTabConfigInflator.ViewModel = ViewModel;
            ctlTabConfigHoses.ViewModel    = ViewModel;
        }

        void Load()
        {
            ViewModel.Load();
        }

        public void Save()
        {
        }

        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // ConfigScope stays null when Load found no global settings, and Reset then does
            // nothing.
            if (ViewModel.ConfigScope != null)
                ViewModel.ConfigScope.CreateDefault();
        }

        private void btnSelfTest_Click(object sender, RoutedEventArgs e)
        {
            dialogs.dlgSelfTest dlg = new dialogs.dlgSelfTest();
            // The dialog is owned by the window hosting this tab and receives the primary active
            // device from the globals.
            dlg.Init(Window.GetWindow(this), CGlobalsLORSADEX.GetMedDevicePrimaryActive());
            dlg.ShowDialog();
        }

        void EditList(ObservableCollection<string> editList)
        {
            dialogs.dlgEditList dlg = new dialogs.dlgEditList();
            dlg.Init(Window.GetWindow(this), editList);
            dlg.ShowDialog();
        }

        private void btnGradeDoppler_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigScope.GradeDoppler);
        }

        private void btnGradePleth_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigScope.GradePVR);
        }

        private void btnGradePressure_Click(object sender, RoutedEventArgs e)
        {
            EditList(ViewModel.ConfigScope.GradePressure);
        }
    }

    public class ctlTabConfigScopeVM : CNotifyPropertyChanged
    {
        public ctlTabConfigScopeVM()
        {
        }

        CConfigScope configScope;

        public void Load()
        {
            // When the global settings are missing, ConfigScope keeps its previous value, which is
            // null on a first load.
            if (CGlobalsLORSADEX.ConfigSettings != null)
                ConfigScope = CGlobalsLORSADEX.ConfigSettings.ConfigScope;
        }

        public CConfigScope ConfigScope
        {
            get { return configScope; }
            // The setter goes through SetProperty with the property name, so bindings on
            // ConfigScope members can be told about a replacement object.
            set { SetProperty(ref configScope, value, nameof(ConfigScope)); }
        }
    }
}
