/*
 * Defines two view-models for the data screens. DataVM holds state shared across them: the active
 * test type and view, the scope view-model and two menu views. It binds F1, Alt+F1, F2 and Esc to
 * its help, setup, notes and exit commands, while TimerCommand gets no key. MenuDataCommonVM is
 * marked obsolete and builds its own controller and a larger command set carrying only TextGesture
 * labels.
 */
using drabetia.share.utils;
using drabetia.share.devstream;
using lorsadex.Common;
using lorsadex.scope.controls;
using System.Windows.Input;
using System.Windows;
using System;
using lorsadex.data.scope;
using lorsadex.View;
using System.Windows.Controls;
using lorsadex.data.study;

namespace lorsadex.ViewModel
{
    public class DataVM : RootVM
    {
        /// <summary>
        /// Internal fields with no change notification, unlike the properties below. Nothing in
        /// this class assigns them.
        /// </summary>
        internal DataPatientView DataPatientView;
        internal DataHistoryView DataHistoryView;
        internal DataPhotoView DataPhotoView;
        internal DataTestView DataTestView;

        private eTestType activeTestType;
        private UserControl activeTestView;
        private ctlScopeWindowVM scopeViewVM;
        private MenuDataCommonView menuDataCommonView;
        private MenuDataScopeView menuDataScopeView;

        public DataVM(Controller.PrimaryController Controller) : base(Controller)
        {
            CreateCommands();
        }

        /// <summary>
        /// Each of these setters goes through SetProperty, the same helper the other view-models
        /// use for their properties.
        /// </summary>
        public eTestType ActiveTestType { get { return activeTestType; } set { SetProperty(ref activeTestType, value); } }
        public UserControl ActiveTestView { get { return activeTestView; } set { SetProperty(ref activeTestView, value); } }
        public ctlScopeWindowVM ScopeViewVM { get { return scopeViewVM; } set { SetProperty(ref scopeViewVM, value); } }
        public MenuDataCommonView MenuDataCommonView { get { return menuDataCommonView; } set { SetProperty(ref menuDataCommonView, value); } }
        public MenuDataScopeView MenuDataScopeView { get { return menuDataScopeView; } set { SetProperty(ref menuDataScopeView, value); } }

        #region Commands

        public SimpleCommand TimerCommand { get; private set; }
        public SimpleCommand HelpCommand { get; private set; }
        public SimpleCommand SetupCommand { get; private set; }
        public SimpleCommand NotesCommand { get; private set; }
        public SimpleCommand ExitCommand { get; private set; }

        /// <summary>
        /// Clears the list before adding, so only these four gestures remain in DataVM's bindings.
        /// TimerCommand is created but gets no key or label.
        /// </summary>
        private void CreateCommands()
        {
            TimerCommand = new SimpleCommand();

            HelpCommand = new SimpleCommand { TextGesture = "F1" };
            SetupCommand = new SimpleCommand { TextGesture = "Alt+F1" };
            NotesCommand = new SimpleCommand { TextGesture = "F2" };

            ExitCommand = new SimpleCommand { TextGesture = "Esc" };

            InputBindingList.Clear();
            InputBindingList.Add(new InputBinding(HelpCommand, new KeyGesture(Key.F1)));
            InputBindingList.Add(new InputBinding(SetupCommand, new KeyGesture(Key.F1, ModifierKeys.Alt)));
            InputBindingList.Add(new InputBinding(NotesCommand, new KeyGesture(Key.F2)));
            // Escape is DataVM's exit here, while DataTestVM binds the same key to ExitEditCommand
            // in its own list.
            InputBindingList.Add(new InputBinding(ExitCommand, new KeyGesture(Key.Escape)));
        }

        #endregion
    }

    /// <summary>
    /// Unlike DataVM, this derives from BaseVM and creates its own MenuDataCommonController instead
    /// of taking one through a controller property.
    /// </summary>
    [Obsolete]
    public class MenuDataCommonVM : BaseVM
    {
        public MenuDataCommonVM(Controller.PrimaryController Controller) : base(Controller)
        {
            // The controller is created before CreateCommands, and each instance of this VM gets a
            // new one.
            MenuDataCommonController = new Controller.MenuDataCommonController(Controller);
            CreateCommands();
        }

        #region Controllers

        public Controller.MenuDataCommonController MenuDataCommonController { get; private set; }
        #endregion

        #region Commands

        public SimpleCommand TimerCommand { get; private set; }

        public SimpleCommand HelpCommand { get; private set; }
        public SimpleCommand SetupCommand { get; private set; }
        public SimpleCommand NotesCommand { get; private set; }

        public SimpleCommand PatientCommand { get; private set; }
        public SimpleCommand HistoryCommand { get; private set; }

        public SimpleCommand lDopplerCommand { get; private set; }
        public SimpleCommand lPVRCommand { get; private set; }
        public SimpleCommand lSegPressuresCommand { get; private set; }
        public SimpleCommand lABICommand { get; private set; }

        public SimpleCommand uDopplerCommand { get; private set; }
        public SimpleCommand uPVRCommand { get; private set; }
        public SimpleCommand uSegPressuresCommand { get; private set; }
        public SimpleCommand uWBICommand { get; private set; }

        public SimpleCommand ExitCommand { get; private set; }

        /// <summary>
        /// Only TextGesture labels are set, and this method adds no input bindings. Labels repeat
        /// across pairs, such as F5 for both lDopplerCommand and uDopplerCommand and F3 for both
        /// PatientCommand and HistoryCommand.
        /// </summary>
        private void CreateCommands()
        {
            TimerCommand = new SimpleCommand();

            HelpCommand = new SimpleCommand { TextGesture = "F1" };
            SetupCommand = new SimpleCommand { TextGesture = "Alt+F1" };
            NotesCommand = new SimpleCommand { TextGesture = "F2" };

            PatientCommand = new SimpleCommand { TextGesture = "F3" };
            HistoryCommand = new SimpleCommand { TextGesture = "F3" };

            lDopplerCommand = new SimpleCommand { TextGesture = "F5" };
            lPVRCommand = new SimpleCommand { TextGesture = "F6" };
            lSegPressuresCommand = new SimpleCommand { TextGesture = "F7" };
            lABICommand = new SimpleCommand { TextGesture = "F8" };

            uDopplerCommand = new SimpleCommand { TextGesture = "F5" };
            uPVRCommand = new SimpleCommand { TextGesture = "F6" };
            uSegPressuresCommand = new SimpleCommand { TextGesture = "F7" };
            uWBICommand = new SimpleCommand { TextGesture = "F8" };

            ExitCommand = new SimpleCommand { TextGesture = "Esc" };
        }

        #endregion
    }
}
