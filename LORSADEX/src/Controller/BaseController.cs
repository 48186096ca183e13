/*
 * Holds the primary controller and exposes its model to subclasses, with helpers to show an error
 * box titled with the model's title and to close the application.
 */
using lorsadex.Model;
using System.Windows;

namespace lorsadex.Controller
{
    public class BaseController
    {
        public BaseController(PrimaryController Controller)
        {
            this.Controller = Controller;
        }

        public PrimaryController Controller { get; private set; }
        public PrimaryModel Model { get { return Controller.Model; } }

        /// <summary>
        /// Read on each access, so it follows whichever window is the application's main window at
        /// that moment.
        /// </summary>
        protected Window Owner { get { return Application.Current.MainWindow; } }

        protected void NotifyError(string msg)
        {
            MessageBox.Show(msg, Model.Title, MessageBoxButton.OK, MessageBoxImage.Error);
        }
        protected void Close()
        {
            App.Close();
        }
    }
}
