/*
 * Shows one picture in its own window: either a book figure, drawn through the figure and its
 * book, or a file or URL loaded as a bitmap. The image is built on the first read of Image and
 * cached in an untyped field. Zoom is clamped between 0.1 and 8, and the three commands change it
 * by a factor of 1.25 or reset it to 1. Closing the view disposes the figure and drops the cached
 * image.
 */
using System;
using System.Diagnostics;
using System.Windows;
using System.Windows.Input;
using System.Windows.Media;
using System.Windows.Media.Imaging;

using JalreRio.Mvvm;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf.ViewModel
{
	/// <summary>
	/// An image shown in its own window: a book figure, or a picture given by file path or URL;
	/// zoomed in steps around actual size.
	/// </summary>
	public class ImageContentViewModel : ViewModelBase
	{
		/// <summary>
		/// Each zoom step multiplies or divides by 1.25, so two zoom-ins from 1.0 give 1.5625.
		/// </summary>
		private const double kZoomStep = 1.25, kZoomMin = 0.1, kZoomMax = 8.0;

		/// <summary>
		/// Both public constructors start here, at actual size with the toolbar shown.
		/// </summary>
		private ImageContentViewModel()
		{
			fZoom = 1.0;
			ShowToolbar = true;
		}

		public ImageContentViewModel(MLormeFen inBook, MFigure inFigure) : this()
		{
			fBook = inBook;
			fFigure = inFigure;
			// For a figure, Source holds the book's URL rather than a picture path.
			fSource = inBook.URL;
			fTitle = string.IsNullOrEmpty(inFigure.Title) ? inBook.Title : inFigure.Title;
		}

		public ImageContentViewModel(string src, bool isURL) : this()
		{
			fSource = src;
			fIsURL = isURL;
			fTitle = src;
		}

		public MLormeFen LormeFen { get { return fBook; } }

		public MFigure Figure { get { return fFigure; } }

		public string Source { get { return fSource; } }

		public string Title { get { return fTitle + " - " + Brand.Instance.BrandName; } }

		/// <summary>
		/// Made on first use and kept; null when the picture can't be read.
		/// </summary>
		public ImageSource Image
		{
			get
			{
				if (fImage == null)
				{
					try
					{
						if (fFigure != null)
						{
							System.Drawing.Bitmap b = fFigure.GetImage(fBook) as System.Drawing.Bitmap;
							fImage = b == null ? null : ImageResource.BitmapToBitmapSource(b);
						}
						else if (!string.IsNullOrEmpty(fSource))
						{
							// A relative file path is made absolute first, because a relative
							// string would not parse as a Uri.
							fImage = new BitmapImage(fIsURL ? new Uri(fSource) : new Uri(System.IO.Path.GetFullPath(fSource)));
						}
					}
					catch (Exception e)
					{
						// A failure leaves fImage null, so the next read of Image tries again.
						Trace.WriteLineIf(Constants.TSwitch.TraceError, e + "\n" + e.StackTrace, Constants.Exceptions);
					}
				}
				return fImage as ImageSource;
			}
		}

		public bool ShowToolbar
		{
			get { return fShowToolbar; }
			set
			{
				if (fShowToolbar != value)
				{
					fShowToolbar = value;
					OnPropertyChanged("ShowToolbar");
				}
			}
		}

		/// <summary>
		/// Scale of the shown image; 1 is actual size.
		/// </summary>
		public double Zoom
		{
			get { return fZoom; }
			set
			{
				// The value is clamped before the comparison, so setting 10 stores 8.
				value = Math.Max(kZoomMin, Math.Min(kZoomMax, value));
				if (fZoom != value)
				{
					fZoom = value;
					OnPropertyChanged("Zoom");
				}
			}
		}

		public ICommand ZoomInCommand
		{
			// Zooming in from 7 gives 8.75, which is clamped to 8, and the command is then
			// disabled.
			get { return fZoomInCommand ?? (fZoomInCommand = new RelayCommand(p => Zoom = fZoom * kZoomStep, p => fZoom < kZoomMax)); }
		}

		public ICommand ZoomOutCommand
		{
			get { return fZoomOutCommand ?? (fZoomOutCommand = new RelayCommand(p => Zoom = fZoom / kZoomStep, p => fZoom > kZoomMin)); }
		}

		public ICommand ZoomActualCommand
		{
			get { return fZoomActualCommand ?? (fZoomActualCommand = new RelayCommand(p => Zoom = 1.0)); }
		}

		public void CopyImageToClipboard()
		{
			try
			{
				BitmapSource b = Image as BitmapSource;
				if (b != null)
					Clipboard.SetImage(b);
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e + "\n" + e.StackTrace, Constants.Exceptions);
			}
		}

		protected override void OnViewClosed()
		{
			if (fFigure != null)
				fFigure.Dispose();
			// The figure is disposed here, so this model owns the figure it was given.
			fImage = null;
		}

		private readonly MLormeFen fBook;
		private readonly MFigure fFigure;
		private readonly string fSource;
		private readonly bool fIsURL;
		private readonly string fTitle;
		// Held as object so the class loads where no WPF imaging types exist.
		private object fImage;
		private bool fShowToolbar;
		private double fZoom;
		private RelayCommand fZoomInCommand, fZoomOutCommand, fZoomActualCommand;
	}
}
