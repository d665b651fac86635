using System;
using System.Windows.Input;

namespace R3.Avalanche.Controls
{
    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand<T> : ICommand
    {
        #region Fields
        
        readonly Action<T> _execute;
        readonly Predicate<T> _canExecute;
        #endregion // Fields

        #region Constructors
        
        /// <summary>
        /// A null canExecute means the command can always execute.
        /// </summary>
        public RelayCommand(Action<T> execute) : this(execute, null)
        {
        }

        /// <summary>
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action<T> execute, Predicate<T> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            try
            {
                // If the parameter can't be cast to T, the command reports false instead of
                // throwing.
                return _canExecute == null ? true : _canExecute((T)parameter);
            }
            catch (InvalidCastException)
            {
                return false;
            }
        }

        /// <summary>
        /// This event is raised only through RaiseCanExecuteChanged. Bound controls refresh their
        /// enabled state only when the owner calls it.
        /// </summary>
        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // Execute does not re-check CanExecute. An InvalidCastException from the cast
            // propagates here.
            _execute((T)parameter);
        }

        public void RaiseCanExecuteChanged() {

            // The event arguments are null, not EventArgs.Empty, so handlers must not dereference
            // them.
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, null);
        }

        #endregion // ICommand Members
    }

    /// <summary>
    /// A command whose sole purpose is to 
    /// relay its functionality to other
    /// objects by invoking delegates. The
    /// default return value for the CanExecute
    /// method is 'true'.
    /// </summary>
    public class RelayCommand : ICommand
    {
        #region Fields

        readonly Action _execute;
        readonly Func<bool> _canExecute;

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
        /// Creates a new command with conditional execution.
        /// </summary>
        /// <param name="execute">The execution logic.</param>
        /// <param name="canExecute">The execution status logic.</param>
        public RelayCommand(Action execute, Func<bool> canExecute)
        {
            if (execute == null)
                throw new ArgumentNullException("execute");

            _execute = execute;
            _canExecute = canExecute;
        }
        #endregion // Constructors

        #region ICommand Members

        [System.Diagnostics.DebuggerStepThrough]
        public bool CanExecute(object parameter)
        {
            // The parameter is ignored. Only the Func<bool> decides.
            return _canExecute == null ? true : _canExecute();
        }

        public event EventHandler CanExecuteChanged;

        public void Execute(object parameter)
        {
            // The parameter is ignored, and CanExecute is not re-checked.
            _execute();
        }

        public void RaiseCanExecuteChanged()
        {
            if (CanExecuteChanged != null)
                CanExecuteChanged(this, null);
        }

        #endregion // ICommand Members
    }
}
