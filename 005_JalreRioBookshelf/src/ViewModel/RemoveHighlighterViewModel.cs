/*
 * Prepares the choice offered when a marker is being removed: a warning label with the marker's
 * highlight count and label, and a list of other normal or shared markers that its highlights can
 * move to. The constructor builds the label, fills the list and preselects its first entry.
 * TransferHighlights then moves the highlights to the chosen marker, or to MMarker.ActiveMarker
 * when the list was empty.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Text;
using JalreRio.Bookshelf.Base;
using JalreRio.Mvvm;

namespace JalreRio.Bookshelf.ViewModel
{
	public class RemoveHighlighterViewModel
		: ViewModelBase
	{
		public RemoveHighlighterViewModel ( MMarker marker )
		{
			fMarker = marker;
			// Labels longer than 20 characters are cut to their first 18, so a 25-character label
			// shows only characters 0 to 17.
			if ( marker.Label.Length > 20 )
			{
				Label = string.Format ( UIAssets.GetString ( "RemoveHighlighterWarningLabel1" ), marker.HighlightCount, marker.Label.Substring ( 0, 18 ) );
			}
			else
			{
				Label = string.Format ( UIAssets.GetString ( "RemoveHighlighterWarningLabel2" ), marker.HighlightCount, marker.Label );
			}
			LoadHighlighterList ( marker.ID );
		}

		public string Label { get; set; }
		public ReadOnlyCollection<HighlighterViewModel> Highlighters { get; set; }

		public HighlighterViewModel HighlighterChoice
		{
			get
			{
				return fHighlightChoice;
			}
			set
			{
				// The type test rejects null, so once a choice is set this setter cannot clear it.
				// Both notifications fire because HighlighterChoiceText is derived from the
				// choice.
				if ( value is HighlighterViewModel && value != fHighlightChoice )
				{
					fHighlightChoice = value;
					NotifyPropertyChanged ( sfHighlighterChoiceChangedEventArgs );
					NotifyPropertyChanged ( sfHighlighterChoiceTextChangedEventArgs );
				}
			}
		}

		public string HighlighterChoiceText
		{
			get
			{
				if (fHighlightChoice != null)
				{
					return fHighlightChoice.Label;
				}
				return string.Empty;
			}
		}

		public void TransferHighlights ( )
		{
			if ( HighlighterChoice != null )
			{
				fMarker.MigrateHighlights ( HighlighterChoice.Highlighter );
			}
			else
			{
				// With no choice, the highlights go to the active marker, which is disposed here
				// once they have moved.
				var active = MMarker.ActiveMarker;
				fMarker.MigrateHighlights ( active );
				active.Dispose ( );
			}
		}

		#region Helper Methods

		private void LoadHighlighterList ( string excludeID )
		{
			var highlightVMs = new List<HighlighterViewModel> ( );
			var highlighters = MMarker.GetMarkers ( );
			foreach (MMarker marker in highlighters)
			{
				if (marker.IsNormal || marker.IsShared )
				{
					if ( !( excludeID.Equals ( marker.ID ) ) )
					{
						highlightVMs.Add ( new HighlighterViewModel ( marker ) );
						continue;
					}
				}
				// Markers that are not offered, including the one being removed, are disposed
				// here; offered markers are handed to their HighlighterViewModel instead.
				marker.Dispose ( );
			}
			Highlighters = new ReadOnlyCollection<HighlighterViewModel> ( highlightVMs );
			this.HighlighterChoice = highlightVMs.Count > 0 ? highlightVMs [ 0 ] : null;
		}
		#endregion


		#region Private Members

		private MMarker fMarker;

		private static PropertyChangedEventArgs sfHighlighterChoiceChangedEventArgs = ObservableHelper.CreateArgs<RemoveHighlighterViewModel> ( x => x.HighlighterChoice );
		private HighlighterViewModel fHighlightChoice;
		private static PropertyChangedEventArgs sfHighlighterChoiceTextChangedEventArgs = ObservableHelper.CreateArgs<RemoveHighlighterViewModel> ( x => x.HighlighterChoiceText );

		#endregion
	}
}
