/*
 * Builds the keyboard command set for the data scope menu. The constructor stores the given
 * ctlScopeWindow, then calls CreateCommands. CreateCommands creates eight SimpleCommand objects
 * for sizing, spectral, invert and volume actions, and rebuilds the inherited InputBindingList to
 * point keys at them. Size and volume share the plus and minus keys, told apart only by Ctrl.
 */
using lorsadex.Common;
using lorsadex.scope.controls;
using System;
using System.Windows;
using System.Windows.Input;

namespace lorsadex.ViewModel
{
    /// <summary>
    /// Data Scope
    /// </summary>
    [Obsolete]
    public class MenuDataScopeVM : BaseVM
    {
        public MenuDataScopeVM(lorsadex.Controller.PrimaryController Controller, ctlScopeWindow scopeView) : base(Controller)
        {
            ScopeView = scopeView;

            CreateCommands();
        }

        private ctlScopeWindow scopeView;
        public ctlScopeWindow ScopeView
        {
            get { return scopeView; }
            private set { SetProperty(ref scopeView, value);}
        }

        public SimpleCommand SizeUpCommand { get; private set; }
        public SimpleCommand SizeDnCommand { get; private set; }
        public SimpleCommand SizeAutoCommand { get; private set; }

        public SimpleCommand SpectralCommand { get; private set; }
        public SimpleCommand InvertCommand { get; private set; }

        public SimpleCommand VolUpCommand { get; private set; }
        public SimpleCommand VolDnCommand { get; private set; }
        public SimpleCommand VolMuteCommand { get; private set; }


        private void CreateCommands()
        {
            // TextGesture is a plain string set apart from the KeyGesture bindings below, so
            // changing a shortcut means editing both.
            SizeUpCommand = new SimpleCommand { TextGesture = "Ctrl +" };
            SizeDnCommand = new SimpleCommand { TextGesture = "Ctrl -" };
            SizeAutoCommand = new SimpleCommand { TextGesture = "Alt+A" };
            // SpectralCommand and InvertCommand get neither gesture text nor a key binding.
            SpectralCommand = new SimpleCommand();
            InvertCommand = new SimpleCommand();

            VolUpCommand = new SimpleCommand { TextGesture = "+" };
            VolDnCommand = new SimpleCommand { TextGesture = "-" };
            VolMuteCommand = new SimpleCommand { TextGesture = "BackSpace" };

            // Clearing first leaves exactly the twelve bindings below, whatever the list held
            // before.
            InputBindingList.Clear();

            // Each size shortcut is bound to both the keypad key and the main-keyboard key.
            InputBindingList.Add(new InputBinding(SizeUpCommand, new KeyGesture(Key.Add, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeUpCommand, new KeyGesture(Key.OemPlus, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeDnCommand, new KeyGesture(Key.Subtract, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeDnCommand, new KeyGesture(Key.OemMinus, ModifierKeys.Control)));
            InputBindingList.Add(new InputBinding(SizeAutoCommand, new KeyGesture(Key.A, ModifierKeys.Alt)));

            // KeyGesture compares modifiers exactly, so Ctrl+OemPlus still reaches SizeUpCommand,
            // while bare plus, keypad Add and Shift+OemPlus all raise the volume.
            InputBindingList.Add(new InputBinding(VolUpCommand, new KeyGesture(Key.Add, ModifierKeys.None)));
            InputBindingList.Add(new InputBinding(VolUpCommand, new KeyGesture(Key.OemPlus, ModifierKeys.None)));
            InputBindingList.Add(new InputBinding(VolUpCommand, new KeyGesture(Key.OemPlus, ModifierKeys.Shift)));
            InputBindingList.Add(new InputBinding(VolDnCommand, new KeyGesture(Key.Subtract, ModifierKeys.None)));
            InputBindingList.Add(new InputBinding(VolDnCommand, new KeyGesture(Key.OemMinus, ModifierKeys.None)));
            InputBindingList.Add(new InputBinding(VolDnCommand, new KeyGesture(Key.OemMinus, ModifierKeys.Shift)));
            InputBindingList.Add(new InputBinding(VolMuteCommand, new KeyGesture(Key.Back, ModifierKeys.None)));
        }

    }
}
