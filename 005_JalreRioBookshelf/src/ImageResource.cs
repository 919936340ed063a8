using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Media;
using System.Windows.Media.Imaging;
using JalreRio.Bookshelf.Base;

namespace JalreRio.Bookshelf
{
	/// <summary>
	/// The program's icons and images, each looked up by name as Resources/&lt;name&gt;.png. A name
	/// with no art of its own gets the shared placeholder image.
	/// </summary>
	public sealed class ImageResource
	{
		static readonly ImageResource fInstance = new ImageResource();
		const string kBase = "pack://application:,,,/JalreRio.Bookshelf;component/src/Resources/";

		readonly Dictionary<string, ImageSource> fCache = new Dictionary<string, ImageSource>();

		ImageResource() { }

		public static ImageResource Instance
		{
			get { return fInstance; }
		}

		public ImageSource AppIcon48 { get { return Get("AppIcon48"); } }
		public ImageSource Bookshelf32 { get { return Get("Bookshelf32"); } }
		public ImageSource BookshelfGroupIcon32 { get { return Get("BookshelfGroupIcon32"); } }
		public ImageSource BrowserViewMenu32 { get { return Get("BrowserViewMenu32"); } }
		public ImageSource ChapterTab { get { return Get("ChapterTab"); } }
		public ImageSource Colors32 { get { return Get("Colors32"); } }
		public ImageSource ColumnViewMenu32 { get { return Get("ColumnViewMenu32"); } }
		public ImageSource ContinuousViewMenu32 { get { return Get("ContinuousViewMenu32"); } }
		public ImageSource FigureTab { get { return Get("FigureTab"); } }
		public ImageSource FolderIcon32 { get { return Get("FolderIcon32"); } }
		public ImageSource General32 { get { return Get("General32"); } }
		public ImageSource GenericIcon32 { get { return Get("GenericIcon32"); } }
		public ImageSource HideCover { get { return Get("HideCover"); } }
		public ImageSource NoteTab { get { return Get("NoteTab"); } }
		public ImageSource Person32 { get { return Get("Person32"); } }
		public ImageSource ReadingViewMenu32 { get { return Get("ReadingViewMenu32"); } }
		public ImageSource ShowCover { get { return Get("ShowCover"); } }
		public ImageSource Syncing32 { get { return Get("Syncing32"); } }
		public ImageSource SystemIconsQuestion { get { return Get("SystemIconsQuestion"); } }
		public ImageSource SystemIconsWarning { get { return Get("SystemIconsWarning"); } }
		public ImageSource TermTab { get { return Get("TermTab"); } }
		public ImageSource WarningIcon32 { get { return Get("WarningIcon32"); } }

		/// <summary>
		/// The icon of a tree item kind, e.g. Folder at LARGE is "Folder32".
		/// </summary>
		public ImageSource GetImage(NavTreeIcon inIcon, IconSize inSize)
		{
			return Get(inIcon.ToString() + (int)inSize);
		}

		/// <summary>
		/// The system's icon for the item's file when it has one, else the kind's icon.
		/// </summary>
		public ImageSource GetImage(string inURL, NavTreeIcon inIcon, IconSize inSize)
		{
			return GetPreviewForURL(inURL, (int)inSize, (int)inSize) ?? GetImage(inIcon, inSize);
		}

		/// <summary>
		/// The icon of an asset kind as MAssetManager.GetKind names it, e.g. "quicktime16".
		/// </summary>
		public ImageSource GetIconForKind(string inKind, IconSize inSize)
		{
			return Get((String.IsNullOrEmpty(inKind) ? "Generic" : inKind.ToLowerInvariant()) + (int)inSize);
		}

		/// <summary>
		/// A preview of the asset's file, taken from its icon in the system; null when the asset
		/// has no local file.
		/// </summary>
		public ImageSource GetPreviewForURL(string inURL, int inWidth, int inHeight)
		{
			try
			{
				MOFileRef file = MAssetManager.Instance.GetFileReference(inURL);
				if (file == null || !file.Exists)
					return null;
				using (Icon icon = Icon.ExtractAssociatedIcon(file.FullPath))
				using (Bitmap bmp = new Bitmap(icon.ToBitmap(), inWidth, inHeight))
					return BitmapToBitmapSource(bmp);
			}
			catch (Exception e)
			{
				Trace.WriteLineIf(Constants.TSwitch.TraceError, e.ToString(), Constants.Exceptions);
				return null;
			}
		}

		public static BitmapSource BitmapToBitmapSource(Bitmap inBitmap)
		{
			IntPtr hBitmap = inBitmap.GetHbitmap();
			try
			{
				BitmapSource bs = Imaging.CreateBitmapSourceFromHBitmap(hBitmap, IntPtr.Zero, Int32Rect.Empty, BitmapSizeOptions.FromEmptyOptions());
				bs.Freeze();
				return bs;
			}
			finally
			{
				DeleteObject(hBitmap);
			}
		}

		[DllImport("gdi32.dll")]
		static extern bool DeleteObject(IntPtr hObject);

		ImageSource Get(string inName)
		{
			lock (fCache)
			{
				ImageSource image;
				if (!fCache.TryGetValue(inName, out image))
				{
					try
					{
						image = Load(inName + ".png");
					}
					catch (IOException)
					{
						image = (inName == "Placeholder") ? null : Get("Placeholder");
					}
					fCache[inName] = image;
				}
				return image;
			}
		}

		static ImageSource Load(string inFile)
		{
			BitmapImage bi = new BitmapImage();
			bi.BeginInit();
			bi.UriSource = new Uri(kBase + inFile);
			bi.CacheOption = BitmapCacheOption.OnLoad;
			bi.EndInit();
			bi.Freeze();
			return bi;
		}
	}
}
