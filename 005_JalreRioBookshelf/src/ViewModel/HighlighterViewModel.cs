using System;
using System.Drawing;
using System.Windows.Media;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// One of the reader's highlighters (markers), as offered in the highlighter lists.
	/// </summary>
	public class HighlighterViewModel : ViewModelBase
	{
		public HighlighterViewModel(MMarker inMarker)
		{
			fMarker = inMarker;
		}

		public MMarker Highlighter { get { return fMarker; } }

		public string Label { get { return fMarker.Label; } }

		/// <summary>
		/// The marker's colour swatch, drawn when asked for.
		/// </summary>
		public ImageSource ColorBox
		{
			get
			{
				Bitmap icon = fMarker.GetColorBox(16, 0, 0, false) as Bitmap;
				return icon == null ? null : ImageResource.BitmapToBitmapSource(icon);
			}
		}

		public override string ToString() { return Label; }

		private readonly MMarker fMarker;
	}
}
