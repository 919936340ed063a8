using System;
using System.Drawing;
using System.IO;
using System.Runtime.InteropServices;

namespace JalreRio.Bookshelf.Base
{
	/// <summary>
	/// A figure (image, table, movie or XML figure) of a book. The native figure belongs to the
	/// book's figure list, so Dispose only lets go of it.
	/// </summary>
	public class MFigure : IDisposable
	{
		private unsafe Figure* fFigure;

		internal unsafe MFigure(Figure* inFigure)
		{
			fFigure = inFigure;
		}

		internal unsafe Figure* FigureRef()
		{
			if (fFigure == null)
				throw new ObjectDisposedException(string.Empty);
			return fFigure;
		}

		public unsafe int FigureID { get { return Module1.GetFigureID(FigureRef()); } }

		public unsafe string Title { get { return Module1.GetFigureTitle(FigureRef()); } }

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasMovie() { return Module1.FigureHasMovie(FigureRef()); }

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasMarkupRepresentation() { return Module1.FigureHasMarkup(FigureRef()); }

		[return: MarshalAs(UnmanagedType.U1)]
		public unsafe bool HasCaption() { return Module1.FigureHasCaption(FigureRef()); }

		/// <summary>
		/// The figure's picture as the book stores it; null when the figure has none.
		/// </summary>
		public unsafe Image GetImage(MLormeFen inBook)
		{
			byte[] data = Module1.GetFigureImage(FigureRef(), inBook == null ? null : inBook.LormeFenRef());
			if (data == null || data.Length == 0)
				return null;
			using (MemoryStream stream = new MemoryStream(data))
				return new Bitmap(Image.FromStream(stream));
		}

		public unsafe void Dispose()
		{
			fFigure = null;
			GC.SuppressFinalize(this);
		}
	}

	/// <summary>
	/// A link activated in a book view, from the href of its XML element: "#id" points into the
	/// same book, "file.xml#178" at an element of another resource, anything with a scheme is an
	/// external URL.
	/// </summary>
	public class XREFInfo
	{
		private string fHREF;
		private string fID = string.Empty;
		private int fElementID = -1;
		private XREFType fType = XREFType.NONE;

		internal unsafe XREFInfo(XMLElement* inElement)
		{
			fHREF = Module1.GetXMLAttribute(inElement, "vital.href");
			if (string.IsNullOrEmpty(fHREF))
				fHREF = Module1.GetXMLAttribute(inElement, "href") ?? string.Empty;
			int hash = fHREF.IndexOf('#');
			int colon = fHREF.IndexOf(':');
			if (hash == 0)
			{
				fType = XREFType.POINTER;
				fID = fHREF.Substring(1);
			}
			else if (colon > 1 && (hash < 0 || colon < hash))
			{
				fType = XREFType.URL;
			}
			else if (hash > 0 && int.TryParse(fHREF.Substring(hash + 1), out fElementID))
			{
				fType = XREFType.ELEMENT;
			}
			else
			{
				fElementID = -1;
				if (fHREF.Length > 0)
					fType = XREFType.URL;
			}
		}

		public string HREF { get { return fHREF; } }
		public string ID { get { return fID; } }
		public int ElementID { get { return fElementID; } }
		public XREFType GetXREFType() { return fType; }
	}

	/// <summary>
	/// A PDF view of a picture book; owns the native view.
	/// </summary>
	public class MPDFView : IDisposable
	{
		private readonly NativePdfView fView = new NativePdfView();

		internal unsafe MPDFView(dorrezo.PDFView* inView)
		{
			fView.Reset(inView);
		}

		public void Dispose()
		{
			fView.Dispose();
			GC.SuppressFinalize(this);
		}
	}
}
