/*
 * Wraps a task-returning delegate as an ICommand that cannot start a second run while one is
 * running. Execute checks CanExecute, sets isExecuting and raises CanExecuteChanged, then awaits
 * the task. A finally block clears the flag and raises the event again, so bound controls that
 * were greyed out for the run come back even when the task throws.
 */
using System;
using System.Threading.Tasks;
using System.Windows.Input;

namespace BRADETO.XamarinFormsUtils
{
    /// <summary>
    /// A command that runs a task. It cannot run again while the task is running.
    /// </summary>
    public class AsyncCommand : ICommand
    {
        private readonly Func<Task> execute;
        private readonly Func<bool> canExecute;
        private bool isExecuting;

        public event EventHandler CanExecuteChanged;

        public AsyncCommand(Func<Task> execute, Func<bool> canExecute = null)
        {
            this.execute = execute ?? throw new ArgumentNullException(nameof(execute));
            this.canExecute = canExecute;
        }

        public bool CanExecute(object parameter)
        {
            // A run in progress blocks execution whatever the optional predicate says; with no
            // predicate, only the running flag counts.
            return !isExecuting && (canExecute == null || canExecute());
        }

        public async void Execute(object parameter)
        {
            if (!CanExecute(parameter))
                return;
            isExecuting = true;
            RaiseCanExecuteChanged();
            try
            {
                await execute();
            }
            finally
            {
                isExecuting = false;
                RaiseCanExecuteChanged();
            }
        }

        public void RaiseCanExecuteChanged()
        {
            CanExecuteChanged?.Invoke(this, EventArgs.Empty);
        }
    }
}
