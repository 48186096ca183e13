/*
 * Holds the commands of the main menu and maps seven of them to keyboard shortcuts. The
 * constructor calls CreateCommands, which creates all ten SimpleCommand instances and then
 * rebuilds the inherited InputBindingList from scratch. cmdConnect, cmdQuiteLORSADEX and
 * cmdCleanScreen get neither gesture text nor a key binding.
 */
using System.Windows;

using lorsadex.Common;
using System.Windows.Input;
using lorsadex.Controller;

namespace lorsadex.ViewModel
{
    /// <summary>
    /// Main menu
    /// </summary>
    public class MenuMainVM : BaseVM
    {

        public MenuMainVM(PrimaryController Controller) : base(Controller)
        {
            CreateCommands();
        }



        public SimpleCommand cmdConnect { get; private set; }
        public SimpleCommand cmdNewStudy { get; private set; }
        public SimpleCommand cmdEndStudy { get; private set; }
        public SimpleCommand cmdOldStudies { get; private set; }
        public SimpleCommand cmdPrint { get; private set; }
        public SimpleCommand cmdHelp { get; private set; }
        public SimpleCommand cmdSetup { get; private set; }
        public SimpleCommand cmdService { get; private set; }
        public SimpleCommand cmdQuiteLORSADEX { get; private set; }
        public SimpleCommand cmdCleanScreen { get; private set; }

        private void CreateCommands()
        {
            // Empty initialisers leave TextGesture unset; only commands given a gesture string
            // here also get a KeyGesture below.
            cmdConnect = new SimpleCommand { };
            cmdNewStudy = new SimpleCommand { TextGesture = "Ctrl+N" };
            cmdEndStudy = new SimpleCommand { TextGesture = "Ctrl+C" };
            cmdOldStudies = new SimpleCommand { TextGesture = "Ctrl+O" };
            cmdPrint = new SimpleCommand { TextGesture = "Ctrl+P" };
            cmdHelp = new SimpleCommand { TextGesture = "F1" };
            cmdSetup = new SimpleCommand { TextGesture = "Alt+F1" };
            cmdService = new SimpleCommand { TextGesture = "Alt+F2" };
            cmdQuiteLORSADEX = new SimpleCommand { };
            cmdCleanScreen = new SimpleCommand { };

            InputBindingList.Clear();
            // Each TextGesture string above is kept in step with these KeyGestures by hand, since
            // nothing ties the two together.
            InputBindingList.Add(new InputBinding(cmdNewStudy, new KeyGesture(Key.N, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(cmdEndStudy, new KeyGesture(Key.C, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(cmdOldStudies, new KeyGesture(Key.O, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(cmdPrint, new KeyGesture(Key.P, ModifierKeys.Control)));
            // Because KeyGesture compares modifiers exactly, plain F1 raises only cmdHelp and
            // Alt+F1 raises only cmdSetup.
            InputBindingList.Add(new InputBinding(cmdHelp, new KeyGesture(Key.F1)));
            InputBindingList.Add(new InputBinding(cmdSetup, new KeyGesture(Key.F1, ModifierKeys.Alt)));
            InputBindingList.Add(new InputBinding(cmdService, new KeyGesture(Key.F2, ModifierKeys.Alt)));
        }
    }
}
