using System;
using System.Windows;
using System.Windows.Automation.Peers;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Shapes;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// Interaction logic for VisualRating.xaml
	/// </summary>
	public partial class VisualRating : UserControl
	{
		/// <summary>
		/// Constructor...
		/// </summary>
		public VisualRating ()
		{
			// The XAML starts every star unselected. That matches the default Rating of 0, for
			// which the change callback never runs.
			this.InitializeComponent();
		}

		#region Dependency Properties

		// -----------------------------------------
		// Rating Property...
		//

		public static readonly DependencyProperty RatingProperty = DependencyProperty.Register ( "Rating", typeof ( int ), typeof ( VisualRating ), new FrameworkPropertyMetadata ( 0, FrameworkPropertyMetadataOptions.BindsTwoWayByDefault, new PropertyChangedCallback ( RatingValueChanged ) ) );

		/// <summary>
		/// Accesses the Rating Property, automatically forcing
		/// the value into the allowed range 0..5...
		/// </summary>
		public int Rating
		{
			get
			{
				return ( Int32 ) this.GetValue ( RatingProperty );
			}
			set
			{
				// The clamp keeps the stored value within 0..5 when it is set through this
				// property.
				if ( value < 0 )
				{
					this.SetValue ( RatingProperty, 0 );
				}
				else if ( value > 5 )
				{
					this.SetValue ( RatingProperty, 5 );
				}
				else
				{
					this.SetValue ( RatingProperty, value );
				}
			}
		}

		/// <summary>
		/// Handles changes on the RatingProperty dependency property...
		/// This sets up the Visual state and restores the styles to be
		/// the correct visual appearance based on the property value...
		/// </summary>
		/// <param name="sender">The control that was changed, a VisualRating control</param>
		/// <param name="e">The changed event describing the property changed</param>
		static private void RatingValueChanged ( DependencyObject sender, DependencyPropertyChangedEventArgs e )
		{
			VisualRating ratingCtrl = sender as VisualRating;

			// Cause the visual appearance to be changed based on the current rating value...
			//
			ratingCtrl.RefreshStyles ();
		}

		#endregion

		#region Private Event Handlers

		/// <summary>
		/// Handles the MouseLeave method...
		/// This causes the visual state to be restored for the control
		/// </summary>
		/// <param name="sender">The control that was changed, a VisualRating control</param>
		/// <param name="e">The mouse event describing the mouse state</param>
		private void OnMouseLeave ( object sender, MouseEventArgs e )
		{
			// Restore back to the original rating setting...
			//
			this.RefreshStyles ();
		}

		/// <summary>
		/// Handles the MouseEnter event...
		/// This method causes the visual state of the control to change based on the
		/// position of the mouse...
		/// </summary>
		/// <param name="sender">The control that was changed, a VisualRating control</param>
		/// <param name="e">The mouse event describing the mouse state</param>
		private void OnMouseEnter ( object sender, MouseEventArgs e )
		{
			// Get the control the mouse is over...
			//
			string ratingName = ( ( Path ) e.Source ).Name;

			bool hoverComplete = false;

			foreach ( Path path in RatingPanel.Children )
			{
				// If we are past the desired name, deal with the unselectedStyle...
				//
				if ( hoverComplete )
				{
					path.Style = ( Style ) this.Resources [ "UnselectedStyle" ];
				}
				else
				{
					path.Style = ( Style ) this.Resources [ "HoverStyle" ];
				}

				// Have we reached the control the mouse is over?  Check at the end of the loop
				// this insures that the hover color is applied...
				//
				if ( path.Name == ratingName )
				{
					// The flag is set after styling, so the hovered star and all stars before it
					// get HoverStyle.
					hoverComplete = true;
				}
			}
		}

		/// <summary>
		/// Handles the MouseLeftButtonUp event...
		/// This method allows the user to adjust the stored value of the rating...
		/// </summary>
		/// <param name="sender">The control that was changed, a VisualRating control</param>
		/// <param name="e">The mouse event describing the mouse state</param>
		private void OnMouseLeftButtonUp ( object sender, MouseButtonEventArgs e )
		{
			// Get the rating name...
			//
			string ratingName = ( ( Path ) e.Source ).Name;

			// Get the last character of the rating name...
			//
			string digit = ratingName.Substring ( ratingName.Length - 1 );

			// The last character of the star's name is the rating, so "RatingValue4" sets 4. Names
			// must end in a single digit 1..5. If the value is unchanged, RefreshStyles does not
			// run and the hover styles stay until the mouse leaves.
			this.Rating = Convert.ToInt32 ( digit );
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Restores the visual state based on the current rating value...
		/// </summary>
		private void RefreshStyles ()
		{
			// The name built here must match a Path name in the XAML for the selection to stop at
			// the right star.
			string ratingValue = "RatingValue" + this.Rating;

			bool selected = false;

			// Every child of RatingPanel must be a Path, or this cast throws.
			foreach ( Path path in RatingPanel.Children )
			{
				// With Rating 0 no name matches, so this check keeps every star unselected.
				if ( selected || ( this.Rating == 0 ) )
				{
					// Mark this as unselected...
					//
					path.Style = ( Style ) this.Resources [ "UnselectedStyle" ];
				}
				else
				{
					path.Style = ( Style ) this.Resources [ "SelectedStyle" ];
				}

				// Check for the end of the selection...
				//
				if ( path.Name == ratingValue )
				{
					// The flag is set after styling, so the matching star stays selected. With
					// Rating 3, stars 1 to 3 are gold and 4 to 5 unselected.
					selected = true;
				}
			}

		}

		#endregion


		/// <summary>
		/// Returns class-specific System.Windows.Automation.Peers.AutomationPeer subclass
		/// to handle accessibility...
		/// </summary>
		/// <returns>An AutomationPeer subclass that is designed to provide UIA accessibility</returns>
		protected override AutomationPeer OnCreateAutomationPeer ()
		{
			return new VisualRatingAutomationPeer ( this );
		}
	}
}
