/*
 * Wraps a pair of delegates as a WPF ICommand with a bindable enabled flag. The explicit
 * ICommand.CanExecute asks OnCanExecute when it is set and caches the answer in the CanExecute
 * property, whose setter raises CanExecuteChanged only when the value actually changes. Execute
 * does nothing while OnExecute is null.
 */
using lorsadex.data.common;
using System;
using System.Windows.Input;

namespace lorsadex.Common
{
  public class SimpleCommand : CNotifyPropertyChanged, ICommand
  {
    //Raise Can Execute Changed
    public event EventHandler? CanExecuteChanged;
    public void RaiseCanExecuteChanged()
    {
      // With no subscribers the check runs again instead, so the cached CanExecute value still
      // follows the predicate.
      if (CanExecuteChanged == null)
      {
        ((ICommand)this).CanExecute(null);
      }
      else
        CanExecuteChanged(this, EventArgs.Empty);
    }

    private bool canExecute;
    public bool CanExecute
    {
      get => canExecute;
      set
      {
        if (canExecute != value)
        {
          SetProperty(ref canExecute, value);
          RaiseCanExecuteChanged();
        }
      }
    }

    private string textGesture;
    public string TextGesture
    {
      get => textGesture;
      set { SetProperty(ref textGesture, value); }
    }

    public Predicate<object>? OnCanExecute { get; set; }
    public Action<object>? OnExecute { get; set; }

    public SimpleCommand()
    {
      OnCanExecute = null;
      OnExecute = null;
      canExecute = true;
    }

    /// <summary>
    /// canExecute is set after this(), so it overrides the default of true.
    /// </summary>
    public SimpleCommand(Action<object>? onExecute, bool canExecute = true) : this()
    {
      OnExecute = onExecute;
      this.canExecute = canExecute;
    }

    #region ICommand
    bool ICommand.CanExecute(object? parameter)
    {
      if (OnCanExecute != null)
      {
        var b = OnCanExecute(parameter);
        CanExecute = b;
        return b;
      }
      return CanExecute;
    }

    void ICommand.Execute(object? parameter)
    {
      if (OnExecute != null)
      {
        OnExecute(parameter);
      }
    }
    #endregion
  }
}
