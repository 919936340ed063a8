/*
 * Opens the element with the URL and id given at construction, ignoring the command parameter; it
 * is always enabled.
 */
using System;
using System.Windows.Input;

namespace JalreRio.Bookshelf.Commands {
	public class ShowElementCommand : ICommand {
		private int			fID;
		private string		fURL;

		public ShowElementCommand(string url, int id) {
			fURL = url;
			fID  = id;
			}

		public bool CanExecute(object parameter) {
			return( true);
			}

		public event EventHandler CanExecuteChanged {
			add {
				CommandManager.RequerySuggested += value;
				}
			remove {
				CommandManager.RequerySuggested -= value;
				}
			}

		public void Execute(object parameter) {
            ViewManager.ShowElement(fURL, fID, false);
			}
		}
	}
