/*
 * Base for the data-page view models: each subclass supplies a page title, the notes object it
 * edits and a notes group, and shares one controller slot and two menu-panel slots. The menu
 * setters raise change notifications through SetProperty so bound views swap panels.
 */
using System.Windows;
using System.Windows.Controls;
using lorsadex.Common;
using lorsadex.Controller;
using lorsadex.data;
using lorsadex.data.study;
using lorsadex.data.config;

namespace lorsadex.ViewModel
{
    public abstract class DataBaseVM : BaseVM
    {
        private UserControl menuLeftView;
        private UserControl menuRightView;

        public abstract string ViewName { get; }
        public abstract CNotes Notes { get; set; }
        public abstract eNotesGroup NotesGroup { get; }

        public DataBaseVM(PrimaryController Controller) : base(Controller)
        {
        }

        /// <summary>
        /// Subclasses expose this through typed properties that cast with as, so those return null
        /// when a controller of another type was stored here.
        /// </summary>
        public DataBaseController DataBaseController { get; protected set; }

        public UserControl MenuLeftView
        {
            get { return menuLeftView; }
            set
            {
                SetProperty(ref menuLeftView, value, "MenuLeftView");
            }
        }

        public UserControl MenuRightView
        {
            get { return menuRightView; }
            set
            {
                SetProperty(ref menuRightView, value, "MenuRightView");
            }
        }
    }
}
