using Microsoft.Win32;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Input;
using lorsadex.Common;
using lorsadex.Controller;
using System.Windows.Controls;

namespace lorsadex.ViewModel
{
    /// <summary>
    /// base view model for screens holding lists of input bindings
    /// </summary>
    public class RootVM : BaseVM
    {
        public RootVM(PrimaryController Controller)
            : base(Controller)
        {
        }

        /// <summary>
        /// This is a public field that starts empty. It is separate from the single
        /// InputBindingList the menu view models fill.
        /// </summary>
        public List<List<InputBinding>> InputBindingsList = new List<List<InputBinding>>();
    }
}
