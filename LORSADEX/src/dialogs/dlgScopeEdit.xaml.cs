/*
 * A small keyboard-driven dialog shown over a frozen scope window. Up and Down move focus between
 * the buttons, and any other key goes first to the scope window's frozen-key handler. On load it
 * sets the channel mask and hides the channel buttons according to the channel count, the acquire
 * mode and whether a VAmpVolt2 marker exists. It then defers focus and positioning until after
 * layout with a background dispatcher call. Run/Freeze, Save/Edit and Cancel close the dialog and
 * return their command in DialogResultCommand, while the channel buttons only change the mask and
 * keep it open. Focused buttons are shown with a yellow background.
 */
using drabetia.share.devstream;
using drabetia.share.utils;
using NLog;
using lorsadex.commands;
using lorsadex.data.common;
using lorsadex.data.filer;
using lorsadex.data.scope;
using lorsadex.data.scope.wave;
using lorsadex.scope;
using lorsadex.scope.controls;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace lorsadex.dialogs
{
    public partial class dlgScopeEdit : Window
    {
        /// <summary>
        /// Matches LoadComplete so it can be queued on the dispatcher.
        /// </summary>
        private delegate void LoadDelegate();

        public dlgScopeEdit()
        {
            InitializeComponent();
        }

        /// <summary>
        /// The command the caller should carry out once the dialog returns true.
        /// </summary>
        public RoutedUICommand DialogResultCommand { get; set; }
        public ctlScopeWindow scopeWindow { get; set; }
        /// <summary>
        /// Copies the scope window's mute state when loading completes, and is true when there is
        /// no scope window.
        /// </summary>
        public bool PushMute { get; set; }

        private void MoveFocusMy(FocusNavigationDirection direction)
        {
            UIElement keyboardFocus = Keyboard.FocusedElement as UIElement;

            if (keyboardFocus != null) keyboardFocus.MoveFocus(new TraversalRequest(direction));
        }
        protected override void OnPreviewKeyDown(KeyEventArgs e)
        {
            // With Alt held, WPF reports Key.System and puts the real key in SystemKey.
            Key key = (e.Key == Key.System ? e.SystemKey : e.Key);
            ModifierKeys modifier = e.KeyboardDevice.Modifiers;
            switch (key)
            {
                case Key.Up: MoveFocusMy(FocusNavigationDirection.Previous); e.Handled = true; break;
                case Key.Down: MoveFocusMy(FocusNavigationDirection.Next); e.Handled = true; break;
                default:
                    {
                        // The scope window gets first refusal, and default window key handling
                        // runs only for keys it declines.
                        e.Handled = scopeWindow.ProcessFrozenKey(key, modifier, e.IsRepeat);
                        if (!e.Handled) base.OnPreviewKeyDown(e);
                        break;
                    }
            }
        }
        private bool MarkerMeasureActive;
        private void Window_Loaded(object sender, RoutedEventArgs e)
        {
            MarkerMeasureActive = false;
            if (scopeWindow != null)
            {
                // With more than one channel, LimitedSimultaneous starts with mask 3, the value
                // btnBoth selects. Any other mode hides btnBoth and starts with 1, the value
                // btnRight selects.
                if (scopeWindow.ViewModel.ChannelsCount > 1)
                {
                    if (scopeWindow.ViewModel.AcquireMode == eAcquireMode.LimitedSimultaneous) scopeWindow.SetFrozenKeyChannelMask(3, 1);
                    else
                    {
                        btnBoth.Visibility = Visibility.Collapsed;
                        scopeWindow.SetFrozenKeyChannelMask(1, 1);
                    }
                }
                else
                {
                    scopeWindow.SetFrozenKeyChannelMask(1, 1);
                    btnBoth.Visibility = Visibility.Collapsed;
                    btnRight.Visibility = Visibility.Collapsed;
                    btnLeft.Visibility = Visibility.Collapsed;
                    if (scopeWindow != null)
                    {
                        CWaves waves = scopeWindow.GetWaves(0);
                        if (waves != null)
                        {
                            // With one channel, Left and Right come back only when the first wave
                            // set has a VAmpVolt2 marker, and they then switch the mask's second
                            // argument rather than the channel.
                            CWaveMarker waveMarker = waves.WaveMarkers.GetMarker(eMarkerType.VAmpVolt2Marker);
                            if (waveMarker != null)
                            {
                                MarkerMeasureActive = true;
                                btnRight.Visibility = Visibility.Visible;
                                btnLeft.Visibility = Visibility.Visible;
                            }
                        }
                    }
                }
            }

            // because of device, it appears before we are completed, 
           // but we want to know if everything has been set up.
            Dispatcher.BeginInvoke(System.Windows.Threading.DispatcherPriority.Background, new LoadDelegate(LoadComplete));
        }
        private void LoadComplete()     // called by load complept 
        {
            if (scopeWindow != null)
            {
                PushMute = scopeWindow.ViewModel.Mute;
            }
            else
            {
                PushMute = true;
            }

            // focus after everything has been set up, on device
            if (scopeWindow != null && scopeWindow.ViewModel.ChannelsCount > 1)
            {
                if (btnBoth.Visibility == Visibility.Visible) btnBoth.Focus();
                else if (btnRight.Visibility == Visibility.Visible) btnRight.Focus();
            }
            else if (MarkerMeasureActive)
            {
                btnRight.Focus();
            }

            // center window at cursor.
            this.Left -= this.ActualWidth / 2;
            // Assumes the window opened with its top-left at the cursor: 200x100 at (500,400)
            // moves to (400,310), centered across the cursor with its bottom edge 10 below it.
            this.Top -= this.ActualHeight - 10;
        }


        /// <summary>
        /// Every command bound to this handler is always enabled.
        /// </summary>
        private void CommandBinding_CanExecuteTrue(object sender, CanExecuteRoutedEventArgs e)
        {
            e.CanExecute = true;
            e.Handled = true;
        }
        private void DialogReturn(RoutedUICommand CommandResult)
        {
            DialogResultCommand = CommandResult;
            this.DialogResult = true;
        }

        private void CommandBinding_ExecutedCommand(object sender, ExecutedRoutedEventArgs e)
        {
            // A command already handled elsewhere does not close the dialog.
            if (!e.Handled) DialogReturn(e.Command as RoutedUICommand);
        }

        private void btn_Click(object sender, RoutedEventArgs e)
        {
            // Run/Freeze, Save/Edit and Cancel close the dialog, while Right, Both and Left change
            // the mask and keep focus on the clicked button.
            if (sender == btnRunFreeze) DialogReturn(cmdView.RunFreeze);
            else if (sender == btnSaveEdit) DialogReturn(cmdView.SaveEdit);
            else if (sender == btnCancel) DialogReturn(cmdView.Cancel);
            else if (sender == btnRight)
            {
                scopeWindow.SetFrozenKeyChannelMask(1, 1);
                btnRight.Focus();
            }
            else if (sender == btnBoth)
            {
                scopeWindow.SetFrozenKeyChannelMask(3, 1);
                btnBoth.Focus();
            }
            else if (sender == btnLeft)
            {
                // In marker mode Left keeps the first value at 1 and sets the second to 2, while
                // in normal mode it selects mask 2.
                if (MarkerMeasureActive) scopeWindow.SetFrozenKeyChannelMask(1, 2);
                else scopeWindow.SetFrozenKeyChannelMask(2, 1);
                btnLeft.Focus();
            }
        }

        private void btn_GotFocus(object sender, RoutedEventArgs e)
        {
            // Shared by all buttons, so the focused one is yellow and the rest are white.
            Button b = sender as Button;
            if (b != null)
            {
                b.Background = Brushes.Yellow;
            }
        }
        private void btn_LostFocus(object sender, RoutedEventArgs e)
        {
            Button b = sender as Button;
            if (b != null)
            {
                b.Background = Brushes.White;
            }
        }

    }
}
