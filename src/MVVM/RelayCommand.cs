using TelteRo;
using System;
using System.Windows.Input;

namespace TelteRo.MVVM
{
  /// <summary>
  /// Command for MVVM infrastructure.
  /// Source could be found here: http://msdn.microsoft.com/en-us/magazine/dd419663.aspx#id0090030 MSDN library. 
  /// </summary>
  /// <typeparam name="T">Parameter type</typeparam>
  public class RelayCommand<T> : ICommand
  {
    #region Fields

    private readonly Predicate<T> canExecute;
    private readonly Action<T> execute;

    #endregion // Fields

    #region Constructors

    /// <summary>
    /// Creates a new command that can always execute.
    /// </summary>
    /// <param name="execute">The execution logic.</param>
    public RelayCommand(Action<T> execute) : this(execute, null)
    {
    }

    /// <summary>
    /// Creates a new command.
    /// </summary>
    /// <param name="execute">The execution logic.</param>
    /// <param name="canExecute">The execution status logic.</param>
    public RelayCommand(Action<T> execute, Predicate<T> canExecute)
    {
      // execute is required. canExecute may be null, which means the command is always enabled.
      Check.ThrowIfArgIsNull(execute, "execute");
      this.execute = execute;
      this.canExecute = canExecute;
    }

    #endregion // Constructors

    #region ICommand Members

    /// <summary>
    /// Occurs when changes occur that affect whether or not the command should execute.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      // Handlers are forwarded to CommandManager.RequerySuggested, so CanExecute is queried again
      // whenever WPF suggests a requery, not when this command's own state changes.
      // RequerySuggested holds its handlers weakly, so a subscriber must keep its own reference to
      // the handler.
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    /// <summary>
    /// Method determines whether the command can execute in its current state.
    /// </summary>
    /// <param name="parameter">Data used by the command.</param>
    /// <returns>true if canExecute is not set, otherwise return canExecute value.</returns>
    [System.Diagnostics.DebuggerStepThrough]
    public bool CanExecute(object parameter)
    {
      // The parameter is cast to T, so a parameter of another type throws InvalidCastException. A
      // null parameter throws only when T is a non-nullable value type.
      return this.canExecute == null || this.canExecute((T)parameter);
    }

    /// <summary>
    /// Method is used when invoking the command.
    /// It runs the logic encapsulated in the execute method.
    /// </summary>
    /// <param name="parameter">Data used by the command.</param>
    public void Execute(object parameter)
    {
      this.execute((T)parameter);
    }

    #endregion // ICommand Members
  }

  /// <summary>
  /// Command for MVVM infrastructure.
  /// Source could be found here: http://msdn.microsoft.com/en-us/magazine/dd419663.aspx#id0090030 MSDN library. 
  /// </summary>
  public class RelayCommand : ICommand
  {
    #region Fields

    private readonly Func<bool> canExecute;
    private readonly Action execute;

    #endregion // Fields

    #region Constructors

    /// <summary>
    /// Creates a new command that can always execute.
    /// </summary>
    /// <param name="execute">The execution logic.</param>
    public RelayCommand(Action execute) : this(execute, null)
    {
    }

    /// <summary>
    /// Creates a new command.
    /// </summary>
    /// <param name="execute">The execution logic.</param>
    /// <param name="canExecute">The execution status logic.</param>
    public RelayCommand(Action execute, Func<bool> canExecute)
    {
      Check.ThrowIfArgIsNull(execute, "execute");
      this.execute = execute;
      this.canExecute = canExecute;
    }

    #endregion // Constructors

    #region ICommand Members

    /// <summary>
    /// Occurs when changes occur that affect whether or not the command should execute.
    /// </summary>
    public event EventHandler CanExecuteChanged
    {
      // Handlers are forwarded to CommandManager.RequerySuggested, so re-evaluation follows WPF's
      // global requery and not this command.
      add { CommandManager.RequerySuggested += value; }
      remove { CommandManager.RequerySuggested -= value; }
    }

    /// <summary>
    /// Method determines whether the command can execute in its current state.
    /// </summary>
    /// <param name="parameter">Data used by the command.</param>
    /// <returns>true if canExecute is not set, otherwise return canExecute value.</returns>
    [System.Diagnostics.DebuggerStepThrough]
    public bool CanExecute(object parameter)
    {
      // The parameter is ignored by this non-generic command.
      return this.canExecute == null || this.canExecute();
    }

    /// <summary>
    /// Method is used when invoking the command.
    /// It runs the logic encapsulated in the execute method.
    /// </summary>
    /// <param name="parameter">Data used by the command.</param>
    public void Execute(object parameter)
    {
      // Execute does not consult canExecute. Bound controls check CanExecute before calling it.
      this.execute();
    }

    #endregion // ICommand Members
  }
}
