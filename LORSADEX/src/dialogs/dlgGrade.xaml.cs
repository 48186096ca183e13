/*
 * Shows a modal grade-entry window whose view model is created in Init and set as the data
 * context. Once the window loads, it focuses the grade control and replaces the typed grade with
 * the first list entry that starts with it. It then selects the added suffix inside the control's
 * inner text box, so further typing overwrites the completion. OK closes with a true dialog
 * result, and callers read the grade back from ViewModel.
 */
using System;
using System.Collections.ObjectModel;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Media;

namespace lorsadex.dialogs {
    /// <summary>
    /// Interaction logic for dlgGrade.xaml
    /// </summary>
    public partial class dlgGrade : Window {
        public dlgGrade() {
            InitializeComponent();
        }

        public dlgGradeVM ViewModel { 
            get => DataContext as dlgGradeVM; 
            set => DataContext = value; 
        }

        /// <summary>
        /// Call this before showing the window, because SetFocus reads both Grade and GradeList,
        /// and a null in either would throw there.
        /// </summary>
        public void Init (Window owner, string grade, ObservableCollection<string> gradeList) {
            this.Owner = owner;
            ViewModel = new dlgGradeVM();
            ViewModel.Grade = grade;
            ViewModel.GradeList = gradeList;
        }

        private void Window_Loaded (object sender, RoutedEventArgs e) {
            SetFocus();
        }

        private void SetFocus() {
            ctlGrade.Focus();

            // partial match
            string partialGrade = ViewModel.Grade;
            // With Grade "A" and list {"B1","A2","A3"}, Grade becomes "A2". With no match, Grade
            // stays as typed.
            foreach (string item in ViewModel.GradeList)
                if (item.StartsWith(ViewModel.Grade)) {
                    ViewModel.Grade = item;
                    break;
                }

            // autocomplete function
            TextBox textBox = (TextBox)GetDescendantByType(ctlGrade, typeof(TextBox));
            // Selects from the typed length to the end. Typed "A" completed to "A2" gives
            // SelectionStart 1 and SelectionLength 1. With no match the length is 0.
            textBox.SelectionStart = partialGrade.Length;
            textBox.SelectionLength = ViewModel.Grade.Length - partialGrade.Length;
        }

        // For some reason, descendant text box has to be retrieved for text selection in SetFocus
        public static Visual GetDescendantByType(Visual element, Type type) {
            if (element == null) return null;
            if (element.GetType() == type) return element;
            Visual foundElement = null;
            if (element is FrameworkElement framework)
                framework.ApplyTemplate();
            for (int i = 0; i < VisualTreeHelper.GetChildrenCount(element); i++) {
                foundElement = GetDescendantByType(VisualTreeHelper.GetChild(element, i) as Visual, type);
                if (foundElement != null)
                    break;
            }

            return foundElement;
        }
        
        private void btnOK_Click(object sender, RoutedEventArgs e) {
            this.DialogResult = true;
        }
    }
}
