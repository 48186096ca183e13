using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;

namespace lorsadex.View
{
    /// <summary>
    /// Key handling shared by the data entry views.
    /// </summary>
    public static class ViewHelper
    {
        /// <summary>
        /// Enter moves the focus to the next field, like Tab, except in a text box that takes
        /// new lines and on buttons, which act on Enter themselves.
        /// </summary>
        public static void PreviewKeyDown_Enter(object sender, KeyEventArgs e)
        {
            if (e.Key != Key.Enter || e.Handled)
                return;
            if (e.OriginalSource is TextBox textBox && textBox.AcceptsReturn)
                return;
            if (e.OriginalSource is ButtonBase)
                return;
            if (e.OriginalSource is UIElement element)
            {
                element.MoveFocus(new TraversalRequest(FocusNavigationDirection.Next));
                e.Handled = true;
            }
        }
    }
}
