/*
 * Plays media in a window built from a MovieContentViewModel and QTWindowView pair. Each public
 * constructor makes that pair for one kind of source and hands both to the private constructor.
 * When the window loads, it is resized around the movie and playback starts. When it closes, the
 * view is disposed and the DataContext cleared.
 */
using System;
using System.Windows;
using System.Windows.Data;

using JalreRio.Bookshelf.Base;
using JalreRio.Bookshelf.View;
using JalreRio.Bookshelf.ViewModel;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// Plays a movie or sound (a book figure, a file, a link or a container asset) in its own
	/// window, sized to the movie once it is loaded.
	/// </summary>
	public class MovieWindow : Window
	{
		private MovieWindow(MovieContentViewModel inVM, QTWindowView inView)
		{
			DataContext = inVM;
			fView = inView;
			Content = inView;
			Width = 480;
			Height = 360;
			// The window title follows the view model's Title.
			SetBinding(TitleProperty, new Binding("Title"));
			fStateInfo = new PersistState(this, "MovieWindow");
			Loaded += OnLoaded;
		}

		public MovieWindow(MOFileRef inFile, string inTitle) : this(new MovieContentViewModel(inFile, inTitle), new QTWindowView(inFile)) { }

		public MovieWindow(string href) : this(new MovieContentViewModel(href), new QTWindowView(href)) { }

		public MovieWindow(MLormeFen inBook, MFigure inFigure) : this(new MovieContentViewModel(inBook, inFigure), new QTWindowView(inBook, inFigure)) { }

		public MovieWindow(MMovieLoader inLoader, string inTitle) : this(new MovieContentViewModel(inLoader, inTitle), new QTWindowView(inLoader)) { }

		private void OnLoaded(object sender, RoutedEventArgs e)
		{
			ViewManager.CheckRenderMode(this);
			// A FullMovieWidth of zero or less leaves the default 480 by 360 size.
			if (fView.FullMovieWidth > 0)
			{
				// The frame size is what the window has beyond the view. For example, ActualWidth
				// 480 and view width 464 leave 16, so a 640 wide movie gives Width 656. The height
				// also adds the controller bar.
				Width = fView.FullMovieWidth + (ActualWidth - fView.ActualWidth);
				Height = fView.FullMovieHeight + fView.ControllerBarHeight + (ActualHeight - fView.ActualHeight);
			}
			fView.Play();
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			// The view is disposed after base.OnClosed runs.
			fView.Dispose();
			DataContext = null;
		}

		private readonly QTWindowView fView;
		private PersistState fStateInfo;
	}
}
