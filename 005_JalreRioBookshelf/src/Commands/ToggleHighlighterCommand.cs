/*
 * Shows or hides every highlighter whose ID matches the one given, working on the marker list from
 * MMarker.GetMarkers. The command is disabled when the ID is null or empty.
 */
using System;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.Commands {
	/// <summary>
	/// Shows or hides the highlights of one highlighter (marker), given by its ID.
	/// </summary>
	public class ToggleHighlighterCommand : ICommand {
		private readonly string fMarkerID;

		public ToggleHighlighterCommand(string markerID) {
			fMarkerID = markerID;
			}

		public bool CanExecute(object parameter) {
			return( !String.IsNullOrEmpty(fMarkerID));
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
			foreach (MMarker marker in MMarker.GetMarkers()) {
				if (marker.ID.Equals(fMarkerID))
					marker.Visible = !marker.Visible;
				// Each marker in the list is disposed once it has been checked, the toggled one
				// included, so none are kept after Execute.
				marker.Dispose();
				}
			}
		}
	}
