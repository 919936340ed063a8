using System;
using System.Windows.Input;

namespace JalreRio.Bookshelf.Commands {
	/// <summary>
	/// Asks the bookshelf to select a collection: raises the static ShowCategory event with this
	/// command as sender, so listeners read CategoryID.
	/// </summary>
	public class ShowCategoryCommand : ICommand {
		public static event EventHandler<EventArgs> ShowCategory;

		public ShowCategoryCommand(int categoryID) {
			CategoryID = categoryID;
			}

		public int CategoryID { get; private set; }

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
			ViewManager.ShowBookshelf();
			EventHandler<EventArgs> handler = ShowCategory;
			if (handler != null)
				handler(this, EventArgs.Empty);
			}
		}
	}
