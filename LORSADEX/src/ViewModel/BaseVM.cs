/*
 * Base view model that keeps the controller it was built with and exposes its model, the global
 * config settings and the application's main window. Each instance owns one input binding list,
 * which it can add to or take out of a caller's shared list of binding lists.
 */
using lorsadex.Controller;
using lorsadex.Model;
using lorsadex.data.config;
using lorsadex.data.common;
using System.Windows.Input;
using System.Collections.Generic;
using System.Windows;

namespace lorsadex.ViewModel
{

    public class BaseVM : CNotifyPropertyChanged
    {
        public List<InputBinding> InputBindingList = new List<InputBinding>();
        public BaseVM(PrimaryController Controller)
        {
            this.Controller = Controller;
        }
        public PrimaryController Controller { get; private set; }
        public PrimaryModel Model { get { return Controller.Model; } }
        public CConfigSettings ConfigSettings { get { return CGlobalsLORSADEX.ConfigSettings; } }
        protected Window Owner { get { return App.Current.MainWindow; } }

        /// <summary>
        /// Inserts this view model's bindings at index 0, so they come before every list already
        /// present. If the same list instance is already there, nothing is added and no duplicate
        /// is created.
        /// </summary>
        public void AddInputBindings(List<List<InputBinding>> InputBindingsList)
        {
            if (!InputBindingsList.Contains(InputBindingList))
            {
                InputBindingsList.Insert(0, InputBindingList);
            }
        }
        /// <summary>
        /// Removes this instance's list by reference if it is present; otherwise it does nothing.
        /// </summary>
        public void RemoveInputBindings(List<List<InputBinding>> InputBindingsList)
        {
            if (InputBindingsList.Contains(InputBindingList))
            {
                InputBindingsList.Remove(InputBindingList);
            }
        }
    }
}
