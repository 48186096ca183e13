/*
 * Lets the user choose which DICOM MWL server to use, or all of them, through a row of buttons.
 * Init creates an "All Servers" button with no Tag, then one button per server with that server as
 * its Tag. Any click copies the Tag into ViewModel.Server and closes with true. Server is
 * therefore null for "All Servers" and for the default state.
 */
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using drabetia.share.dicom;

namespace lorsadex.dialogs
{
    public partial class dlgDicomSelect : Window
    {
        public dlgDicomSelect()
        {
            InitializeComponent();
        }

        public dlgDicomSelectVM ViewModel
        {
            get => DataContext as dlgDicomSelectVM;
            set => DataContext = value;
        }

        public void Init(Window owner, List<CServerDicomMwl> servers)
        {
            this.ViewModel = new dlgDicomSelectVM();
            this.Owner = owner;
            // Server starts as null, so closing the dialog without a click leaves the same value
            // as choosing "All Servers".
            this.ViewModel.Server = null;

            //  Setup Button Box.
            if (servers != null && servers.Count > 0)
            {
                Button btn = new Button();
                btn.Click += new RoutedEventHandler(Format_Click);
                btn.Content = new TextBlock() { Text = "All Servers" };
                Format_Panel.Children.Add(btn);

                foreach (var server in servers)
                {
                    btn = new Button { Tag = server };
                    btn.Click += new RoutedEventHandler(Format_Click);
                    btn.Content = new TextBlock() { Text = server.Name };
                    Format_Panel.Children.Add(btn);
                }
            }
        }

        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            SetFocus();
        }

        /// <summary>
        /// Set Focus to desired field
        /// </summary>
        private void SetFocus()
        {
            if (Format_Panel.Children.Count > 0)
            {
                // The first child is always the "All Servers" button when any buttons exist, so it
                // gets the initial focus.
                Format_Panel.Children[0].Focus();
            }
        }

        private void Format_Click(object sender, RoutedEventArgs e)
        {
            if (sender is Button btn)
            {
                // The "All Servers" button has no Tag, so the as cast gives null.
                this.ViewModel.Server = btn.Tag as CServerDicomMwl;
            }
            
            e.Handled = true;
            this.DialogResult = true;
        }
    }
}
