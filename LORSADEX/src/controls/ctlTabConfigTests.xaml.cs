/*
 * A WPF tab lists the configured tests in three groups by study type (lower, upper and varices)
 * and lets each test be configured or all of them reset. On every Load the view model rebuilds
 * three new collections from the global test list. A Config button takes its CTest from its Tag
 * and opens the configuration dialog, and the lists reload only when the dialog ends with a
 * different test instance. Reset asks for confirmation, regenerates the default list in place and
 * reloads. A multi-value converter turns a leading boolean into a red or green foreground.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;
using lorsadex.data.common;
using lorsadex.data.config;
using lorsadex.data.study;
using lorsadex.dialogs;

namespace lorsadex.controls
{
    /// <summary>
    /// Interaction logic for ctlTabConfigTests.xaml
    /// </summary>
    public partial class ctlTabConfigTests : UserControl
    {
        public ctlTabConfigTests()
        {
            InitializeComponent();

            // The view model must be assigned before Load, because Load reaches it through
            // DataContext.
            ViewModel = new ctlTabConfigTestsVM();
            Load();
        }

        public ctlTabConfigTestsVM ViewModel
        {
            get { return DataContext as ctlTabConfigTestsVM; }
            set { DataContext = value; }
        }


        void Load()
        {
           ViewModel.Load();
        }

        private void UserControl_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        void SetFocus()
        {
        }

        /// <summary>
        /// Config button click
        /// </summary>
        private void btnConfig_Click(object sender, RoutedEventArgs e)
        {
            // Marking the event handled stops the click from bubbling to parent handlers.
            e.Handled = true;
            Button buttonSelected = sender as Button;
            if (buttonSelected != null)
            {
                // The button's Tag carries the CTest of its row; a sender that is not a Button, or
                // a Tag that is not a CTest, is ignored.
                CTest test = buttonSelected.Tag as CTest;
                if (test != null)
                {
                    dlgConfigTest dlg = new dlgConfigTest();
                    dlg.Init(System.Windows.Window.GetWindow(this), test, true);
                    dlg.ShowDialog();
                    // This is a reference comparison. When the dialog swaps in a new CTest object,
                    // the grouped lists are rebuilt so they hold the new instance. When it leaves
                    // the same instance, no reload happens.
                    if (test != dlg.ViewModel.Test)     //  Test was replace
                        Load();
                }
            }
        }

        /// <summary>
        /// Save
        /// </summary>
        public void Save()
        {
        }


        private void btnReset_Click(object sender, RoutedEventArgs e)
        {
            // The default result is No, so Enter cancels, and any answer other than Yes leaves the
            // tests untouched.
            if (MessageBox.Show("Select 'Yes' to reset all Tests to their default settings.\nReset All Tests?", "Reset Tests", MessageBoxButton.YesNo, MessageBoxImage.Warning, MessageBoxResult.No) != MessageBoxResult.Yes)
                return;

            // The existing list instance is handed to CreateDefaultTestList, and Load then
            // re-splits it into the three group collections.
            CConfigTests.CreateDefaultTestList(CGlobalsLORSADEX.ConfigSettings.ConfigTests.ConfigTestList);
            Load();
        }
    }


    /// <summary>
    /// main ViewModel for class 
    /// </summary>
    public class ctlTabConfigTestsVM : CNotifyPropertyChanged
    {

        public void Load()
        {
            // Fresh collections are built and assigned through the property setters, so bindings
            // receive replacement collections rather than incremental changes.
            ObservableCollection<CTest> testsL    = new ObservableCollection<CTest>();
            ObservableCollection<CTest> testsU    = new ObservableCollection<CTest>();
            ObservableCollection<CTest> testsV    = new ObservableCollection<CTest>();
 
            // If settings, ConfigTests or the list is null, all three groups end up as empty
            // collections.
            if (CGlobalsLORSADEX.ConfigSettings != null && CGlobalsLORSADEX.ConfigSettings.ConfigTests != null && CGlobalsLORSADEX.ConfigSettings.ConfigTests.ConfigTestList != null)
            {
                // Order is kept within each group, and tests whose StudyType matches none of the
                // three cases go nowhere. For example, a list [L1, U1, L2] gives TestsL [L1, L2],
                // TestsU [U1] and an empty TestsV.
                foreach(CTest test in CGlobalsLORSADEX.ConfigSettings.ConfigTests.ConfigTestList)
                switch (test.StudyType)
                    {
                        case eStudyType.eStudyLower:
                            testsL.Add(test);
                            break;
                       case eStudyType.eStudyUpper:
                            testsU.Add(test);
                            break;
                       case eStudyType.eStudyVarices:
                            testsV.Add(test);
                            break;
                    }
            }
            TestsL = testsL;
            TestsU = testsU;
            TestsV = testsV;

        }

        ObservableCollection<CTest> _TestsL;
        public ObservableCollection<CTest> TestsL
        {
            get => _TestsL;
            set => SetProperty(ref _TestsL, value, nameof(TestsL));
        }

        ObservableCollection<CTest> _TestsU;
        public ObservableCollection<CTest> TestsU
        {
            get => _TestsU;
            set => SetProperty(ref _TestsU, value, nameof(TestsU));
        }

        ObservableCollection<CTest> _TestsV;
        public ObservableCollection<CTest> TestsV
        {
            get => _TestsV;
            set => SetProperty(ref _TestsV, value, nameof(TestsV));
        }

        public bool BrachialLastAvailable
        {
            get { return true; }
        }
    }

    /// <summary>
    /// Red foreground when the first value is true, green otherwise
    /// </summary>
    public class CConverterTestForeground : IMultiValueConverter
    {
        /// <summary>
        /// Only values[0] is read. A missing entry, a null or false gives green, and true gives
        /// red. A non-bool such as "x" makes the cast throw; the catch swallows it and the result
        /// is green.
        /// </summary>
        public object Convert(object[] values, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            bool highlight = false;
            try
            {
                highlight = values != null && values.Length >= 1 && values[0] != null && (bool)values[0];
            }
            catch
            {
            }
            if (!highlight)
                return Brushes.Green;
            return Brushes.Red;
        }

        public object[] ConvertBack(object value, Type[] targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The converter works in one direction only, so a two-way binding through it throws
            // here.
            throw new NotSupportedException();
        }
    }
}
