/*
 * Offers a pressure-entry window. Init seeds a plain view model with the current value and adds
 * one quick button per non-blank entry in the configured grade pressures. A quick button stores
 * its own text as the pressure and closes with a true result. OK closes with a true result and
 * keeps whatever the bound text holds. After loading, focus goes to the text box with the caret at
 * the end.
 */
using System.Windows;
using System.Windows.Controls;
using lorsadex.data.config;

namespace lorsadex.dialogs {
    /// <summary>
    /// Interaction logic for dlgManualPressure.xaml
    /// </summary>
    public partial class dlgManualPressure : Window {
        public dlgManualPressure() {
            InitializeComponent();
        }

        public dlgManualPressureVM ViewModel {
            get => DataContext as dlgManualPressureVM;
            set => DataContext = value;
        }

        public void Init(string Pressure) {
            dlgManualPressureVM vm = new dlgManualPressureVM();
            vm.Pressure = Pressure;

            // populate panel with quick buttons
            foreach (string pressure in CConfigSettings.ConfigSettings.ConfigScope.GradePressure)
                if (!string.IsNullOrWhiteSpace(pressure)) {
                    // The pressure text travels in Tag, and Format_Click reads it back from there.
                    Button btn = new Button() { Tag = pressure };
                    btn.Click += Format_Click;
                    btn.Content = pressure;
                    ctl_QuickButton.Children.Add(btn);
                }

                // The view model raises no change notification, so it is assigned only after
                // Pressure is set, and the binding reads the value here.
                ViewModel = vm;
        }

        private delegate void LoadDelegate();
        private void Window_Loaded(object sender, RoutedEventArgs e) {
            // Queues LoadComplete on the dispatcher at Loaded priority instead of calling it
            // directly, so it runs after this handler returns.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Loaded, new LoadDelegate(LoadComplete));
        }

        private void LoadComplete() {
            SetFocus();
        }

        private void SetFocus () {
            // set focus to the text box to ensure use of down and up arrow keys for values
            ctlPressure.Focus();
            // Puts the caret at the end of the first line, which for a single-line box is after
            // the existing value.
            ctlPressure.CaretIndex = ctlPressure.GetLineLength(0);
        }

        private void Format_Click(object sender, RoutedEventArgs e) {
            Button btn = sender as Button;
            if (btn != null) {
                ViewModel.Pressure = btn.Tag as string;
                this.DialogResult = true;
            }
            e.Handled = true;
        }

        private void btnOK_Click(object sender, RoutedEventArgs e) {
            e.Handled = true;
            this.DialogResult  = true;
        }
    }
}
