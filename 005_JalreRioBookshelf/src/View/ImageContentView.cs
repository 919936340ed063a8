using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Data;
using System.Windows.Media;

namespace JalreRio.Bookshelf.View
{
	/// <summary>
	/// An image window's picture (ImageContentViewModel.Image) at the view model's zoom, scrolled
	/// when larger than the window.
	/// </summary>
	public class ImageContentView : UserControl
	{
		public ImageContentView()
		{
			Image image = new Image { Stretch = Stretch.None };
			image.SetBinding(Image.SourceProperty, new Binding("Image"));
			ScaleTransform zoom = new ScaleTransform();
			BindingOperations.SetBinding(zoom, ScaleTransform.ScaleXProperty, new Binding("Zoom"));
			BindingOperations.SetBinding(zoom, ScaleTransform.ScaleYProperty, new Binding("Zoom"));
			image.LayoutTransform = zoom;
			Content = new ScrollViewer
			{
				HorizontalScrollBarVisibility = ScrollBarVisibility.Auto,
				VerticalScrollBarVisibility = ScrollBarVisibility.Auto,
				Content = image
			};
		}
	}
}
