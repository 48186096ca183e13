/*
 * Dialog for MWL query filters: Init attaches the given MWLQueryParameters, the window binds to
 * them through DataContext, and focus starts on the exam date field.
 */
using System.Windows;

using drabetia.share.dicom;

namespace lorsadex.dicom
{
   public partial class dlgFiltersMWL : Window
   {
      public dlgFiltersMWL()
      {
         InitializeComponent();
      }
      public void Init(Window Owner, MWLQueryParameters QueryParams)
      {
         DataContext = this;
         this.Owner = Owner;
         this.QueryParams = QueryParams;
      }
      public MWLQueryParameters QueryParams
      {
         get;
         private set;
      }
      private void Window_Loaded(object sender, RoutedEventArgs e)
      {
         SetFocus();
      }
      private void SetFocus()
      {
         tbExamDate.Focus();
      }
      /// <summary>
      /// Setting DialogResult to true closes the dialog so the caller can then read QueryParams.
      /// </summary>
      private void btnOK_Click(object sender, RoutedEventArgs e)
      {
         DialogResult = true;
      }
   }
}
