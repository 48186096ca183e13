/*
 * Contract for test views that are initialized, given a CStudy, shown, focused or hidden, hold
 * notes tagged with an eNotesGroup, and take part in WPF routed-command handling of keys.
 */
using System;
using System.Windows.Input;
using lorsadex.data.study;

namespace lorsadex.views
{

    internal interface IViewTest
    {
        void Init();
        void SetStudy(CStudy study);
        String ViewName { get; }
        void Show();
        void SetFocus();
        void Hide();
        lorsadex.data.study.CNotes Notes { get; set; }
        eNotesGroup NotesGroup { get; }
        void ShowNotes();
        /// <summary>
        /// These three signatures match the WPF CanExecute and Executed handler delegates, so
        /// implementations can be attached directly to CommandBinding objects.
        /// </summary>
        void CommandBinding_CanExecuteVolKey(object sender, CanExecuteRoutedEventArgs e);
        void CommandBinding_CanExecuteFKey(object sender, CanExecuteRoutedEventArgs e);
        void CommandBinding_ExecutedFKey(object sender, ExecutedRoutedEventArgs e);
        RoutedUICommand CommandBinding_MapInputKey(Key key);
        bool CommandBinding_ExecutedCmd(RoutedUICommand uic);


    }
}
