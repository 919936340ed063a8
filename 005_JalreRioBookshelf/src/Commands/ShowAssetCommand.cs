using System;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.Commands {
	/// <summary>
	/// Opens a book, given as a recently viewed item or by its asset ID; it can always execute.
	/// </summary>
	public class ShowAssetCommand : ICommand {
		private MRecentItem	fItem;
		private int			fAssetID = -1;

		public ShowAssetCommand(MRecentItem item) {
			fItem = item;
			}

		public ShowAssetCommand(int assetID) {
			fAssetID = assetID;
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
			if (fItem != null)
				ViewManager.ShowAsset(fItem);
			else
				ViewManager.ShowAsset(fAssetID);
			}
		}
	}
