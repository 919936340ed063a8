using System;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.Commands {
	/// <summary>
	/// Hides the highlights of the highlighter with the given id.
	/// </summary>
	public class HideHighlighterCommand : ICommand {
		private readonly string fMarkerID;

		public HideHighlighterCommand(string markerID) {
			fMarkerID = markerID;
			}

		public bool CanExecute(object parameter) {
			return !string.IsNullOrEmpty(fMarkerID);
			}

		public event EventHandler CanExecuteChanged {
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
			}

		public void Execute(object parameter) {
			MMarker marker = FindMarker(fMarkerID);
			if(marker != null)
				marker.Visible = false;
			}

		/// <summary>
		/// The marker with that id, or null; the other markers of the list are disposed.
		/// </summary>
		internal static MMarker FindMarker(string markerID) {
			MMarker found = null;
			foreach(MMarker m in MMarker.GetMarkers()) {
				if(found == null && m.ID.Equals(markerID))
					found = m;
				else
					m.Dispose();
				}
			return found;
			}
		}
	}
