/*
 * Runs a DICOM modality worklist query against one server and shows the rows in a grid. The query
 * runs once after the window loads, again on Refresh, and again after the filter dialog is
 * accepted. Each run reads Server and QueryParams from the view model and replaces ds with the
 * result.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Collections.ObjectModel;
using lorsadex.data.common;
using drabetia.share.utils;
using drabetia.share.dicom;


namespace lorsadex.dicom
{
    public partial class dlgTestMWL : Window
    {
        public dlgTestMWL()
        {
            InitializeComponent();
        }

        public dlgTestMWL_VM ViewModel
        {
            get { return DataContext as dlgTestMWL_VM; }
            set { DataContext = value; }
        }

        internal void Init(Window Owner, CServerDicomMwl Server)
        {
            ViewModel = new dlgTestMWL_VM();
            this.Owner = Owner;
            ViewModel.Server = Server;
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            // Background priority is below rendering, so the window draws before the blocking
            // query starts on the UI thread.
            Dispatcher.BeginInvoke(DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }

        private delegate void LoadDelegate();

        private void LoadComplete()
        {
            btnFilters.Focus();
            TestMWL();
        }

        private void TestMWL()
        {
            if (ViewModel.Server == null)
                return;

            // The query runs synchronously on the UI thread, so the wait cursor is shown for its
            // duration and the previous cursor is put back afterwards.
            Cursor cursor = this.Cursor;
            this.Cursor = Cursors.Wait;

            try
            {
                ViewModel.ds = CDicomHelpers.GetMWL(ViewModel.Server, ViewModel.QueryParams);
            }
            catch (DicomException ex)
            {
                CLogger.Log.Error(ex.Message);
                MessageBox.Show(ex.Message, "Error in Test MWL", MessageBoxButton.OK, MessageBoxImage.Error);
                ViewModel.ds = null;
            }

            this.Cursor = cursor;
        }

        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }

        private void CommandBinding_ExecutedFilter(object sender, ExecutedRoutedEventArgs e)
        {
            dlgFiltersMWL win = new dlgFiltersMWL();
            // The filter dialog gets a new parameter object built from the current one. The view
            // model adopts the dialog's parameters and re-queries only when the dialog returns
            // true.
            win.Init(this, new MWLQueryParameters(ViewModel.QueryParams));
            if (win.ShowDialog().GetValueOrDefault())
            {
                ViewModel.QueryParams = win.QueryParams;
                TestMWL();
            }
        }

        private void CommandBinding_ExecutedRefresh(object sender, ExecutedRoutedEventArgs e)
        {
            TestMWL();
        }

        private void dgMWL_GotFocus(object sender, RoutedEventArgs e)
        {
            btnFilters.Focus();
        }
    }

    public class dlgTestMWL_VM : CNotifyPropertyChanged
    {
        private CServerDicomMwl _Server;
        /// <summary>
        /// Assigning a server also replaces QueryParams with parameters built from that server, so
        /// any filters set earlier are dropped.
        /// </summary>
        public CServerDicomMwl Server { get { return _Server; } set { SetProperty(ref _Server, value); QueryParams = new MWLQueryParameters(Server); } }
        
        private MWLQueryParameters queryParams;
        public MWLQueryParameters QueryParams { get {  return queryParams; } set { SetProperty(ref queryParams, value); } }
        
        private ObservableCollection<MWLRec> _ds;
        public ObservableCollection<MWLRec> ds { get { return _ds; } set { SetProperty(ref _ds, value); } }
    }
}
