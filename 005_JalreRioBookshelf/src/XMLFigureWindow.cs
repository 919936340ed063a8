/*
 * Shows one figure of a book in a window of its own, where a book host in fragment mode displays
 * the figure once it has loaded, passes on only links of the URL kind, and is disposed when the
 * window closes.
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
	/// Shows a figure from its markup (a table, say) in a text view of its own.
	/// </summary>
	public class XMLFigureWindow : Window
	{
		public XMLFigureWindow(MLormeFen inBook, MFigure inFigure)
		{
			DataContext = new XMLFigureViewModel(inBook, inFigure);
			fHost = new DashBookHost(inBook, MDashViewKind.Fragment);
			// The figure is handed over only after the host has loaded, not here in the
			// constructor.
			fHost.Loaded += (s, e) => fHost.ShowFigure(inFigure);
			fHost.ActivateLink += (s, x) => { if (x.GetXREFType() == XREFType.URL) ViewManager.ActivateLink(x.HREF, null); };
			Content = fHost;
			Width = 600;
			Height = 450;
			// Binds to the view model's Title, which uses the book title when the figure has none.
			SetBinding(TitleProperty, new Binding("Title"));
			fStateInfo = new PersistState(this, "XMLFigureWindow");
			Loaded += (s, e) => ViewManager.CheckRenderMode(this);
		}

		protected override void OnClosed(EventArgs e)
		{
			base.OnClosed(e);
			fHost.Dispose();
			DataContext = null;
		}

		private readonly DashBookHost fHost;
		private PersistState fStateInfo;
	}
}
