/*
 * Adapts an MMenuItem to WPF's ICommand. It can always execute, and executing calls the item's
 * Execute. CanExecuteChanged rides on CommandManager.RequerySuggested, so bound controls requery
 * whenever WPF does.
 */
using System;
using JalreRio.Bookshelf.Base;
using System.Windows.Input;

namespace JalreRio.Bookshelf.Commands
{
    public class MenuCommand : ICommand
    {
        public MenuCommand(MMenuItem inItem)
        {
            fMenuItem = inItem;
        }

        #region Member Variables

        MMenuItem fMenuItem;

        #endregion
        #region ICommand Members

        /// <summary>
        /// Always true, and the parameter is ignored here and in Execute.
        /// </summary>
        bool ICommand.CanExecute(object parameter)
        {
            return true;
        }

        public event EventHandler CanExecuteChanged
        {
            add { CommandManager.RequerySuggested += value; }
            remove { CommandManager.RequerySuggested -= value; }
        }

        void ICommand.Execute(object parameter)
        {
            fMenuItem.Execute();
        }

        #endregion
    }
}
