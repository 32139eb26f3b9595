using System;
using System.Windows.Input;

namespace TelsaVio.ViewModels;

/// <summary>
/// ICommand đơn giản, chạy một delegate, có thể kèm điều kiện cho phép chạy.
/// </summary>
public sealed class RelayCommand : ICommand
{
    private readonly Action<object?> _run;
    private readonly Func<object?, bool>? _can;

    public RelayCommand(Action<object?> run, Func<object?, bool>? can = null)
    {
        _run = run;
        _can = can;
    }

    public RelayCommand(Action run) : this(_ => run()) { }

    public event EventHandler? CanExecuteChanged
    {
        // Tied to CommandManager, so CanExecute is only re-read on a WPF requery or
        // InvalidateRequerySuggested.
        add => CommandManager.RequerySuggested += value;
        remove => CommandManager.RequerySuggested -= value;
    }

    /// <summary>
    /// With no predicate the command can always run.
    /// </summary>
    public bool CanExecute(object? parameter) => _can?.Invoke(parameter) ?? true;

    public void Execute(object? parameter) => _run(parameter);
}
