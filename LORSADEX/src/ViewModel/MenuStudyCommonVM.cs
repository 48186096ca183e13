/*
 * Provides the commands for the common study menu: nine SimpleCommand objects, created once by the
 * constructor through CreateCommands. Only cmdStudyType has a shortcut; the other eight are
 * reached only through bindings to their properties.
 */
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.data;
using System.Windows;
using System.Windows.Input;


namespace lorsadex.ViewModel
{
    /// <summary>
    /// Main Study menu
    /// </summary>
    public class MenuStudyCommonVM : BaseVM
    {
        public MenuStudyCommonVM(PrimaryController Controller) : base(Controller)
        {
            CreateCommands();
        }

        public SimpleCommand cmdStudyType { get; private set; }
        public SimpleCommand cmdPatient { get; private set; }
        public SimpleCommand cmdHistory { get; private set; }
        public SimpleCommand cmdImpressions { get; private set; }
        public SimpleCommand cmdPhotos { get; private set; }

        public SimpleCommand cmd_lABI { get; private set; }
        public SimpleCommand cmd_uWBI { get; private set; }
        public SimpleCommand cmd_lComplete { get; private set; }
        public SimpleCommand cmd_uComplete { get; private set; }

        private void CreateCommands()
        {
            cmdStudyType = new SimpleCommand { TextGesture = "Alt+Enter" };

            // The commands from here on leave TextGesture unset and get no KeyGesture below.
            cmdPatient = new SimpleCommand();
            cmdHistory = new SimpleCommand();
            cmdImpressions = new SimpleCommand();
            cmdPhotos = new SimpleCommand();

            cmd_lABI = new SimpleCommand();
            cmd_uWBI = new SimpleCommand();
            cmd_lComplete = new SimpleCommand();
            cmd_uComplete = new SimpleCommand();

            // Clearing drops any bindings the list already held, so after construction Alt+Enter
            // is its only entry.
            InputBindingList.Clear();
            InputBindingList.Add(new InputBinding(cmdStudyType, new KeyGesture(Key.Enter, ModifierKeys.Alt)));

        }
    }
}
