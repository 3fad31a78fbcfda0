/*
 * An ICommand that runs the delegates it was given at construction. CanExecuteChanged is forwarded
 * to CommandManager.RequerySuggested, so WPF decides when to ask CanExecute again.
 */
using System;
using System.Windows.Input;

public sealed class RelayCommand : ICommand
{
    private readonly Action<object> _exAction;

    private readonly Predicate<object> _canEx;

    public RelayCommand(Action<object> exAction)
        : this(exAction, null)
    {
    }

    public RelayCommand(Action<object> exAction, Predicate<object> canEx)
    {
        // A null action is rejected here, so Execute never calls a null delegate.
        if (exAction == null)
        {
            throw new ArgumentNullException("Execute");
        }
        _exAction = exAction;
        _canEx = canEx;
    }

    public bool CanExecute(object parameter)
    {
        // With no predicate the command can always execute.
        bool result = _canEx == null || _canEx(parameter);
        return result;
    }

    public event EventHandler CanExecuteChanged
    {
        add
        {
            CommandManager.RequerySuggested += value;
        }
        remove
        {
            CommandManager.RequerySuggested -= value;
        }
    }

    public void Execute(object parameter)
    {
        _exAction(parameter);
    }
}
