/*
 * Single-method contract for views whose display state is set through a WPF Visibility value.
 */
using System.Windows;

namespace lorsadex.views
{
    internal interface IView
    {
        void Show(Visibility visibility);
    }
}
