/*
 * Supplies the splash screen's fixed background colour name and its view. It does not derive from
 * BaseVM, so neither property goes through SetProperty.
 */
using System.Runtime.CompilerServices;
using System.Windows;
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.View;
using lorsadex.util;
using lorsadex.data.config;
using lorsadex.dialogs;
using lorsadex.data;

namespace lorsadex.ViewModel
{
    // View-model
    public class SplashVM
    {
        // Properties
        // Image taking up the whole view
        public string AppBackground { get { return "AliceBlue"; } }

        public SplashView ActiveView { get; set; }

    }
}
