/*
 * Small dialog for entering a server name: Init sets the owner, title and starting name, and the
 * window binds to its own ServerName.
 */
using System.Windows;

namespace lorsadex.dicom
{
   public partial class dlgDicomName : Window
   {
      public dlgDicomName()
      {
         InitializeComponent();
      }

      public void Init(Window Owner, string Title, string ServerName)
      {
         DataContext = this;
         this.Owner = Owner;
         this.Title = Title;
         this.ServerName = ServerName;
      }
      public string ServerName
      {
         get;
         set;
      }
      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         SetFocus();
      }
      private void SetFocus()
      {
         tbName.Focus();
      }
      /// <summary>
      /// Setting DialogResult to true closes the window and makes ShowDialog return true.
      /// </summary>
      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
      }
   }
}
