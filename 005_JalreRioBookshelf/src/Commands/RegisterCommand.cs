/*
 * An ICommand that raises its Register event when executed, and counts as executable only while
 * Register has at least one subscriber.
 */
using System;
using System.Windows.Input;

namespace JalreRio.Bookshelf.Commands
{
    public class RegisterCommand : ICommand
    {
        public event EventHandler<EventArgs> Register;

        #region ICommand Members

        public bool CanExecute(object parameter)
        {
            return Register != null;
        }

        /// <summary>
        /// Adding or removing a Register subscriber does not notify bound controls by itself. They
        /// pick up the change at WPF's next RequerySuggested.
        /// </summary>
        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        public void Execute(object parameter)
        {
            if (Register != null)
                Register(this, EventArgs.Empty);
        }

        #endregion
    }
}
