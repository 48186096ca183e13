/*
 * Abstract base for each data-view controller, tying its view model's input bindings to
 * visibility: Show adds them and Hide removes them, and subclasses override both to add their own
 * work before or after.
 */
using lorsadex.ViewModel;
using System.Collections.Generic;

namespace lorsadex.Controller
{
    public abstract class DataBaseController : BaseController
    {
        public DataBaseController(PrimaryController Controller)
            : base(Controller)
        {
        }

        public DataBaseVM DataBaseVM { get; protected set; }

        public virtual void Hide(List<List<System.Windows.Input.InputBinding>> InputBindingsList)
        {
            DataBaseVM.RemoveInputBindings(InputBindingsList);
        }

        public virtual void Show(List<List<System.Windows.Input.InputBinding>> InputBindingsList)
        {
            DataBaseVM.AddInputBindings(InputBindingsList);
        }

        public abstract void RaiseCanExecuteChanged();
        public abstract void SetFocus();
        public abstract void ShowNotes();
    }
}
