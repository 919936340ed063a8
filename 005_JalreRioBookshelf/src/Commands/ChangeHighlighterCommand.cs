using System;
using System.Collections;
using System.Collections.Generic;
using System.Windows.Input;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.Commands {
	/// <summary>
	/// Moves one or more highlights to the highlighter with the given id.
	/// </summary>
	public class ChangeHighlighterCommand : ICommand {
		private readonly string				fMarkerID;
		private readonly List<MAnnotation>	fAnnotations = new List<MAnnotation>();

		public ChangeHighlighterCommand(string markerID) {
			fMarkerID = markerID;
			}

		public ChangeHighlighterCommand(MAnnotation annotation, string markerID) : this(markerID) {
			AddAnnotation(annotation);
			}

		public void AddAnnotation(MAnnotation annotation) {
			if(annotation != null)
				fAnnotations.Add(annotation);
			}

		public bool CanExecute(object parameter) {
			return fAnnotations.Count > 0;
			}

		public event EventHandler CanExecuteChanged {
			add { CommandManager.RequerySuggested += value; }
			remove { CommandManager.RequerySuggested -= value; }
			}

		/// <summary>
		/// Subscribed highlights belong to their publisher and are left as they are.
		/// </summary>
		public void Execute(object parameter) {
			MMarker marker = HideHighlighterCommand.FindMarker(fMarkerID);
			if(marker == null)
				return;
			foreach(MAnnotation a in fAnnotations) {
				if(!a.IsSubscribed)
					a.Marker = marker;
				}
			}
		}
	}
