/*
 * Shows a cover image 128 units high above a centred, wrapped title; both are filled only through
 * the SimpleLayout property.
 */
using System;
using System.Windows;
using System.Windows.Controls;

using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// The cover of the open book in the navigation pane: its picture and title.
	/// </summary>
	public class SimpleLayoutView : UserControl
	{
		public SimpleLayoutView()
		{
			fImage = new Image { Height = 128, Margin = new Thickness(4) };
			fTitle = new TextBlock { TextWrapping = TextWrapping.Wrap, TextAlignment = TextAlignment.Center, Margin = new Thickness(4, 0, 4, 4) };
			StackPanel panel = new StackPanel();
			panel.Children.Add(fImage);
			panel.Children.Add(fTitle);
			Content = panel;
		}

		public MCoverViewLayout SimpleLayout
		{
			get { return fLayout; }
			set
			{
				// Null clears both the title and the image; otherwise the image comes from
				// ImageResource by the layout's URL, at large size with the book icon kind.
				fLayout = value;
				fTitle.Text = value == null ? string.Empty : value.Title;
				fImage.Source = value == null ? null : ImageResource.Instance.GetImage(value.URL, NavTreeIcon.BookIcon, IconSize.LARGE);
			}
		}

		private MCoverViewLayout fLayout;
		private readonly Image fImage;
		private readonly TextBlock fTitle;
	}
}
