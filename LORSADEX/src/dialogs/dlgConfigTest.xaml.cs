/*
 * Edits one CTest through a dlgConfigTestVM that serves as the window's DataContext. Init must run
 * before any button handler, since each one reads the view model. Site buttons open dlgConfigSite
 * for the CSite in their Tag. Other buttons open the tab-order editor or the list editor, or reset
 * a global test to its defaults in the shared config list.
 */
using lorsadex.data.study;
using System.Windows;
using System.Windows.Controls;

namespace lorsadex.dialogs {
	/// <summary>
	/// Interaction logic for dlgConfigTest.xaml
	/// </summary>
	public partial class dlgConfigTest : Window
	{
		public dlgConfigTest()
		{
			this.InitializeComponent();
		}
		public dlgConfigTestVM? ViewModel {
			get { return this.DataContext as dlgConfigTestVM; }
			set { this.DataContext = value; }
		}
		public void Init(Window Owner, CTest Test, bool IsGlobal)
		{
			// The view model is created first because the ViewModel getter reads DataContext. Test
			// and IsGlobal are set before Init so that Init sees them.
			this.ViewModel = new dlgConfigTestVM();
			this.Owner = Owner;
			this.ViewModel.Test = Test;
			this.ViewModel.IsGlobal = IsGlobal;
			this.ViewModel.Init();
			this.ViewModel.ShowRefresh();
		}

		private void Window_Loaded(object sender, RoutedEventArgs e) {
			this.SetFocus();
		}
		private void SetFocus() {
		}
		private void btnCancel_Click(object sender, RoutedEventArgs e) {
			this.ViewModel.Save();
			// Flips ConfigChanged instead of setting it to true, so its value changes on every
			// press.
			this.ViewModel.Test.ConfigChanged = !this.ViewModel.Test.ConfigChanged;
		}

		private void btnConfig_Click(object sender, RoutedEventArgs e) {
			e.Handled = true;
			Button? btn = sender as Button;
			if (btn != null) {
				CSite? csite = btn.Tag as CSite;
				if (csite != null) {
					// A click on a hidden site only unhides it. The settings dialog opens on a
					// later click.
					if (csite.Hide) {
						csite.Hide = false;
						return;
					}
					dlgConfigSite dlg = new dlgConfigSite();
					dlg.Init(GetWindow(this), csite);
					dlg.ShowDialog();
				}
			}
		}

		private void btnTabOrder_Click(object sender, RoutedEventArgs e) {
			dlgSiteTabOrder dlg = new dlgSiteTabOrder();
			dlg.Init(GetWindow(this), this.ViewModel.Test);
			dlg.ShowDialog();
			// Runs after the dialog closes, however it was closed.
			dlg.SaveTabOrder();
		}

		private void btnReset_Click(object sender, RoutedEventArgs e) {
			if (this.ViewModel.IsGlobal == false) {
				return;
			}
			if(MessageBox.Show("Select 'Yes' to reset Test to default settings.\nReset Test?", "Reset Test", MessageBoxButton.YesNo, MessageBoxImage.Question, MessageBoxResult.No) == MessageBoxResult.Yes) {
				// The index is taken before Test is replaced, because the new default object is
				// not in the list. For example, a test at index 3 is removed and its default is
				// inserted at 3.
				int ix = CGlobalsLORSADEX.ConfigSettings.ConfigTests.ConfigTestList.IndexOf(this.ViewModel.Test);
				this.ViewModel.Test = CTest.CreateDefaultTest(this.ViewModel.Test.TestType);
				if (ix >= 0) {
					CGlobalsLORSADEX.ConfigSettings.ConfigTests.ConfigTestList.RemoveAt(ix);
					CGlobalsLORSADEX.ConfigSettings.ConfigTests.ConfigTestList.Insert(ix, this.ViewModel.Test);
					this.ViewModel.Init();
					this.ViewModel.ShowRefresh();
				} else {
					// Test already points to the new default here, but Init and ShowRefresh are
					// not run again.
					drabetia.share.utils.CLogger.Log.Error("Missing Test from master list");
				}
			}


		}
		private void EditList(System.Collections.ObjectModel.ObservableCollection<string> editList) {
			dlgEditList dlg = new dlgEditList();
			dlg.Init(GetWindow(this), editList);
			dlg.ShowDialog();
		}

		private void btnHeaderCustom1_Click(object sender, RoutedEventArgs e) {
			// A missing list is created and stored on the test first, so the editor works on the
			// test's own collection.
			if (this.ViewModel.Test.HeadersCustom1 == null) {
				this.ViewModel.Test.HeadersCustom1 = new System.Collections.ObjectModel.ObservableCollection<string>();
			}
			EditList(this.ViewModel.Test.HeadersCustom1);
		}
	}
}
